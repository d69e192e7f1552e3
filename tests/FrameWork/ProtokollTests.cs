using System;
using System.Data;
using System.IO;
using System.Reflection;
using Dorririo.VelreNor.FrameWork;
using Xunit;

namespace Tests.FrameWork
{
    [Collection("FrameWork")]
    public class ProtokollTests
    {
        [Fact]
        public void Eintraege_schreiben_lesen_exportieren()
        {
            string ordner = Path.Combine(Path.GetTempPath(), "fw_prot_" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(ordner);
            try
            {
                var protokoll = new clsProtokoll { Solution = "Lohn&Gehalt" };
                // The log sits under Windows' common program files folder, which Mono doesn't have on Linux
                // (it gives "", and the backslashed rest isn't a path here): the log data object is given a
                // file in a folder of its own instead.
                Type datenTyp = typeof(clsProtokoll).Assembly.GetType("Dorririo.VelreNor.FrameWork.clsDaten");
                typeof(clsProtokoll).GetField("clDaten", BindingFlags.NonPublic | BindingFlags.Instance)
                    .SetValue(protokoll, Activator.CreateInstance(datenTyp, Path.Combine(ordner, "Protokoll.xml")));
                protokoll.Eintrag("Abrechnung", "Monat gestartet", "Lauf");
                protokoll.Fehler("Abrechnung", "Konto fehlt");
                protokoll.Eintrag("Abrechnung", "Monat beendet", "Lauf");

                string[] einträge = protokoll.Einträge();
                Assert.Equal(3, einträge.Length);
                Assert.StartsWith("Hinweis|Lohn/Gehalt.Abrechnung|", einträge[0]);
                Assert.Contains("|Monat beendet", einträge[0]);
                Assert.Contains("Zeit-ID: Lauf", einträge[0]);
                Assert.Contains("Dauer: ", einträge[0]);
                Assert.StartsWith("Fehler|", einträge[1]);
                Assert.DoesNotContain("Dauer: ", einträge[2]);

                string export = Path.Combine(ordner, "Export.xml");
                Assert.True(protokoll.Protokolle_exportieren(export));
                var gelesen = new DataSet();
                gelesen.ReadXml(export);
                Assert.Equal(3, gelesen.Tables["tblProtokoll"].Rows.Count);
            }
            finally
            {
                Directory.Delete(ordner, true);
            }
        }
    }
}
