using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using PribeRel.ImportExport;
using RalvaFen;
using Xunit;

namespace Tests.PribeRelExport
{
    /// <summary>
    /// cBuchenFremdbuchhaltungAktion: bookings of the SQL Server stand-in written to the export files
    /// of other bookkeeping programs (RALBETOAccountingExport).
    /// </summary>
    public class FremdbuchhaltungExportTests
    {
        private static readonly DateTime Belegdatum = new DateTime(2024, 3, 15);

        // One revenue booking: debtor 20000 to revenue account 4000, 120.00 with 20.00 output tax
        private static string Datenbank(string name)
        {
            string cs = SqlServerStandIn.ConnectionString(name);
            using (cConnection conn = new cConnection(cConnection.enProvider.SQLServer, cs))
            {
                conn.Open();
                foreach (string sql in new[] {
                    "DROP TABLE IF EXISTS [Buchungen]", "DROP TABLE IF EXISTS [Konten]", "DROP TABLE IF EXISTS [Konten_Zusatzfelder]",
                    "CREATE TABLE [Konten_Zusatzfelder] ([KontoNr] int, [MOSS_Land] nvarchar(2))",
                    "CREATE TABLE [Konten] ([Nr] int PRIMARY KEY, [Kontonummer] nvarchar(20), [Bezeichnung] nvarchar(255), [Sachkontoart] int, [Umsatzsteuerkennzahl] int, [Eigenverbrauch] Bit, [Nicht_abziehbar_ReverseCharge] Bit, [Mandant] int)",
                    "CREATE TABLE [Buchungen] ([Nr] int, [SplitNr] int, [Belegdatum] DateTime, [Zeilentyp] int, [Belegkreis] nvarchar(10), [Belegnummer] nvarchar(20), [OPNummer] nvarchar(20), [Gebucht] Bit, [Sollkonto] int, [Habenkonto] int, [Sollkonto_Sachkontoart] int, [Habenkonto_Sachkontoart] int, [ZZ_gesetzt] Bit, [Skonto1] float, [Tage1] int, [Skonto2] float, [Tage2] int, [TageNetto] int, [Zahlungszielnr] int, [Habenbuchung] Bit, [Habenbetrag] float, [Sollbetrag] float, [Vorsteuer] float, [Umsatzsteuer] float, [UID] nvarchar(20), [auf_ZM_beruecksichtigen] Bit, [Dreiecksgeschaeft] Bit, [SoLei] Bit, [Umsatzsteuersatz] float, [Buchungstext] nvarchar(255), [SollUSt_Typ] int, [HabenUSt_Typ] int, [SollVSt_verbuchen_auf_Konto] int, [HabenVSt_Verbuchen_auf_Konto] int, [SollUSt_verbuchen_auf_Konto] int, [HabenUSt_verbuchen_auf_Konto] int)",
                    "INSERT INTO Konten VALUES (1, '20000', 'Kunde Eins', 11, 0, 0, 0, 1)",
                    "INSERT INTO Konten VALUES (2, '4000', 'Erloese 20%', 3, 0, 0, 0, 1)",
                    "INSERT INTO Buchungen VALUES (7, 1, '2024-03-15', 0, 'AR', '17', '17', 0, 1, 2, 11, 3, 1, 2, 14, 0, 0, 30, 0, 0, 120, 120, 0, 20, '', 0, 0, 0, 20, 'Rechnung 17; Maerz', 0, 0, 0, 0, 0, 0)" })
                {
                    new cCommand(sql, conn).ExecuteNonQuery();
                }
            }
            return cs;
        }

        private static cBuchenFremdbuchhaltungAktion Aktion(string cs)
        {
            return new cBuchenFremdbuchhaltungAktion
            {
                Provider = cConnection.enProvider.SQLServer,
                Connectionstring = cs,
                WJVon = new DateTime(2024, 1, 1),
                WJBis = new DateTime(2024, 12, 31),
                Mandant = 1,
                MandantOesterreich = true,
                DATEVBeraternummer = "1001",
                DATEVMandantennummer = "42",
            };
        }

        [Theory]
        [InlineData(cBuchenFremdbuchhaltungAktion.enFremdbuchhaltung.BMD, "satzart;konto;gkonto", "0;20000;4000;17;15.03.2024;AR;1;20,00;")]
        [InlineData(cBuchenFremdbuchhaltungAktion.enFremdbuchhaltung.BMDNTCS, "satzart;konto;gkonto", "0;20000;4000;17;15.03.2024;AR;1;20,00;")]
        [InlineData(cBuchenFremdbuchhaltungAktion.enFremdbuchhaltung.RZL, "Konto;Gegenkonto", "20000;4000;15.03.2024;17;120,00;20,00;0,00;20,00;;5;1;0;0;17;")]
        [InlineData(cBuchenFremdbuchhaltungAktion.enFremdbuchhaltung.DATEV, "EXTF;Buchungsstapel;1001;42;20240101;4;", "120,00;S;EUR;20000;4000;;1503;17;17;")]
        [InlineData(cBuchenFremdbuchhaltungAktion.enFremdbuchhaltung.EUFIBU, "Belegkreis;Belegnummer", "AR;17;15.03.2024;20000;4000;120,00;20,00;20,00;0,00;")]
        [InlineData(cBuchenFremdbuchhaltungAktion.enFremdbuchhaltung.Igel, "Datum;Belegkreis", "15.03.2024;AR;17;20000;4000;120,00;20,00;20,00;0,00;")]
        public void Booking_is_written_to_the_export_file_and_marked_as_exported(cBuchenFremdbuchhaltungAktion.enFremdbuchhaltung format, string kopf, string zeile)
        {
            string cs = Datenbank("Export_" + format);
            string datei = Path.Combine(Path.GetTempPath(), "export_" + Guid.NewGuid().ToString("N") + ".csv");
            cBuchenFremdbuchhaltungAktion aktion = Aktion(cs);

            string protokoll = aktion.BuchenAsync(datei, new List<cFremdbuchhaltungBuchungauswahl> { new cFremdbuchhaltungBuchungauswahl(7, Belegdatum) }, format, new Progress<string>()).Result;

            Assert.False(aktion.FehlerAufgetreten, protokoll);
            string[] zeilen = File.ReadAllLines(datei, Encoding.GetEncoding(1252));
            File.Delete(datei);
            Assert.StartsWith(kopf, zeilen[0]);
            Assert.StartsWith(zeile, zeilen[zeilen.Length - 1]);
            Assert.Contains("Rechnung 17, Maerz", zeilen[zeilen.Length - 1]);
            using (cConnection conn = new cConnection(cConnection.enProvider.SQLServer, cs))
            {
                conn.Open();
                Assert.Equal(1L, Convert.ToInt64(new cCommand("SELECT COUNT(*) FROM Buchungen WHERE Gebucht=1", conn).ExecuteScalar()));
            }
        }

        [Fact]
        public void Booking_already_exported_is_not_written_again()
        {
            string cs = Datenbank("Export_zweimal");
            string datei = Path.Combine(Path.GetTempPath(), "export_" + Guid.NewGuid().ToString("N") + ".csv");
            var auswahl = new List<cFremdbuchhaltungBuchungauswahl> { new cFremdbuchhaltungBuchungauswahl(7, Belegdatum) };
            Aktion(cs).BuchenAsync(datei, auswahl, cBuchenFremdbuchhaltungAktion.enFremdbuchhaltung.BMD, new Progress<string>()).Wait();
            File.Delete(datei);

            cBuchenFremdbuchhaltungAktion zweiter = Aktion(cs);
            string protokoll = zweiter.BuchenAsync(datei, auswahl, cBuchenFremdbuchhaltungAktion.enFremdbuchhaltung.BMD, new Progress<string>()).Result;

            Assert.True(zweiter.FehlerAufgetreten);
            Assert.Contains("AR17 ist bereits als Exportiert gekennzeichnet", protokoll);
            Assert.False(File.Exists(datei));
        }
    }
}
