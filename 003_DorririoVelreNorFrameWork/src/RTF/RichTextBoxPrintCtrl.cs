using System;
using System.Drawing;
using System.Drawing.Printing;
using System.Windows.Forms;

namespace Dorririo.VelreNor.FrameWork.RTF
{
    /// <summary>
    /// A RichTextBox that prints a range of its characters onto a page, within the page's margins,
    /// in the control's font.
    /// </summary>
    public class RichTextBoxPrintCtrl : RichTextBox
    {
        /// <summary>
        /// Prints the characters from charFrom up to charTo, as many as fit on the page, and returns the
        /// position of the first character that did not fit (charTo when all fitted).
        /// </summary>
        public int Print(int charFrom, int charTo, PrintPageEventArgs e)
        {
            string text = this.Text.Substring(charFrom, Math.Max(0, charTo - charFrom));
            RectangleF fläche = e.MarginBounds;
            int zeichen, zeilen;
            using (StringFormat format = new StringFormat(StringFormatFlags.LineLimit))
            {
                e.Graphics.MeasureString(text, this.Font, fläche.Size, format, out zeichen, out zeilen);
                e.Graphics.DrawString(text.Substring(0, zeichen), this.Font, Brushes.Black, fläche, format);
            }
            return charFrom + zeichen;
        }
    }
}
