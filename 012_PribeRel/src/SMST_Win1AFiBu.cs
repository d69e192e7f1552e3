namespace PribeRel
{
    /// <summary>
    /// Holds no state; only enums shared by the bookkeeping and their German display labels.
    /// </summary>
    public sealed class SMST_Win1AFiBu
    {
        /// <summary>
        /// Members carry implicit values 0 to 16, which GetStringSachkontoart turns into the code
        /// text. Inserting or reordering a member shifts every later code, so the trailing numbers
        /// must stay true.
        /// </summary>
        public enum EnumKONTO_SAKO_ART
        {
            KONTO_SAKO_ART_Kasse,                     // 0
            KONTO_SAKO_ART_Bank,                      // 1
            KONTO_SAKO_ART_Bestandskonto,             // 2
            KONTO_SAKO_ART_Ertragskonto,              // 3
            KONTO_SAKO_ART_Aufwandskonto,             // 4
            KONTO_SAKO_ART_Ertrags_Aufwandskonto,     // 5
            KONTO_SAKO_ART_VST_Konto,                 // 6
            KONTO_SAKO_ART_UST_Konto,                 // 7
            KONTO_SAKO_ART_VST_Konto_EU,              // 8
            KONTO_SAKO_ART_UST_Konto_EU,              // 9
            KONTO_SAKO_ART_EUST_Konto,                // 10
            KONTO_SAKO_ART_Debitorenkonto,            // 11
            KONTO_SAKO_ART_Kreditorenkonto,           // 12
            KONTO_SAKO_ART_Debitorensammelkonto,      // 13
            KONTO_SAKO_ART_Kreditorensammelkonto,     // 14
            KONTO_SAKO_ART_VST_Konto_Bauleistungen,   // 15
            KONTO_SAKO_ART_UST_Konto_Bauleistungen,   // 16
        }

        /// <summary>
        /// Numbering starts at 1, so 0 and default(EnumPflichtkonto) name no member.
        /// </summary>
        public enum EnumPflichtkonto
        {
            ePflichtkonto_SVK_BESTAND = 1,
            ePflichtkonto_SVK_DEBITOR,
            ePflichtkonto_SVK_KREDITOR,
            ePflichtkonto_KURSGEWINNE,
            ePflichtkonto_KURSVERLUSTE,
            ePflichtkonto_GuV,
            ePflichtkonto_KAPITAL,
            ePflichtkonto_VerKonto_erhaltene_Anzahlungen,
            ePflichtkonto_VerKonto_geleistete_Anzahlungen,
        }

        /// <summary>
        /// Returns the numeric code as text, not the member name. For example KONTO_SAKO_ART_Bank
        /// gives "1" and KONTO_SAKO_ART_UST_Konto_Bauleistungen gives "16".
        /// </summary>
        public static string GetStringSachkontoart(EnumKONTO_SAKO_ART sakoart)
        {
            return ((int)sakoart).ToString();
        }

        /// <summary>
        /// Display label per account kind. Any value outside 0 to 16, such as an unknown code cast
        /// to the enum, yields "unbekannt".
        /// </summary>
        public static string GetSachkontoartBezeichnung(EnumKONTO_SAKO_ART sakoart)
        {
            switch (sakoart)
            {
                case EnumKONTO_SAKO_ART.KONTO_SAKO_ART_Aufwandskonto:
                    return "Aufwandskonto";
                case EnumKONTO_SAKO_ART.KONTO_SAKO_ART_Bank:
                    return "Bank";
                case EnumKONTO_SAKO_ART.KONTO_SAKO_ART_Bestandskonto:
                    return "Bestandskonto";
                case EnumKONTO_SAKO_ART.KONTO_SAKO_ART_Debitorenkonto:
                    return "Debitorenkonto";
                case EnumKONTO_SAKO_ART.KONTO_SAKO_ART_Debitorensammelkonto:
                    return "Debitoren Sammelkonto";
                case EnumKONTO_SAKO_ART.KONTO_SAKO_ART_Ertragskonto:
                    return "Ertragskonto";
                case EnumKONTO_SAKO_ART.KONTO_SAKO_ART_Ertrags_Aufwandskonto:
                    return "Ertrags-/Aufwandskonto";
                case EnumKONTO_SAKO_ART.KONTO_SAKO_ART_EUST_Konto:
                    return "EUSt Konto";
                case EnumKONTO_SAKO_ART.KONTO_SAKO_ART_Kasse:
                    return "Kasse";
                case EnumKONTO_SAKO_ART.KONTO_SAKO_ART_Kreditorenkonto:
                    return "Kreditorenkonto";
                case EnumKONTO_SAKO_ART.KONTO_SAKO_ART_Kreditorensammelkonto:
                    return "Kreditoren Sammelkonto";
                case EnumKONTO_SAKO_ART.KONTO_SAKO_ART_UST_Konto:
                    return "USt Konto";
                case EnumKONTO_SAKO_ART.KONTO_SAKO_ART_UST_Konto_Bauleistungen:
                    return "USt gem. § 19 Abs. 1 UStG";
                case EnumKONTO_SAKO_ART.KONTO_SAKO_ART_UST_Konto_EU:
                    return "USt Konto EU";
                case EnumKONTO_SAKO_ART.KONTO_SAKO_ART_VST_Konto:
                    return "VSt Konto";
                case EnumKONTO_SAKO_ART.KONTO_SAKO_ART_VST_Konto_Bauleistungen:
                    return "VSt gem. § 19 Abs. 1 UStG";
                case EnumKONTO_SAKO_ART.KONTO_SAKO_ART_VST_Konto_EU:
                    return "VSt Konto EU";
                default:
                    return "unbekannt";
            }
        }

        /// <summary>
        /// Datentypen des Steuerkennzeichen
        /// </summary>
        public enum EnumUST_TYP
        {
            /// <summary>
            /// Explicit values, so reordering the members leaves each code unchanged.
            /// </summary>
            UST_TYP_Steuersatz = 0,
            UST_TYP_EG_Steuersatz = 1,
            UST_TYP_Nullsteuersatz = 2,
            UST_TYP_Bauleistungen = 3, // § 19 UStG
        }

        /// <summary>
        /// Umsatzsteuerkennzahl of an account (column Konten.Umsatzsteuerkennzahl): the Austrian
        /// return code the account's amounts go to (list in cUStKennziffern.Kennziffern).
        /// Each value is the code that the export of the accounts (cSachkontenExportFremdbuchhaltungAktion)
        /// and the VAT return (UVA/) handle the same way as the export of the bookings does for the member.
        /// </summary>
        public enum EnumUMSATZSTEUERKENNZIFFER
        {
            // BMD code 28/29 (non-deductible/deductible) for code 48 in ermittleBMDSteuercodeVSTBauleistungenEG;
            // cUStKennziffern: "048 = 082 - Steuerschuld gem. § 19 Abs. 1a (Bauleistungen)"
            KENNZIFFER_Installationsleistungen_oder_typ_sonstigelLeistung_nach_19_1a_UStG = 48,
            // BMD code 22/23 for code 44 in ermittleBMDSteuercodeVSTBauleistungenEG; "044 = 087 - Steuerschuld gem. § 19 Abs. 1b"
            KENNZIFFER_Forderungsabtretung = 44,
            // BMD code 18/19 for code 57 in ermittleBMDSteuercodeVSTBauleistungenEG; "057 = 066 - Reverse Charge"
            KENNZIFFER_Laeufende_Buchhaltung = 57,
            // BMD code 58/59 for code 32 in ermittleBMDSteuercodeVSTBauleistungenEG; "032 = 089"
            KENNZIFFER_Grundstuecksumsaetze = 32,
            // BMD code 8/9 for the codes 72, 73, 75 and 88 (all "= 065", UVA/cUmsatzsteuerverprobungAktion);
            // the four members give the same results, so each takes one of these codes in the order written.
            KENNZIFFER_Verkauf_neuer_km_von_Fahrzeugen_Kleinunternehmer = 72,
            KENNZIFFER_Übergabe_u_Verwertung_strafrechtl_beschlagn_Gegenständen_unbewegl_Vermögen = 73,
            KENNZIFFER_Carsharing = 75,
            KENNZIFFER_Österr_hocheffz_Klimatechnik = 88,
            // BMD code 9 always for code 8 in ermittleBMDSteuercodeVSTBauleistungenEG; code 10 is the
            // tenth code of the reverse-charge group (8, 10, 32, 44, 48, 57, 72, 73, 75, 88 in
            // cUmsatzsteuerverprobungAktion, "= 065" like 8). Same results, so in the order written.
            KENNZIFFER_Vermittlung_u_Vermarktung_v_Sportgroßveranstaltungen_durch_Vereine = 8,
            KENNZIFFER_Lieferung_v_Edelmetallen_nicht_für_Anlagezwecke_vom_Produzenten = 10,
            // Reverse charge revenue: BMD code 27, with own consumption 73, for code 21 in ermittleBMDSteuercode;
            // cBuchungszeile treats 21 as reverse charge; cUStKennziffern: "021 = Reverse Charge Umsätze"
            KENNZIFFER_Vereinigtes_Königreich_Immobilien = 21,
            // Third country: BMD code 5 for code 11 in ermittleBMDSteuercode; cUStKennziffern: "011 = USt Drittland"
            // (the RZL export marks these bookings IsThirdCountryPosting)
            KENNZIFFER_EUST_Kaufleistung = 11,
            // No code of the program gives these two a number (no other place maps a code to BMD 7/73 or 35):
            // values that no account's code holds, so their branches are not taken.
            KENNZIFFER_Auszufuehren_durch_Leistungsempfaenger = -1,
            KENNZIFFER_69_19_1_EU_Verkauf = -2,
        }

        /// <summary>
        /// Unlike GetSachkontoartBezeichnung, an unlisted value yields an empty string rather than
        /// "unbekannt", so callers see a blank label.
        /// </summary>
        public static string GetUStTypBezeichnung(EnumUST_TYP usttyp)
        {
            switch (usttyp)
            {
                case EnumUST_TYP.UST_TYP_Bauleistungen:
                    return "Steuerschuld gem. § 19 UStG";
                case EnumUST_TYP.UST_TYP_EG_Steuersatz:
                    return "EG-Steuersatz";
                case EnumUST_TYP.UST_TYP_Nullsteuersatz:
                    return "Nullsteuersatz";
                case EnumUST_TYP.UST_TYP_Steuersatz:
                    return "Steuersatz";
                default:
                    return string.Empty;
            }
        }

        /// <summary>
        /// Kontotyp für die Felder Vst.-Konto, Ust.-Konto, Vst.-Konto EU, Ust.-Konto EU
        /// </summary>
        public enum EnumKONTO_TYP
        {
            /// <summary>
            /// Explicit values, so reordering the members leaves each code unchanged.
            /// </summary>
            KONTO_TYP_Vorsteuer = 0,
            KONTO_TYP_Umsatzsteuer = 1,
            KONTO_TYP_nicht_steuerbar = 2,
            KONTO_TYP_Vorsteuer_teilabzugsfaehig = 3,
        }

        /// <summary>
        /// Label for the tax account kind; an unlisted value yields an empty string.
        /// </summary>
        public static string GetKontoTypBezeichnung(EnumKONTO_TYP kontotyp)
        {
            switch (kontotyp)
            {
                case EnumKONTO_TYP.KONTO_TYP_Vorsteuer:
                    return "Vorsteuer vollabzugsfähig";
                case EnumKONTO_TYP.KONTO_TYP_Umsatzsteuer:
                    return "Umsatzsteuer";
                case EnumKONTO_TYP.KONTO_TYP_nicht_steuerbar:
                    return "nicht steuerbar / steuerpfl.";
                case EnumKONTO_TYP.KONTO_TYP_Vorsteuer_teilabzugsfaehig:
                    return "Vorsteuer teilabzugsfähig";
                default:
                    return string.Empty;
            }
        }

        /// <summary>
        /// Zeilentyp einer Buchungszeile: 0 the entry line, 1 a tax line, 3 a pass-through line
        /// (see cBuchungszeile.Speichern).
        /// </summary>
        public enum EnumZEILENTYP
        {
            ZEILENTYP_Buchung = 0,
            ZEILENTYP_Steuer = 1,
            ZEILENTYP_Durchbuchung = 3
        }

        /// <summary>
        /// Art des offenen Postens. Dies ist der entsprechende Nebenbuchtyp,
        /// der in den Bezug-Feldern abgelegt werden kann.
        /// </summary>
        public enum EnumOP
        {
            /// <summary>
            /// Kunde
            /// </summary>
            OP_DEBITOR = 0x1,
            /// <summary>
            /// Lieferant
            /// </summary>
            OP_KREDITOR = 0x2
        }

        /// <summary>
        /// Berechnungsart des AufBu bei der Kostenrechnung
        /// </summary>
        public enum KoRe_BAB_Berechnungsart
        {
            /// <summary>
            /// Nach Formel berechnen
            /// </summary>
            KORE_BAB_Berechnungsart_Formel = 1,
            /// <summary>
            /// Nach absolutem Wert
            /// </summary>
            KORE_BAB_Berechnungsart_Wert = 2,
            /// <summary>
            /// Nach Prozent
            /// </summary>
            KORE_BAB_Berechnungsart_Prozent = 3,
            /// <summary>
            /// Nach Einheitspreis
            /// </summary>
            KORE_BAB_Berechnungsart_Einheit = 4
        }
    }
}
