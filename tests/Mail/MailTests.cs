using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using RALBETO.Common.Interop.Mail;
using Xunit;

namespace Tests.Mail
{
    public class MailTests
    {
        static string Bin(string name)
        {
            return Path.Combine(AppDomain.CurrentDomain.BaseDirectory, name);
        }

        // The .eml the mail program stand-in wrote for this subject, or null.
        static string Mail(string betreff)
        {
            string ordner = Bin("mails");
            if (!Directory.Exists(ordner)) return null;
            return Directory.GetFiles(ordner, "*.eml").Select(File.ReadAllText).FirstOrDefault(t => t.Contains("Subject: " + betreff));
        }

        static cMapiSession Sitzung()
        {
            var session = new cMapiSession();
            session.Initialize(Bin("RALBETO.Common.Proxy.exe"));
            return session;
        }

        [Fact]
        public void SendMail_ueber_den_Proxy_an_zwei_Empfaenger_mit_Anhang()
        {
            string betreff = "Sitzung " + Guid.NewGuid().ToString("N");
            string anhang = Path.Combine(Path.GetTempPath(), "Anhang_" + betreff.Substring(8) + ".txt");
            File.WriteAllText(anhang, "Inhalt");
            var session = Sitzung();
            try
            {
                Assert.True(session.SendMail(betreff, "Hallo", "a@example.com;b@example.com", "", "", anhang, false));
            }
            finally
            {
                session.Terminate();
                File.Delete(anhang);
            }
            string mail = Mail(betreff);
            Assert.Contains("To: a@example.com, b@example.com", mail);
            Assert.Contains("Hallo", mail);
            Assert.Contains("filename=" + Path.GetFileName(anhang), mail);
        }

        [Fact]
        public void MailItem_wird_als_Html_gesendet()
        {
            string betreff = "Item " + Guid.NewGuid().ToString("N");
            var session = Sitzung();
            try
            {
                var item = new cMapiMailItem();
                item.Initialize(session);
                item.AddRecipient(cMapiMailItem.enumRecipientType.to, "c@example.com");
                item.AddRecipient(cMapiMailItem.enumRecipientType.cc, "d@example.com");
                item.Subject = betreff;
                item.Text = "<b>Hallo</b>";
                item.TextType = 1;
                Assert.True(item.Send(false));
            }
            finally
            {
                session.Terminate();
            }
            string mail = Mail(betreff);
            Assert.Contains("To: c@example.com", mail);
            Assert.Contains("Cc: d@example.com", mail);
            Assert.Contains("Content-Type: text/html", mail);
        }

        [Fact]
        public void SendMail_ohne_Empfaenger_wird_nicht_gesendet()
        {
            string betreff = "Leer " + Guid.NewGuid().ToString("N");
            var session = Sitzung();
            try
            {
                // ";;" splits to an empty list, "" to none.
                Assert.False(session.SendMail(betreff, "Hallo", ";;", "", null, null, false));
            }
            finally
            {
                session.Terminate();
            }
            Assert.Null(Mail(betreff));
        }

        [Fact]
        public void Proxy_ohne_Argumente_zeigt_den_Fehlerdialog()
        {
            var start = new ProcessStartInfo("mono", "\"" + Bin("RALBETO.Common.Proxy.exe") + "\"") { UseShellExecute = false };
            using (Process proxy = Process.Start(start))
            {
                try
                {
                    string fenster = string.Empty;
                    for (int i = 0; i < 40 && !fenster.Contains("IndexOutOfRangeException"); i++)
                    {
                        Thread.Sleep(250);
                        var xwininfo = Process.Start(new ProcessStartInfo("xwininfo", "-root -tree") { UseShellExecute = false, RedirectStandardOutput = true });
                        fenster = xwininfo.StandardOutput.ReadToEnd();
                        xwininfo.WaitForExit();
                    }
                    Assert.Contains("\"RALBETO.Common\"", fenster);
                    Assert.Contains("IndexOutOfRangeException", fenster);
                    // The dialog keeps the proxy running.
                    Assert.False(proxy.HasExited);
                }
                finally
                {
                    proxy.Kill();
                }
            }
        }
    }
}
