// Stands in for the mail program behind MAPI (the user's mail client and its MAPI library): each message
// handed to it is written as an .eml file (recipients, subject, text, attachments) into the folder named
// in MailHost.settings.xml next to this assembly. A message to be displayed first is written as an unsent
// draft (X-Unsent), for the user to finish in the mail program.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net.Mail;
using System.Xml;

namespace MailHost
{
    public static class Mailprogramm
    {
        static XmlElement Einstellungen(out string ordner)
        {
            string datei = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "MailHost.settings.xml");
            var doc = new XmlDocument();
            doc.Load(datei);
            ordner = Path.Combine(Path.GetDirectoryName(datei), doc.DocumentElement.GetAttribute("ausgang"));
            return doc.DocumentElement;
        }

        public static bool HasExtendedMapi
        {
            get { string ordner; return Einstellungen(out ordner).GetAttribute("extendedMapi") == "true"; }
        }

        /// <summary>
        /// Writes the message; false when it has no recipient and is not to be displayed, as such a
        /// message can't be delivered.
        /// </summary>
        public static bool Senden(string betreff, string text, bool html, IEnumerable<string> an, IEnumerable<string> cc, IEnumerable<string> bcc,
                                  IEnumerable<KeyValuePair<string, string>> anhaenge, bool anzeigen)
        {
            string ordner;
            XmlElement einstellungen = Einstellungen(out ordner);
            using (var nachricht = new MailMessage())
            {
                nachricht.From = new MailAddress(einstellungen.GetAttribute("absender"));
                foreach (string adresse in an) nachricht.To.Add(adresse);
                foreach (string adresse in cc) nachricht.CC.Add(adresse);
                foreach (string adresse in bcc) nachricht.Bcc.Add(adresse);
                if (nachricht.To.Count + nachricht.CC.Count + nachricht.Bcc.Count == 0 && !anzeigen) return false;

                nachricht.Subject = betreff ?? string.Empty;
                nachricht.Body = text ?? string.Empty;
                nachricht.IsBodyHtml = html;
                foreach (var anhang in anhaenge)
                {
                    var attachment = new Attachment(anhang.Key);
                    attachment.Name = anhang.Value ?? Path.GetFileName(anhang.Key);
                    nachricht.Attachments.Add(attachment);
                }
                if (anzeigen) nachricht.Headers.Add("X-Unsent", "1");
                // The file keeps the blind copies too, which the pickup folder would leave out.
                if (nachricht.Bcc.Count > 0) nachricht.Headers.Add("Bcc", nachricht.Bcc.ToString());

                Directory.CreateDirectory(ordner);
                var client = new SmtpClient();
                client.DeliveryMethod = SmtpDeliveryMethod.SpecifiedPickupDirectory;
                client.PickupDirectoryLocation = ordner;
                client.Send(nachricht);
            }
            return true;
        }
    }
}
