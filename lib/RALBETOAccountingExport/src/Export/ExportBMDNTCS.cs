using RALBETOAccountingExport.Schema;

namespace RALBETOAccountingExport.Export
{
    /// <summary>
    /// BMD NTCS booking import (CSV): the BMD columns with the document number range and the
    /// reverse-charge flag.
    /// </summary>
    public class ExportBMDNTCS : ExportBMD
    {
        protected override string Kopfzeile(cPostingHeader kopf)
        {
            return base.Kopfzeile(kopf) + ";belegkreis;reversecharge";
        }

        protected override object[] Zeile(cPostingHeader k, cPostingLine z)
        {
            object[] werte = base.Zeile(k, z);
            System.Array.Resize(ref werte, werte.Length + 2);
            werte[werte.Length - 2] = k.DocumentNumberRange;
            werte[werte.Length - 1] = k.ReverseCharge;
            return werte;
        }
    }
}
