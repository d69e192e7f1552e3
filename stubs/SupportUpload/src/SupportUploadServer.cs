// Stand-in for the support-upload web service (SMSUpload, SOAP 1.1, namespace http://tempuri.org/).
// The real service can't be had here; this small server on 127.0.0.1 does its three operations:
//   AddSupportRequestPackage(data, programKey, customerKey, supportId, packageNumber): stores one chunk,
//   FinishSupportRequestPackage(programKey, customerKey, supportId, fileName, packageCount): joins the chunks
//     1..packageCount into <UploadFolder>/<programKey>/<customerKey>/<supportId>/<fileName>,
//   SendMailAfterSupportRequest(customerKey, programKey, supportId, mailText, subject, recipients, omitErrorsFrom):
//     writes the mail as an .eml file into <MailFolder>.
// Each returns "OK" or an error text. Parameters are read by their position in the operation element,
// so WCF message contracts and ASMX proxies that name them differently are both understood.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Threading;
using System.Xml;

namespace SupportUpload
{
    public class SupportUploadServer
    {
        public const string Ns = "http://tempuri.org/";
        const string SoapNs = "http://schemas.xmlsoap.org/soap/envelope/";

        readonly HttpListener _Listener = new HttpListener();
        Thread _Thread;

        public int Port { get; private set; }
        public string UploadFolder { get; private set; }
        public string MailFolder { get; private set; }

        public SupportUploadServer(int port, string uploadFolder, string mailFolder)
        {
            Port = port;
            UploadFolder = Path.GetFullPath(uploadFolder);
            MailFolder = Path.GetFullPath(mailFolder);
        }

        public string Url { get { return "http://127.0.0.1:" + Port + "/services/smsupload.asmx"; } }

        public void Start()
        {
            Directory.CreateDirectory(UploadFolder);
            Directory.CreateDirectory(MailFolder);
            _Listener.Prefixes.Add("http://127.0.0.1:" + Port + "/");
            _Listener.Start();
            _Thread = new Thread(Loop) { IsBackground = true };
            _Thread.Start();
        }

        public void Stop()
        {
            try { _Listener.Stop(); _Listener.Close(); } catch (Exception) { }
        }

        void Loop()
        {
            while (_Listener.IsListening)
            {
                HttpListenerContext ctx;
                try { ctx = _Listener.GetContext(); }
                catch (Exception) { return; }
                try { Handle(ctx); }
                catch (Exception ex) { Console.Error.WriteLine(ex); }
            }
        }

        void Handle(HttpListenerContext ctx)
        {
            string answer;
            int status = 200;
            string operation = "";
            try
            {
                var doc = new XmlDocument();
                doc.Load(ctx.Request.InputStream);
                var nsm = new XmlNamespaceManager(doc.NameTable);
                nsm.AddNamespace("s", SoapNs);
                XmlElement op = doc.SelectSingleNode("/s:Envelope/s:Body", nsm)?.ChildNodes.OfType<XmlElement>().FirstOrDefault();
                if (op == null)
                    throw new InvalidOperationException("no SOAP body");
                operation = op.LocalName;
                List<XmlElement> p = op.ChildNodes.OfType<XmlElement>().ToList();
                string result;
                switch (operation)
                {
                    case "AddSupportRequestPackage":
                        result = AddSupportRequestPackage(Convert.FromBase64String(Text(p, 0)), Text(p, 1), Text(p, 2), Text(p, 3), int.Parse(Text(p, 4)));
                        break;
                    case "FinishSupportRequestPackage":
                        result = FinishSupportRequestPackage(Text(p, 0), Text(p, 1), Text(p, 2), Text(p, 3), int.Parse(Text(p, 4)));
                        break;
                    case "SendMailAfterSupportRequest":
                        result = SendMailAfterSupportRequest(Text(p, 0), Text(p, 1), Text(p, 2), Text(p, 3), Text(p, 4), Text(p, 5));
                        break;
                    default:
                        throw new InvalidOperationException("unknown operation " + operation);
                }
                answer = "<" + operation + "Response xmlns=\"" + Ns + "\"><" + operation + "Result>" + SecurityElementEscape(result) + "</" + operation + "Result></" + operation + "Response>";
            }
            catch (Exception ex)
            {
                status = 500;
                answer = "<soap:Fault><faultcode>soap:Server</faultcode><faultstring>" + SecurityElementEscape(ex.Message) + "</faultstring></soap:Fault>";
            }
            Console.WriteLine("{0} {1} -> {2}", DateTime.Now.ToString("HH:mm:ss"), operation, status);
            byte[] bytes = Encoding.UTF8.GetBytes("<?xml version=\"1.0\" encoding=\"utf-8\"?><soap:Envelope xmlns:soap=\"" + SoapNs + "\"><soap:Body>" + answer + "</soap:Body></soap:Envelope>");
            ctx.Response.StatusCode = status;
            ctx.Response.ContentType = "text/xml; charset=utf-8";
            ctx.Response.ContentLength64 = bytes.Length;
            // One connection per call: Mono's HTTP client hangs now and then on a kept-alive connection.
            ctx.Response.KeepAlive = false;
            ctx.Response.OutputStream.Write(bytes, 0, bytes.Length);
            ctx.Response.OutputStream.Close();
        }

        static string Text(List<XmlElement> p, int i)
        {
            return i < p.Count ? p[i].InnerText : "";
        }

        static string SecurityElementEscape(string s)
        {
            return System.Security.SecurityElement.Escape(s ?? "");
        }

        static string Safe(string name)
        {
            foreach (char c in Path.GetInvalidFileNameChars())
                name = name.Replace(c, '_');
            return name.Length == 0 || name == "." || name == ".." ? "_" : name;
        }

        string RequestFolder(string programKey, string customerKey, string supportId)
        {
            return Path.Combine(UploadFolder, Safe(programKey), Safe(customerKey), Safe(supportId));
        }

        public string AddSupportRequestPackage(byte[] data, string programKey, string customerKey, string supportId, int packageNumber)
        {
            string folder = RequestFolder(programKey, customerKey, supportId);
            Directory.CreateDirectory(folder);
            File.WriteAllBytes(Path.Combine(folder, packageNumber + ".part"), data);
            return "OK";
        }

        public string FinishSupportRequestPackage(string programKey, string customerKey, string supportId, string fileName, int packageCount)
        {
            string folder = RequestFolder(programKey, customerKey, supportId);
            for (int i = 1; i <= packageCount; i++)
                if (!File.Exists(Path.Combine(folder, i + ".part")))
                    return "Paket " + i + " von " + packageCount + " fehlt.";
            using (var target = new FileStream(Path.Combine(folder, Safe(Path.GetFileName(fileName))), FileMode.Create))
            {
                for (int i = 1; i <= packageCount; i++)
                {
                    byte[] part = File.ReadAllBytes(Path.Combine(folder, i + ".part"));
                    target.Write(part, 0, part.Length);
                }
            }
            for (int i = 1; i <= packageCount; i++)
                File.Delete(Path.Combine(folder, i + ".part"));
            return "OK";
        }

        public string SendMailAfterSupportRequest(string customerKey, string programKey, string supportId, string mailText, string subject, string recipients)
        {
            var sb = new StringBuilder();
            sb.Append("From: support-upload@127.0.0.1\r\n");
            sb.Append("To: " + recipients + "\r\n");
            sb.Append("Subject: " + subject + "\r\n");
            sb.Append("Date: " + DateTime.Now.ToString("r") + "\r\n");
            sb.Append("X-Program-Key: " + programKey + "\r\n");
            sb.Append("X-Customer-Key: " + customerKey + "\r\n");
            sb.Append("X-Support-Id: " + supportId + "\r\n");
            sb.Append("Content-Type: text/plain; charset=utf-8\r\n\r\n");
            sb.Append(mailText);
            string file = Path.Combine(MailFolder, Safe(customerKey + " - " + supportId) + "-" + DateTime.Now.Ticks + ".eml");
            File.WriteAllText(file, sb.ToString(), new UTF8Encoding(false));
            return "OK";
        }
    }
}
