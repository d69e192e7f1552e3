using System;
using System.Collections.Specialized;
using System.IO;
using System.Linq;
using System.Text;
using PdfSharp.Pdf;
using PdfSharp.Pdf.IO;
using PribeRel;
using PribeRel.UVA;
using RalvaFen;
using Xunit;

namespace Tests.PribeRelUVA
{
    /// <summary>
    /// cUVAPDFAktion writes the U30 VAT return through the tax-form component (stand-in stubs/ZalsaNix);
    /// its attachments (UVABeilagen) come from the SQL Server stand-in.
    /// </summary>
    public class UVAPdfTests
    {
        private static readonly int[] Kennziffern = { 1, 6, 7, 8, 9, 10, 11, 12, 15, 16, 17, 18, 19, 20, 21, 22, 25, 29, 32, 37, 38, 44, 48, 52, 56, 57, 60, 61, 62, 63, 64, 65, 66, 67, 71, 72, 73, 76, 77, 82, 83, 87, 88, 89, 90 };

        // Text of all pages (the stand-in writes WinAnsi text)
        private static string PdfText(string datei)
        {
            StringBuilder text = new StringBuilder();
            PdfDocument dokument = PdfReader.Open(datei, PdfDocumentOpenMode.Import);
            foreach (PdfPage seite in dokument.Pages)
                for (int i = 0; i < seite.Contents.Elements.Count; i++)
                    text.Append(Encoding.GetEncoding(1252).GetString(seite.Contents.Elements.GetDictionary(i).Stream.UnfilteredValue));
            return dokument.Info.Title + "\n" + text;
        }

        [Fact]
        public void U30_form_is_written_as_PDF_with_the_figures_and_the_transfer_request()
        {
            string cs = SqlServerStandIn.ConnectionString("UVA_PDF");
            int nr;
            using (cConnection conn = new cConnection(cConnection.enProvider.SQLServer, cs))
            {
                conn.Open();
                new cCommand("DROP TABLE IF EXISTS [UVABeilagen]", conn).ExecuteNonQuery();
                cUVABeilagen neu = new cUVABeilagen(cs, cConnection.enProvider.SQLServer);
                neu.UpdateDatabaseObject(conn, null, 2001);
                neu.UpdateDatabaseObject(conn, null, 35);
                neu.UVAZRVon = new DateTime(2024, 3, 1);
                neu.UVAZRBis = new DateTime(2024, 3, 31);
                neu.AS31AntragUebertragung = true;
                neu.AS31Betrag = 75;
                neu.AS31UebertragenAufSteuernummer = "123456789";
                neu.AS31UebertragenAufFinanzamt = "FA Linz";
                neu.Mandant = 1;
                neu.SaveToDB(conn);
                nr = neu.Nr;
            }

            cUVAPDFAktion aktion = new cUVAPDFAktion(cs, cConnection.enProvider.SQLServer);
            using (cConnection conn = new cConnection(cConnection.enProvider.SQLServer, cs))
            {
                conn.Open();
                Assert.True(aktion.UVABeilagen.LoadFromDB(conn, new ListDictionary { { "Nr", nr } }));
            }
            aktion.Kennziffern = Kennziffern.Select(k => new cUVAKennziffer { Kennziffer = k }).ToList();
            aktion.Kennziffern.Find(k => k.Kennziffer == 22).Betrag = 1000;
            aktion.Kennziffern.Find(k => k.Kennziffer == 22).Steuer = 200;
            aktion.Kennziffern.Find(k => k.Kennziffer == 60).Betrag = 50;
            aktion.Mandant = new cMandant(cs, cConnection.enProvider.SQLServer) { Firmenname = "Muster GmbH", Strasse = "Hauptplatz", PLZ = "4020", Ort = "Linz", Steuernummer = "46 123/4567" };
            aktion.Finanzamt = new cFinanzamt(cs, cConnection.enProvider.SQLServer) { Finanzamt = "Finanzamt Österreich", Strasse = "Bahnhofplatz 7", Plz = "4020", Ort = "Linz" };
            aktion.UVAZRVon = new DateTime(2024, 3, 1);
            aktion.UVAZRBis = new DateTime(2024, 3, 31);

            string datei = aktion.UVAFormularErstellen_AT();

            string text = PdfText(datei);
            File.Delete(datei);
            Assert.StartsWith("U30", text);
            Assert.Contains("KZ000_txt: " + 1000d.ToString("n2"), text);
            Assert.Contains("KZ022UST_txt: " + 200d.ToString("n2"), text);
            Assert.Contains("KZ060_txt: " + 50d.ToString("n2"), text);
            Assert.Contains("KZ095_txt: " + 150d.ToString("n2"), text);
            Assert.Contains("UnternehmerAdresse_Zeile1: Muster GmbH", text);
            Assert.Contains("FinanzamtZeile1: Finanzamt Österreich", text);
            Assert.Contains("AS31Betrag: 75,00", text);
            Assert.Contains("AS31BezeichnungFAMT: FA Linz", text);
        }
    }
}
