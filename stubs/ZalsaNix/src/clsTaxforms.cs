// Stand-in for the ZalsaNix COM component (tax forms): PDF preview of the income-tax forms, written from the data carrier handed over.
using System;

namespace ZalsaNix
{
    public class clsTaxforms
    {
        private object m_Daten;

        public bool KleinunternehmenE1 { get; set; }

        public void set_UebergabeE1aClass(ref clsTypeE1a daten)
        {
            m_Daten = daten;
        }

        public void set_UebergabeE1bClass(ref clsTypeE1b daten)
        {
            m_Daten = daten;
        }

        public void set_UebergabeE1cClass(ref clsTypeE1c daten)
        {
            m_Daten = daten;
        }

        public void set_UebergabeE6aClass(ref clsTypeE6a daten)
        {
            m_Daten = daten;
        }

        public void set_UebergabeK1Class(ref clsTypeK1 daten)
        {
            m_Daten = daten;
        }

        public void set_UebergabeWA1Class(ref clsTypeWA1 daten)
        {
            m_Daten = daten;
        }

        public bool PDF_VorschauE1a(int jahr, string formularverzeichnis, string pdfDatei)
        {
            return vorschau("E1a " + jahr + (KleinunternehmenE1 ? " Kleinunternehmen" : ""), pdfDatei);
        }

        public bool PDF_VorschauE1b(int jahr, string formularverzeichnis, string pdfDatei)
        {
            return vorschau("E1b " + jahr + (KleinunternehmenE1 ? " Kleinunternehmen" : ""), pdfDatei);
        }

        public bool PDF_VorschauE1c(int jahr, string formularverzeichnis, string pdfDatei)
        {
            return vorschau("E1c " + jahr + (KleinunternehmenE1 ? " Kleinunternehmen" : ""), pdfDatei);
        }

        public bool PDF_VorschauE6(int jahr, string formularverzeichnis, string pdfDatei)
        {
            return vorschau("E6a " + jahr, pdfDatei);
        }

        public bool PDF_VorschauK1(int jahr, string formularverzeichnis, string pdfDatei)
        {
            return vorschau("K1 " + jahr, pdfDatei);
        }

        public bool PDF_VorschauWA1(int jahr, string formularverzeichnis, string pdfDatei)
        {
            return vorschau("WA1 " + jahr, pdfDatei);
        }

        private bool vorschau(string titel, string pdfDatei)
        {
            try
            {
                cFormular.PdfSchreiben(pdfDatei, titel, cFormular.Zeilen(m_Daten));
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }
    }
}
