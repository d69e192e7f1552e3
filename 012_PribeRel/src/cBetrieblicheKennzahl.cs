/*
 * Holds the business ratios of one Wirtschaftsjahr together with its date range, an info string,
 * the source database, extra inputs and a raw double array. It has no methods, so every value is
 * set and read from outside the class.
 */
using QuavoLix.Core;

using RalvaFen;

using System;
using System.ComponentModel;

namespace PribeRel
{
    /// <summary>
    /// Beschreibt die betrieblichen Kennzahlen des Unternehmens
    /// </summary>
    public sealed class cBetrieblicheKennzahl
    {
        /// <summary>
        /// Start and end of the Wirtschaftsjahr that the ratios belong to.
        /// </summary>
        public DateTime WirtschaftsjahrVon { get; set; }
        public DateTime WirtschaftsjahrBis { get; set; }
        public string WirtschaftsjahrInfo { get; set; }
        public SMSDatenbank Datenbank { get; set; }
        public cBetrieblicheKZZusatz Zusatzangaben { get; set; }
        /// <summary>
        /// Array of doubles whose length is not fixed here.
        /// </summary>
        public double[] FData { get; set; }
        public double JahresGuV {get; set;}

        /// <summary>
        /// Only this ratio carries a Description attribute, which can be read through
        /// System.ComponentModel.
        /// </summary>
        [Description("Eigenkapitalausstattung 1")]
        public double Eigenkapitalausstattung1 { get; set; }

        public double Eigenkapitalausstattung2 { get; set; }

        public double Anlagendeckung { get; set; }

        public double Vorratsdeckung { get; set; }

        public double FinanzierungAVZugaenge { get; set; }

        public double Investitionsquote { get; set; }

        public double Liquiditaetsgrad1 { get; set; }

        public double Liquiditaetsgrad2 { get; set; }

        public double DurchschnittlicheLagerdauer { get; set; }

        public double DurchschnittlichesDebitorenziel { get; set; }

        public double Eigenkapitalverzinsung1 { get; set; }

        public double Eigenkapitalverzinsung2 { get; set; }

        public double Betriebsergebnis { get; set; }

        public double Eigenkapitalrentabilitaet { get; set; }

        public double Umsatzrentabilitaet { get; set; }

        public double Gesamtkapitalrentabilitaet { get; set; }

        public double DurchschnittlicherFKZinssatz { get; set; }

        public double CashFlow { get; set; }

        public double Selbstfinanzierungsgrad { get; set; }

        public double CashFlowRendite { get; set; }

        public double Entschuldungskoeffizient { get; set; }

        public double CashFlowUmsatzrate { get; set; }

        /// <summary>
        /// Zusatzkennzahlen
        /// </summary>

        public double Materialintensitaet { get; set; }
        public double Personalintensitaet { get; set; }
        public double ProKopfGesamtleistung { get; set; }
        public double Finanzierung { get; set; }
        public double Anlagenintensitaet { get; set; }
        public double DurchschnittlicherPersonalaufwand { get; set; }
        public double Umlaufquote { get; set; }
        public double UmschlagshaeufigkeitEigenkapital { get; set; }
        public double UmschlagshaeufigkeitGesamtkapital { get; set; }
        public double UmschlagshaeufigkeitForderungen { get; set; }
        public double Eigenmittelquote { get; set; }
        public double FiktiveSchuldentilgungsdauer { get; set; }
    }
}
