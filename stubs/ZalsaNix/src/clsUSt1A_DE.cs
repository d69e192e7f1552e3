// Stand-in for the ZalsaNix COM component (tax forms): the German VAT return form USt 1 A, written as a PDF.
using System;

namespace ZalsaNix
{
    public class clsUSt1A_DE : cPdfFormular
    {
        public clsUSt1A_DE() : base("USt 1 A Umsatzsteuer-Voranmeldung")
        {
        }

        public int AbgabeJahr { get; set; }
        public short AbgabeMonat { get; set; }
        public short AbgabeQuartal { get; set; }
        public bool Berichtigte_Anmeldung { get; set; }
        public DateTime Datum_UST { get; set; }
        public string Finanzamt_Name { get; set; }
        public string Finanzamt_Ort { get; set; }
        public string Finanzamt_PLZ { get; set; }
        public string Finanzamt_Strasse { get; set; }
        public int Finanzamtsnummer { get; set; }
        public double GesamtSumme1 { get; set; }
        public double KZ_21 { get; set; }
        public bool KZ_23 { get; set; }
        public bool KZ_26 { get; set; }
        public bool KZ_29 { get; set; }
        public double KZ_35 { get; set; }
        public double KZ_41 { get; set; }
        public double KZ_42 { get; set; }
        public double KZ_43 { get; set; }
        public double KZ_44 { get; set; }
        public double KZ_45 { get; set; }
        public double KZ_46 { get; set; }
        public double KZ_48 { get; set; }
        public double KZ_49 { get; set; }
        public double KZ_60 { get; set; }
        public double KZ_73 { get; set; }
        public double KZ_76 { get; set; }
        public double KZ_77 { get; set; }
        public double KZ_81 { get; set; }
        public double KZ_84 { get; set; }
        public double KZ_86 { get; set; }
        public double KZ_87 { get; set; }
        public double KZ_89 { get; set; }
        public double KZ_90 { get; set; }
        public double KZ_91 { get; set; }
        public double KZ_93 { get; set; }
        public double KZ_94 { get; set; }
        public double KZ_95 { get; set; }
        public double Steuer_36 { get; set; }
        public double Steuer_39 { get; set; }
        public double Steuer_47 { get; set; }
        public double Steuer_59 { get; set; }
        public double Steuer_61 { get; set; }
        public double Steuer_62 { get; set; }
        public double Steuer_63 { get; set; }
        public double Steuer_64 { get; set; }
        public double Steuer_65 { get; set; }
        public double Steuer_66 { get; set; }
        public double Steuer_67 { get; set; }
        public double Steuer_69 { get; set; }
        public double Steuer_74 { get; set; }
        public double Steuer_80 { get; set; }
        public double Steuer_81 { get; set; }
        public double Steuer_83 { get; set; }
        public double Steuer_85 { get; set; }
        public double Steuer_86 { get; set; }
        public double Steuer_89 { get; set; }
        public double Steuer_93 { get; set; }
        public double Steuer_96 { get; set; }
        public double Steuer_98 { get; set; }
        public bool Steuerliche_Vertretung_Datenlieferant { get; set; }
        public string Steuerliche_Vertretung_Ort { get; set; }
        public string Steuerliche_Vertretung_PLZ { get; set; }
        public string Steuerliche_Vertretung_StrasseNr { get; set; }
        public string Steuerliche_Vertretung_Vor_Zuname { get; set; }
        public string Steuerliche_Vertretung_Zusatz { get; set; }
        public string Steuernummer { get; set; }
        public string Unternehmer_Name { get; set; }
        public string Unternehmer_Ort { get; set; }
        public string Unternehmer_PLZ { get; set; }
        public string Unternehmer_Strasse { get; set; }
        public string Unternehmer_Telefon { get; set; }
    }
}
