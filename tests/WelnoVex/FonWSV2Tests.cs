using System;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Threading;
using WelnoVex;
using Xunit;

namespace Tests.WelnoVex
{
    [Collection("FinanzOnline")]
    public class FonWSV2Tests
    {
        private readonly FinanzOnlineServer server;

        public FonWSV2Tests(FinanzOnlineServer server)
        {
            this.server = server;
        }

        private static cFonWSV2 Angemeldet()
        {
            var ws = new cFonWSV2();
            string id, msg;
            Assert.Equal(cFonWSV2.enSessionLoginReturnCodes.ok, ws.LoginToSession(FinanzOnlineServer.Tid, FinanzOnlineServer.BenId, FinanzOnlineServer.Pin, false, out id, out msg));
            return ws;
        }

        [Fact]
        public void Login_and_logout()
        {
            var ws = new cFonWSV2();
            string id, msg;
            Assert.Equal(cFonWSV2.enSessionLoginReturnCodes.ok, ws.LoginToSession(FinanzOnlineServer.Tid, FinanzOnlineServer.BenId, FinanzOnlineServer.Pin, false, out id, out msg));
            Assert.False(string.IsNullOrEmpty(id));
            Assert.Equal(cFonWSV2.enSessionLoginReturnCodes.ok, ws.LogOutFromSession(out msg));
            // The session is gone on the server, so a second logout is answered as expired.
            Assert.Equal(cFonWSV2.enSessionLoginReturnCodes.session_expired, ws.LogOutFromSession(out msg));
        }

        [Fact]
        public void Wrong_pin_is_refused_and_leaves_no_session()
        {
            var ws = new cFonWSV2();
            string id, msg;
            Assert.Equal(cFonWSV2.enSessionLoginReturnCodes.logindata_invalid, ws.LoginToSession(FinanzOnlineServer.Tid, FinanzOnlineServer.BenId, "falsch", false, out id, out msg));
            Assert.Equal(cFonWSV2.enUploadReturnCodes.no_session, ws.UploadDataString(cFonWSV2.enUploadSubmissionType.KOMU, cFonWSV2.enUploadSubmissionProductionType.T, "<a/>", out msg));
            Assert.Equal(cFonWSV2.enSessionLoginReturnCodes.no_session, ws.LogOutFromSession(out msg));
        }

        [Fact]
        public void Upload_a_data_file_gives_a_protocol()
        {
            var ws = Angemeldet();
            string datei = Path.GetTempFileName();
            string paket = "P" + DateTime.Now.Ticks;
            File.WriteAllText(datei, "<ERKLAERUNGS_UEBERMITTLUNG><INFO_DATEN><PAKET_NR>" + paket + "</PAKET_NR><FASTNR>12-345/6789</FASTNR></INFO_DATEN><ERKLAERUNG/><ERKLAERUNG/></ERKLAERUNGS_UEBERMITTLUNG>");
            string msg;
            Assert.Equal(cFonWSV2.enUploadReturnCodes.ok, ws.UploadDataFile(cFonWSV2.enUploadSubmissionType.KOMU, cFonWSV2.enUploadSubmissionProductionType.T, datei, out msg));

            string ziel = Path.Combine(Path.GetTempPath(), "prot-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(ziel);
            cFonWSV2.enDataboxReturnCodes rc;
            cDataboxProtocollEntry[] prot = ws.RetrieveDataboxProtocolls(false, DateTime.Now, DateTime.Now, ziel, out msg, out rc);
            Assert.Equal(cFonWSV2.enDataboxReturnCodes.ok, rc);
            cDataboxProtocollEntry p = prot.Single(x => x.PaketNr == paket);
            Assert.Equal("123456789", p.Steuernummer);
            Assert.Equal(2, p.AnzahlErklaerungen);
            Assert.True(File.Exists(p.xmlProtokolldatei));
        }

        [Fact]
        public void Upload_errors_unreadable_file_and_parser_error()
        {
            var ws = Angemeldet();
            string msg;
            Assert.Equal(cFonWSV2.enUploadReturnCodes.error_reading_file, ws.UploadDataFile(cFonWSV2.enUploadSubmissionType.KOMU, cFonWSV2.enUploadSubmissionProductionType.T, "/nicht/da.xml", out msg));
            Assert.Equal(cFonWSV2.enUploadReturnCodes.parser_error, ws.UploadDataString(cFonWSV2.enUploadSubmissionType.KOMU, cFonWSV2.enUploadSubmissionProductionType.T, "<kaputt>", out msg));
        }

        [Fact]
        public void Databox_list_and_fetch_entry_as_file_base64_and_string()
        {
            string applkey = server.EintragAblegen("M", "MITT", "Mitteilung.xml", "<MITTEILUNG>Zahlung &amp; Frist</MITTEILUNG>");
            var ws = Angemeldet();
            string msg;
            cFonWSV2.enDataboxReturnCodes rc;
            cDataboxListEntry[] liste = ws.RetrieveDataboxContent(false, DateTime.Now, DateTime.Now, out msg, out rc);
            Assert.Equal(cFonWSV2.enDataboxReturnCodes.ok, rc);
            cDataboxListEntry e = liste.Single(x => x.applkey == applkey);
            Assert.Equal("MITT", e.anbringen);
            Assert.Equal("Mitteilung.xml", e.filebez);

            string datei = Path.GetTempFileName();
            Assert.Equal(cFonWSV2.enDataboxReturnCodes.ok, ws.RetrieveDataboxDetailAsFile(applkey, datei, out msg));
            Assert.Equal("<MITTEILUNG>Zahlung &amp; Frist</MITTEILUNG>", File.ReadAllText(datei));

            byte[] bytes = ws.RetrieveDataboxDetailAsBase64(applkey, out msg, out rc);
            Assert.Equal(File.ReadAllBytes(datei), bytes);

            Assert.Equal("<MITTEILUNG>Zahlung & Frist</MITTEILUNG>", ws.RetrieveDataboxDetailAsString(applkey, out msg, out rc));

            // An unknown key is answered with an error and writes nothing.
            Assert.NotEqual(cFonWSV2.enDataboxReturnCodes.ok, ws.RetrieveDataboxDetailAsFile("gibtsnicht", datei + ".x", out msg));
            Assert.False(File.Exists(datei + ".x"));
        }

        [Fact]
        public void Databox_period_is_checked()
        {
            var ws = Angemeldet();
            string msg;
            cFonWSV2.enDataboxReturnCodes rc;
            Assert.NotNull(ws.RetrieveDataboxContent(true, DateTime.Now.AddDays(-3), DateTime.Now.AddDays(1), out msg, out rc));
            Assert.Equal(cFonWSV2.enDataboxReturnCodes.ok, rc);
            Assert.Null(ws.RetrieveDataboxContent(true, DateTime.Now.AddDays(-40), DateTime.Now, out msg, out rc));
            Assert.Equal(cFonWSV2.enDataboxReturnCodes.datePeriodInvalid31DaysInPast, rc);
        }

        [Fact]
        public void Notices_are_saved_with_their_type()
        {
            string applkey = server.EintragAblegen("B", "E1", "Bescheid_" + Guid.NewGuid().ToString("N") + ".pdf", "%PDF-1.4 Bescheid");
            var ws = Angemeldet();
            string ziel = Path.Combine(Path.GetTempPath(), "besch-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(ziel);
            string msg;
            cFonWSV2.enDataboxReturnCodes rc;
            cBescheid b = ws.RetrieveBescheide(false, DateTime.Now, DateTime.Now, ziel, out msg, out rc).Single(x => x.BescheidNr == applkey);
            Assert.Equal("Einkommensteuerbescheid", b.Bescheidtyp);
            Assert.Equal("%PDF-1.4 Bescheid", File.ReadAllText(b.Dateiname));
        }

        [Fact]
        public void Bumi_is_read_from_the_databox()
        {
            CultureInfo alt = Thread.CurrentThread.CurrentCulture;
            Thread.CurrentThread.CurrentCulture = new CultureInfo("de-AT");
            try
            {
                string nr = "B" + Guid.NewGuid().ToString("N").Substring(0, 8);
                server.EintragAblegen("M", "BUMI", "Buchungsmitteilung", "<DOKUMENT ART=\"BUMI\"><OB>123456789</OB><BUMINR>" + nr + "</BUMINR><ASALDO>100.50</ASALDO><ESALDO>-20.25</ESALDO>" +
                    "<LISTEBUCHUNGEN><BUCHUNGEN><TAG>15.11.2026</TAG><BUCHUNG><BTEXT>Umsatzsteuer</BTEXT><BBETR>-120.75</BBETR></BUCHUNG></BUCHUNGEN></LISTEBUCHUNGEN></DOKUMENT>");
                var ws = Angemeldet();
                string msg;
                cFonWSV2.enDataboxReturnCodes rc;
                cBUMI b = ws.RetrieveBUMI(false, DateTime.Now, DateTime.Now, out msg, out rc).Single(x => x != null && x.BumiNr == nr);
                Assert.Equal(100.50, b.Anfangsaldo);
                Assert.Equal(-20.25, b.Endsaldo);
                cBumiBuchungszeile z = b.GetBuchungszeilenInArray().Single();
                Assert.Equal(new DateTime(2026, 11, 15), z.Buchungsdatum);
                Assert.Equal(-120.75, z.Betrag);
            }
            finally
            {
                Thread.CurrentThread.CurrentCulture = alt;
            }
        }

        [Fact]
        public void Uid_check_known_and_unknown()
        {
            var ws = Angemeldet();
            cUIDCheckReturnValue r = ws.CheckUID("ATU99999999", "ATU12345678", 2);
            Assert.Equal(cFonWSV2.enUIDServiceReturnCodes.ok, r.returnCode);
            Assert.Equal("Muster Handels GmbH", r.companyName);
            Assert.Equal("1010 Wien", r.adressLine2);

            r = ws.CheckUID("ATU99999999", "DE000000000", 1);
            Assert.Equal(cFonWSV2.enUIDServiceReturnCodes.invalidPurchaserUID, r.returnCode);
            Assert.False(string.IsNullOrEmpty(r.errorMessage));
        }
    }
}
