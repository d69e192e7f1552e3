using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Windows.Forms;
using LicenceServer;
using ZenviRa;
using ZenviRa.Interop;
using Xunit;

namespace Tests.ZenviRa
{
    public class ZenviRaTests
    {
        // The client's port unless its own port file (named by hidden strings) says otherwise.
        const int Port = 3000;

        static cZenviRa Client(List<string> exitMessages)
        {
            var zenviRa = new cZenviRa();
            zenviRa.ExitProgram += m => exitMessages.Add(m);
            zenviRa.Initialize("127.0.0.1", false);
            return zenviRa;
        }

        [Fact]
        public void StartSession_wird_vom_Server_abgelehnt()
        {
            var exitMessages = new List<string>();
            using (var server = new Server(Port))
            {
                server.Start();
                Assert.False(Client(exitMessages).StartSession("sms", "P1|P2", 5, 0, "M1|M2", "", "S1"));
            }
            Assert.Single(exitMessages);
        }

        [Fact]
        public void IsModuleActive_wird_vom_Server_abgelehnt()
        {
            var exitMessages = new List<string>();
            using (var server = new Server(Port))
            {
                server.Start();
                cZenviRa zenviRa = Client(exitMessages);
                zenviRa.StartSession("sms", "P1", 5, 0, "M1", "", "S1");
                Assert.False(zenviRa.IsModuleActive("M1"));
                Assert.False(zenviRa.IsModuleActiveInitial("sms", "P1", 5, 0, "M1"));
            }
        }

        [Fact]
        public void GetDemoEndDate_ohne_Antwort_ist_null()
        {
            using (var server = new Server(Port))
            {
                server.Start();
                Assert.Null(new global::ZenviRa.ZenviRa { ServiceHostName = "127.0.0.1" }.GetDemoEndDate("sms", "P1", 5, 0));
            }
        }

        [Fact]
        public void GetCustomerKey_ohne_Antwort_ist_leer()
        {
            using (var server = new Server(Port))
            {
                server.Start();
                Assert.Equal(string.Empty, new global::ZenviRa.ZenviRa { ServiceHostName = "127.0.0.1" }.GetCustomerKey("sms"));
            }
        }

        [Fact]
        public void Server_nicht_erreichbar_beendet_das_Programm()
        {
            var exitMessages = new List<string>();
            cZenviRa zenviRa = Client(exitMessages);
            Assert.False(zenviRa.StartSession("sms", "P1", 5, 0, "M1", "", "S1"));
            Assert.False(zenviRa.IsModuleActive("M1"));
            Assert.Equal(2, exitMessages.Count);
            Assert.Equal(exitMessages[0], exitMessages[1]);
        }

        [Fact]
        public void Lizenzdialog_Anmeldung_ohne_Kundennummer_wird_abgewiesen()
        {
            var captions = new List<string>();
            LicenseFormResult result = null;
            using (var server = new Server(Port))
            {
                server.Start();
                Assert.True(UiThread.Run(() =>
                {
                    bool clicked = false;
                    var timer = new System.Windows.Forms.Timer { Interval = 500 };
                    timer.Tick += (s, e) =>
                    {
                        Form top = Application.OpenForms.Cast<Form>().LastOrDefault();
                        if (top == null) return;
                        if (!(top is frmZenviRa))
                        {
                            captions.Add(top.Text);
                            top.Close();
                        }
                        else if (!clicked)
                        {
                            clicked = true;
                            top.Controls.Find("tbUserId", true)[0].Text = string.Empty;
                            top.Controls.Find("tbPassword", true)[0].Text = "1234";
                            // Clicked after this tick returns, so the timer still ticks while the message shows.
                            var btnSubmit = (Button)top.Controls.Find("btnSubmit", true)[0];
                            top.BeginInvoke((Action)(() => btnSubmit.PerformClick()));
                        }
                        else
                        {
                            top.Close();
                        }
                    };
                    timer.Start();
                    result = frmZenviRa.ShowZenviRaForm("x", new List<string> { "P1" }, new List<string> { "M1" }, 5, 0, string.Empty, "127.0.0.1", frmZenviRa.LicenseFormAction.None);
                    timer.Stop();
                    timer.Dispose();
                }, 60000));
            }
            // Only the check's message, no login attempt (which would offer the web portal).
            Assert.Equal(new[] { "Anmeldeinformation - TALTANOR" }, captions);
            Assert.Equal(string.Empty, result.ProgramId);
        }
    }
}
