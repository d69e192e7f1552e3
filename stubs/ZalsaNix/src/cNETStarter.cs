// Stand-in for the ZalsaNix COM component (tax forms): starter of the E1/E6/K1 filing dialogs; shows the data handed over in a window.
using System;

namespace ZalsaNix
{
    public class cNETStarter
    {
        public bool AbweichendeWohnadresseE1 { get; set; }
        public string AnschriftK1 { get; set; }
        public string AppTitle { get; set; }
        public string BasisPDF { get; set; }
        public string BezeichnungGesellschaftK1 { get; set; }
        public string Datenpfad { get; set; }
        public string FamiliennameE1 { get; set; }
        public int FamilienstandE1 { get; set; }
        public string FinanzaemterDatei { get; set; }
        public string Finanzamtnummer { get; set; }
        public string Finanzonlinepfad { get; set; }
        public string GeburtsdatumE1 { get; set; }
        public string GeschiedenSeitE1 { get; set; }
        public int GeschlechtE1 { get; set; }
        public string HausnummerE1 { get; set; }
        public string HelpFile { get; set; }
        public string LandE1 { get; set; }
        public string MatchcodeMandant { get; set; }
        public string OrtE1 { get; set; }
        public string PLZE1 { get; set; }
        public string PartnerFamiliennameE1 { get; set; }
        public string PartnerGeburtsdatumE1 { get; set; }
        public string PartnerSozialversicherungsnummerE1 { get; set; }
        public string PartnerTitelE1 { get; set; }
        public string PartnerVornameE1 { get; set; }
        public string ProgrammPfad { get; set; }
        public string SitzGesellschaftK1 { get; set; }
        public string SozialversicherugsnummerE1 { get; set; }
        public string StaatK1 { get; set; }
        public string SteuerGUID { get; set; }
        public string SteuernummerE1 { get; set; }
        public string SteuernummerK1 { get; set; }
        public string SteuernummerUebermittler { get; set; }
        public string StiegeE1 { get; set; }
        public string StrasseE1 { get; set; }
        public string TelefonnummerE1 { get; set; }
        public string TelefonnummerK1 { get; set; }
        public string TitelE1 { get; set; }
        public string TuernummerE1 { get; set; }
        public string VornameE1 { get; set; }
        public clsTypeE1a cE1a { get; set; }
        public clsTypeE1b cE1b { get; set; }
        public clsTypeE1c cE1c { get; set; }
        public clsTypeE6a cE6a { get; set; }
        public clsTypeK1 cK1 { get; set; }

        public void SteuererklaerungE1Anzeigen(int jahr, Enum formular)
        {
            object daten = cE1a;
            if (formular.ToString() == "E1b")
                daten = cE1b;
            else if (formular.ToString() == "E1c")
                daten = cE1c;
            anzeigen("E1 " + formular + " " + jahr, daten);
        }

        public void SteuererklaerungE6Anzeigen(int jahr)
        {
            anzeigen("E6a " + jahr, cE6a);
        }

        public void SteuererklaerungK1Anzeigen(int jahr)
        {
            anzeigen("K1 " + jahr, cK1);
        }

        private void anzeigen(string titel, object daten)
        {
            var zeilen = cFormular.Zeilen(this);
            zeilen.AddRange(cFormular.Zeilen(daten));
            cFormular.Anzeigen(AppTitle + " - " + titel, zeilen);
        }
    }
}
