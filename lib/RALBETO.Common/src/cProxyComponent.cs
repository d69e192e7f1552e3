using System;
using System.Diagnostics;
using System.IO.Pipes;
using System.Reflection;
using System.Runtime.Serialization.Formatters.Binary;
using System.Threading;

namespace RALBETO.Common
{
    /// <summary>
    /// A component that runs out of process. The caller's instance (Initialize) starts the proxy program
    /// RALBETO.Common.Proxy.exe with its assembly, class and a new pipe name, and forwards each call over
    /// that named pipe; the proxy's instance (Create) carries the calls out and sends back the result.
    /// </summary>
    public abstract class cProxyComponent : IDisposable
    {
        private const int ConnectTimeout = 30000; //ms

        private Process _proxyProcess;
        private NamedPipeClientStream _client;
        private NamedPipeServerStream _server;

        /// <summary>
        /// Raised in the proxy when the caller has ended the connection.
        /// </summary>
        public event EventHandler OnManualQuit;

        /// <summary>
        /// True in the caller's instance, whose members forward to the proxy.
        /// </summary>
        protected bool IsProxyClient
        {
            get { return _client != null; }
        }

        public void Initialize(string proxyExePath)
        {
            string pipeName = "RALBETO.Common." + Guid.NewGuid().ToString("N");
            string arguments = "\"" + GetType().Assembly.FullName + "\" \"" + GetType().FullName + "\" " + pipeName;
            // Under Mono an .exe is started through the runtime.
            ProcessStartInfo startInfo = Type.GetType("Mono.Runtime") != null
                ? new ProcessStartInfo("mono", "\"" + proxyExePath + "\" " + arguments)
                : new ProcessStartInfo(proxyExePath, arguments);
            startInfo.UseShellExecute = false;
            _proxyProcess = Process.Start(startInfo);

            _client = new NamedPipeClientStream(".", pipeName, PipeDirection.InOut);
            _client.Connect(ConnectTimeout);
        }

        public void Create(string pipeName)
        {
            _server = new NamedPipeServerStream(pipeName, PipeDirection.InOut, 1);
            Thread thread = new Thread(serve);
            thread.IsBackground = true;
            thread.Start();
        }

        /// <summary>
        /// Calls the public member of that name on the proxy's instance; an exception there is thrown here.
        /// </summary>
        protected object CallProxy(string memberName, params object[] args)
        {
            BinaryFormatter formatter = new BinaryFormatter();
            formatter.Serialize(_client, new object[] { memberName, args });
            object[] answer = (object[])formatter.Deserialize(_client);
            if (answer[1] != null) throw (Exception)answer[1];
            return answer[0];
        }

        private void serve()
        {
            BinaryFormatter formatter = new BinaryFormatter();
            try
            {
                _server.WaitForConnection();
                while (true)
                {
                    object[] request = (object[])formatter.Deserialize(_server);
                    object result = null;
                    Exception error = null;
                    try
                    {
                        result = GetType().GetMethod((string)request[0]).Invoke(this, (object[])request[1]);
                    }
                    catch (TargetInvocationException ex)
                    {
                        error = ex.InnerException;
                    }
                    formatter.Serialize(_server, new object[] { result, error });
                }
            }
            catch (Exception)
            {
                // The caller closed the pipe.
            }
            finally
            {
                _server.Dispose();
                OnManualQuit?.Invoke(this, EventArgs.Empty);
            }
        }

        public void Dispose()
        {
            if (_client != null) _client.Dispose();
            if (_proxyProcess != null)
            {
                _proxyProcess.WaitForExit(ConnectTimeout);
                _proxyProcess.Dispose();
            }
        }
    }
}
