using RALBETOAccountingExport.Schema;

namespace RALBETOAccountingExport.Export
{
    /// <summary>
    /// DATEV booking batch (CSV): a first line with consultant, client, fiscal year, account
    /// length and period, the column names, then one row per posting line.
    /// </summary>
    public class ExportDATEVCSV : cExport
    {
        protected override string Kopfzeile(cPostingHeader k)
        {
            return "EXTF;Buchungsstapel;" + k.ConsultantNumber + ";" + k.ClientNumber + ";" + k.FiscalYearBegin.ToString("yyyyMMdd") + ";" + k.SakoAccountLength + ";"
                + k.MinDate.ToString("yyyyMMdd") + ";" + k.MaxDate.ToString("yyyyMMdd") + System.Environment.NewLine
                + "Umsatz;Soll/Haben-Kennzeichen;WKZ Umsatz;Konto;Gegenkonto;BU-Schluessel;Belegdatum;Belegfeld 1;Belegfeld 2;Buchungstext;EU-Land u. UStID;EU-Steuersatz;Buchungstyp";
        }

        protected override object[] Zeile(cPostingHeader k, cPostingLine z)
        {
            return new object[] { System.Math.Abs(z.PostingAmount), z.IsCreditNote ? "H" : "S", "EUR", z.DebitAccount, z.CreditAccount, z.TaxCode, k.DocumentDate.ToString("ddMM"),
                k.DocumentNumber, k.UnpaidItemNumber, z.PostingText, z.VIT, z.IsEGPosting ? (object)z.TaxRate : null, z.EUFIBUPostingType };
        }
    }
}
