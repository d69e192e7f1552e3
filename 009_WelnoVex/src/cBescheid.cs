/*
 * Wraps one databoxListEntry and copies some of its fields into settable string properties when it
 * is constructed. The constructor first stores the entry. It then derives Bescheidtyp by passing
 * the entry's anbringen code through a fixed lookup in getTyp, and copies stnr and applkey into
 * Steuernummer and BescheidNr. Dateiname is never assigned here and stays null until a caller sets
 * it. After construction the properties are independent of the stored entry, which nothing in this
 * class reads again.
 */
using WelnoVex.databoxService;

namespace WelnoVex
{
    public class cBescheid
    {
        /// <summary>
        /// Kept so getTyp can read the anbringen code. It must be assigned before getTyp runs.
        /// </summary>
        private databoxListEntry _entry;

        public string Steuernummer { get; set; }
        public string Dateiname { get; set; }
        public string Bescheidtyp { get; set; }
        public string BescheidNr { get; set; }

        /// <summary>
        /// The entry is taken as given. A null entry makes getTyp throw a NullReferenceException
        /// when it reads anbringen, before any property has been set.
        /// </summary>
        public cBescheid(databoxListEntry protokollentry)
        {
            _entry = protokollentry;
            // This must come after the assignment to _entry, because getTyp reads the code from
            // the field rather than from the parameter.
            this.Bescheidtyp = this.getTyp();
            this.Steuernummer = protokollentry.stnr;
            this.BescheidNr = protokollentry.applkey;
        }


        #region "private Methods"

        /// <summary>
        /// Maps the entry's anbringen code to a readable German document title with an exact,
        /// case-sensitive string switch. Several codes share one title; for example E1, E3, E5, E7
        /// and L1 all yield Einkommensteuerbescheid. A code that is not listed falls through to the
        /// default and yields an empty string rather than null. This includes a null code, a code
        /// in different case such as e1, and a code with surrounding spaces.
        /// </summary>
        private string getTyp()
        {
            switch (_entry.anbringen)
            {
                case "BEGLEIT": return "Begleitbrief";
                case "BP153C1": return "Bescheid gemäß § 153c Abs. 1 BAO";
                case "BP296BES": return "Bescheid gemäß § 29 Abs. 6 Finanzstrafgesetz";
                case "BPAPSBER": return "Prüfungsbericht";
                case "BPBERI": return "Lohnsteuerprüfungsbericht";
                case "BPBESCH": return "Haftungs- und Abgabenbescheid";
                case "BPRMVERZ": return "Rechtsmittelverzicht zum Verkürzungszuschlag";
                case "BPVKZBER": return "Verkürzungszuschlagsbescheid";
                case "BPZURUE": return "Zurückziehungsbescheid Begleitende Kontrolle ";
                case "DELBESCH": return "Delegierungsbescheid";
                case "E1": return "Einkommensteuerbescheid";
                case "E3": return "Einkommensteuerbescheid";
                case "E5": return "Einkommensteuerbescheid";
                // E6 breaks the pattern of its neighbours and yields a Feststellungsbescheid title
                // rather than the income tax title.
                case "E6": return "Feststellungsbescheid der Einkünfte von";
                case "E7": return "Einkommensteuerbescheid";
                case "EVZ": return "Einkommensteuervorauszahlungsbescheid";
                case "FBB": return "Freibetragsbescheid";
                case "FBBEST": return "Bestätigung über den Bezug der Familienbeihilfe";
                case "FGM": return "Feststellungsbescheid Gruppenmitglied";
                case "FGT": return "Feststellungsbescheid Gruppenträger";
                case "FSU": return "Bescheid über die Festsetzung von Umsatzsteuer";
                case "G1": return "Gruppenfeststellungsbescheid";
                case "GK": return "Körperschaftsteuerbescheid Gruppe";
                case "K1": return "Körperschaftsteuerbescheid";
                case "K2": return "Körperschaftsteuerbescheid";
                case "K3": return "Körperschaftsteuerbescheid";
                case "KVZ": return "Körperschaftsteuervorauszahlungsbescheid";
                case "L1": return "Einkommensteuerbescheid";
                case "L1BE": return "Einkommensteuerbescheid (beschränkte Steuerpflicht)";
                case "MKZ": return "Mehrkindzuschlagsbescheid";
                case "MOSSABW": return "EU-Umsatzsteuer Abweisungsbescheid";
                case "MOSSAUS": return "EU-Umsatzsteuer Ausschlussbescheid";
                case "RAAUS": return "Rückstandsbescheinigung gemäß § 229a BAO";
                case "SOND": return "Im Bescheid berücksichtigte Sonderausgaben";
                case "STAB": return "Stabilitätsabgabebescheid";
                case "STAS": return "Bescheid über die Festsetzung des Sonderbeitrags zur Stabilitätsabgabe";
                case "STB-AEH": return "Bescheid über die Aussetzung der Einhebung gemäß § 212a BAO";
                case "STB-FBZI": return "Bescheid über die Festsetzung von Beschwerdezinsen gemäß § 205a BAO";
                case "STB-GEGS": return "Bescheid über die Gegenstandsloserklärung gemäß § 67 EUBStbG";
                case "STB-MANG": return "Mängelbehebungsauftrag";
                case "STB-ZULA": return "Zulassungsbescheid gemäß § 15 EU-BStbG";
                case "STB-ZURN": return "Zurücknahmebescheid gemäß § 85 BAO";
                case "STB-ZURW": return "Zurückweisungsbescheid gemäß § 15 EU-BStbG";
                case "STB-ZUSI": return "Ersuchen um zusätzliche Informationen gemäß § 14 EUBStbG";
                case "U1": return "Umsatzsteuerbescheid";
                case "U15A": return "Neuerliche Bekanntgabe der UID-Nummer";
                case "U5": return "Bescheid über die Erstattung von Vorsteuern";
                case "U70": return "Nachweis über die Erfassung als Unternehmer";
                case "UIDB": return "UID-Bescheid";
                case "UIDBA": return "UID-Bescheid";
                case "UIDE": return "UID-Bescheid";
                case "UIDNG": return "UID-Bescheid";
                case "VERF34": return "Unbedenklichkeitsbescheinigung Abgabenforderungen";
                case "VERF36": return "Abweisungsbescheid";
                // From here on, many codes such as VE1, VK, VL1 and VU resolve to the same
                // Verspätungszuschlagsbescheid title. The title alone therefore cannot recover
                // which code was sent.
                case "VE1": return "Verspätungszuschlagsbescheid";
                case "VE7": return "Verspätungszuschlagsbescheid";
                case "VFSU": return "Verspätungszuschlagsbescheid";
                case "VK": return "Verspätungszuschlagsbescheid";
                case "VK2": return "Verspätungszuschlagsbescheid";
                case "VK3": return "Verspätungszuschlagsbescheid";
                case "VL1": return "Verspätungszuschlagsbescheid";
                case "VOAF": return " Ergänzungsersuchen";
                case "VOAF_AL": return "Ergänzungsersuchen – Abgabe von alkoholischen Getränken";
                case "VOAF_E": return "Ergänzungsersuchen – Einkommensteuer";
                case "VOAF_E7": return "Ergänzungsersuchen – Einkommensteuer (beschränkte Steuerpflicht)";
                case "VOAF_F": return "Ergänzungsersuchen – Feststellung der Einkünfte vonPersonengesellschaften";
                case "VOAF_GW": return "Ergänzungsersuchen – Gewerbesteuer";
                case "VOAF_K": return "Ergänzungsersuchen – Körperschaftsteuer";
                case "VOAF_K3": return "Ergänzungsersuchen – Körperschaftsteuer (beschränkte Steuerpflicht)";
                case "VOAF_KR1": return "Ergänzungsersuchen – Kraftfahrzeugsteuer";
                case "VOAF_MKZ": return "Ergänzungsersuchen – Mehrkindzuschlag";
                case "VOAF_U": return "Ergänzungsersuchen – Umsatzsteuer";
                case "VU": return "Verspätungszuschlagsbescheid";
                case "VWA1": return "Verspätungszuschlagsbescheid";
                case "WA1": return "Werbeabgabebescheid";
                case "WIEREGZO": return "Bescheid über die Festsetzung einer Zwangsstrafe gemäß §16 Abs. 1 WiEReG";
                // ZE1 through ZL1 all yield Anspruchszinsenbescheid. A caller that must tell them
                // apart needs the code itself, which this class keeps only in the private _entry
                // field.
                case "ZE1": return "Anspruchszinsenbescheid";
                case "ZE3": return "Anspruchszinsenbescheid";
                case "ZE5": return "Anspruchszinsenbescheid";
                case "ZE7": return "Anspruchszinsenbescheid";
                case "ZK": return "Anspruchszinsenbescheid";
                case "ZK2": return "Anspruchszinsenbescheid";
                case "ZK3": return "Anspruchszinsenbescheid";
                case "ZL1": return "Anspruchszinsenbescheid";
                // This is matched case-sensitively like every other case, so 90A or 90awi would
                // fall through to the default.
                case "90a": return "Bescheid gem. § 90a BAO";
                case "90aWI": return "Bescheid gem. § 90a BAO";
                // The empty string marks an unknown code. Right after construction Bescheidtyp is
                // therefore never null, and callers can test it with string.IsNullOrEmpty.
                default: return string.Empty;
            }

        }

        #endregion
    }
}
