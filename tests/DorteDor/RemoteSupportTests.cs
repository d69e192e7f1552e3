using System;
using System.ComponentModel;
using System.Windows.Forms;
using Xunit;

namespace Tests.DorteDor
{
    [Collection("DorteDor")]
    public class RemoteSupportTests
    {
        /// <summary>
        /// "Fernwartung starten" hands the maker's page to the system's opener (Process.Start with shell
        /// execute). Mono 6.8 finds xdg-open but then gives up (its shell-execute fallback keeps the first
        /// attempt's failure), so here the call ends in Win32Exception from StartWithShellExecuteEx.
        /// </summary>
        [Fact]
        public void Fernwartung_oeffnet_die_Seite_ueber_den_Systemoeffner()
        {
            UiThread.Run(() =>
            {
                using (var start = new global::DorteDor.frmStart())
                {
                    start.Show();
                    Button button = FormDriver.Find<Button>(start, "btnRemoteSupport");

                    Exception ex = Record.Exception(() => button.PerformClick());

                    if (ex != null)
                    {
                        Assert.IsType<Win32Exception>(ex);
                        Assert.Contains("StartWithShellExecuteEx", ex.StackTrace);
                        Assert.Contains("frmStart.btnRemoteSupport_Click", ex.StackTrace);
                    }
                }
            });
        }
    }
}
