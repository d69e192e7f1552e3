using RALBETOAccountingExport.Schema;

namespace RALBETOAccountingExport.Export
{
    /// <summary>
    /// EUFIBU booking import (CSV) with the EU data of each line (UID, ZM, triangular trade,
    /// other services).
    /// </summary>
    public class ExportEUFIBU : cExport
    {
        protected override string Kopfzeile(cPostingHeader kopf)
        {
            return "Belegkreis;Belegnummer;Belegdatum;Sollkonto;Habenkonto;Betrag;Steuersatz;USt;VSt;Buchungsart;UID;ZM;Dreiecksgeschaeft;SoLei;OPNummer;Text";
        }

        protected override object[] Zeile(cPostingHeader k, cPostingLine z)
        {
            return new object[] { k.DocumentNumberRange, k.DocumentNumber, k.DocumentDate, z.DebitAccount, z.CreditAccount, z.PostingAmount, z.TaxRate, z.TaxAmount, z.InputTaxAmount,
                z.EUFIBUPostingType, z.VIT, z.ZM, z.TriangularTrade, z.MiscellaneousService, k.UnpaidItemNumber, z.PostingText };
        }
    }
}
