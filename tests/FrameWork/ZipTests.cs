using System;
using System.IO;
using System.Linq;
using Dorririo.VelreNor.FrameWork.ZIP;
using Ionic.Zip;
using Xunit;

namespace Tests.FrameWork
{
    [Collection("FrameWork")]
    public class ZipTests
    {
        [Fact]
        public void Zip_mit_Dateien_und_Verzeichnis()
        {
            UiThread.Run(() =>
            {
                string ordner = Path.Combine(Path.GetTempPath(), "fw_zip_" + Guid.NewGuid().ToString("N"));
                string projekt = Path.Combine(ordner, "Projekt");
                Directory.CreateDirectory(Path.Combine(projekt, "Unter"));
                File.WriteAllText(Path.Combine(ordner, "Bericht.txt"), "Bericht");
                Directory.CreateDirectory(Path.Combine(ordner, "zweiter"));
                File.WriteAllText(Path.Combine(ordner, "zweiter", "Bericht.txt"), "anderer Bericht");
                File.WriteAllText(Path.Combine(projekt, "a.txt"), "a");
                File.WriteAllText(Path.Combine(projekt, "Unter", "b.txt"), "b");
                try
                {
                    var zip = new clsZip { ZIPDatei = Path.Combine(ordner, "Archiv.zip"), Anmerkung = "Test" };
                    zip.Datei_hinzufügen(Path.Combine(ordner, "Bericht.txt"), "erster");
                    zip.Datei_hinzufügen(Path.Combine(ordner, "zweiter", "Bericht.txt"));
                    zip.Datei_hinzufügen(projekt);

                    Assert.True(zip.Zip_erstellen());

                    using (ZipFile archiv = ZipFile.Read(zip.ZIPDatei))
                    {
                        Assert.Equal("Test", archiv.Comment);
                        Assert.Equal("erster", archiv["Bericht.txt"].Comment);
                        Assert.NotNull(archiv["Bericht (1).txt"]);
                        var namen = archiv.EntryFileNames.ToList();
                        Assert.Contains(namen, n => n.EndsWith("Projekt/a.txt"));
                        Assert.Contains(namen, n => n.EndsWith("Projekt/Unter/b.txt"));
                        var ziel = new MemoryStream();
                        archiv["Bericht (1).txt"].Extract(ziel);
                        Assert.Equal("anderer Bericht", System.Text.Encoding.UTF8.GetString(ziel.ToArray()));
                    }
                    Assert.Contains("Anhang 3: ", zip.InfoText);
                }
                finally
                {
                    Directory.Delete(ordner, true);
                }
            });
        }
    }
}
