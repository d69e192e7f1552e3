/*
 * Holds one year of an asset's depreciation schedule. The booking proposals pick the row whose
 * Jahr matches the fiscal year start and whose Erinnerungswert is false, and use its
 * Abschreibung_lfd_Jahr as the annual amount.
 */
using System;

namespace PribeRel.AFA
{
    public sealed class cAFA_Detail
    {
        public int Jahr { get; set; }

        public string JahrDarstellung { get; set; }

        public double Kumulierte_Abschreibung { get; set; }

        public double ZuAbgang_Abschreibung { get; set; }

        public double Anschaffungskosten { get; set; }

        public double Zugang { get; set; }

        public double Buchwert_3112 { get; set; }

        public double Buchwert_0101 { get; set; }

        public double Abschreibung_lfd_Jahr { get; set; }

        public string AFATyp { get; set; }

        /// <summary>
        /// Rows with true here are never turned into booking proposals.
        /// </summary>
        public bool Erinnerungswert { get; set; }

        public double ZuAbgang { get; set; }

        public double Satz { get; set; }

        public DateTime Von { get; set; }

        public DateTime Bis { get; set; }

        public double TeilabgangBW { get; set; }
    }
}
