using RALBETOAccountingExport.Schema;

namespace RALBETOAccountingExport.Export
{
    /// <summary>
    /// RZL booking import (CSV): account type 5/7, tax country and third-country flag as RZL
    /// expects them.
    /// </summary>
    public class ExportRZL : cExport
    {
        protected override string Kopfzeile(cPostingHeader kopf)
        {
            return "Konto;Gegenkonto;Belegdatum;Belegnummer;Betrag;USt;VSt;Steuersatz;Steuercode;Kontoart;Steuerland;Drittland;EG;OPNummer;Buchungstext";
        }

        protected override object[] Zeile(cPostingHeader k, cPostingLine z)
        {
            return new object[] { z.DebitAccount, z.CreditAccount, k.DocumentDate, k.DocumentNumber, z.PostingAmount, z.TaxAmount, z.InputTaxAmount, z.TaxRate, z.TaxCode,
                z.AccountType, z.TaxCountry, z.IsThirdCountryPosting, z.IsEGPosting, k.UnpaidItemNumber, z.PostingText };
        }
    }
}
