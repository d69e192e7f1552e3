/*
 * Reads "Action=..." and "services=..." command-line arguments and, when the action is
 * startservice in any letter case, starts each listed service that is not already running. Every
 * start waits up to one second for the Running status, and any failure is ignored, so the loop
 * goes on to the next service.
 */
using System;
using System.Linq;
using System.ServiceProcess;

namespace ServiceStart
{
    class Program
    {
        static void Main(string[] args)
        {
            // Unlike args, this array also holds the program path as its first element.
            string[] allArg = Environment.GetCommandLineArgs();
            string Action = GetParameterValue(allArg, "Action", string.Empty);
            switch (Action.ToLower())
            {
                case "startservice":
                    startServices(GetParameterValue(allArg, "services", string.Empty));
                    break;
                default:
                    break;
            }
        }

        private static void startServices(string services)
        {
            TimeSpan _tsTimeout;
            ServiceController svcController = null;
            // Empty entries, such as the one left by a trailing ';', are skipped by the check
            // below.
            foreach (string service in services.Split(';'))
            {
                if (!string.IsNullOrEmpty(service))
                {
                    svcController = new ServiceController(service);
                    if (svcController.Status != ServiceControllerStatus.Running)
                    {
                        try
                        {
                            _tsTimeout = TimeSpan.FromMilliseconds(1000);
                            svcController.Start();
                            // WaitForStatus throws if Running is not reached within the timeout;
                            // the empty catch hides that and any start error.
                            svcController.WaitForStatus(ServiceControllerStatus.Running, _tsTimeout);
                        }
                        catch
                        { }
                    }
                }
            }
        }

        private static string GetParameterValue(string[] args, string param, string defaultValue)
        {
            string retVal = defaultValue;
            try
            {
                foreach (string arg in args)
                {
                    string gitArg = arg;
                    string[] splitArgs = gitArg.Split('=');
                    // The key match is a case-insensitive substring test, and later matches
                    // overwrite earlier ones, so "myservices=X" also matches "services". Only the
                    // text between the first and second '=' is kept: "services=A;B" yields "A;B".
                    if (splitArgs.Count() > 1 && splitArgs[0].ToUpper().Contains(param.ToUpper()))
                    {
                        retVal = splitArgs[1];
                    }
                }
            }
            catch
            { }
            return retVal;
        }

    }
}
