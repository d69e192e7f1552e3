// Does the payroll host's part: creates clsKommSt, adds the maker and two returns with their
// municipalities, and opens the window.
using System;
using Dorririo.VelreNor.PersonalVerrechnung.KommSt;

static class Program
{
    [STAThread]
    static void Main()
    {
        // PDFsharp finds no Windows fonts here; the stand-in serves this machine's fonts for printing.
        WindowsFonts.FontResolver.Registrieren();

        var kommSt = new clsKommSt { PaketNummer = 1 };
        var hersteller = new clsHersteller { Name = "Lohnbüro Muster", Zusatz = "", Strasse = "Hauptplatz 1", Land = "A", PLZ = "4910", Ort = "Ried im Innkreis", Telefon = "07752 12345", FANr = "41", StNr = "1234567" };

        clsKommSt_Meldung jahr = kommSt.KommSt1_einfügen(2025);
        jahr.Mandant_Name = "Bäckerei Huber"; jahr.Mandant_Zusatz = ""; jahr.Mandant_Strasse = "Marktplatz 3"; jahr.Mandant_Land = "A"; jahr.Mandant_PLZ = "4910"; jahr.Mandant_Ort = "Ried im Innkreis";
        jahr.FinanzamtNummer = "41"; jahr.SteuerNummer = "2345678"; jahr.SatzNr = 1;
        clsKommSt_Meldung_Gemeinde g = jahr.Gemeinde_einfügen();
        g.GemeindeKennziffer = "41221"; g.Gemeinde = "Ried im Innkreis"; g.Straße = "Hauptplatz 1"; g.PLZ = "4910"; g.Ort = "Ried im Innkreis"; g.Bemessungsgrundlage = 120000m; g.Steuer = 3600m;
        g = jahr.Gemeinde_einfügen();
        g.GemeindeKennziffer = "41401"; g.Gemeinde = "Schärding"; g.Straße = "Stadtplatz 1"; g.PLZ = "4780"; g.Ort = "Schärding"; g.Bemessungsgrundlage = 45000m; g.Steuer = 1350m;

        clsKommSt_Meldung schliessung = kommSt.KommSt2_einfügen(2025, 6);
        schliessung.Mandant_Name = "Café Berger"; schliessung.Mandant_Zusatz = ""; schliessung.Mandant_Strasse = "Kirchengasse 2"; schliessung.Mandant_Land = "A"; schliessung.Mandant_PLZ = "4910"; schliessung.Mandant_Ort = "Ried im Innkreis";
        schliessung.FinanzamtNummer = "41"; schliessung.SteuerNummer = "3456789"; schliessung.SatzNr = 2;
        g = schliessung.Gemeinde_einfügen();
        g.GemeindeKennziffer = "41221"; g.Gemeinde = "Ried im Innkreis"; g.Straße = "Hauptplatz 1"; g.PLZ = "4910"; g.Ort = "Ried im Innkreis"; g.Bemessungsgrundlage = 30000m; g.Steuer = 900m;

        kommSt.Anzeigen(hersteller);
    }
}
