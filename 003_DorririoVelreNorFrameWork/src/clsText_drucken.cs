/*
 * Builds up plain text in memory and prints it in a monospaced font on pages with fixed margins,
 * optionally through a maximized preview. Text is filled through Text, Zeile and LeerZeile and
 * cleared with Neu. Drucken copies it to stringToPrint, which the PrintPage handler consumes page
 * by page, and printing errors are reported through MsgBox.Fehler_anzeigen.
 */
using System;
using System.Drawing;
using System.Drawing.Printing;
using System.Windows.Forms;

namespace Dorririo.VelreNor.FrameWork
{
    public class clsText_drucken
    {
        private string _Text;
        private string stringToPrint;

        private Font _Schriftart;
        private PrintDocument _Doc = new PrintDocument();

        public clsText_drucken()
        {
            _Schriftart = new Font("Courier New", 8);
            _Doc.PrintPage += new PrintPageEventHandler(PrintPage);
            // Margins are in hundredths of an inch, so 30 leaves about 7.6 mm on each side.
            _Doc.DefaultPageSettings.Margins = new Margins(30, 30, 30, 30);
        }

        private void PrintPage(object sender, PrintPageEventArgs e)
        {
            int charactersOnPage = 0;
            int csLinesPerPage = 0;

            // Measuring and drawing use the same StringFormat and bounds, so charactersOnPage
            // matches what DrawString places on this page.
            e.Graphics.MeasureString(stringToPrint, _Schriftart, e.MarginBounds.Size, StringFormat.GenericTypographic, out charactersOnPage, out csLinesPerPage);

            e.Graphics.DrawString(stringToPrint, _Schriftart, Brushes.Black, e.MarginBounds, StringFormat.GenericTypographic);

            // The printed characters are cut off, and the handler is called again while any text
            // remains.
            stringToPrint = stringToPrint.Substring(charactersOnPage);
            e.HasMorePages = (stringToPrint.Length > 0);
        }

        public Font Schriftart
        {
            get { return _Schriftart; }
            set { _Schriftart = value; }
        }

        public void Neu()
        {
            _Text = "";
        }

        public string Text
        {
            get { return _Text; }
            set { _Text = value; }
        }

        public string Zeile
        {
            set
            {
                // A line break goes only between lines, so the first Zeile starts without one.
                if (!string.IsNullOrEmpty(_Text))
                    _Text += System.Environment.NewLine;

                _Text += value;
            }
        }

        public void LeerZeile()
        {
            _Text += System.Environment.NewLine;
        }

        public void Drucken(Boolean bVorschau = true)
        {
            try
            {
                stringToPrint = _Text;

                if (bVorschau)
                {
                    PrintPreviewDialog prv = new PrintPreviewDialog();
                    prv.Document = _Doc;
                    prv.PrintPreviewControl.Zoom = 1.5;
                    prv.WindowState = FormWindowState.Maximized;
                    prv.ShowDialog();
                }
                else
                {
                    _Doc.Print();
                }
            }
            catch (Exception ex)
            {
                MsgBox.Fehler_anzeigen("Fehler beim Drucken des Textes:", ex);
            }
        }

    }
}
