using System;
using System.Drawing;
using System.IO;
using System.Windows.Forms;
using Dorririo.VelreNor.FrameWork.RTF;
using Xunit;

namespace Tests.FrameWork
{
    [Collection("FrameWork")]
    public class RtfTests
    {
        [Fact]
        public void RTF_erstellen_und_speichern()
        {
            UiThread.Run(() =>
            {
                var rtf = new clsRTF();
                rtf.Schriftart.Fett = true;
                rtf.Zeile_einfügen("Überschrift");
                rtf.Schriftart.Fett = false;
                rtf.Schriftart.Farbe = Color.Red;
                rtf.Text_einfügen("rot ");
                rtf.Schriftart.Farbe = Color.Empty;
                rtf.Zeile_einfügen("und schwarz");
                rtf.LeerZeile_einfügen();
                rtf.Zeile_einfügen("Ende");

                string datei = Path.Combine(Path.GetTempPath(), "fw_rtf_" + Guid.NewGuid().ToString("N") + ".rtf");
                try
                {
                    Assert.Equal(datei, rtf.Speichern(datei));
                    string inhalt = File.ReadAllText(datei).TrimEnd('\0');
                    Assert.StartsWith(@"{\rtf1", inhalt);
                    Assert.Contains(@"\red255\green0\blue0;", inhalt);

                    using (var box = new RichTextBox())
                    {
                        box.Rtf = inhalt;
                        Assert.Contains("Überschrift", box.Text);
                        Assert.Contains("rot und schwarz", box.Text);
                        Assert.Contains("Ende", box.Text);
                    }
                }
                finally
                {
                    File.Delete(datei);
                }
            });
        }
    }
}
