// Stands in for the licence server the licence client (001_ZenviRa, Embedded.RemoteGateway) talks to:
// a TCP server on 127.0.0.1 that refuses every request. The client sends one text message per connection
// and reads one reply; an empty reply is the protocol's "no": no program, no licence, no count, no date,
// not OK. So the server reads each request and closes the connection without an answer.
using System;
using System.Net;
using System.Net.Sockets;
using System.Threading;

namespace LicenceServer
{
    public class Server : IDisposable
    {
        private readonly TcpListener _listener;

        public Server(int port)
        {
            _listener = new TcpListener(IPAddress.Loopback, port);
            // Closed connections wait on this port; a restart may take it again at once.
            _listener.Server.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.ReuseAddress, true);
        }

        public void Start()
        {
            _listener.Start();
            Thread thread = new Thread(annehmen);
            thread.IsBackground = true;
            thread.Start();
        }

        private void annehmen()
        {
            try
            {
                while (true)
                {
                    TcpClient client = _listener.AcceptTcpClient();
                    ThreadPool.QueueUserWorkItem(_ => ablehnen(client));
                }
            }
            catch (SocketException)
            {
                // Listener stopped.
            }
            catch (ObjectDisposedException)
            {
            }
        }

        private static void ablehnen(TcpClient client)
        {
            using (client)
            {
                try
                {
                    NetworkStream stream = client.GetStream();
                    byte[] puffer = new byte[4096];
                    // Read the whole request (a reachability check sends none) before closing, so the
                    // client sees an empty reply and not a reset connection.
                    int gelesen = stream.Read(puffer, 0, puffer.Length);
                    while (gelesen > 0 && stream.DataAvailable)
                    {
                        gelesen = stream.Read(puffer, 0, puffer.Length);
                    }
                    client.Client.Shutdown(SocketShutdown.Both);
                }
                catch (Exception)
                {
                    // The client went away first.
                }
            }
        }

        public void Dispose()
        {
            _listener.Stop();
        }
    }
}
