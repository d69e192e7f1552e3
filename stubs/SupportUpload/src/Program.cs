// Stand-in for the support-upload web service: start program.
// mono SupportUpload.exe [port] [uploadFolder] [mailFolder]; missing values come from App.config (appSettings).
using System;
using System.Configuration;
using System.Threading;

namespace SupportUpload
{
    public static class Program
    {
        public static void Main(string[] args)
        {
            int port = int.Parse(args.Length > 0 ? args[0] : ConfigurationManager.AppSettings["Port"] ?? "49590");
            string uploads = args.Length > 1 ? args[1] : ConfigurationManager.AppSettings["UploadFolder"] ?? "uploads";
            string mails = args.Length > 2 ? args[2] : ConfigurationManager.AppSettings["MailFolder"] ?? "mails";
            var server = new SupportUploadServer(port, uploads, mails);
            server.Start();
            Console.WriteLine("SupportUpload stand-in listening on " + server.Url);
            Console.WriteLine("uploads: " + server.UploadFolder + "  mails: " + server.MailFolder);
            Thread.Sleep(Timeout.Infinite);
        }
    }
}
