using RALBETOAccountingExport.Schema;

namespace RALBETOAccountingExport.Export
{
    /// <summary>
    /// Igel booking import (CSV).
    /// </summary>
    public class ExportIGEL : cExport
    {
        protected override string Kopfzeile(cPostingHeader kopf)
        {
            return "Datum;Belegkreis;Beleg;Soll;Haben;Betrag;Steuersatz;USt;VSt;Text;OP;OPArt";
        }

        protected override object[] Zeile(cPostingHeader k, cPostingLine z)
        {
            return new object[] { k.DocumentDate, k.DocumentNumberRange, k.DocumentNumber, z.DebitAccount, z.CreditAccount, z.PostingAmount, z.TaxRate, z.TaxAmount, z.InputTaxAmount,
                z.PostingText, k.UnpaidItemNumber, z.UnpaidItemType };
        }
    }
}
