using System;
using RalvaFen;
using static PribeRel.SMST_Win1AFiBu;
using System.Collections.Generic;
using System.Data.Common;

namespace PribeRel.Buchen
{
    /// <summary>
    /// Offener Posten
    /// </summary>
    public sealed class cOffenerPosten
    {
        /// <summary>
        /// Buchungsnummer
        /// </summary>
        public int BuchungNr { get; set; }

        /// <summary>
        /// Buchungsdatum
        /// </summary>
        public DateTime BuchungDatum { get; set; }

        /// <summary>
        /// Ist ein Stapelbuchung
        /// </summary>
        public bool StapelOP { get; set; }

        /// <summary>
        /// Personenkonto
        /// </summary>
        public int Personenkonto { get; set; }

        /// <summary>
        /// Gegenkonto
        /// </summary>
        public int Gegenkonto { get; set; }

        /// <summary>
        /// Die Sachkontoart für das Personenkonto
        /// </summary>
        public EnumKONTO_SAKO_ART? PersonenkontoSachkontoart { get; set; }

        /// <summary>
        /// Die Sachkontoart für das Gegenkonto
        /// </summary>
        public EnumKONTO_SAKO_ART? GegenkontoSachkontoart { get; set; }

        /// <summary>
        /// Der Belegkreis der Buchung
        /// </summary>
        public String Belegkreis { get; set; }

        /// <summary>
        /// Die Belegnummer inklusive Belegkreis
        /// </summary>
        public String Belegnummer { get; set; }

        /// <summary>
        /// Die OPNummer. Bildet zusammen mit der Personenkontonummer den eindeutigen Wert ab
        /// </summary>
        public String OPNummer { get; set; }

        /// <summary>
        /// Zuletzt verwendeter Buchungstext auf der Buchung
        /// </summary>
        public String Buchungstext { get; set; }

        /// <summary>
        /// Der zuletzt verwendete Sollbetrag
        /// </summary>
        public double Sollbetrag { get; set; }

        /// <summary>
        /// Der zuletzt verwendete Habenbetrag
        /// </summary>
        public double Habenbetrag { get; set; }

        /// <summary>
        /// Der zuletzt verwendete Nettobetrag
        /// </summary>
        public double Nettobetrag { get; set; }

        /// <summary>
        /// Der zuletzt verwendete Steuerbetrag
        /// </summary>
        public double Steuerbetrag { get; set; }

        /// <summary>
        /// Der aktuell noch zu begleichende Ausstand
        /// </summary>
        public double Ausstand { get; set; }

        /// <summary>
        /// Der aktuell verwendete Währungskurs
        /// </summary>
        public double Kurs { get; set; }

        /// <summary>
        /// Die aktuell zur Buchung verwendete Währungsnummer
        /// </summary>
        public int? Waehrungennr { get; set; }

        /// <summary>
        /// Die aktuelle Währung per ISO Code
        /// </summary>
        [Mapping("WaehrungenISOCode", cMapping.enBehandlung.nur_lesen)]
        public String WaehrungISOCode { get; set; }

        /// <summary>
        /// Das aktuell verwendete Valutadatum
        /// </summary>
        public DateTime? Valutadatum { get; set; }

        /// <summary>
        /// Skontoanzahl in Tagen bei Skono 1
        /// </summary>
        public int? Tage1 { get; set; }

        /// <summary>
        /// Prozentsatz Skonto 1
        /// </summary>
        public double? Skonto1 { get; set; }

        /// <summary>
        /// Tage Skonto 2
        /// </summary>
        public int? Tage2 { get; set; }

        /// <summary>
        /// Prozentsatz Skonto 2
        /// </summary>
        public double? Skonto2 { get; set; }

        /// <summary>
        /// Tage netto
        /// </summary>
        public int? TageNetto { get; set; }

        /// <summary>
        /// Zahlungsziel Nummer
        /// </summary>
        [Mapping("ZahlungszielNr", cMapping.enBehandlung.immer)]
        public int? Zahlungszielnr { get; set; }

        /// <summary>
        /// Mahnsperre
        /// </summary>
        public bool Mahnsperre { get; set; }

        /// <summary>
        /// Liste der Steuersätze 
        /// </summary>
        [Mapping("OfenerPosten_Steuersaetze", cMapping.enBehandlung.immer)]
        public List<cOffenerPostenSteuersatz> Steuersatz { get; set; }

        /// <summary>
        /// Die zuletzt zugeordnete Mahnstufe zur Buchung
        /// </summary>
        public int Mahnstufe { get; set; }

        /// <summary>
        /// Datum der letzten Mahnung
        /// </summary>
        public DateTime? ZuletztGemahnt { get; set; }

        /// <summary>
        /// Kennzeichen für die Bezahlung mittels SEPA
        /// </summary>
        public bool? Zahlung { get; set; }

        /// <summary>
        /// Kennzeichen ob die Buchung als Anzahlung gekennzeichnet ist
        /// </summary>
        public bool Anzahlung { get; set; }
    }

    /// <summary>
    /// Offener Posten Steuersätze
    /// </summary>
    public sealed class cOffenerPostenSteuersatz
    {
        /// <summary>
        /// Umsatzsteuernummer
        /// </summary>
        public int UStNr { get; set; }

        /// <summary>
        /// Bemessungsgrudlage
        /// </summary>
        public double Bemessungsgrundlage { get; set; }

        /// <summary>
        /// Steuersatz
        /// </summary>
        public double Steuersatz { get; set; }
    }
}
