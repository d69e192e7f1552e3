// Stand-in for the ZalsaNix COM component (tax forms): starter of the U1 (annual VAT return) filing dialog; shows the data handed over in a window.
using System;

namespace ZalsaNix
{
    public class cNETStarterU1
    {
        private readonly System.Collections.Generic.List<string> m_Kennziffern = new System.Collections.Generic.List<string>();

        public string AppTitle { get; set; }
        public string BasisPDF { get; set; }
        public string BezeichnungUnternehmen { get; set; }
        public string Datenpfad { get; set; }
        public bool FAGrossbetriebe { get; set; }
        public bool FAOesterreich { get; set; }
        public string FinanzaemterDatei { get; set; }
        public string Finanzamt1 { get; set; }
        public string Finanzamt2 { get; set; }
        public string Finanzamt3 { get; set; }
        public string Finanzonlinepfad { get; set; }
        public string HelpFile { get; set; }
        public string MatchcodeMandant { get; set; }
        public string PLZOrt { get; set; }
        public string SteuerGUID { get; set; }
        public string SteuerlicheVertretung1 { get; set; }
        public string SteuerlicheVertretung2 { get; set; }
        public string SteuerlicheVertretung3 { get; set; }
        public string Steuernummer { get; set; }
        public string SteuernummerUebermittler { get; set; }
        public string Strasse { get; set; }
        public string Telefon { get; set; }

        public void AddKZ(int kennziffer, double betrag, double steuer, bool minuswert)
        {
            m_Kennziffern.Add(string.Format("KZ {0:000}: {1:N2} / {2:N2}{3}", kennziffer, betrag, steuer, minuswert ? " (-)" : ""));
        }

        public void U1Anzeigen(DateTime von, DateTime bis, int jahr)
        {
            var zeilen = cFormular.Zeilen(this);
            zeilen.AddRange(m_Kennziffern);
            cFormular.Anzeigen(AppTitle + " - U1 " + jahr + " (" + von.ToShortDateString() + " - " + bis.ToShortDateString() + ")", zeilen);
        }
    }
}
