/*
 * Provides fixed number-and-label catalogues for three key-figure schemes, and a database-backed
 * fiscal-year record tied to a client (Mandant). The catalogue class keeps no state and builds a
 * new list of cSchnittstelleKZ pairs on each call. cWirtschaftsjahr extends cDatabaseObject and
 * maps to the table Wirtschaftsjahre. Its constructor stores the connection string, provider,
 * table name and GUID, and every query method reads these values. The date lookup and TableView
 * both filter on the Mandant property, so Mandant must be set before either is called; loading the
 * current year fills the object through LoadFromDB.
 */
using QuavoLix;
using QuavoLix.Core;
using QuavoLix.UI.Grid;
using RalvaFen;
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Data;
using System.Data.Common;
using static RalvaFen.cConnection;

namespace PribeRel
{
    /// <summary>
    /// Stateless catalogue holder. Each method returns a newly built list, so a caller may sort,
    /// filter or change the result without affecting what later calls return.
    /// </summary>
    public sealed class cSchnittstellenProgrammeKennziffern
    {
        /// <summary>
        /// Returns 47 pairs in ascending numeric order. The numbers have gaps (5, 7, 9 and 13 are
        /// absent, among others), so the list position does not match the number. For example, "10"
        /// is at index 6, not 9. Callers should match on Nummer rather than index.
        /// </summary>
        public List<cSchnittstelleKZ> WinAnalyse()
        {
            return new List<cSchnittstelleKZ>
            {
                new cSchnittstelleKZ("1", "Umsatzerlöse"),
                new cSchnittstelleKZ("2", "Sonstige ordentliche Erlöse"),
                new cSchnittstelleKZ("3", "Bestandsveränderungen"),
                new cSchnittstelleKZ("4", "Aktivierte Eigenleistungen"),
                new cSchnittstelleKZ("6", "Rohstoffeinsatz"),
                new cSchnittstelleKZ("8", "Fremdleistungen"),
                new cSchnittstelleKZ("10", "Personalaufwand"),
                new cSchnittstelleKZ("11", "Ordentliche Abschreibung von Sachanlagen"),
                new cSchnittstelleKZ("12", "Sonstiger Betriebsaufwand"),
                new cSchnittstelleKZ("14", "Beteiligungs- und Nebenerträge"),
                new cSchnittstelleKZ("15", "Zinserträge"),
                new cSchnittstelleKZ("16", "Abschreibung von Finanzanlagen"),
                new cSchnittstelleKZ("17", "Zinsaufwand"),
                new cSchnittstelleKZ("19", "Anlagenverkaufserlöse"),
                new cSchnittstelleKZ("20", "Auflösung von Rücklagen und Rückstellungen"),
                new cSchnittstelleKZ("21", "Sonstige außerordentliche Erträge"),
                new cSchnittstelleKZ("22", "Steuern und Abgaben"),
                new cSchnittstelleKZ("23", "Außerordentliche Abschreibung"),
                new cSchnittstelleKZ("24", "Dotierung von Rücklagen"),
                new cSchnittstelleKZ("25", "Sonstiger außerordentlicher Aufwand"),
                new cSchnittstelleKZ("26", "Geschäftsführerbezüge (Kap.Ges.)"),
                new cSchnittstelleKZ("28", "Immaterielles Anlagevermögen"),
                new cSchnittstelleKZ("29", "Sachanlagevermögen laut Bilanz"),
                new cSchnittstelleKZ("30", "Finanzanlagevermögen"),
                new cSchnittstelleKZ("32", "Kassa, Bank"),
                new cSchnittstelleKZ("33", "Wertpapiere des Umlaufvermögens"),
                new cSchnittstelleKZ("35", "Forderungen aus Lieferungen und Leistungen"),
                new cSchnittstelleKZ("37", "Roh-, Hilfs- und Betriebsstoffe"),
                new cSchnittstelleKZ("38", "Halb- und Fertigerzeugnisse"),
                new cSchnittstelleKZ("40", "Nicht abgerechnete Leistungen"),
                new cSchnittstelleKZ("41", "Gegebene Anzahlungen"),
                new cSchnittstelleKZ("42", "Sonstiges Umlaufvermögen"),
                new cSchnittstelleKZ("45", "Buchmäßiges Eigenkapital"),
                new cSchnittstelleKZ("46", "Rücklagen"),
                new cSchnittstelleKZ("47", "Gewinn- / Verlustvortrag"),
                new cSchnittstelleKZ("48", "Eigenkapitalähnliche Mittel"),
                new cSchnittstelleKZ("49", "Ausstehende Einlage"),
                new cSchnittstelleKZ("51", "Abfertigungsrückstellung, Pensionsrückstellung"),
                new cSchnittstelleKZ("52", "Darlehen"),
                new cSchnittstelleKZ("54", "Kurzfristige Verbindlichkeiten"),
                new cSchnittstelleKZ("55", "Verbindlichkeiten aus Lieferungen und Leistungen"),
                new cSchnittstelleKZ("56", "Wechselverbindlichkeiten"),
                new cSchnittstelleKZ("57", "Rückstellungen"),
                new cSchnittstelleKZ("58", "Erhaltene Anzahlungen"),
                new cSchnittstelleKZ("59", "Sonstige Verbindlichkeiten"),
                new cSchnittstelleKZ("62", "Privatentnahmen"),
                new cSchnittstelleKZ("63", "Privatsteuern"),
            };
        }

        /// <summary>
        /// Returns 45 pairs numbered 1 to 45 without gaps and in order. With these contents, the
        /// entry for number n sits at index n − 1, so "30" (Umsatzerlöse) is at index 29. That only
        /// holds as long as the list stays contiguous.
        /// </summary>
        public List<cSchnittstelleKZ> WinDiagnose()
        {
            return new List<cSchnittstelleKZ>
            {
                new cSchnittstelleKZ("1", "Anlagevermögen"),
                new cSchnittstelleKZ("2", "Vorräte"),
                new cSchnittstelleKZ("3", "Liquide Mittel"),
                new cSchnittstelleKZ("4", "Forderungen aus LL kurzfristig"),
                new cSchnittstelleKZ("5", "Forderungen aus LL langfristig"),
                new cSchnittstelleKZ("6", "Sonstige Forderungen kurzfristig"),
                new cSchnittstelleKZ("7", "Sonstige Forderungen langfristig"),
                new cSchnittstelleKZ("8", "Aktive Rechnungsabgrenzung"),
                new cSchnittstelleKZ("9", "Eigenkapital"),
                new cSchnittstelleKZ("10", "Rücklagen"),
                new cSchnittstelleKZ("11", "Pensions- und Abfertigungsrückstellung"),
                new cSchnittstelleKZ("12", "Sonstige Rückstellungen langfristig"),
                new cSchnittstelleKZ("13", "Bankverbindlichkeiten kurzfristig"),
                new cSchnittstelleKZ("14", "Bankverbindlichkeiten langfristig"),
                new cSchnittstelleKZ("15", "Verbindlichkeiten aus LL kurzfristig"),
                new cSchnittstelleKZ("16", "Verbindlichkeiten aus LL langfristig"),
                new cSchnittstelleKZ("17", "Sonstige Verbindlichkeiten kurzfristig"),
                new cSchnittstelleKZ("18", "Sonstige Verbindlichkeiten langfristig"),
                new cSchnittstelleKZ("19", "Erhaltene Anzahlungen"),
                new cSchnittstelleKZ("20", "Passive Rechnungsabgrenzung"),
                new cSchnittstelleKZ("21", "Materialaufwand"),
                new cSchnittstelleKZ("22", "Personalaufwand"),
                new cSchnittstelleKZ("23", "Zinsen und ähnliche Aufwendungen"),
                new cSchnittstelleKZ("24", "Abschreibungen aufs Anlagevermögen"),
                new cSchnittstelleKZ("25", "Steuern vom Einkommen und Ertrag"),
                new cSchnittstelleKZ("26", "Dotierung langfr.er Rückstellungen"),
                new cSchnittstelleKZ("27", "Sonstige ordentliche Aufwendungen"),
                new cSchnittstelleKZ("28", "Außerordentl./betriebsfremde Aufwendg."),
                new cSchnittstelleKZ("29", "Rücklagendotierungen"),
                new cSchnittstelleKZ("30", "Umsatzerlöse"),
                new cSchnittstelleKZ("31", "Bestandsveränderungen"),
                new cSchnittstelleKZ("32", "Aktivierte Eigenleistungen"),
                new cSchnittstelleKZ("33", "Sonstige ordentliche Erträge"),
                new cSchnittstelleKZ("34", "Außerordentl. und betriebsfremde Erträge"),
                new cSchnittstelleKZ("35", "Barwert der Leasingraten"),
                new cSchnittstelleKZ("36", "Indossamentverbindlichkeiten"),
                new cSchnittstelleKZ("37", "Anlagenzugänge"),
                new cSchnittstelleKZ("38", "Durchschnittliche Beschäftigtenzahl"),
                new cSchnittstelleKZ("39", "In den Umsätzen enthaltene Kassenumsätze"),
                new cSchnittstelleKZ("40", "In den Forderungen aus LL enthaltene UST"),
                new cSchnittstelleKZ("41", "Korrekturposten zum Eigenkapital"),
                new cSchnittstelleKZ("42", "Korrekturposten zum Fremdkapital kurzfr."),
                new cSchnittstelleKZ("43", "Korrekturposten zum Fremdkapital langfr."),
                new cSchnittstelleKZ("44", "In a.o.Erträgen enth. RL/-Rückst.auflös."),
                new cSchnittstelleKZ("45", "In sonst. Erträgen enth. Zinsen-/ähnl. Ertr."),
            };
        }

        /// <summary>
        /// Returns 187 pairs numbered 1 to 187 without gaps. Some labels occur twice, such as
        /// "Differenzbetrag Pensionsrückstellung" at 100 and 180, so a lookup by Bezeichnung can
        /// find more than one entry. Nummer is the unique key within this list.
        /// </summary>
        public List<cSchnittstelleKZ> CashTrends()
        {
            return new List<cSchnittstelleKZ>
            {
            new cSchnittstelleKZ("1", "Umsatzerlöse Inland"),
            new cSchnittstelleKZ("2", "Umsatzerlöse Ausland"),
            new cSchnittstelleKZ("3", "Bestandsveränderung fertige/unfertige Erzeugnisse"),
            new cSchnittstelleKZ("4", "Bestandsveränderung noch n. abrechb. Leistungen"),
            new cSchnittstelleKZ("5", "Aktivierte Eigenleistungen"),
            new cSchnittstelleKZ("6", "Erträge aus Abgang vom Anlagevermögen"),
            new cSchnittstelleKZ("7", "Erträge aus Zuschreibung zum Anlagevermögen"),
            new cSchnittstelleKZ("8", "Auflösung Pensionsrückstellung"),
            new cSchnittstelleKZ("9", "Auflösung Abfertigungsrückstellung"),
            new cSchnittstelleKZ("10", "Auflösung sonstiger kurzfristiger Rückstellungen"),
            new cSchnittstelleKZ("11", "Auflösung sonstiger langfristiger Rückstellungen"),
            new cSchnittstelleKZ("12", "Erträge aus Zuschreibung zum Umlaufvermögen"),
            new cSchnittstelleKZ("13", "Ertr.aus der Herabsetz. v. Wertber. zu Forderungen"),
            new cSchnittstelleKZ("14", "Übrige (sonstige betriebliche) Erträge"),
            new cSchnittstelleKZ("15", "Einsatz Roh-, Hilfs- und Betriebsstoffe"),
            new cSchnittstelleKZ("16", "Einsatz Handelswaren"),
            new cSchnittstelleKZ("17", "Sonstiger Materialaufwand"),
            new cSchnittstelleKZ("18", "Bezogene Leistungen"),
            new cSchnittstelleKZ("19", "Abschreibung/Abwertung Rohstoffe, Handelswaren"),
            new cSchnittstelleKZ("20", "Bruttolöhne"),
            new cSchnittstelleKZ("21", "Bruttogehälter"),
            new cSchnittstelleKZ("22", "Abfertigungszahlungen"),
            new cSchnittstelleKZ("23", "Dotierung Abfertigungsrückstellung"),
            new cSchnittstelleKZ("24", "Pensionszahlungen"),
            new cSchnittstelleKZ("25", "Dotierung Pensionsrückstellung"),
            new cSchnittstelleKZ("26", "Aufwendungen für gesetzliche Sozialabgaben"),
            new cSchnittstelleKZ("27", "Sonstige Sozialaufwendungen"),
            new cSchnittstelleKZ("28", "Sonstige Rückstellungen Personal (kurzfristig)"),
            new cSchnittstelleKZ("29", "Abschreibungen bewegl. Sach-AV plan/außerplanm."),
            new cSchnittstelleKZ("30", "Abschreibungen unbewgl.Sach-AV Plan/außerplanm."),
            new cSchnittstelleKZ("31", "Abschreibg. auf immat. AV/Instand.Umst.Erweit."),
            new cSchnittstelleKZ("32", "Steuern soweit nicht von Einkommen/Ertrag"),
            new cSchnittstelleKZ("33", "Verluste aus Abgang zum Anlagevermögen"),
            new cSchnittstelleKZ("34", "Abschreibung auf Forderungen"),
            new cSchnittstelleKZ("35", "Abschreibg. Differenzbetrag Pensionsrückstellung"),
            new cSchnittstelleKZ("36", "Zuführung zu sonst. langfristigen Rückstellungen"),
            new cSchnittstelleKZ("37", "Zuführung zu sonst. kurzfristigen Rückstellungen"),
            new cSchnittstelleKZ("38", "Leasingraten"),
            new cSchnittstelleKZ("39", "Übrige sonstige betriebliche Aufwendungen"),
            new cSchnittstelleKZ("40", "Erträge aus Beteiligungen"),
            new cSchnittstelleKZ("41", "Zins-, Wertpapier- und ähnliche Erträge"),
            new cSchnittstelleKZ("42", "Zins-, Wertp.-u. ähnl. Ertr. aus verbund. Untern."),
            new cSchnittstelleKZ("43", "Erträge aus Abgang von Finanzanlagen"),
            new cSchnittstelleKZ("44", "Erträge aus Zuschreibungen zu Finanzanlagen"),
            new cSchnittstelleKZ("45", "Aufwendungen aus Beteiligungen"),
            new cSchnittstelleKZ("46", "Abschreibung auf sonstige Finanzanlagen"),
            new cSchnittstelleKZ("47", "Verluste aus dem Abgang vom Finanzanlagevermögen"),
            new cSchnittstelleKZ("48", "Abschreibung auf Wertpapiere des Umlaufvermögens"),
            new cSchnittstelleKZ("49", "Verluste aus Abgang v. Wertpapieren des Uml.Vm."),
            new cSchnittstelleKZ("50", "Zinsen und ähnliche Aufwendungen"),
            new cSchnittstelleKZ("51", "Abschreibung aufs aktivierte Disagio"),
            new cSchnittstelleKZ("52", "Außerordentliche Erträge"),
            new cSchnittstelleKZ("53", "Außerordentliche Aufwendungen"),
            new cSchnittstelleKZ("54", "Außerordentliche Abschreibungen"),
            new cSchnittstelleKZ("55", "Steuern vom Einkommen und Ertrag"),
            new cSchnittstelleKZ("56", "Auflösung unversteuerter Rücklagen"),
            new cSchnittstelleKZ("57", "Auflösung von Kapitalrücklagen"),
            new cSchnittstelleKZ("58", "Auflösung von Gewinnrücklagen"),
            new cSchnittstelleKZ("59", "Zuweisung zu unversteuerten Rücklagen"),
            new cSchnittstelleKZ("60", "Zuweisung zu Gewinnrücklagen"),
            new cSchnittstelleKZ("61", "Gewinnvortrag/Verlustvortrag"),
            new cSchnittstelleKZ("62", "Aufw. f. Ingangstzg., Erw. u. Umst.e. Betriebes"),
            new cSchnittstelleKZ("63", "Konzessionen, Rechte, Lizenzen"),
            new cSchnittstelleKZ("64", "Immat. Vermögensgegenstände nicht verkehrsfähig"),
            new cSchnittstelleKZ("65", "Firmen(Geschäfts-)wert"),
            new cSchnittstelleKZ("66", "Geleistete Anzahlungen aufs immaterielle AnlVm."),
            new cSchnittstelleKZ("67", "Bebaute Grundstücke, Bauten auf fremdem Grund"),
            new cSchnittstelleKZ("68", "Unbebaute Grundstücke"),
            new cSchnittstelleKZ("69", "Maschinen und maschinelle Anlagen"),
            new cSchnittstelleKZ("70", "Werkzeuge, Betriebs- und Geschäftsausstattung"),
            new cSchnittstelleKZ("71", "Geleistete Anzahlungen und Anlagen im Bau"),
            new cSchnittstelleKZ("72", "Beteiligungen"),
            new cSchnittstelleKZ("73", "Ausleihungen"),
            new cSchnittstelleKZ("74", "Wertpapiere (-rechte) des Anlagevermögens"),
            new cSchnittstelleKZ("75", "Wertpapiere des AV zur Deckung d. Sozialkap."),
            new cSchnittstelleKZ("76", "Geleistete Anzahlungen auf Finanzanlagen"),
            new cSchnittstelleKZ("77", "Vorrat Roh-, Hilfs- und Betriebsstoffe"),
            new cSchnittstelleKZ("78", "Vorrat unfertige Erzeugnisse"),
            new cSchnittstelleKZ("79", "Vorrat fertige Erzeugnisse"),
            new cSchnittstelleKZ("80", "Vorrat Handelswaren"),
            new cSchnittstelleKZ("81", "Noch nicht abgerechenbare Leistungen"),
            new cSchnittstelleKZ("82", "Geleistete Anzahlungen auf Vorräte"),
            new cSchnittstelleKZ("83", "Forderungen aus Lieferung und Leistung kurzfr."),
            new cSchnittstelleKZ("84", "Forderungen aus Lieferung und Leistung langfr."),
            new cSchnittstelleKZ("85", "Forderungen gegen verbundene Unternehmen kurzfr."),
            new cSchnittstelleKZ("86", "Forderungen gegen verbundene Unternehmen langfr."),
            new cSchnittstelleKZ("87", "Fordg. geg.Untern.m.d.e.Beteilv. besteht kurzfr."),
            new cSchnittstelleKZ("88", "Fordg. geg.Untern.m.d.e.Beteilv. besteht langfr."),
            new cSchnittstelleKZ("89", "Sonst. Forderungen u. Vermögensgegstde. kurzfr."),
            new cSchnittstelleKZ("90", "Sonst. Forderungen u. Vermögensgegstde. langfr."),
            new cSchnittstelleKZ("91", "Ausstehende Stamm-, Kapitaleinlagen kurzfr."),
            new cSchnittstelleKZ("92", "Ausstehende Stamm-, Kapitaleinlagen langfr."),
            new cSchnittstelleKZ("93", "Eigene Anteile"),
            new cSchnittstelleKZ("94", "Anteile an verbundenen Unternehmen"),
            new cSchnittstelleKZ("95", "Sonstige Wertpapiere und Anteile"),
            new cSchnittstelleKZ("96", "Kassenbestand, Schecks, Bankguthaben"),
            new cSchnittstelleKZ("97", "Aktive Rechnungsabgrenzungsposten kurzfristig"),
            new cSchnittstelleKZ("98", "Aktive Rechnungsabgrenzungsposten langfristig"),
            new cSchnittstelleKZ("99", "Aktiviertes Disagio"),
            new cSchnittstelleKZ("100", "Differenzbetrag Pensionsrückstellung"),
            new cSchnittstelleKZ("101", "Nennkapital (Grund-, Stammkapital)"),
            new cSchnittstelleKZ("102", "noch nicht eingef. ausstehende Einlagen kurzfr."),
            new cSchnittstelleKZ("103", "noch nicht eingef. ausstehende Einlagen langfr."),
            new cSchnittstelleKZ("104", "Stille Einlagen"),
            new cSchnittstelleKZ("105", "Privatkonten"),
            new cSchnittstelleKZ("106", "Gebundene Kapitalrücklagen"),
            new cSchnittstelleKZ("107", "Nicht gebundene Kapitalrücklagen"),
            new cSchnittstelleKZ("108", "Gesetzliche Gewinnrücklagen"),
            new cSchnittstelleKZ("109", "Satzungsmäßige Gewinnrücklagen"),
            new cSchnittstelleKZ("110", "Andere (freie) Rücklagen"),
            new cSchnittstelleKZ("111", "Bilanzgewinn (-Verlust)"),
            new cSchnittstelleKZ("112", "Bewertungsreserve"),
            new cSchnittstelleKZ("113", "Sonstige unversteuerte Rücklagen"),
            new cSchnittstelleKZ("114", "Rückstellung für Abfertigungen"),
            new cSchnittstelleKZ("115", "Rückstellung für Pensionen"),
            new cSchnittstelleKZ("116", "Steuerrückstellungen"),
            new cSchnittstelleKZ("117", "Sonstige Rückstellungen kurzfristig"),
            new cSchnittstelleKZ("118", "Sonstige Rückstellungen langfristig"),
            new cSchnittstelleKZ("119", "Anleihen kurzfristig"),
            new cSchnittstelleKZ("120", "Anleihen langfristig"),
            new cSchnittstelleKZ("121", "Verbindlichkeiten gegenüber Banken kurzfristig"),
            new cSchnittstelleKZ("122", "Verbindlichkeiten gegenüber Banken langfristig"),
            new cSchnittstelleKZ("123", "Erhaltene Anzahlungen auf Bestellungen kurzfr."),
            new cSchnittstelleKZ("124", "Erhaltene Anzahlungen auf Bestellungen langfr."),
            new cSchnittstelleKZ("125", "Verbindlichk. aus Lieferung u. Leistung kurzfr."),
            new cSchnittstelleKZ("126", "Verbindlichk. aus Lieferung u. Leistung langfr."),
            new cSchnittstelleKZ("127", "Wechselverbindlichkeiten kurzfristig"),
            new cSchnittstelleKZ("128", "Wechselverbindlichkeiten langfristig"),
            new cSchnittstelleKZ("129", "Verbindl. gegen verbundene Unternehmen kurzfr."),
            new cSchnittstelleKZ("130", "Verbindl. gegen verbundene Unternehmen langfr."),
            new cSchnittstelleKZ("131", "Verbindl. gegen Beteiligungsunternehmen kurzfr."),
            new cSchnittstelleKZ("132", "Verbindl. gegen Beteiligungsunternehmen langfr."),
            new cSchnittstelleKZ("133", "Sonstige Verbindlichkeiten kurzfristig"),
            new cSchnittstelleKZ("134", "Sonstige Verbindlichkeiten langfristig"),
            new cSchnittstelleKZ("135", "Passive Rechnungsabgrenzungsposten kurzfristig"),
            new cSchnittstelleKZ("136", "Passive Rechnungsabgrenzungsposten langfristig"),
            new cSchnittstelleKZ("137", "Anschaff- Herstellkosten immat. Anlagevermögen"),
            new cSchnittstelleKZ("138", "Anschaff- Herstellkosten Finanzanlagevermögen"),
            new cSchnittstelleKZ("139", "Anschaff- Herstellkosten bewegliches Sach-AV"),
            new cSchnittstelleKZ("140", "Anschaff- Herstellkosten unbewegliches Sach-AV"),
            new cSchnittstelleKZ("141", "Grundwert der bebauten Grundstücke"),
            new cSchnittstelleKZ("142", "Zugänge zum immateriellen Anlagevermögen"),
            new cSchnittstelleKZ("143", "Zugänge zum beweglichen Sachanlagevermögen"),
            new cSchnittstelleKZ("144", "Zugänge zum unbeweglichen Sachanlagevermögen"),
            new cSchnittstelleKZ("145", "Zugänge zum Finanzanlagevermögen"),
            new cSchnittstelleKZ("146", "101=Buchwertabgang Anlagevermögen (ausg. Finanz-AV)"),
            new cSchnittstelleKZ("147", "Buchwertabgang vom Finanzanlagevermögen"),
            new cSchnittstelleKZ("148", "Kumulierte Abschreibung immat. Anlagevermögen"),
            new cSchnittstelleKZ("149", "Kumulierte Abschreibung des bewegl. Sach-AV"),
            new cSchnittstelleKZ("150", "Kumulierte Abschreibung des unbewegl. Sach-AV"),
            new cSchnittstelleKZ("151", "Unterlassene Zuschreibungen zum immat. AV"),
            new cSchnittstelleKZ("152", "Unterlass. Zuschreibungen zum AV (ohne Finanz-AV)"),
            new cSchnittstelleKZ("153", "Unterlassene Zuschreibungen  zum Finanz-AV"),
            new cSchnittstelleKZ("154", "Stille Reserven des bewegl. Sachanlagevermögen"),
            new cSchnittstelleKZ("155", "Stille Reserven des unbew. Sachanlagevermögen"),
            new cSchnittstelleKZ("156", "Stille Reserven Finanzanlagevermögen"),
            new cSchnittstelleKZ("157", "Stille Reserven Umlaufvermögen"),
            new cSchnittstelleKZ("158", "In den Forderungen enthaltene Umsatzsteuer"),
            new cSchnittstelleKZ("159", "In Ford.an verb.u.bet.Unt. enth.Fordg. LL kurzfr."),
            new cSchnittstelleKZ("160", "In Ford.an verb.u.bet.Unt. enth.Fordg. LL langfr."),
            new cSchnittstelleKZ("161", "Pauschalwertberichtigung zu Forderungen"),
            new cSchnittstelleKZ("162", "Barwert der Leasingraten"),
            new cSchnittstelleKZ("163", "Eventualverbindlichkeiten"),
            new cSchnittstelleKZ("164", "In übr. Verbindl. enthaltene Verbindl. LL kurzfr."),
            new cSchnittstelleKZ("165", "In übr. Verbindl. enthaltene Verbindl. LL langfr."),
            new cSchnittstelleKZ("166", "In den Verbindlichkeiten aus LL enthaltene USt."),
            new cSchnittstelleKZ("167", "In kurzfr. Wechselverb. ent. Finanzwechsel"),
            new cSchnittstelleKZ("168", "In langfr. Wechselverb. ent. Finanzwechsel"),
            new cSchnittstelleKZ("169", "Sonderkosten des Vertriebs"),
            new cSchnittstelleKZ("170", "Herstellkosten der Produktionsleistung"),
            new cSchnittstelleKZ("171", "Kalkulatorische Kosten"),
            new cSchnittstelleKZ("172", "Kalkulatorische Zinsen auf das Eigenkapital"),
            new cSchnittstelleKZ("173", "Scheingewinn"),
            new cSchnittstelleKZ("174", "Kurzfristiger Baraufwand"),
            new cSchnittstelleKZ("175", "Cash-flow-I-Trendprognose für die  Periode"),
            new cSchnittstelleKZ("176", "In den Umsatzerlösen enthaltene Kassaumsätze"),
            new cSchnittstelleKZ("177", "In Personalaufwand enthaltene Kommunalabgabe"),
            new cSchnittstelleKZ("178", "Zur Ausschüttung bestimmter Bilanzgewinn"),
            new cSchnittstelleKZ("179", "Latente Steuern auf unversteuerte Rücklagen"),
            new cSchnittstelleKZ("180", "Differenzbetrag Pensionsrückstellung"),
            new cSchnittstelleKZ("181", "Unterdeckung der Pensionsrückstellung"),
            new cSchnittstelleKZ("182", "Durchschnittliche Arbeitnehmerzahl"),
            new cSchnittstelleKZ("183", "Korrektur zu Steuern vom Einkommen und Ertrag"),
            new cSchnittstelleKZ("184", "Korrekturposten zum bereinigten Eigenkapital"),
            new cSchnittstelleKZ("185", "Korrekturposten zum berein. Fremdkapital kurzfr."),
            new cSchnittstelleKZ("186", "Korrekturposten zum berein. Fremdkapital langfr."),
            new cSchnittstelleKZ("187", "Korrekturposten zum Gesamtvermögen"),
            };
        }
    }

    /// <summary>
    /// Plain number/label pair used by all three catalogues. Nummer is a string, so ordinary string
    /// ordering sorts "10" before "2". Convert it to an int when numeric order or range checks are
    /// needed.
    /// </summary>
    public sealed class cSchnittstelleKZ
    {
        public string Nummer { get; set; }
        public string Bezeichnung { get; set; }
        /// <summary>
        /// Sets both properties and performs no validation. Null or empty values are stored as
        /// given, and the public setters allow later changes to an instance already handed out.
        /// </summary>
        public cSchnittstelleKZ(string nummer, string bezeichnung)
        {
            Nummer = nummer;
            Bezeichnung = bezeichnung;
        }
    }

    /// <summary>
    /// One fiscal-year row of the table Wirtschaftsjahre. The IsFeld attributes mark properties as
    /// stored columns, and DisplayInGrid controls how they appear in a grid. The base class reads
    /// ConnectionString, Provider, Tabellenname and ObjectGUID, which the constructor sets.
    /// </summary>
    public class cWirtschaftsjahr : cDatabaseObject
    {
        /// <summary>
        /// Fixed identifier for this object type, copied into the base ObjectGUID property by the
        /// constructor.
        /// </summary>
        private const string objectGUID = "{C28B2C21-3DDA-44F4-B21F-585A37100764}";
        /// <summary>
        /// Holds only OK, which is the value ValidateObject returns.
        /// </summary>
        public enum enValidation
        {
            OK = 0,
        }

        /// <summary>
        /// Primary key of the row, hidden in the grid (Visible false, VisibleIndex -1).
        /// AktuellesWirtschaftsjahrZuMandantLaden uses it as the key when it loads a row.
        /// </summary>
        [IsFeld(true, IsFeldAttribute.enDatabaseType.SQLServer)]
        [IsPrimaryKey(istPrimaryKey: true)]
        [DisplayInGrid(ColumnCaption = "Nr", Columnname = "Nr", PrimaryKeyField = true, Visible = false, VisibleIndex = -1)]
        public int Nr { get; set; }

        /// <summary>
        /// Start of the year's range. WirtschaftsjahrZuDatumErmitteln treats it as an inclusive
        /// lower bound.
        /// </summary>
        [IsFeld(true, IsFeldAttribute.enDatabaseType.SQLServer)]
        [DisplayInGrid(ColumnCaption = "Von", Columnname = "Von", Visible = true, VisibleIndex = 0, DisplayStyle = cGridDisplayColumn.enGridDisplayStyle.Date)]
        public DateTime Von { get; set; }

        /// <summary>
        /// End of the year's range, used as an inclusive upper bound. It also decides which year
        /// counts as current: the row with the latest Bis wins in
        /// AktuellesWirtschaftsjahrZuMandantLaden.
        /// </summary>
        [IsFeld(true, IsFeldAttribute.enDatabaseType.SQLServer)]
        [DisplayInGrid(ColumnCaption = "Bis", Columnname = "Bis", Visible = true, VisibleIndex = 0, DisplayStyle = cGridDisplayColumn.enGridDisplayStyle.Date)]
        public DateTime Bis { get; set; }

        /// <summary>
        /// Owning client. It is nullable here, but the table definition below declares the column
        /// NOT NULL. WirtschaftsjahrZuDatumErmitteln and TableView both read this property, so it
        /// has to hold the intended client before they run.
        /// </summary>
        [IsFeld(true, IsFeldAttribute.enDatabaseType.SQLServer)]
        public int? Mandant { get; set; }

        /// <summary>
        /// Only stores connection details and table metadata on the base object. No database access
        /// happens here, and the data properties keep their defaults until a load method fills
        /// them.
        /// </summary>
        public cWirtschaftsjahr(string connectionstring, enProvider provider)
        {
            ConnectionString = connectionstring;
            Provider = provider;
            Tabellenname = "Wirtschaftsjahre";
            ObjectGUID = objectGUID;
        }
        /// <summary>
        /// Finds the client's row with the latest Bis and returns its Nr. When the result is not 0,
        /// it also loads that whole row into this instance through LoadFromDB, replacing Von, Bis
        /// and the other stored fields. A return of 0 means nothing was loaded, and the current
        /// property values stay unchanged. A row whose Nr really is 0 is indistinguishable from
        /// "not found".
        /// </summary>
        public int AktuellesWirtschaftsjahrZuMandantLaden(int mandant)
        {
            int retVal = 0;
            // Uses its own connection, which the using block disposes before LoadFromDB runs.
            // LoadFromDB therefore gets no open connection from this method.
            using (var conn = new cConnection(Provider, ConnectionString))
            {
                conn.Open();
                // TOP 1 with ORDER BY Bis DESC keeps only the row with the newest end date. If two
                // rows of the same client share that Bis, SQL Server does not define which of them
                // is returned.
                using (var cmd = new cCommand(("SELECT TOP 1 Nr FROM " + Tabellenname + " WHERE Mandant = @Mandant ORDER BY Bis DESC"), conn))
                {
                    // The client number is passed as a parameter, not taken from this.Mandant, so
                    // this method works before Mandant is set.
                    cmd.Parameters.Add(new cParameter("@Mandant", mandant));
                    // ExecuteScalar yields the first column of the first row, or no value when the
                    // client has no rows. The check below treats the converted value 0 as the case
                    // where no year was found.
                    retVal = cHelper.VarToInt(cmd.ExecuteScalar());
                }
            }

            // Skips the load when no year was found, so a client without fiscal years leaves the
            // object as it was.
            if (retVal != 0)
            {
                // Builds the key filter for LoadFromDB: the column name "Nr" mapped to the value
                // just found.
                var liste = new ListDictionary();
                liste.Add("Nr", retVal);
                LoadFromDB(null, liste);
            }
            return retVal;

        }
        /// <summary>
        /// Returns the Nr of this client's year whose Von..Bis range contains datum, with both ends
        /// inclusive. Because ExecuteScalar reads only the first row, overlapping ranges yield a
        /// single Nr chosen by the database. The method reads Provider, ConnectionString and
        /// Mandant but does not change any property of the object.
        /// </summary>
        public int? WirtschaftsjahrZuDatumErmitteln(DateTime datum)
        {
            using (var conn = new cConnection(Provider, ConnectionString))
            {
                conn.Open();
                // The comparison uses full DateTime values including the time of day. If Bis is
                // stored at midnight, a datum later on that last day is greater than Bis and falls
                // outside the year.
                using (var cmd = new cCommand(("SELECT Nr FROM " + this.Tabellenname + " WHERE (@Datum>=Von AND @Datum<=Bis) AND Mandant=@Mandant"), conn))
                {
                    cmd.Parameters.Add(new cParameter("@Datum", datum));
                    // Uses this.Mandant, unlike the current-year loader, which takes the client as
                    // an argument. The object's client must therefore be set first.
                    cmd.Parameters.Add(new cParameter("@Mandant", this.Mandant));
                    // VartoIntNull maps the scalar to int?. A date with no matching year produces
                    // no scalar, and the declared return type allows null for that case.
                    return cHelper.VartoIntNull(cmd.ExecuteScalar());
                }
            }
        }

        #region Overrides von QuavoLix.Core.IDatabaseObject

        /// <summary>
        /// Returns OK without inspecting any property, so saving goes ahead whatever Von, Bis or
        /// Mandant hold.
        /// </summary>
        public override object ValidateObject()
        {
            return enValidation.OK;
        }
        /// <summary>
        /// Reports success for any version number without touching the database or the transaction.
        /// </summary>
        public override bool UpdateDatabaseObject(cConnection conn, DbTransaction trans, int version)
        {
            return true;
        }
        /// <summary>
        /// Creates the table with the four mapped columns. Nr has no identity setting, so inserts
        /// must supply a unique Nr themselves. Mandant is NOT NULL, so a row whose Mandant property
        /// is null cannot be stored.
        /// </summary>
        public override void DatenbanktabelleErstellen(cConnection conn)
        {
            using (var cmd = new cCommand("CREATE TABLE [Wirtschaftsjahre] ([Nr] int NOT NULL PRIMARY KEY, [Von] DateTime, [Bis] DateTime, [Mandant] int NOT NULL)", conn))
            {
                cmd.ExecuteNonQuery();
            }
        }

        public override DataTable TableView(string where, string orderby, List<cParameter> parameter = null)
        {
            if (string.IsNullOrEmpty(where))
            {
                where = " WHERE " + Tabellenname + ".Mandant=" + this.Mandant.ToString();
            }
            else
            {
                where = where + " AND " + Tabellenname + ".Mandant=" + this.Mandant.ToString();
            }
            // Hands the extended filter, the caller's ordering and the parameters to the base
            // implementation, which runs the query and returns the table.
            return base.TableView(where, orderby, parameter);
        }
        #endregion

    }
}
