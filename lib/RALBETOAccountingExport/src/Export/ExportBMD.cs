using RALBETOAccountingExport.Schema;

namespace RALBETOAccountingExport.Export
{
    /// <summary>
    /// BMD booking import (CSV): buchsymbol AR/ER/SO from the posting type, buchcode 1 debit or
    /// 2 for a credit note, tax code from the caller.
    /// </summary>
    public class ExportBMD : cExport
    {
        protected override string Kopfzeile(cPostingHeader kopf)
        {
            return "satzart;konto;gkonto;belegnr;belegdat;buchsymbol;buchcode;prozent;steuercode;betrag;steuer;vst;text;opnummer;extbelegnr;zziel;skontopz;skontotage;skontopz2;skontotage2";
        }

        protected override object[] Zeile(cPostingHeader k, cPostingLine z)
        {
            return new object[] { 0, z.DebitAccount, z.CreditAccount, k.DocumentNumber, k.DocumentDate, Buchsymbol(z.PostingType), z.IsCreditNote ? 2 : 1, z.TaxRate, z.TaxCode,
                z.PostingAmount, z.TaxAmount, z.InputTaxAmount, z.PostingText, k.UnpaidItemNumber, k.ForeignDocumentNumber,
                k.NetPaymentPeriod, k.DiscountInPercent1, k.DiscountPaymentPeriod1, k.DiscountInPercent2, k.DiscountPaymentPeriod2 };
        }

        protected static string Buchsymbol(PostType typ)
        {
            return typ == PostType.Revenue ? "AR" : typ == PostType.Purchase ? "ER" : "SO";
        }
    }
}
