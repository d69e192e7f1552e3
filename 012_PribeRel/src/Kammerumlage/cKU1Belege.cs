/*
 * Plain data classes for chamber levy entries, with no calculation inside them: each cKU1Detail
 * carries its period, its amounts and a list of cKU1VstAnlageBuchung rows for input tax on fixed
 * assets.
 */
using System;
using System.Collections.Generic;

namespace PribeRel.Kammerumlage
{
    public sealed class cKU1Detail
    {
        public bool Verbuchen { get; set; }
        public DateTime Belegdatum { get; set; }
        public string Belegnummer { get; set; }
        public string Buchungstext { get; set; }
        public int Monat { get; set; }
        public int Jahr { get; set; }
        public int Quartal { get; set; }
        public double Umsatz { get; set; }
        public double Vorsteuer { get; set; }
        public double Umlage { get; set; }
        public double VorsteuerAnlagevermoegen { get; set; }
        public double Eigenverbrauch { get; set; }
        public double ZuEntrichten { get; set; }
        public double BereitsGebucht { get; set; }
        public List<cKU1VstAnlageBuchung> VStAnlagebuchungen { get; set; }

        /// <summary>
        /// The constructor creates an empty list so callers can add asset postings without a null
        /// check, though the public setter still allows replacing it, even with null.
        /// </summary>
        public cKU1Detail()
        {
            VStAnlagebuchungen = new List<cKU1VstAnlageBuchung>();
        }
    }

    public sealed class cKU1VstAnlageBuchung
    {
        public DateTime Belegdatum { get; set; }
        public string Belegnummer { get; set; }
        public string Anlagekonto { get; set; }
        public double Nettobetrag { get; set; }
        public double Vorsteuer { get; set; }
    }
}
