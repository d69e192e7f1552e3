/*
 * Supplies fixed VAT lookup values: country and territory codes, top-level expense codes and their
 * dotted subcodes, the languages offered per country, and the currency per country. It also loads
 * NACE codes from an XML file and reads bookings and VAT records from the accounting database.
 * Each static list method builds a new list from literals on every call, so nothing is cached or
 * shared between callers. Each of the two async methods opens its own connection inside Task.Run
 * and adds a Mandant and Wirtschaftsjahr filter only for the SQLServer provider.
 * VatBuchungenErmittelnAsync maps a joined query row by row, while VatZeilenErmittelnAsync first
 * collects record numbers and then has each cVAT_Stammdaten load itself over that same open
 * connection.
 */
using QuavoLix;
using RalvaFen;
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Data;
using System.Data.Common;
using System.Threading.Tasks;
using System.Xml;

namespace PribeRel.VAT
{
    /// <summary>
    /// Has only static members and no fields, so it holds no state between calls and callers never
    /// need an instance.
    /// </summary>
    public class cVATWertevorrat
    {
        /// <summary>
        /// Builds 31 country and territory entries, each a two-letter code followed by a German
        /// display name. A new list is created on every call, so a caller may add, remove or
        /// reorder entries without affecting later calls. These codes are the values
        /// SprachenFuerLand switches on: Greece is "EL" here, not "GR", and "IC" has no case of its
        /// own there, so it gets only the default English entry.
        /// </summary>
        public static List<cVATLand> Laender()
        {
            // Entries stay in the order written, which is sorted neither by code nor by name; a
            // caller that binds this list directly shows it in this order.
            return new List<cVATLand>()
            {
                new cVATLand("BE", "Belgien"),
                new cVATLand("BG", "Bulgarien"),
                new cVATLand("IC", "Kanarische Inseln"),
                new cVATLand("XC", "Ceuta"),
                new cVATLand("HR", "Kroatien"),
                new cVATLand("CY", "Zypern"),
                new cVATLand("CZ", "Tschechische Republik"),
                new cVATLand("DK", "Dänemark"),
                new cVATLand("EE", "Estland"),
                new cVATLand("FI", "Finnland"),
                new cVATLand("FR", "Frankreich"),
                new cVATLand("DE", "Deutschland"),
                new cVATLand("EL", "Griechenland"),
                new cVATLand("HU", "Ungarn"),
                new cVATLand("IE", "Irland"),
                new cVATLand("IT", "Italien"),
                new cVATLand("LV", "Lettland"),
                new cVATLand("LT", "Litauen"),
                new cVATLand("LU", "Luxemburg"),
                new cVATLand("MT", "Malta"),
                new cVATLand("XL", "Melilla"),
                new cVATLand("MC", "Monaco"),
                new cVATLand("NL", "Niederlande"),
                new cVATLand("PL", "Polen"),
                new cVATLand("PT", "Portugal"),
                new cVATLand("RO", "Rumänien"),
                new cVATLand("SK", "Slowakische Republik"),
                new cVATLand("SI", "Slowenien"),
                new cVATLand("ES", "Spanien"),
                new cVATLand("SE", "Schweden"),
                new cVATLand("XI", "Nordirland")
            };
        }

        /// <summary>
        /// Returns the ten top-level expense codes as the strings "1" to "10", each with a German
        /// description. Each string is the first dot-separated segment of the matching codes in
        /// Subcodes; for example, subcode "7.2.1" belongs under code "7".
        /// </summary>
        public static List<cVATCode> Codes()
        {
            return new List<cVATCode>()
            {
                new cVATCode("1", "Kraftstoff"),
                new cVATCode("2", "Vermietung von Beförderungsmitteln"),
                new cVATCode("3", "Ausgaben für Beförderungsmittel"),
                new cVATCode("4", "Maut und Straßenbenützungsgebühren"),
                new cVATCode("5", "Fahrtkosten (Taxi, öffentl. Verkehrsm.)"),
                new cVATCode("6", "Beherbergung"),
                new cVATCode("7", "Restaurantdienstleistungen"),
                new cVATCode("8", "Zutritt zu Messen, Ausstellungen"),
                new cVATCode("9", "Luxusausgaben, Vergnügungen"),
                new cVATCode("10", "Sonstiges")
            };
        }

        /// <summary>
        /// Returns language entries with the German language name as the first constructor argument
        /// and the two-letter language code as the second, for example ("deutsch", "de"). The list
        /// is built anew on each call, and entries keep the order written.
        /// </summary>
        public static List<cVATSprache> Sprachen()
        {
            return new List<cVATSprache>()
            {
                new cVATSprache("deutsch", "de"),
                new cVATSprache("englisch", "en"),
                new cVATSprache("französisch", "fr"),
                new cVATSprache("niederländisch", "nl"),
                new cVATSprache("griechisch", "el"),
                new cVATSprache("türkisch", "tr"),
                new cVATSprache("tschechisch", "cs"),
                new cVATSprache("dänisch", "da"),
                new cVATSprache("estnisch", "et"),
                new cVATSprache("finnisch", "fi"),
                new cVATSprache("ungarisch", "hu"),
                new cVATSprache("italienisch", "it"),
                new cVATSprache("lettisch", "lv"),
                new cVATSprache("litauisch", "lt"),
                new cVATSprache("niederländisch", "nl"),
                new cVATSprache("polnisch", "pl"),
                new cVATSprache("portugiesisch", "pt"),
                new cVATSprache("rumänisch", "ro"),
                new cVATSprache("slowakisch", "sk"),
                new cVATSprache("slowenisch", "sl"),
                new cVATSprache("spanisch", "es"),
                new cVATSprache("schwedisch", "sv"),
                new cVATSprache("bulgarisch", "bg"),
                new cVATSprache("maltesisch", "mt")
            };
        }

        /// <summary>
        /// Chooses the languages offered for one country by an exact, case-sensitive match on
        /// land.Kuerzel, adding entries in the order of the Add calls in the matching case. land
        /// must not be null, because Kuerzel is read without a check; a null or unknown Kuerzel
        /// goes to the default branch. Every branch adds at least one entry, so the result is never
        /// empty. Example: Kuerzel "CY" yields el, en, tr in that order, while "IC", or "be" in
        /// lower case, yields only en.
        /// </summary>
        public static List<cVATSprache> SprachenFuerLand(cVATLand land)
        {
            // A new list for each call, returned as built; the caller owns it and may change it
            // freely.
            var lste = new List<cVATSprache>();
            switch (land.Kuerzel)
            {
                // The Add order is the order the caller receives, so French comes first for this
                // code, then Dutch, then German.
                case "BE":
                    lste.Add(new cVATSprache("fr", "Französisch"));
                    lste.Add(new cVATSprache("nl", "Niederländisch"));
                    lste.Add(new cVATSprache("de", "Deutsch"));
                    break;

                case "BG":
                    lste.Add(new cVATSprache("bg", "Bulgarisch"));
                    lste.Add(new cVATSprache("en", "Englisch"));
                    break;

                case "XC":
                    lste.Add(new cVATSprache("es", "Spanisch"));
                    lste.Add(new cVATSprache("en", "Englisch"));
                    break;

                case "HR":
                    lste.Add(new cVATSprache("hr", "Kroatisch"));
                    lste.Add(new cVATSprache("en", "Englisch"));
                    break;

                // Three entries; Turkish comes after English here, so a caller taking the first
                // two entries would not see it.
                case "CY":
                    lste.Add(new cVATSprache("el", "Griechisch"));
                    lste.Add(new cVATSprache("en", "Englisch"));
                    lste.Add(new cVATSprache("tr", "Türkisch"));
                    break;

                // A single entry with no English added; PL, RO and SK below are built the same
                // way.
                case "CZ":
                    lste.Add(new cVATSprache("cs", "Tschechisch"));
                    break;

                case "DK":
                    lste.Add(new cVATSprache("da", "Dänisch"));
                    lste.Add(new cVATSprache("en", "Englisch"));
                    lste.Add(new cVATSprache("de", "Deutsch"));
                    break;

                case "EE":
                    lste.Add(new cVATSprache("et", "Estnisch"));
                    lste.Add(new cVATSprache("en", "Englisch"));
                    break;

                case "FI":
                    lste.Add(new cVATSprache("fi", "Finnisch"));
                    lste.Add(new cVATSprache("sv", "Schwedisch"));
                    lste.Add(new cVATSprache("en", "Englisch"));
                    break;

                case "FR":
                    lste.Add(new cVATSprache("fr", "Französisch"));
                    lste.Add(new cVATSprache("en", "Englisch"));
                    break;

                case "DE":
                    lste.Add(new cVATSprache("de", "Deutsch"));
                    lste.Add(new cVATSprache("en", "Englisch"));
                    break;

                case "EL":
                    lste.Add(new cVATSprache("el", "Griechisch"));
                    lste.Add(new cVATSprache("en", "Englisch"));
                    break;

                case "HU":
                    lste.Add(new cVATSprache("hu", "Ungarisch"));
                    lste.Add(new cVATSprache("en", "Englisch"));
                    break;

                // English alone, which is the same list the default branch produces.
                case "IE":
                    lste.Add(new cVATSprache("en", "Englisch"));
                    break;

                case "IT":
                    lste.Add(new cVATSprache("it", "Italienisch"));
                    lste.Add(new cVATSprache("en", "Englisch"));
                    break;

                case "LV":
                    lste.Add(new cVATSprache("lv", "Lettisch"));
                    lste.Add(new cVATSprache("en", "Englisch"));
                    break;

                case "LT":
                    lste.Add(new cVATSprache("lt", "Litauisch"));
                    lste.Add(new cVATSprache("en", "Englisch"));
                    break;

                // French is placed before German, and English comes last.
                case "LU":
                    lste.Add(new cVATSprache("fr", "Französisch"));
                    lste.Add(new cVATSprache("de", "Deutsch"));
                    lste.Add(new cVATSprache("en", "Englisch"));
                    break;

                case "MT":
                    lste.Add(new cVATSprache("mt", "Maltesisch"));
                    lste.Add(new cVATSprache("en", "Englisch"));
                    break;

                case "XL":
                    lste.Add(new cVATSprache("es", "Spanisch"));
                    lste.Add(new cVATSprache("en", "Englisch"));
                    break;

                case "MC":
                    lste.Add(new cVATSprache("fr", "Französisch"));
                    lste.Add(new cVATSprache("en", "Englisch"));
                    break;

                case "NL":
                    lste.Add(new cVATSprache("nl", "Niederländisch"));
                    lste.Add(new cVATSprache("fr", "Französisch"));
                    lste.Add(new cVATSprache("en", "Englisch"));
                    break;

                case "PL":
                    lste.Add(new cVATSprache("pl", "Polnisch"));
                    break;

                case "PT":
                    lste.Add(new cVATSprache("pt", "Portugisisch"));
                    lste.Add(new cVATSprache("en", "Englisch"));
                    break;

                case "RO":
                    lste.Add(new cVATSprache("ro", "Rumänisch"));
                    break;

                case "SK":
                    lste.Add(new cVATSprache("sk", "Slowakisch"));
                    break;

                case "SI":
                    lste.Add(new cVATSprache("sl", "Slowenisch"));
                    lste.Add(new cVATSprache("en", "Englisch"));
                    break;

                case "ES":
                    lste.Add(new cVATSprache("es", "Spanisch"));
                    lste.Add(new cVATSprache("en", "Englisch"));
                    break;

                case "SE":
                    lste.Add(new cVATSprache("sv", "Schwedisch"));
                    lste.Add(new cVATSprache("en", "Englisch"));
                    lste.Add(new cVATSprache("de", "Deutsch"));
                    break;

                // Gives the same single English entry as the default branch.
                case "XI":
                    lste.Add(new cVATSprache("en", "Englisch"));
                    break;

                // Reached for any Kuerzel without its own case, including null, lower-case forms
                // such as "de", and the "IC" entry from Laender.
                default:
                    lste.Add(new cVATSprache("en", "Englisch"));
                    break;
            }

            return lste;
        }

        /// <summary>
        /// Returns the dotted subcodes under the ten codes from Codes, with up to three segments
        /// such as "1.10.3". Each parent comes before its children, and siblings run in numeric
        /// order, so "1.10" follows "1.9.2". An ordinal string sort would instead put "1.10" before
        /// "1.2", so a caller that needs this order should keep the list as returned. Some
        /// descriptions begin with a space, and that text is returned exactly as written.
        /// </summary>
        public static List<cVATSubCode> Subcodes()
        {
            // To find the top-level code of a subcode, take the text before the first dot. A bare
            // prefix test such as StartsWith("1") would also match every subcode of "10", for
            // example "10.4.1".
            return new List<cVATSubCode>()
            {
                new cVATSubCode("1.1", "Kraftstoff für Fahrzeuge mit einer Masse von mehr als 3 500 kg, ausgenommen Fahrzeuge zur Beförderung zahlender Fahrgäste"),
                new cVATSubCode("1.1.1", "Benzin"),
                new cVATSubCode("1.1.2", "Diesel"),
                new cVATSubCode("1.1.3", "Flüssiggas"),
                new cVATSubCode("1.1.4", "Erdgas"),
                new cVATSubCode("1.1.5", "Biokraftstoff"),
                new cVATSubCode("1.2", "Kraftstoff für Fahrzeuge mit einer Masse von höchstens 3 500 kg, ausgenommen Fahrzeuge zur Beförderung zahlender Fahrgäste"),
                new cVATSubCode("1.2.1", "Benzin"),
                new cVATSubCode("1.2.2", "Diesel"),
                new cVATSubCode("1.2.3", "Flüssiggas"),
                new cVATSubCode("1.2.4", "Erdgas"),
                new cVATSubCode("1.2.5", "Biokraftstoff"),
                new cVATSubCode("1.2.6", "PKW"),
                new cVATSubCode("1.2.7", "LKW"),
                new cVATSubCode("1.3", "Kraftstoff für Fahrzeuge zur Beförderung zahlender Fahrgäste"),
                new cVATSubCode("1.3.1", "Benzin"),
                new cVATSubCode("1.3.2", "Diesel"),
                new cVATSubCode("1.3.3", "Flüssiggas"),
                new cVATSubCode("1.3.4", "Erdgas"),
                new cVATSubCode("1.3.5", "Biokraftstoff"),
                new cVATSubCode("1.4", "Kraftstoff für Testfahrzeuge"),
                new cVATSubCode("1.5", "Erdölerzeugnisse zur Verwendung als Schmiermittel für Fahrzeuge oder Motoren"),
                new cVATSubCode("1.6", "Kraftstoff für den Wiederverkauf"),
                new cVATSubCode("1.7", "Kraftstoff für Fahrzeuge zur Güterbeförderung"),
                new cVATSubCode("1.8", "Kraftstoff für PKW und Mehrzweckfahrzeuge"),
                new cVATSubCode("1.8.1", "Verwendung ausschließlich für geschäftliche Zwecke"),
                new cVATSubCode("1.8.2", "Teilweise Verwendung für gewerbliche Personenbeförderung, Fahrunterricht oder Vermietung"),
                new cVATSubCode("1.8.3", "Teilweise Verwendung für nicht unter 1.8.2 fallende Zwecke"),
                new cVATSubCode("1.9", "Kraftstoff für Motorräder, Wohnwagen und Wasserfahrzeuge für Freizeit oder Sport sowie Flugzeuge mit einer Masse von weniger als 1 550 kg"),
                new cVATSubCode("1.9.1", "Verwendung für gewerbliche Personenbeförderung, Fahrunterricht oder Vermietung"),
                new cVATSubCode("1.9.2", "Verwendung für geschäftliche Zwecke"),
                new cVATSubCode("1.10", "Kraftstoff für Maschinen und landwirtschaftliche Zugmaschinen"),
                new cVATSubCode("1.10.1", "Benzin"),
                new cVATSubCode("1.10.2", "Diesel"),
                new cVATSubCode("1.10.3", "Flüssiggas"),
                new cVATSubCode("1.10.4", "Erdgas"),
                new cVATSubCode("1.10.5", "Biokraftstoff"),
                new cVATSubCode("1.11", "Kraftstoff für Fahrzeuge zur Personenbeförderung mit weniger als 9 Plätzen oder für Mietwagen"),
                new cVATSubCode("1.11.1", "Benzin"),
                new cVATSubCode("1.11.2", "Diesel"),
                new cVATSubCode("1.11.3", "Flüssiggas"),
                new cVATSubCode("1.11.4", "Erdgas"),
                new cVATSubCode("1.11.5", "Biokraftstoff"),
                new cVATSubCode("1.12", "Kraftstoff für Fahrzeuge zur Personenbeförderung, die nicht unter 1.8 und 1.9 fallen"),
                new cVATSubCode("1.13", "Kraftstoff für Fahrzeuge ohne Einschränkung des Vorsteuerabzugsrechts"),
                new cVATSubCode("1.14", "Kraftstoff für Fahrzeuge mit Einschränkung des Vorsteuerabzugsrechts"),
                new cVATSubCode("2.1", "Vermietung von Beförderungsmitteln mit einer Masse von mehr als 3 500 kg außer Beförderungsmittel für zahlende Fahrgäste"),
                new cVATSubCode("2.2", " Vermietung von Beförderungsmitteln mit einer Masse von höchstens 3 500 kg außer Beförderungsmittel für zahlende Fahrgäste"),
                new cVATSubCode("2.2.1", " Für einen ununterbrochenen Zeitraum von mehr als 6 Monaten"),
                new cVATSubCode("2.2.2", " Für einen ununterbrochenen Zeitraum von höchstens 6 Monaten"),
                new cVATSubCode("2.2.3", " PKW"),
                new cVATSubCode("2.2.4", " LKW"),
                new cVATSubCode("2.3", " Vermietung von Beförderungsmitteln für zahlende Fahrgäste"),
                new cVATSubCode("2.3.1", " Für einen ununterbrochenen Zeitraum von mehr als 6 Monaten"),
                new cVATSubCode("2.3.2", " Für einen ununterbrochenen Zeitraum von höchstens 6 Monaten"),
                new cVATSubCode("2.4", " Vermietung von Beförderungsmitteln für die Güterbeförderung"),
                new cVATSubCode("2.5", " Vermietung von PKW und Mehrzweckfahrzeugen"),
                new cVATSubCode("2.5.1", " Verwendung ausschließlich für geschäftliche Zwecke"),
                new cVATSubCode("2.5.2", " Teilweise Verwendung für gewerbliche Personenbeförderung oder Fahrunterricht"),
                new cVATSubCode("2.5.3", " Teilweise Verwendung für nicht unter 2.5.2 fallende Zwecke"),
                new cVATSubCode("2.6", " Vermietung von Motorrädern, Wohnwagen und Wasserfahrzeugen für Freizeit oder Sport sowie Flugzeugen mit einer Masse von weniger als 1 550 kg"),
                new cVATSubCode("2.6.1", " Verwendung für gewerbliche Personenbeförderung oder Fahrunterricht"),
                new cVATSubCode("2.6.2", " Verwendung für andere geschäftliche Zwecke"),
                new cVATSubCode("2.7", " Vermietung von Fahrzeugen der Klasse M1 zur Personenbeförderung"),
                new cVATSubCode("2.8", " Vermietung von Fahrzeugen zur Personenbeförderung mit mehr als 9 Plätzen"),
                new cVATSubCode("2.9", " Vermietung von Fahrzeugen zur Personenbeförderung mit weniger als 9 Plätzen"),
                new cVATSubCode("2.9.1", " Für gewerbliche Tätigkeiten verwendet"),
                new cVATSubCode("2.9.2", " Für andere als gewerbliche Tätigkeiten verwendet"),
                new cVATSubCode("2.10", " Vermietung von Fahrzeugen ohne Einschränkung des Vorsteuerabzugsrechts"),
                new cVATSubCode("2.11", " Vermietung von Fahrzeugen mit Einschränkung des Vorsteuerabzugsrechts"),
                new cVATSubCode("2.12", " Vermietung von Fahrzeugen, die nicht unter 2.5 und 2.6 fallen"),
                new cVATSubCode("3.1", "Ausgaben für Fahrzeuge mit einer Masse von mehr als 3 500 kg außer Beförderungsmittel für zahlende Fahrgäste"),
                new cVATSubCode("3.1.1", "Erwerb von Fahrzeugen mit einer Masse von mehr als 3 500 kg außer Beförderungsmittel für zahlende Fahrgäste"),
                new cVATSubCode("3.1.2", "Wartung eines Fahrzeugs mit einer Masse von mehr als 3 500 kg außer Beförderungsmittel für zahlende Fahrgäste"),
                new cVATSubCode("3.1.3", "Erwerb und Einbau von Zubehör für Fahrzeuge mit einer Masse von mehr als 3 500 kg außer Beförderungsmittel für zahlende Fahrgäste"),
                new cVATSubCode("3.1.4", "Ein - oder Abstellen eines Fahrzeugs mit einer Masse von mehr als 3 500 kg außer Beförderungsmittel für zahlende Fahrgäste"),
                new cVATSubCode("3.1.5", "Sonstige Ausgaben für Fahrzeuge mit einer Masse von mehr als 3 500 kg außer Beförderungsmittel für zahlende Fahrgäste"),
                new cVATSubCode("3.2", "Ausgaben für Fahrzeuge mit einer Masse von höchstens 3 500 kg außer Beförderungs-mittel für zahlende Fahrgäste"),
                new cVATSubCode("3.2.1", "Erwerb von Fahrzeugen mit einer Masse von höchstens 3 500 kg außer Beförderungsmittel für zahlende Fahrgäste"),
                new cVATSubCode("3.2.2", "Wartung eines Fahrzeugs mit einer Masse von höchstens 3 500 kg außer Beförderungsmittel für zahlende Fahrgäste"),
                new cVATSubCode("3.2.3", "Erwerb und Einbau von Zubehör für Fahrzeuge mit einer Masse von höchstens 3 500 kg außer Beförderungsmittel für zahlende Fahrgäste"),
                new cVATSubCode("3.2.4", "Ein - oder Abstellen eines Fahrzeugs mit einer Masse von höchstens 3 500 kg außer Beförderungsmittel für zahlende Fahrgäste"),
                new cVATSubCode("3.2.5", "Sonstige Ausgaben für Fahrzeuge mit einer Masse von höchstens 3 500 kg außer Beförderungsmittel für zahlende Fahrgäste"),
                new cVATSubCode("3.2.6", "PKW"),
                new cVATSubCode("3.2.7", "LKW"),
                new cVATSubCode("3.3", "Ausgaben für Beförderungsmittel für zahlende Fahrgäste"),
                new cVATSubCode("3.3.1", "Erwerb eines Beförderungsmittels für zahlende Fahrgäste"),
                new cVATSubCode("3.3.2", "Wartung eines Beförderungsmittels für zahlende Fahrgäste"),
                new cVATSubCode("3.3.3", "Erwerb und Einbau von Zubehör für Beförderungsmittel für zahlende Fahrgäste"),
                new cVATSubCode("3.3.4", "Ein - oder Abstellen eines Beförderungsmittels für zahlende Fahrgäste"),
                new cVATSubCode("3.3.5", "Sonstige Ausgaben für Beförderungsmittel für zahlende Fahrgäste"),
                new cVATSubCode("3.4", "Ausgaben für Fahrzeuge zur Güterbeförderung"),
                new cVATSubCode("3.4.1", "Erwerb eines Fahrzeugs zur Güterbeförderung"),
                new cVATSubCode("3.4.2", "Wartung eines Fahrzeugs zur Güterbeförderung"),
                new cVATSubCode("3.4.3", "Ein - oder Abstellen eines Fahrzeugs zur Güterbeförderung"),
                new cVATSubCode("3.4.4", "Ausgaben für Fahrzeuge zur Güterbeförderung, die nicht unter 3.4.1, 3.4.2 und 3.4.3 fallen"),
                new cVATSubCode("3.5", "Wartung von PKW und Mehrzweckfahrzeugen"),
                new cVATSubCode("3.5.1", "Verwendung ausschließlich für geschäftliche Zwecke"),
                new cVATSubCode("3.5.2", "Teilweise Verwendung für gewerbliche Personenbeförderung, Fahrunterricht oder Vermietung"),
                new cVATSubCode("3.5.3", "Teilweise Verwendung für nicht unter 3.5.2 fallende geschäftliche Zwecke"),
                new cVATSubCode("3.6", "Wartung von Motorrädern, Wohnwagen und Wasserfahrzeugen für Freizeit oder Sport sowie Flugzeugen mit einer Masse von mehr als 1 550 kg"),
                new cVATSubCode("3.6.1", "Verwendung für gewerbliche Personenbeförderung, Fahrunterricht oder Vermietung"),
                new cVATSubCode("3.6.2", "Verwendung für andere geschäftliche Zwecke"),
                new cVATSubCode("3.7", "Ausgaben für PKW und Mehrzweckfahrzeuge, ausgenommen für Wartung und Ein- oder Abstellen"),
                new cVATSubCode("3.7.1", "Verwendung ausschließlich für geschäftliche Zwecke"),
                new cVATSubCode("3.7.2", "Teilweise Verwendung für gewerbliche Personenbeförderung, Fahrunterricht oder Vermietung"),
                new cVATSubCode("3.7.3", "Teilweise Verwendung für nicht unter 3.7.2 fallende Zwecke"),
                new cVATSubCode("3.8", "Ausgaben für Motorräder, Wohnwagen und Wasserfahrzeuge für Freizeit oder Sport sowie Flugzeuge mit einer Masse von mehr als 1 550 kg, ausgenommen für Wartung und Ein- oder Abstellen"),
                new cVATSubCode("3.8.1", "Verwendung für gewerbliche Personenbeförderung, Fahrunterricht, Vermietung oder Wiederverkauf"),
                new cVATSubCode("3.8.2", "Verwendung für andere geschäftliche Zwecke"),
                new cVATSubCode("3.9", "Erwerb eines PKW der Klasse M1"),
                new cVATSubCode("3.10", "Erwerb von Zubehör für PKW der Klasse M1 einschließlich Montage und Einbau"),
                new cVATSubCode("3.11", "Ausgaben für Fahrzeuge zur Personenbeförderung mit mehr als 9 Plätzen oder für Fahrzeuge zur Güterbeförderung"),
                new cVATSubCode("3.12", "Ausgaben für Fahrzeuge zur Personenbeförderung mit weniger als 9 Plätzen, die für gewerbliche Tätigkeiten verwendet werden"),
                new cVATSubCode("3.13", "Ausgaben für Fahrzeuge ohne Einschränkung des Vorsteuerabzugsrechts"),
                new cVATSubCode("3.14", "Ausgaben für Fahrzeuge mit Einschränkung des Vorsteuerabzugsrechts"),
                new cVATSubCode("3.15", "Wartung von Fahrzeugen zur Personenbeförderung außer PKW und Mehrzweckfahrzeuge, Motorräder, Wohnwagen und Wasserfahrzeuge für Freizeit oder Sport sowie Flugzeuge mit einer Masse von mehr als 1 550 kg"),
                new cVATSubCode("3.16", "Ein - oder Abstellen eines Fahrzeugs zur Personenbeförderung"),
                new cVATSubCode("3.17", "Ausgaben für Fahrzeuge zur Personenbeförderung außer PKW und Mehrzweckfahrzeuge, Motorräder, Wohnwagen und Wasserfahrzeuge für Freizeit oder Sport sowie Flugzeuge mit einer Masse von mehr als 1 550 kg, ausgenommen Ausgaben für Wartung und Ein- oder Abstellen."),
                new cVATSubCode("4.1", "Straßenbenutzungsgebühren für Fahrzeuge mit einer Masse von mehr als 3 500 kg außer Beförderungsmittel für zahlende Fahrgäste"),
                new cVATSubCode("4.2", " Straßenbenutzungsgebühren für Fahrzeuge mit einer Masse von höchstens 3 500 kg außer Beförderungsmittel für zahlende Fahrgäste"),
                new cVATSubCode("4.2.1", " PKW"),
                new cVATSubCode("4.2.2", " LKW"),
                new cVATSubCode("4.3", " Straßenbenutzungsgebühren für Beförderungsmittel für zahlende Fahrgäste"),
                new cVATSubCode("4.4", " Straßenbenutzungsgebühren für jedes Beförderungsmittel auf der Brücke über den Großen Belt"),
                new cVATSubCode("4.5", " Straßenbenutzungsgebühren für jedes Beförderungsmittel auf der Öresundbrücke"),
                new cVATSubCode("4.6", " Straßenbenutzungsgebühren für Beförderungsmittel für zahlende Fahrgäste mit mehr als 9 Plätzen"),
                new cVATSubCode("4.7", " Straßenbenutzungsgebühren für Beförderungsmittel für zahlende Fahrgäste mit weniger als 9 Plätzen"),
                new cVATSubCode("4.8", " Straßenbenutzungsgebühren für Fahrzeuge, die im Rahmen einer Konferenz, Messe oder Ausstellung oder eines Kongresses verwendet werden"),
                new cVATSubCode("4.8.1", " Für den Veranstalter"),
                new cVATSubCode("4.8.2", " Für einen Teilnehmer, wenn die Ausgabe vom Veranstalter unmittelbar in Rechnung gestellt wird"),
                new cVATSubCode("5.1", "Für den Steuerpflichtigen oder einen Angestellten des Steuerpflichtigen"),
                new cVATSubCode("5.2", " Für eine andere Person als den Steuerpflichtigen oder einen Angestellten des Steuerpflichtigen"),
                new cVATSubCode("5.3", " Für den Steuerpflichtigen oder einen Angestellten des Steuerpflichtigen im Rahmen einer Konferenz, Messe oder Ausstellung oder eines Kongresses"),
                new cVATSubCode("5.3.1", " Für den Veranstalter"),
                new cVATSubCode("5.3.2", " Für einen Teilnehmer, wenn die Ausgabe vom Veranstalter unmittelbar in Rechnung gestellt wird"),
                new cVATSubCode("6.1", "Ausgaben für die Beherbergung des Steuerpflichtigen oder eines seiner Angestellten"),
                new cVATSubCode("6.2", "Ausgaben für die Beherbergung einer anderen Person als der Steuerpflichtige oder einer seiner Angestellten"),
                new cVATSubCode("6.3", "Ausgaben für die Beherbergung des Steuerpflichtigen oder eines seiner Angestellten, die berufsbezogene oder geschäftliche Konferenzen besuchen"),
                new cVATSubCode("6.4", "Ausgaben für die Beherbergung des Steuerpflichtigen oder eines seiner Angestellten im Rahmen einer Konferenz, Messe oder Ausstellung oder eines Kongresses"),
                new cVATSubCode("6.4.1", "Für den Veranstalter"),
                new cVATSubCode("6.4.2", "Für einen Teilnehmer, wenn die Ausgabe vom Veranstalter unmittelbar in Rechnung gestellt wird"),
                new cVATSubCode("6.5", "Ausgaben für die Beherbergung eines Angestellten des Steuerpflichtigen, der Gegenstände liefert oder Dienstleistungen erbringt"),
                new cVATSubCode("6.6", "Ausgaben für die Beherbergung bei Anschlussleistungen"),
                new cVATSubCode("6.7", "Ausgaben für Beherbergung, die nicht unter 6.5 oder 6.6 fallen"),
                new cVATSubCode("7.1", "Von Hotels, Bars, Gaststätten und Pensionen bereitgestellte Speisen und Getränke, einschließlich Frühstück"),
                new cVATSubCode("7.1.1", "Für den Steuerpflichtigen oder einen Angestellten des Steuerpflichtigen"),
                new cVATSubCode("7.1.2", "Für eine andere Person als den Steuerpflichtigen oder einen Angestellten des Steuerpflichtigen"),
                new cVATSubCode("7.2", "Speisen und Getränke, die im Rahmen einer Konferenz, Messe oder Ausstellung oder eines Kongresses bereitgestellt werden"),
                new cVATSubCode("7.2.1", "Für den Veranstalter"),
                new cVATSubCode("7.2.2", "Für einen Teilnehmer, wenn die Ausgabe vom Veranstalter unmittelbar in Rechnung gestellt wird"),
                new cVATSubCode("7.3", "Speisen und Getränke für einen Angestellten des Steuerpflichtigen, der Gegenstände liefert oder Dienstleistungen erbringt"),
                new cVATSubCode("7.4", "Für Anschlussleistungen erworbene Restaurantdienstleistungen"),
                new cVATSubCode("7.5", "Erwerb von Speisen, Getränken oder Restaurantdienstleistungen, die nicht unter 7.2, 7.3 und 7.4 fallen"),
                new cVATSubCode("8.1", "Für den Steuerpflichtigen oder einen Angestellten des Steuerpflichtigen"),
                new cVATSubCode("8.2", "Für eine andere Person als den Steuerpflichtigen oder einen Angestellten des Steuerpflichtigen"),
                new cVATSubCode("9.1", "Erwerb von Alkohol"),
                new cVATSubCode("9.2", "Erwerb von Tabakwaren"),
                new cVATSubCode("9.3", "Ausgaben für Empfänge und Repräsentationsveranstaltungen"),
                new cVATSubCode("9.3.1", "Für Werbezwecke"),
                new cVATSubCode("9.3.2", "Nicht für Werbezwecke"),
                new cVATSubCode("9.4", "Ausgaben für die Wartung von Wassersportfahrzeugen"),
                new cVATSubCode("9.5", "Ausgaben für Kunstgegenstände, Sammlungsstücke und Antiquitäten"),
                new cVATSubCode("9.6", "Luxusausgaben, Ausgaben für Vergnügungen und Repräsentations-aufwendungen für Werbezwecke"),
                new cVATSubCode("9.7", "Luxusausgaben, Ausgaben für Vergnügungen und Repräsentations-aufwendungen, die nicht unter 9.1, 9.2 und 9.3 fallen"),
                new cVATSubCode("10.1", "Werkzeuge"),
                new cVATSubCode("10.2", "Reparaturen innerhalb eines Garantiezeitraums"),
                new cVATSubCode("10.3", "Bildungsleistungen"),
                new cVATSubCode("10.4", "Arbeiten an Gegenständen"),
                new cVATSubCode("10.4.1", "Arbeiten an Grundstücken"),
                new cVATSubCode("10.4.2", "Arbeiten an Grundstücken, die Wohnzwecken dienen"),
                new cVATSubCode("10.4.3", "Arbeiten an beweglichem Gegenständen, die nicht unter Code 3 fallen"),
                new cVATSubCode("10.5", "Erwerb oder Miete von Gegenständen"),
                new cVATSubCode("10.5.1", "Erwerb oder Miete von Grundstücken"),
                new cVATSubCode("10.5.2", "Erwerb oder Miete von Grundstücken, die als Wohnung oder für Freizeitzwecke verwendet werden"),
                new cVATSubCode("10.5.3", "Erwerb oder Miete von beweglichen Gegenständen, die mit als Wohnung oder für Freizeitzwecke verwendeten Grundstücken zusammenhängen oder dafür verwendet werden"),
                new cVATSubCode("10.5.4", "Erwerb oder Miete beweglicher Gegenstände, die nicht unter Code 2 fallen"),
                new cVATSubCode("10.6", "Bereitstellung von Wasser, Gas oder Elektrizität durch ein Verteilernetz"),
                new cVATSubCode("10.7", "Geschenke von geringem Wert"),
                new cVATSubCode("10.8", "Bürokosten"),
                new cVATSubCode("10.9", "Teilnahme an Messen und Seminaren, Unterricht oder Fortbildung"),
                new cVATSubCode("10.9.1", "Messen"),
                new cVATSubCode("10.9.2", "Seminare"),
                new cVATSubCode("10.9.3", "Unterricht"),
                new cVATSubCode("10.9.4", "Fortbildung"),
                new cVATSubCode("10.10", "Pauschalaufschlag für Vieh und landwirtschaftliche Erzeugung"),
                new cVATSubCode("10.11", "Ausgaben für Postversand in Länder außerhalb der EU"),
                new cVATSubCode("10.12", "Ausgaben für Telefon und Telefax in Verbindung mit einer Unterbringung"),
                new cVATSubCode("10.13", "Von einem Reiseveranstalter zur unmittelbaren Verwendung durch den Reisenden erworbene Gegenstände und Dienstleistungen"),
                new cVATSubCode("10.14", "Gegenstände für den Wiederverkauf, die nicht unter 1.6 fallen"),
                new cVATSubCode("10.15", "Dienstleistungen für den Wiederverkauf, die nicht unter 6.6 und 7.4 fallen"),
                new cVATSubCode("10.16", "Arbeiten an Gegenständen"),
                new cVATSubCode("10.16.1", "Arbeiten an Grundstücken, die als Wohnsitz oder für Freizeitzwecke verwendet werden"),
                new cVATSubCode("10.16.2", "Arbeiten an Grundstücken, die nicht unter 10.16.1 fallen"),
                new cVATSubCode("10.16.3", "Arbeiten an beweglichen Gegenständen, die mit einem Grundstück nach 10.16.1 zusammenhängen oder dafür verwendet werden"),
                new cVATSubCode("10.16.4", "Arbeiten an beweglichen Gegenständen, die nicht unter 10.16.3 fallen"),
                new cVATSubCode("10.17", "Ausgaben für Gegenstände"),
                new cVATSubCode("10.17.1", "Ausgaben für Grundstücke, die als Wohnung oder für Freizeitzwecke verwendet werden"),
                new cVATSubCode("10.17.2", "Ausgaben für Gegenstände, die nicht unter 10.17.1 fallen")
            };
        }

        /// <summary>
        /// Maps a country code string to a three-letter currency code by an exact, case-sensitive
        /// match. Any value without a case, including null and lower-case input, falls to "EUR".
        /// Example: "DK" gives "DKK", while "FR" or "dk" gives "EUR". The parameter is a plain
        /// string rather than a cVATLand, so callers pass the code themselves.
        /// </summary>
        public static string WaehrungskuerzelZuLand(string land)
        {
            switch (land)
            {
                case "HU": return "HUF";
                case "DK": return "DKK";
                case "EE": return "EEK";
                case "CZ": return "CZK";
                case "LV": return "LVL";
                case "LT": return "LTL";
                case "RO": return "RON";
                case "BG": return "BGN";
                case "SE": return "SEK";
                case "PL": return "PLN";
                default: return "EUR";
            }
        }

        /// <summary>
        /// Returns one cVATNaceCode per OPTION element in the XML file at the given path, in
        /// document order. The element text becomes Beschreibung, and the value of the element's
        /// first attribute becomes NaceCode. If the file has no OPTION elements in the expected
        /// place, the result is an empty list. A missing file or malformed XML makes
        /// XmlDocument.Load throw, and the exception passes to the caller unchanged.
        /// </summary>
        public static List<cVATNaceCode> NaceCodes(string nacecodefile)
        {
            var lste = new List<cVATNaceCode>();
            XmlDocument xml = new XmlDocument();
            xml.Load(nacecodefile);
            // The XPath is evaluated from the document node, so NaceCodes must be the root element
            // and only its direct OPTION children are selected; OPTION elements nested deeper are
            // not found.
            foreach (XmlNode nd in xml.SelectNodes("NaceCodes/OPTION"))
            {
                var n = new cVATNaceCode();
                n.Beschreibung = nd.InnerText;
                // The code is taken by attribute position, not by name, so adding an attribute in
                // the file before the code attribute would change the value read here.
                n.NaceCode = nd.Attributes[0].InnerText;
                lste.Add(n);
            }

            return lste;
        }

        /// <summary>
        /// Runs the booking query on a thread-pool thread and returns one cVATBuchung per matching
        /// row. For the SQLServer provider only, the rows are narrowed to one Mandant and
        /// Wirtschaftsjahr; both nullable arguments must then hold values, since reading .Value on
        /// an empty int? throws InvalidOperationException. With any other provider those two
        /// arguments are ignored. grundwaehrungISOCode supplies the currency for rows that carry no
        /// currency code of their own. The connection opened here is disposed before the list is
        /// returned.
        /// </summary>
        public static async Task<List<cVATBuchung>> VatBuchungenErmittelnAsync(cConnection.enProvider provider, string connectionstring, string grundwaehrungISOCode, int? mandant, int? wirtschaftsjahr)
        {
            // Task.Run moves the blocking open, execute and read work off the calling thread; the
            // await only unwraps the finished list.
            return await Task.Run(() =>
            {
                // Filled inside the using blocks and returned once the reader, command and
                // connection are closed or disposed.
                var lste = new List<cVATBuchung>();
                using (var conn = new cConnection(provider, connectionstring))
                {
                    conn.Open();
                    string strSQL = string.Empty;
                    // Konten is joined twice: the unaliased copy turns Sollkonto into
                    // Sollkontonummer, and Konten_1 supplies the number, Sachkontoart and address
                    // fields of the Habenkonto. Both are inner joins, so a booking whose debit or
                    // credit account has no Konten row is dropped. Waehrungen is left-joined, so
                    // bookings without a matching Fremdwaehrungsnr still appear, with no ISOCode.
                    // The four WHERE values are bound as parameters below, never concatenated into
                    // the text.
                    strSQL = "SELECT Buchungen.Belegdatum, Buchungen.Belegnummer, Buchungen.Belegkreis, Buchungen.Nr AS BuchungNr, Buchungen.Splitnr, Buchungen.Sollkonto, Buchungen.Buchungstext, Konten.Kontonummer AS Sollkontonummer, Buchungen.Habenkonto, Buchungen.Habenkonto_Sachkontoart, Konten_1.Kontonummer AS Habenkontonummer, Waehrungen.ISOCode, Konten_1.Sachkontoart, Konten_1.Firmenname, Konten_1.Strasse, Konten_1.PLZ, Konten_1.Ort, Konten_1.UID,Buchungen.Sollbetrag_2 FROM (Konten AS Konten_1 INNER JOIN (Konten INNER JOIN Buchungen ON Konten.Nr = Buchungen.Sollkonto) ON Konten_1.Nr = Buchungen.Habenkonto) LEFT JOIN Waehrungen ON Buchungen.Fremdwaehrungsnr = Waehrungen.Nr WHERE Sollkonto_Sachkontoart = @Sachkontoart AND Vorsteuer = @Vorsteuer AND Buchungen.Sollbetrag_2 > @Sollbetrag AND Storniert = @Storniert";
                    if (provider == cConnection.enProvider.SQLServer)
                    {
                        // Appended only for SQL Server, so with other providers all matching
                        // bookings are read regardless of Mandant or Wirtschaftsjahr.
                        strSQL += " AND Buchungen.Mandant=@Mandant AND Buchungen.Wirtschaftsjahr=@Wirtschaftsjahr";
                    }
                    using (RalvaFen.cCommand cmd = new RalvaFen.cCommand(strSQL, conn))
                    {
                        // The parameters are added in the same order as their placeholders appear
                        // in the SQL text. Because @Sollbetrag is 0 and the comparison is >, only
                        // rows whose Sollbetrag_2 is strictly greater than zero are returned.
                        // @Storniert false keeps only rows whose Storniert flag is not set.
                        cmd.Parameters.Add(new RalvaFen.cParameter("@Sachkontoart", 4));
                        cmd.Parameters.Add(new RalvaFen.cParameter("@Vorsteuer", 0));
                        cmd.Parameters.Add(new RalvaFen.cParameter("@Sollbetrag", 0));
                        cmd.Parameters.Add(new RalvaFen.cParameter("@Storniert", false));
                        if (provider == cConnection.enProvider.SQLServer)
                        {
                            // With provider SQLServer and a null mandant or wirtschaftsjahr, this
                            // is where InvalidOperationException is thrown, before any query runs.
                            cmd.Parameters.Add(new cParameter("@Mandant", mandant.Value));
                            cmd.Parameters.Add(new cParameter("@Wirtschaftsjahr", wirtschaftsjahr.Value));
                        }
                        // The reader is read forward once, and each row becomes a new cVATBuchung
                        // appended in the order the database delivers the rows.
                        DbDataReader reader = cmd.ExecuteReader();

                        while (reader.Read())
                        {
                            var buch = new cVATBuchung();
                            buch.Belegdatum = cHelper.VarToDate(reader["Belegdatum"]);
                            buch.Belegkreis = cHelper.VarToString(reader["Belegkreis"]);
                            buch.Belegnummer = cHelper.VarToString(reader["Belegnummer"]);
                            buch.BuchungNr = cHelper.VarToInt(reader["BuchungNr"]);
                            buch.Buchungstext = cHelper.VarToString(reader["Buchungstext"]);
                            // Habenkonto and Sollkonto receive the joined account numbers
                            // Habenkontonummer and Sollkontonummer, not the Nr keys stored in the
                            // Buchungen table.
                            buch.Habenkonto = cHelper.VarToString(reader["Habenkontonummer"]);
                            buch.Sollkonto = cHelper.VarToString(reader["Sollkontonummer"]);
                            buch.SplitNr = cHelper.VarToInt(reader["SplitNr"]);
                            // Bemessungsgrundlage comes from Sollbetrag_2, the same column the
                            // WHERE clause requires to be above zero.
                            buch.Bemessungsgrundlage = cHelper.VarToDbl(reader["Sollbetrag_2"]);
                            // If the converted ISOCode text has any characters, the booking keeps
                            // its own currency; otherwise it takes the grundwaehrungISOCode passed
                            // in. Example: a row with ISOCode "CHF" keeps "CHF", while a row with
                            // an empty code takes the passed value, such as "EUR".
                            if (cHelper.VarToString(reader["ISOCode"]).Length > 0)
                            {
                                buch.WaehrungISOCode = cHelper.VarToString(reader["ISOCode"]);
                            }
                            else
                            {
                                buch.WaehrungISOCode = grundwaehrungISOCode;
                            }
                            // The address fields are read from the credit-side account Konten_1.
                            // For any other Sachkontoart value they are not assigned here and keep
                            // the values cVATBuchung starts with.
                            if (cHelper.VarToInt(reader["Sachkontoart"]) == 12)  //Kreditor Adresse holen
                            {
                                buch.Firmenname = cHelper.VarToString(reader["Firmenname"]);
                                buch.PLZ = cHelper.VarToString(reader["PLZ"]);
                                buch.Strasse = cHelper.VarToString(reader["Strasse"]);
                                buch.Ort = cHelper.VarToString(reader["Ort"]);
                                buch.UIDNummer = cHelper.VarToString(reader["UID"]);
                            }
                            // Set to false explicitly for every row, so each returned booking
                            // starts with Uebernehmen unset.
                            buch.Uebernehmen = false;
                            lste.Add(buch);
                        }
                        // Closed once all rows have been read, before the using blocks dispose the
                        // command and then the connection.
                        reader.Close();
                    }
                }
                return lste;
            });
        }

        /// <summary>
        /// Returns the VAT_Stammdaten records as loaded cVAT_Stammdaten objects, ordered by
        /// BuchungDatum and then Land; for SQLServer only the records of the given Mandant and
        /// Wirtschaftsjahr are included. It works in two phases on one connection: first only the
        /// Nr keys are read, then each object loads its own data by that key. progress receives one
        /// message per record and must not be null, since Report is called without a check. The
        /// same .Value rule for mandant and wirtschaftsjahr applies as in
        /// VatBuchungenErmittelnAsync.
        /// </summary>
        public static async Task<List<cVAT_Stammdaten>> VatZeilenErmittelnAsync(cConnection.enProvider provider, string connectionstring, IProgress<string> progress, int? mandant, int? wirtschaftsjahr)
        {
            return await Task.Run(() =>
            {
                // Filled in the same order as the key rows, so the ORDER BY below fixes the order
                // of the returned list.
                var lste = new List<cVAT_Stammdaten>();
                using (var conn = new cConnection(provider, connectionstring))
                {
                    conn.Open();
                    string strSQL = "SELECT Nr FROM VAT_Stammdaten";
                    if (provider == cConnection.enProvider.SQLServer)
                    {
                        // Without this filter, as with non-SQLServer providers, every row in
                        // VAT_Stammdaten is loaded.
                        strSQL += " WHERE Mandant=@Mandant AND Wirtschaftsjahr=@Wirtschaftsjahr";
                    }
                    strSQL += " ORDER BY BuchungDatum, Land";  //Fortlaufende Nr analog FinanzOnline
                    using (RalvaFen.cCommand cmd = new RalvaFen.cCommand(strSQL, conn))
                    {
                        if (provider == cConnection.enProvider.SQLServer)
                        {
                            // Throws InvalidOperationException if either nullable argument is
                            // empty while the provider is SQLServer.
                            cmd.Parameters.Add(new cParameter("@Mandant", mandant.Value));
                            cmd.Parameters.Add(new cParameter("@Wirtschaftsjahr", wirtschaftsjahr.Value));
                        }
                        // All keys are buffered into a DataTable and the reader is closed before
                        // the loop, because the same open connection is then passed to LoadFromDB
                        // for each row. Many ADO.NET providers do not allow another command while
                        // a data reader is still open on that connection.
                        DataTable dtbl = new DataTable();
                        DbDataReader reader = cmd.ExecuteReader();
                        dtbl.Load(reader);
                        reader.Close();
                        // i is incremented before each report, so counting starts at 1. Example
                        // with 3 rows: "Lade VAT Zeile 1 von 3", then "2 von 3", then "3 von 3".
                        int i = 0;
                        foreach (DataRow dr in dtbl.Rows)
                        {
                            i++;
                            progress.Report("Lade VAT Zeile " + i.ToString() + " von " + dtbl.Rows.Count.ToString());
                            // LoadFromDB receives its key as a ListDictionary with the single
                            // entry "Nr" holding the row's number converted to int.
                            var listd = new ListDictionary();
                            listd.Add("Nr", cHelper.VarToInt(dr["Nr"]));
                            // Each object is created with the connection string and provider and
                            // loaded over the already open conn, not over a new connection per
                            // row.
                            var g = new cVAT_Stammdaten(connectionstring, provider);
                            g.LoadFromDB(conn, listd);
                            lste.Add(g);
                        }
                    }
                }
                // When no rows match, this is an empty list and progress receives no message.
                return lste;
            });
        }
    }
}
