// Stand-in for the output side of the ZalsaNix COM component (Austrian/German tax forms): instead of
// filling the official PDF templates it writes a plain PDF, or opens a window, that lists the
// form's fields with the values the caller set.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Windows.Forms;
using PdfSharp.Drawing;
using PdfSharp.Pdf;

namespace ZalsaNix
{
    internal static class cFormular
    {
        private static readonly CultureInfo Kultur = new CultureInfo("de-AT");
        // Settings of the component itself, not fields of the form
        private static readonly string[] KeineFelder = { "UnlockKey", "Verzeichnis_Basis_Pdf", "Verzeichnis_Erstelltes_PDf", "Datei_Erstelltes_PDF" };

        /// <summary>One line "Feld: Wert" per public field property of the data object (carriers it holds are listed on their own).</summary>
        public static List<string> Zeilen(object daten)
        {
            return daten.GetType().GetProperties()
                .Where(p => p.GetIndexParameters().Length == 0 && !KeineFelder.Contains(p.Name) && (p.PropertyType.IsValueType || p.PropertyType == typeof(string)))
                .Select(p => p.Name + ": " + Text(p.GetValue(daten, null)))
                .ToList();
        }

        private static string Text(object wert)
        {
            if (wert is bool)
                return (bool)wert ? "X" : "";
            if (wert is double)
                return ((double)wert).ToString("N2", Kultur);
            if (wert is DateTime)
                return ((DateTime)wert).ToString("d", Kultur);
            return Convert.ToString(wert, Kultur);
        }

        /// <summary>Writes the form as a PDF: its title, then one line per field.</summary>
        public static void PdfSchreiben(string datei, string titel, IEnumerable<string> zeilen)
        {
            WindowsFonts.FontResolver.Registrieren();
            // WinAnsi keeps the text readable in the page content (no glyph ids)
            XPdfFontOptions ansi = new XPdfFontOptions(PdfFontEncoding.WinAnsi);
            XFont schrift = new XFont("Arial", 9, XFontStyleEx.Regular, ansi);
            XFont titelSchrift = new XFont("Arial", 13, XFontStyleEx.Bold, ansi);
            PdfDocument dokument = new PdfDocument();
            dokument.Info.Title = titel;
            PdfPage seite = null;
            XGraphics gfx = null;
            double y = 0;
            foreach (string zeile in zeilen)
            {
                if (gfx == null || y > seite.Height.Point - 40)
                {
                    seite = dokument.AddPage();
                    gfx = XGraphics.FromPdfPage(seite);
                    gfx.DrawString(titel, titelSchrift, XBrushes.Black, 40, 50);
                    y = 75;
                }
                gfx.DrawString(zeile, schrift, XBrushes.Black, 40, y);
                y += 12;
            }
            dokument.Save(datei);
        }

        /// <summary>Shows the form's fields in a window, as the component's filing dialog does.</summary>
        public static void Anzeigen(string titel, IEnumerable<string> zeilen)
        {
            using (Form fenster = new Form { Text = titel, Width = 600, Height = 700 })
            {
                fenster.Controls.Add(new TextBox { Multiline = true, ReadOnly = true, ScrollBars = ScrollBars.Both, Dock = DockStyle.Fill, Lines = zeilen.ToArray() });
                fenster.ShowDialog();
            }
        }
    }

    /// <summary>
    /// Common part of the PDF form classes clsU30_AT and clsUSt1A_DE.
    /// </summary>
    public abstract class cPdfFormular
    {
        private readonly string m_Titel;

        protected cPdfFormular(string titel)
        {
            m_Titel = titel;
        }

        public string UnlockKey { get; set; }
        public string Verzeichnis_Basis_Pdf { get; set; }
        public string Verzeichnis_Erstelltes_PDf { get; set; }
        public string Datei_Erstelltes_PDF { get; set; }

        /// <summary>
        /// Writes the form to Verzeichnis_Erstelltes_PDf\Datei_Erstelltes_PDF and returns its path
        /// in Pfad_CreatedPDF; 0 means success.
        /// </summary>
        public int Create_Pdf(ref string Pfad_CreatedPDF, bool Fehlerausgabe = false, int Ahwnd = 0)
        {
            try
            {
                string datei = System.IO.Path.Combine(Verzeichnis_Erstelltes_PDf, Datei_Erstelltes_PDF);
                cFormular.PdfSchreiben(datei, m_Titel, cFormular.Zeilen(this));
                Pfad_CreatedPDF = datei;
                return 0;
            }
            catch (Exception ex)
            {
                if (Fehlerausgabe)
                    MessageBox.Show(ex.Message, m_Titel);
                return 1;
            }
        }
    }
}
