/*
 * Gives COM clients a PDF display call that passes file, preview and print-dialog flags on to
 * clsPDF.PDF_anzeigen with a fixed fourth argument true.
 */
namespace Dorririo.VelreNor.FrameWork.PDF
{
    //PDF-Funktioen für VB6
    [System.Runtime.InteropServices.ComVisible(true), System.Runtime.InteropServices.ClassInterface(System.Runtime.InteropServices.ClassInterfaceType.AutoDual)]
    public class clsPDF_VB6
    {

        public void PDF_anzeigen(string PDFDatei, bool bMitVorschau = true, bool bPrintDialog = false)
        {
            clsPDF.PDF_anzeigen(PDFDatei, bMitVorschau, bPrintDialog, true);
        }
    }
}
