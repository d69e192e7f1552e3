/*
 * Holds one row of the Systembenutzer_FiBu table: a key, Nr, plus many boolean permission flags
 * covering postings, master data, cost accounting, reports and administration. The constructor
 * only records the connection string, provider and table metadata on the cDatabaseObject base, and
 * no database work happens until a caller invokes one of the two overrides.
 * DatenbanktabelleErstellen issues a single CREATE TABLE whose text differs between providers only
 * in the key column's type. UpdateDatabaseObject applies a schema change per version number, and
 * at present only version 103 does anything: it adds the three AfA columns. Both statements spell
 * out column names identical to the property names, so a new flag means editing the properties and
 * the SQL together.
 */
namespace PribeRel
{
  #region NAMESPACES

  using global::System;
  using global::System.Collections.Generic;
  using global::System.ComponentModel;
  using global::System.Data;
  using global::System.Text;
  using global::System.Threading.Tasks;

  using QuavoLix.Core;

  using RalvaFen;

  #endregion NAMESPACES

  /// <summary>
  /// Every property marked IsFeld(true) bears the name of a column that the SQL below either
  /// creates or adds. The flags carry no logic of their own; they are plain get/set values whose
  /// meaning comes from the code that reads them.
  /// </summary>
  public class cSystembenutzer_FiBu : cDatabaseObject
  {
    #region CONSTRUCTORS

    /// <summary>
    /// Fixed identifier handed to the base ObjectGUID property in the constructor, so every
    /// instance of this class reports the same value whatever its connection or provider.
    /// </summary>
    private const string objectGUID = "{CDF3B512-164D-4ECB-A33E-34D8F6187748}";

    #region CONSTRUCTORS
    /// <summary>
    /// Only stores settings and runs no SQL. After construction Nr is 0 and every permission flag
    /// is false, which are the C# defaults, until a caller assigns them.
    /// </summary>
    public cSystembenutzer_FiBu(string connectionstring, cConnection.enProvider provider)
    {
      this.ConnectionString = connectionstring;
      // Both overrides read Provider. Only Access takes the Access branches; any other value falls
      // into the smallint and plain-ADD branches, so a further provider would receive that SQL
      // unchanged.
      this.Provider = provider;
      // Same text as the table name written into the CREATE TABLE and ALTER TABLE strings below.
      // Those strings do not read this property, so renaming the table means changing all of them
      // by hand.
      this.Tabellenname = ("Systembenutzer_FiBu");
      this.ObjectGUID = objectGUID;
      this.DisplayMember = "";
      this.ValueMember = "";
    }

    #endregion

    #endregion CONSTRUCTORS

    #region PROPERTIES

    /// <summary>
    /// The property is an int, but the CREATE TABLE declares the column as a 16-bit type (Short in
    /// Access, smallint otherwise). Stored keys are therefore limited to that column's range, for
    /// example at most 32767.
    /// </summary>
    [IsFeld(true)]
    [IsPrimaryKey(true)]
    public int Nr { get; set; }

    /// <summary>
    /// Each Description string has two parts split by '|'. The part before the bar is a readable
    /// label and the part after it a group name; here the group is Buchen, and later flags use
    /// Stammdaten, KORE, Auswertungen and Sonstiges.
    /// </summary>
    [IsFeld(true)]
    [Description("Buchung hinzufügen|Buchen")]
    public bool Recht_Buchungen_Hinzufuegen { get; set; }

    [IsFeld(true)]
    [Description("Buchung ändern|Buchen")]
    public bool Recht_Buchungen_Aendern { get; set; }

    /// <summary>
    /// The property and its column say Loeschen while the label says stornieren. Only the
    /// Description text carries that wording; the column name follows the property name.
    /// </summary>
    [IsFeld(true)]
    [Description("Buchung stornieren|Buchen")]
    public bool Recht_Buchungen_Loeschen { get; set; }

    [IsFeld(true)]
    [Description("Stapelbuchung hinzufügen|Buchen")]
    public bool Recht_Stapelbuchungen_Hinzufuegen { get; set; }

    [IsFeld(true)]
    [Description("Stapelbuchung ändern|Buchen")]
    public bool Recht_Stapelbuchungen_Aendern { get; set; }

    [IsFeld(true)]
    [Description("Stapelbuchung löschen|Buchen")]
    public bool Recht_Stapelbuchungen_Loeschen { get; set; }

    /// <summary>
    /// The Stammdaten group starts here. Most entities in it get a triple of Hinzufuegen, Aendern
    /// and Loeschen flags, each with its own Bit NOT NULL column in the CREATE TABLE statements.
    /// </summary>
    [IsFeld(true)]
    [Description("USt-Satz hinzufügen|Stammdaten")]
    public bool Recht_USt_Hinzufuegen { get; set; }

    [IsFeld(true)]
    [Description("USt-Satz ändern|Stammdaten")]
    public bool Recht_USt_Aendern { get; set; }

    [IsFeld(true)]
    [Description("USt-Satz löschen|Stammdaten")]
    public bool Recht_USt_Loeschen { get; set; }

    [IsFeld(true)]
    [Description("Sachkonto hinzufügen|Stammdaten")]
    public bool Recht_Konten_Hinzufuegen { get; set; }

    [IsFeld(true)]
    [Description("Sachkonto ändern|Stammdaten")]
    public bool Recht_Konten_Aendern { get; set; }

    [IsFeld(true)]
    [Description("Sachkonto löschen|Stammdaten")]
    public bool Recht_Konten_Loeschen { get; set; }

    /// <summary>
    /// Debitoren and Kreditoren each have a separate triple of flags. Granting one side grants
    /// nothing on the other.
    /// </summary>
    [IsFeld(true)]
    [Description("Debitor hinzufügen|Stammdaten")]
    public bool Recht_Debitoren_Hinzufuegen { get; set; }

    [IsFeld(true)]
    [Description("Debitor ändern|Stammdaten")]
    public bool Recht_Debitoren_Aendern { get; set; }

    [IsFeld(true)]
    [Description("Debitor löschen|Stammdaten")]
    public bool Recht_Debitoren_Loeschen { get; set; }

    [IsFeld(true)]
    [Description("Kreditor hinzufügen|Stammdaten")]
    public bool Recht_Kreditoren_Hinzufuegen { get; set; }

    [IsFeld(true)]
    [Description("Kreditor ändern|Stammdaten")]
    public bool Recht_Kreditoren_Aendern { get; set; }

    [IsFeld(true)]
    [Description("Kreditor löschen|Stammdaten")]
    public bool Recht_Kreditoren_Loeschen { get; set; }

    [IsFeld(true)]
    [Description("Land hinzufügen|Stammdaten")]
    public bool Recht_Laender_Hinzufuegen { get; set; }

    [IsFeld(true)]
    [Description("Land ändern|Stammdaten")]
    public bool Recht_Laender_Aendern { get; set; }

    [IsFeld(true)]
    [Description("Land löschen|Stammdaten")]
    public bool Recht_Laender_Loeschen { get; set; }

    [IsFeld(true)]
    [Description("Gliederungskennzahlen hinzufügen|Stammdaten")]
    public bool Recht_Gliederungskennzahlen_Hinzufuegen { get; set; }

    [IsFeld(true)]
    [Description("Gliederungskennzahlen ändern|Stammdaten")]
    public bool Recht_Gliederungskennzahlen_Aendern { get; set; }

    [IsFeld(true)]
    [Description("Gliederungskennzahlen löschen|Stammdaten")]
    public bool Recht_Gliederungskennzahlen_Loeschen { get; set; }

    [IsFeld(true)]
    [Description("Stapel hinzufügen|Stammdaten")]
    public bool Recht_Stapel_Hinzufuegen { get; set; }

    [IsFeld(true)]
    [Description("Stapel ändern|Stammdaten")]
    public bool Recht_Stapel_Aendern { get; set; }

    [IsFeld(true)]
    [Description("Stapel löschen|Stammdaten")]
    public bool Recht_Stapel_Loeschen { get; set; }

    [IsFeld(true)]
    [Description("Zahlungsziel hinzufügen|Stammdaten")]
    public bool Recht_Zahlungsziel_Hinzufuegen { get; set; }

    [IsFeld(true)]
    [Description("Zahlungsziel ändern|Stammdaten")]
    public bool Recht_Zahlungsziel_Aendern { get; set; }

    [IsFeld(true)]
    [Description("Zahlungsziel löschen|Stammdaten")]
    public bool Recht_Zahlungsziel_Loeschen { get; set; }

    [IsFeld(true)]
    [Description("Währung hinzufügen|Stammdaten")]
    public bool Recht_Waehrung_Hinzufuegen { get; set; }

    [IsFeld(true)]
    [Description("Währung ändern|Stammdaten")]
    public bool Recht_Waehrung_Aendern { get; set; }

    [IsFeld(true)]
    [Description("Währung löschen|Stammdaten")]
    public bool Recht_Waehrung_Loeschen { get; set; }

    [IsFeld(true)]
    [Description("Zessionsvermerk hinzufügen|Stammdaten")]
    public bool Recht_Zessionsvermerke_Hinzufuegen { get; set; }

    [IsFeld(true)]
    [Description("Zessionsvermerk ändern|Stammdaten")]
    public bool Recht_Zessionsvermerke_Aendern { get; set; }

    [IsFeld(true)]
    [Description("Zessionsvermerk löschen|Stammdaten")]
    public bool Recht_Zessionsvermerke_Loeschen { get; set; }

    /// <summary>
    /// The labels shorten the wording to "Aufbau", but the column keeps the full property name,
    /// Recht_Jahresabschluss_Aufbauten_*, exactly as written in the SQL.
    /// </summary>
    [IsFeld(true)]
    [Description("Aufbau hinzufügen|Stammdaten")]
    public bool Recht_Jahresabschluss_Aufbauten_Hinzufuegen { get; set; }

    [IsFeld(true)]
    [Description("Aufbau ändern|Stammdaten")]
    public bool Recht_Jahresabschluss_Aufbauten_Aendern { get; set; }

    [IsFeld(true)]
    [Description("Aufbau löschen|Stammdaten")]
    public bool Recht_Jahresabschluss_Aufbauten_Loeschen { get; set; }

    /// <summary>
    /// The property names say EDIFACT while the labels say SEPA Überweisung. The names must stay as
    /// they are because the CREATE TABLE text uses the same column names.
    /// </summary>
    [IsFeld(true)]
    [Description("SEPA Überweisung hinzufügen|Stammdaten")]
    public bool Recht_EDIFACT_Ueberweisung_Hinzufuegen { get; set; }

    [IsFeld(true)]
    [Description("SEPA Überweisung ändern|Stammdaten")]
    public bool Recht_EDIFACT_Ueberweisung_Aendern { get; set; }

    [IsFeld(true)]
    [Description("SEPA Überweisung löschen|Stammdaten")]
    public bool Recht_EDIFACT_Ueberweisung_Loeschen { get; set; }

    /// <summary>
    /// The open-item flags come as two triples, OPDebitor and OPKreditor, and their labels read
    /// "Debitoren OP" and "Kreditoren OP".
    /// </summary>
    [IsFeld(true)]
    [Description("Debitoren OP hinzufügen|Stammdaten")]
    public bool Recht_OPDebitor_Hinzufuegen { get; set; }

    [IsFeld(true)]
    [Description("Debitoren OP ändern|Stammdaten")]
    public bool Recht_OPDebitor_Aendern { get; set; }

    [IsFeld(true)]
    [Description("Debitoren OP löschen|Stammdaten")]
    public bool Recht_OPDebitor_Loeschen { get; set; }

    [IsFeld(true)]
    [Description("Kreditoren OP hinzufügen|Stammdaten")]
    public bool Recht_OPKreditor_Hinzufuegen { get; set; }

    [IsFeld(true)]
    [Description("Kreditoren OP ändern|Stammdaten")]
    public bool Recht_OPKreditor_Aendern { get; set; }

    [IsFeld(true)]
    [Description("Kreditoren OP löschen|Stammdaten")]
    public bool Recht_OPKreditor_Loeschen { get; set; }

    [IsFeld(true)]
    [Description("Mahnung hinzufügen|Stammdaten")]
    public bool Recht_Mahnung_Hinzufuegen { get; set; }

    [IsFeld(true)]
    [Description("Mahnung ändern|Stammdaten")]
    public bool Recht_Mahnung_Aendern { get; set; }

    [IsFeld(true)]
    [Description("Mahnung löschen|Stammdaten")]
    public bool Recht_Mahnung_Loeschen { get; set; }

    /// <summary>
    /// In the CREATE TABLE text the Banken columns appear after Recht_Datenbank_Sichern rather than
    /// beside the other Stammdaten columns. Look for a column by name rather than by position.
    /// </summary>
    [IsFeld(true)]
    [Description("Bank hinzufügen|Stammdaten")]
    public bool Recht_Banken_Hinzufuegen { get; set; }

    [IsFeld(true)]
    [Description("Bank ändern|Stammdaten")]
    public bool Recht_Banken_Aendern { get; set; }

    [IsFeld(true)]
    [Description("Bank löschen|Stammdaten")]
    public bool Recht_Banken_Loeschen { get; set; }

    /// <summary>
    /// The property names say EDIFACT_Kontoauszugzeile while the labels start with Cremul. The
    /// column names in the SQL follow the property names.
    /// </summary>
    [IsFeld(true)]
    [Description("Cremul Kontoauszugzeile hinzufügen|Stammdaten")]
    public bool Recht_EDIFACT_Kontoauszugzeile_Hinzufuegen { get; set; }

    [IsFeld(true)]
    [Description("Cremul Kontoauszugzeile ändern|Stammdaten")]
    public bool Recht_EDIFACT_Kontoauszugzeile_Aendern { get; set; }

    [IsFeld(true)]
    [Description("Cremul Kontoauszugzeile löschen|Stammdaten")]
    public bool Recht_EDIFACT_Kontoauszugzeile_Loeschen { get; set; }

    /// <summary>
    /// Neither CREATE TABLE statement contains these three AfA flags. Their columns come only from
    /// the version 103 step in UpdateDatabaseObject, which adds them without a NOT NULL clause,
    /// unlike every created column.
    /// </summary>
    [IsFeld(true)]
    [Description("Anlagegüter hinzufügen|Stammdaten")]
    public bool Recht_AfA_Hinzufuegen { get; set; }

    [IsFeld(true)]
    [Description("Anlagegüter ändern|Stammdaten")]
    public bool Recht_AfA_Aendern { get; set; }

    [IsFeld(true)]
    [Description("Anlagegüter löschen|Stammdaten")]
    public bool Recht_AfA_Loeschen { get; set; }


    /// <summary>
    /// The KORE group starts here: triples for Kostenstelle, Kostenträger, Kostenaufteilungsschema
    /// and BAB settings, then one flag per cost-accounting report. These names use lowercase
    /// suffixes (hinzufuegen, aendern, loeschen), and the SQL repeats that spelling exactly.
    /// </summary>
    [IsFeld(true)]
    [Description("Kostenstelle hinzufügen|KORE")]
    public bool Recht_FB_Kostenstelle_hinzufuegen { get; set; }

    [IsFeld(true)]
    [Description("Kostenstelle ändern|KORE")]
    public bool Recht_FB_Kostenstelle_aendern { get; set; }

    [IsFeld(true)]
    [Description("Kostenstelle löschen|KORE")]
    public bool Recht_FB_Kostenstelle_loeschen { get; set; }

    [IsFeld(true)]
    [Description("Kostenträger hinzufügen|KORE")]
    public bool Recht_FB_Kostentraeger_hinzufuegen { get; set; }

    [IsFeld(true)]
    [Description("Kostenträger ändern|KORE")]
    public bool Recht_FB_Kostentraeger_aendern { get; set; }

    [IsFeld(true)]
    [Description("Kostenträger löschen|KORE")]
    public bool Recht_FB_Kostentraeger_loeschen { get; set; }

    [IsFeld(true)]
    [Description("Kostenaufteilungsschema hinzufügen|KORE")]
    public bool Recht_FB_Kostenaufteilungsschema_hinzufuegen { get; set; }

    [IsFeld(true)]
    [Description("Kostenaufteilungsschema ändern|KORE")]
    public bool Recht_FB_Kostenaufteilungsschema_aendern { get; set; }

    [IsFeld(true)]
    [Description("Kostenaufteilungsschema löschen|KORE")]
    public bool Recht_FB_Kostenaufteilungsschema_loeschen { get; set; }

    /// <summary>
    /// The BAB settings flags keep the compact name BABEinstellungen in both the properties and the
    /// columns, while the label writes "BAB Einstellung".
    /// </summary>
    [IsFeld(true)]
    [Description("BAB Einstellung hinzufügen|KORE")]
    public bool Recht_FB_BABEinstellungen_hinzufuegen { get; set; }

    [IsFeld(true)]
    [Description("BAB Einstellung ändern|KORE")]
    public bool Recht_FB_BABEinstellungen_aendern { get; set; }

    [IsFeld(true)]
    [Description("BAB Einstellung löschen|KORE")]
    public bool Recht_FB_BABEinstellungen_loeschen { get; set; }

    /// <summary>
    /// From here on each KORE report has a single flag rather than a triple, and every name shares
    /// the prefix Recht_FB_KoReAuswertungen_.
    /// </summary>
    [IsFeld(true)]
    [Description("Auswertung Kostenstellenträgerübersicht|KORE")]
    public bool Recht_FB_KoReAuswertungen_KostenstellentraegerUebersicht { get; set; }

    [IsFeld(true)]
    [Description("Auswertung BAB|KORE")]
    public bool Recht_FB_KoReAuswertungen_Betriebsabrechnungsbogen { get; set; }

    [IsFeld(true)]
    [Description("Auswertung Kostenstellen/Kostenträger|KORE")]
    public bool Recht_FB_KoReAuswertungen_AuswertungKostenstellentraeger { get; set; }

    [IsFeld(true)]
    [Description("Auswertung Saldenliste Kostenstellen/Kostenträger|KORE")]
    public bool Recht_FB_KoReAuswertungen_SaldenlisteKostenstellentraeger { get; set; }

    [IsFeld(true)]
    [Description("Auswertung Journal Kostenstellen/Kostenträger|KORE")]
    public bool Recht_FB_KoReAuswertungen_JournalKostenstellentraeger { get; set; }

    [IsFeld(true)]
    [Description("Auswertung Kostenartenaufteilung|KORE")]
    public bool Recht_FB_KoReAuswertungen_Kostenartenaufteilung { get; set; }

    [IsFeld(true)]
    [Description("Auswertung Kostenhierarchie|KORE")]
    public bool Recht_FB_KoReAuswertungen_Kostenhierarchie { get; set; }


    /// <summary>
    /// The Auswertungen group starts here, with one flag per report, mostly ending in _drucken. The
    /// EA and FB prefixes differ from flag to flag, and the columns repeat them exactly, so they
    /// cannot be unified in only one place.
    /// </summary>
    [IsFeld(true)]
    [Description("Buchungsjournal|Auswertungen")]
    public bool Recht_EA_Buchungsjournal_drucken { get; set; }

    [IsFeld(true)]
    [Description("Kontoblatt|Auswertungen")]
    public bool Recht_EA_Kontoblatt_drucken { get; set; }

    [IsFeld(true)]
    [Description("Kontenplan|Auswertungen")]
    public bool Recht_EA_Kontenplan_drucken { get; set; }

    [IsFeld(true)]
    [Description("Saldenliste|Auswertungen")]
    public bool Recht_EA_Saldenliste_drucken { get; set; }

    [IsFeld(true)]
    [Description("Umsatzsteuervoranmeldung|Auswertungen")]
    public bool Recht_EA_UST_Voranmeldung_drucken { get; set; }

    [IsFeld(true)]
    [Description("Kammerumlage|Auswertungen")]
    public bool Recht_EA_Kammerumlage_drucken { get; set; }

    [IsFeld(true)]
    [Description("Umsatzsteuerverprobung|Auswertungen")]
    public bool Recht_EA_UStVP_drucken { get; set; }

    [IsFeld(true)]
    [Description("Kassenbuch|Auswertungen")]
    public bool Recht_EA_Kassenbuch_drucken { get; set; }

    [IsFeld(true)]
    [Description("Bankbuch|Auswertungen")]
    public bool Recht_EA_Bankbuch_drucken { get; set; }

    [IsFeld(true)]
    [Description("Kassenbuch sortiert|Auswertungen")]
    public bool Recht_EA_Kassenbuch_sortiert_drucken { get; set; }

    [IsFeld(true)]
    [Description("Bankbuch sortiert|Auswertungen")]
    public bool Recht_EA_Bankbuch_sortiert_drucken { get; set; }

    /// <summary>
    /// This flag sits in the Auswertungen group even though its name also contains USt, like the
    /// Stammdaten flags Recht_USt_*. The two sets are distinct columns.
    /// </summary>
    [IsFeld(true)]
    [Description("Zusammenfassende Meldung|Auswertungen")]
    public bool Recht_FB_USt_Zusammenfassende_Meldung_drucken { get; set; }

    [IsFeld(true)]
    [Description("GuV|Auswertungen")]
    public bool Recht_FB_GuV_drucken { get; set; }

    [IsFeld(true)]
    [Description("Bilanz|Auswertungen")]
    public bool Recht_FB_Bilanz_drucken { get; set; }

    /// <summary>
    /// The open-item list, account statement, payment behaviour and sales statistics reports each
    /// come as a separate Debitor and Kreditor flag. Each pair is two independent columns.
    /// </summary>
    [IsFeld(true)]
    [Description("OP-Liste Debitoren|Auswertungen")]
    public bool Recht_FB_OPListe_Debitor_drucken { get; set; }

    [IsFeld(true)]
    [Description("OP-Liste Kreditoren|Auswertungen")]
    public bool Recht_FB_OPListe_Kreditor_drucken { get; set; }

    /// <summary>
    /// This is the one flag in the Auswertungen group named for carrying something out
    /// (durchfuehren) rather than printing. Its Description still places it in that group.
    /// </summary>
    [IsFeld(true)]
    [Description("Mahnlauf|Auswertungen")]
    public bool Recht_FB_Mahnlauf_durchfuehren { get; set; }

    [IsFeld(true)]
    [Description("Kontoauszug Debitor|Auswertungen")]
    public bool Recht_FB_Kontoauszug_Debitor_drucken { get; set; }

    [IsFeld(true)]
    [Description("Kontoauszug Kreditor|Auswertungen")]
    public bool Recht_FB_Kontoauszug_Kreditor_drucken { get; set; }

    [IsFeld(true)]
    [Description("KER|Auswertungen")]
    public bool Recht_FB_KER_drucken { get; set; }

    /// <summary>
    /// E1a, E1b and E1c are three separate flags, each with its own column, so any one of these
    /// reports can be granted without the others.
    /// </summary>
    [IsFeld(true)]
    [Description("E1a|Auswertungen")]
    public bool Recht_FB_E1a_drucken { get; set; }

    [IsFeld(true)]
    [Description("E1b|Auswertungen")]
    public bool Recht_FB_E1b_drucken { get; set; }

    [IsFeld(true)]
    [Description("E1c|Auswertungen")]
    public bool Recht_FB_E1c_drucken { get; set; }

    [IsFeld(true)]
    [Description("Zahlungsverhalten Debitoren|Auswertungen")]
    public bool Recht_FB_Zahlungsverhalten_Debitor_drucken { get; set; }

    [IsFeld(true)]
    [Description("Zahlungsverhalten Kreditoren|Auswertungen")]
    public bool Recht_FB_Zahlungsverhalten_Kreditor_drucken { get; set; }

    [IsFeld(true)]
    [Description("Umsatzstatistik Debitoren|Auswertungen")]
    public bool Recht_FB_Umsatzstatistik_Debitor_drucken { get; set; }

    [IsFeld(true)]
    [Description("Umsatzstatistik Kreditoren|Auswertungen")]
    public bool Recht_FB_Umsatzstatistik_Kreditor_drucken { get; set; }

    [IsFeld(true)]
    [Description("Soll- Istvergleich|Auswertungen")]
    public bool Recht_FB_SollIstvergleich_drucken { get; set; }

    [IsFeld(true)]
    [Description("Reporting|Auswertungen")]
    public bool Recht_FB_Reporting_drucken { get; set; }

    [IsFeld(true)]
    [Description("OP's nach Fälligkeit|Auswertungen")]
    public bool Recht_FB_OPsFaelligkeit_drucken { get; set; }

    [IsFeld(true)]
    [Description("K1|Auswertungen")]
    public bool Recht_FB_K1_drucken { get; set; }

    [IsFeld(true)]
    [Description("Liquiditätsvorschau|Auswertungen")]
    public bool Recht_FB_Liquiditaetsvorschau_drucken { get; set; }

    /// <summary>
    /// Despite its place among the FB-prefixed report flags, this one carries the EA prefix in both
    /// its property name and its column.
    /// </summary>
    [IsFeld(true)]
    [Description("Kassenjournal|Auswertungen")]
    public bool Recht_EA_Kassenjournal_drucken { get; set; }

    [IsFeld(true)]
    [Description("Zahllastliste|Auswertungen")]
    public bool Recht_FB_Zahllastliste_drucken { get; set; }

    [IsFeld(true)]
    [Description("E6|Auswertungen")]
    public bool Recht_FB_E6_drucken { get; set; }

    [IsFeld(true)]
    [Description("Grafische Auswertungen|Auswertungen")]
    public bool Recht_FB_Grafische_Auswertungen_drucken { get; set; }

    [IsFeld(true)]
    [Description("Betriebliche Kennzahlen|Auswertungen")]
    public bool Recht_FB_Betriebliche_Kennzahlen_drucken { get; set; }

    [IsFeld(true)]
    [Description("Mandantenstammblatt|Auswertungen")]
    public bool Recht_FB_Mandantenstammblatt_drucken { get; set; }

    [IsFeld(true)]
    [Description("Wareneingangsbuch|Auswertungen")]
    public bool Recht_FB_Wareneingangsbuch_drucken { get; set; }

    /// <summary>
    /// The Sonstiges group starts here, with administrative functions whose labels are not tied to
    /// a single record type.
    /// </summary>
    [IsFeld(true)]
    [Description("Datenbank sichern|Sonstiges")]
    public bool Recht_Datenbank_Sichern { get; set; }

    /// <summary>
    /// This flag is itself a column of the same table that the object describes, so it is stored
    /// alongside the rights it governs.
    /// </summary>
    [IsFeld(true)]
    [Description("Systembenutzer verwalten|Sonstiges")]
    public bool Recht_FB_SystembenutzerVerwalten { get; set; }

    /// <summary>
    /// The label says Kurzauszug while the property and column say Kontenueberwachung. Only the
    /// names match the SQL.
    /// </summary>
    [IsFeld(true)]
    [Description("Kurzauszug|Sonstiges")]
    public bool Recht_FB_Kontenueberwachung { get; set; }

    [IsFeld(true)]
    [Description("Kontrollzentrum|Sonstiges")]
    public bool Recht_Kontrollzentrum { get; set; }

    [IsFeld(true)]
    [Description("Datenbank archivieren|Sonstiges")]
    public bool Recht_Datenbank_Archivieren { get; set; }

    /// <summary>
    /// This is the only flag without a Description attribute, so it carries no label or group text.
    /// Its column is still created as Bit NOT NULL like the others.
    /// </summary>
    [IsFeld(true)]
    public bool Recht_AlleMandanten { get; set; }

    #endregion PROPERTIES

    #region ENUMS

    /// <summary>
    /// A nested enum holding the single value OK, reached from outside as
    /// cSystembenutzer_FiBu.enValidation.
    /// </summary>
    public enum enValidation
    {
      OK
    }

    #endregion ENUMS

    #region METHODS

    #region OVERRIDE

    /// <summary>
    /// Creates the whole table in one statement on conn, with no transaction because none is passed
    /// to cCommand. Every permission column is Bit NOT NULL with no DEFAULT clause, so an insert
    /// into a freshly created table must give a value for each of them. The column order here
    /// differs from the property order above.
    /// </summary>
    public override void DatenbanktabelleErstellen(cConnection conn)
    {
      // The statement is built in pieces only to keep the source lines readable. Each Append ends
      // with ", " except the last, which closes the column list with ")". Dropping that separator
      // between pieces would run two column definitions together.
      StringBuilder sb = new StringBuilder();

      // The Access branch types the key as Short, and the other branch uses smallint. Apart from
      // that one word the two statements are identical, so a new column must be added to both.
      if (this.Provider == cConnection.enProvider.Access)
      {
        // The AfA columns are absent from this list as well; they appear only through the version
        // 103 upgrade.
        sb.Append("CREATE TABLE [Systembenutzer_FiBu] ([Nr] Short PRIMARY KEY, [Recht_Buchungen_Hinzufuegen] Bit NOT NULL, [Recht_Buchungen_Aendern] Bit NOT NULL, ");
        sb.Append("[Recht_Buchungen_Loeschen] Bit NOT NULL, [Recht_Stapelbuchungen_Hinzufuegen] Bit NOT NULL, [Recht_Stapelbuchungen_Aendern] Bit NOT NULL, ");
        sb.Append("[Recht_Stapelbuchungen_Loeschen] Bit NOT NULL, [Recht_USt_Hinzufuegen] Bit NOT NULL, [Recht_USt_Aendern] Bit NOT NULL, [Recht_USt_Loeschen] Bit NOT NULL, ");
        sb.Append("[Recht_Konten_Hinzufuegen] Bit NOT NULL, [Recht_Konten_Aendern] Bit NOT NULL, [Recht_Konten_Loeschen] Bit NOT NULL, [Recht_Debitoren_Hinzufuegen] Bit NOT NULL, ");
        sb.Append("[Recht_Debitoren_Aendern] Bit NOT NULL, [Recht_Debitoren_Loeschen] Bit NOT NULL, [Recht_Kreditoren_Hinzufuegen] Bit NOT NULL, [Recht_Kreditoren_Aendern] Bit NOT NULL, ");
        sb.Append("[Recht_Kreditoren_Loeschen] Bit NOT NULL, [Recht_Laender_Hinzufuegen] Bit NOT NULL, [Recht_Laender_Aendern] Bit NOT NULL, [Recht_Laender_Loeschen] Bit NOT NULL, ");
        sb.Append("[Recht_Gliederungskennzahlen_Hinzufuegen] Bit NOT NULL, [Recht_Gliederungskennzahlen_Aendern] Bit NOT NULL, [Recht_Gliederungskennzahlen_Loeschen] Bit NOT NULL, ");
        sb.Append("[Recht_Stapel_Hinzufuegen] Bit NOT NULL, [Recht_Stapel_Aendern] Bit NOT NULL, [Recht_Stapel_Loeschen] Bit NOT NULL, [Recht_Zahlungsziel_Hinzufuegen] Bit NOT NULL, ");
        sb.Append("[Recht_Zahlungsziel_Aendern] Bit NOT NULL, [Recht_Zahlungsziel_Loeschen] Bit NOT NULL, [Recht_Waehrung_Hinzufuegen] Bit NOT NULL, [Recht_Waehrung_Aendern] Bit NOT NULL, ");
        sb.Append("[Recht_Waehrung_Loeschen] Bit NOT NULL, [Recht_Zessionsvermerke_Hinzufuegen] Bit NOT NULL, [Recht_Zessionsvermerke_Aendern] Bit NOT NULL, [Recht_Zessionsvermerke_Loeschen] Bit NOT NULL, ");
        sb.Append("[Recht_Jahresabschluss_Aufbauten_Hinzufuegen] Bit NOT NULL, [Recht_Jahresabschluss_Aufbauten_Aendern] Bit NOT NULL, [Recht_Jahresabschluss_Aufbauten_Loeschen] Bit NOT NULL, ");
        sb.Append("[Recht_EDIFACT_Ueberweisung_Hinzufuegen] Bit NOT NULL, [Recht_EDIFACT_Ueberweisung_Aendern] Bit NOT NULL, [Recht_EDIFACT_Ueberweisung_Loeschen] Bit NOT NULL, ");
        sb.Append("[Recht_OPDebitor_Hinzufuegen] Bit NOT NULL, [Recht_OPDebitor_Aendern] Bit NOT NULL, [Recht_OPDebitor_Loeschen] Bit NOT NULL, [Recht_OPKreditor_Hinzufuegen] Bit NOT NULL, [Recht_OPKreditor_Aendern] Bit NOT NULL, ");
        sb.Append("[Recht_OPKreditor_Loeschen] Bit NOT NULL, [Recht_Mahnung_Hinzufuegen] Bit NOT NULL, [Recht_Mahnung_Aendern] Bit NOT NULL, [Recht_Mahnung_Loeschen] Bit NOT NULL, ");
        sb.Append("[Recht_EA_Buchungsjournal_drucken] Bit NOT NULL, [Recht_EA_Kontoblatt_drucken] Bit NOT NULL, [Recht_EA_Kontenplan_drucken] Bit NOT NULL, [Recht_EA_Saldenliste_drucken] Bit NOT NULL, ");
        sb.Append("[Recht_EA_UST_Voranmeldung_drucken] Bit NOT NULL, [Recht_EA_Kammerumlage_drucken] Bit NOT NULL, [Recht_EA_UStVP_drucken] Bit NOT NULL, [Recht_EA_Kassenbuch_drucken] Bit NOT NULL, ");
        sb.Append("[Recht_EA_Bankbuch_drucken] Bit NOT NULL, [Recht_EA_Kassenbuch_sortiert_drucken] Bit NOT NULL, [Recht_EA_Bankbuch_sortiert_drucken] Bit NOT NULL, [Recht_FB_USt_Zusammenfassende_Meldung_drucken] Bit NOT NULL, ");
        sb.Append("[Recht_FB_GuV_drucken] Bit NOT NULL, [Recht_FB_Bilanz_drucken] Bit NOT NULL, [Recht_FB_OPListe_Debitor_drucken] Bit NOT NULL, [Recht_FB_OPListe_Kreditor_drucken] Bit NOT NULL, ");
        sb.Append("[Recht_FB_Mahnlauf_durchfuehren] Bit NOT NULL, [Recht_Datenbank_Sichern] Bit NOT NULL, [Recht_Banken_Hinzufuegen] Bit NOT NULL, [Recht_Banken_Aendern] Bit NOT NULL, [Recht_Banken_Loeschen] Bit NOT NULL, ");
        sb.Append("[Recht_EDIFACT_Kontoauszugzeile_Hinzufuegen] Bit NOT NULL, [Recht_EDIFACT_Kontoauszugzeile_Aendern] Bit NOT NULL, [Recht_EDIFACT_Kontoauszugzeile_Loeschen] Bit NOT NULL, ");
        sb.Append("[Recht_FB_Kontoauszug_Debitor_drucken] Bit NOT NULL, [Recht_FB_Kontoauszug_Kreditor_drucken] Bit NOT NULL, [Recht_FB_KER_drucken] Bit NOT NULL, [Recht_FB_E1a_drucken] Bit NOT NULL, ");
        sb.Append("[Recht_FB_E1b_drucken] Bit NOT NULL, [Recht_FB_E1c_drucken] Bit NOT NULL, [Recht_FB_Zahlungsverhalten_Debitor_drucken] Bit NOT NULL, [Recht_FB_Zahlungsverhalten_Kreditor_drucken] Bit NOT NULL, ");
        sb.Append("[Recht_FB_Umsatzstatistik_Debitor_drucken] Bit NOT NULL, [Recht_FB_Umsatzstatistik_Kreditor_drucken] Bit NOT NULL, ");
        sb.Append("[Recht_FB_SystembenutzerVerwalten] Bit NOT NULL, [Recht_FB_SollIstvergleich_drucken] Bit NOT NULL, [Recht_FB_Reporting_drucken] Bit NOT NULL, [Recht_FB_OPsFaelligkeit_drucken] Bit NOT NULL, ");
        sb.Append("[Recht_FB_Kontenueberwachung] Bit NOT NULL, [Recht_FB_K1_drucken] Bit NOT NULL, [Recht_AlleMandanten] Bit NOT NULL, [Recht_Kontrollzentrum] Bit NOT NULL, [Recht_FB_Kostenstelle_hinzufuegen] Bit NOT NULL, ");
        sb.Append("[Recht_FB_Kostenstelle_aendern] Bit NOT NULL, [Recht_FB_Kostenstelle_loeschen] Bit NOT NULL, [Recht_FB_Kostentraeger_hinzufuegen] Bit NOT NULL, [Recht_FB_Kostentraeger_aendern] Bit NOT NULL, ");
        sb.Append("[Recht_FB_Kostentraeger_loeschen] Bit NOT NULL, [Recht_FB_Kostenaufteilungsschema_hinzufuegen] Bit NOT NULL, [Recht_FB_Kostenaufteilungsschema_aendern] Bit NOT NULL, ");
        sb.Append("[Recht_FB_Kostenaufteilungsschema_loeschen] Bit NOT NULL, [Recht_FB_BABEinstellungen_hinzufuegen] Bit NOT NULL, [Recht_FB_BABEinstellungen_aendern] Bit NOT NULL, [Recht_FB_BABEinstellungen_loeschen] Bit NOT NULL, ");
        sb.Append("[Recht_FB_KoReAuswertungen_KostenstellentraegerUebersicht] Bit NOT NULL, [Recht_FB_KoReAuswertungen_Betriebsabrechnungsbogen] Bit NOT NULL, [Recht_FB_KoReAuswertungen_AuswertungKostenstellentraeger] Bit NOT NULL, ");
        sb.Append("[Recht_FB_KoReAuswertungen_SaldenlisteKostenstellentraeger] Bit NOT NULL, [Recht_FB_KoReAuswertungen_JournalKostenstellentraeger] Bit NOT NULL, [Recht_FB_KoReAuswertungen_Kostenartenaufteilung] Bit NOT NULL, ");
        sb.Append("[Recht_FB_KoReAuswertungen_Kostenhierarchie] Bit NOT NULL, [Recht_Datenbank_Archivieren] Bit NOT NULL, [Recht_FB_Liquiditaetsvorschau_drucken] Bit NOT NULL, [Recht_EA_Kassenjournal_drucken] Bit NOT NULL, ");
        sb.Append("[Recht_FB_Zahllastliste_drucken] Bit NOT NULL, [Recht_FB_E6_drucken] Bit NOT NULL, [Recht_FB_Grafische_Auswertungen_drucken] Bit NOT NULL, [Recht_FB_Betriebliche_Kennzahlen_drucken] Bit NOT NULL, ");
        sb.Append("[Recht_FB_Mandantenstammblatt_drucken] Bit NOT NULL, [Recht_FB_Wareneingangsbuch_drucken] Bit NOT NULL)");
      }
      else
      {
        // The non-Access branch has the same column list and order as the Access text, with only
        // the key typed smallint instead of Short.
        sb.Append("CREATE TABLE [Systembenutzer_FiBu] ([Nr] smallint PRIMARY KEY, [Recht_Buchungen_Hinzufuegen] Bit NOT NULL, [Recht_Buchungen_Aendern] Bit NOT NULL, ");
        sb.Append("[Recht_Buchungen_Loeschen] Bit NOT NULL, [Recht_Stapelbuchungen_Hinzufuegen] Bit NOT NULL, [Recht_Stapelbuchungen_Aendern] Bit NOT NULL, ");
        sb.Append("[Recht_Stapelbuchungen_Loeschen] Bit NOT NULL, [Recht_USt_Hinzufuegen] Bit NOT NULL, [Recht_USt_Aendern] Bit NOT NULL, [Recht_USt_Loeschen] Bit NOT NULL, ");
        sb.Append("[Recht_Konten_Hinzufuegen] Bit NOT NULL, [Recht_Konten_Aendern] Bit NOT NULL, [Recht_Konten_Loeschen] Bit NOT NULL, [Recht_Debitoren_Hinzufuegen] Bit NOT NULL, ");
        sb.Append("[Recht_Debitoren_Aendern] Bit NOT NULL, [Recht_Debitoren_Loeschen] Bit NOT NULL, [Recht_Kreditoren_Hinzufuegen] Bit NOT NULL, [Recht_Kreditoren_Aendern] Bit NOT NULL, ");
        sb.Append("[Recht_Kreditoren_Loeschen] Bit NOT NULL, [Recht_Laender_Hinzufuegen] Bit NOT NULL, [Recht_Laender_Aendern] Bit NOT NULL, [Recht_Laender_Loeschen] Bit NOT NULL, ");
        sb.Append("[Recht_Gliederungskennzahlen_Hinzufuegen] Bit NOT NULL, [Recht_Gliederungskennzahlen_Aendern] Bit NOT NULL, [Recht_Gliederungskennzahlen_Loeschen] Bit NOT NULL, ");
        sb.Append("[Recht_Stapel_Hinzufuegen] Bit NOT NULL, [Recht_Stapel_Aendern] Bit NOT NULL, [Recht_Stapel_Loeschen] Bit NOT NULL, [Recht_Zahlungsziel_Hinzufuegen] Bit NOT NULL, ");
        sb.Append("[Recht_Zahlungsziel_Aendern] Bit NOT NULL, [Recht_Zahlungsziel_Loeschen] Bit NOT NULL, [Recht_Waehrung_Hinzufuegen] Bit NOT NULL, [Recht_Waehrung_Aendern] Bit NOT NULL, ");
        sb.Append("[Recht_Waehrung_Loeschen] Bit NOT NULL, [Recht_Zessionsvermerke_Hinzufuegen] Bit NOT NULL, [Recht_Zessionsvermerke_Aendern] Bit NOT NULL, [Recht_Zessionsvermerke_Loeschen] Bit NOT NULL, ");
        sb.Append("[Recht_Jahresabschluss_Aufbauten_Hinzufuegen] Bit NOT NULL, [Recht_Jahresabschluss_Aufbauten_Aendern] Bit NOT NULL, [Recht_Jahresabschluss_Aufbauten_Loeschen] Bit NOT NULL, ");
        sb.Append("[Recht_EDIFACT_Ueberweisung_Hinzufuegen] Bit NOT NULL, [Recht_EDIFACT_Ueberweisung_Aendern] Bit NOT NULL, [Recht_EDIFACT_Ueberweisung_Loeschen] Bit NOT NULL, ");
        sb.Append("[Recht_OPDebitor_Hinzufuegen] Bit NOT NULL, [Recht_OPDebitor_Aendern] Bit NOT NULL, [Recht_OPDebitor_Loeschen] Bit NOT NULL, [Recht_OPKreditor_Hinzufuegen] Bit NOT NULL, [Recht_OPKreditor_Aendern] Bit NOT NULL, ");
        sb.Append("[Recht_OPKreditor_Loeschen] Bit NOT NULL, [Recht_Mahnung_Hinzufuegen] Bit NOT NULL, [Recht_Mahnung_Aendern] Bit NOT NULL, [Recht_Mahnung_Loeschen] Bit NOT NULL, ");
        sb.Append("[Recht_EA_Buchungsjournal_drucken] Bit NOT NULL, [Recht_EA_Kontoblatt_drucken] Bit NOT NULL, [Recht_EA_Kontenplan_drucken] Bit NOT NULL, [Recht_EA_Saldenliste_drucken] Bit NOT NULL, ");
        sb.Append("[Recht_EA_UST_Voranmeldung_drucken] Bit NOT NULL, [Recht_EA_Kammerumlage_drucken] Bit NOT NULL, [Recht_EA_UStVP_drucken] Bit NOT NULL, [Recht_EA_Kassenbuch_drucken] Bit NOT NULL, ");
        sb.Append("[Recht_EA_Bankbuch_drucken] Bit NOT NULL, [Recht_EA_Kassenbuch_sortiert_drucken] Bit NOT NULL, [Recht_EA_Bankbuch_sortiert_drucken] Bit NOT NULL, [Recht_FB_USt_Zusammenfassende_Meldung_drucken] Bit NOT NULL, ");
        sb.Append("[Recht_FB_GuV_drucken] Bit NOT NULL, [Recht_FB_Bilanz_drucken] Bit NOT NULL, [Recht_FB_OPListe_Debitor_drucken] Bit NOT NULL, [Recht_FB_OPListe_Kreditor_drucken] Bit NOT NULL, ");
        sb.Append("[Recht_FB_Mahnlauf_durchfuehren] Bit NOT NULL, [Recht_Datenbank_Sichern] Bit NOT NULL, [Recht_Banken_Hinzufuegen] Bit NOT NULL, [Recht_Banken_Aendern] Bit NOT NULL, [Recht_Banken_Loeschen] Bit NOT NULL, ");
        sb.Append("[Recht_EDIFACT_Kontoauszugzeile_Hinzufuegen] Bit NOT NULL, [Recht_EDIFACT_Kontoauszugzeile_Aendern] Bit NOT NULL, [Recht_EDIFACT_Kontoauszugzeile_Loeschen] Bit NOT NULL, ");
        sb.Append("[Recht_FB_Kontoauszug_Debitor_drucken] Bit NOT NULL, [Recht_FB_Kontoauszug_Kreditor_drucken] Bit NOT NULL, [Recht_FB_KER_drucken] Bit NOT NULL, [Recht_FB_E1a_drucken] Bit NOT NULL, ");
        sb.Append("[Recht_FB_E1b_drucken] Bit NOT NULL, [Recht_FB_E1c_drucken] Bit NOT NULL, [Recht_FB_Zahlungsverhalten_Debitor_drucken] Bit NOT NULL, [Recht_FB_Zahlungsverhalten_Kreditor_drucken] Bit NOT NULL, ");
        sb.Append("[Recht_FB_Umsatzstatistik_Debitor_drucken] Bit NOT NULL, [Recht_FB_Umsatzstatistik_Kreditor_drucken] Bit NOT NULL, ");
        sb.Append("[Recht_FB_SystembenutzerVerwalten] Bit NOT NULL, [Recht_FB_SollIstvergleich_drucken] Bit NOT NULL, [Recht_FB_Reporting_drucken] Bit NOT NULL, [Recht_FB_OPsFaelligkeit_drucken] Bit NOT NULL, ");
        sb.Append("[Recht_FB_Kontenueberwachung] Bit NOT NULL, [Recht_FB_K1_drucken] Bit NOT NULL, [Recht_AlleMandanten] Bit NOT NULL, [Recht_Kontrollzentrum] Bit NOT NULL, [Recht_FB_Kostenstelle_hinzufuegen] Bit NOT NULL, ");
        sb.Append("[Recht_FB_Kostenstelle_aendern] Bit NOT NULL, [Recht_FB_Kostenstelle_loeschen] Bit NOT NULL, [Recht_FB_Kostentraeger_hinzufuegen] Bit NOT NULL, [Recht_FB_Kostentraeger_aendern] Bit NOT NULL, ");
        sb.Append("[Recht_FB_Kostentraeger_loeschen] Bit NOT NULL, [Recht_FB_Kostenaufteilungsschema_hinzufuegen] Bit NOT NULL, [Recht_FB_Kostenaufteilungsschema_aendern] Bit NOT NULL, ");
        sb.Append("[Recht_FB_Kostenaufteilungsschema_loeschen] Bit NOT NULL, [Recht_FB_BABEinstellungen_hinzufuegen] Bit NOT NULL, [Recht_FB_BABEinstellungen_aendern] Bit NOT NULL, [Recht_FB_BABEinstellungen_loeschen] Bit NOT NULL, ");
        sb.Append("[Recht_FB_KoReAuswertungen_KostenstellentraegerUebersicht] Bit NOT NULL, [Recht_FB_KoReAuswertungen_Betriebsabrechnungsbogen] Bit NOT NULL, [Recht_FB_KoReAuswertungen_AuswertungKostenstellentraeger] Bit NOT NULL, ");
        sb.Append("[Recht_FB_KoReAuswertungen_SaldenlisteKostenstellentraeger] Bit NOT NULL, [Recht_FB_KoReAuswertungen_JournalKostenstellentraeger] Bit NOT NULL, [Recht_FB_KoReAuswertungen_Kostenartenaufteilung] Bit NOT NULL, ");
        sb.Append("[Recht_FB_KoReAuswertungen_Kostenhierarchie] Bit NOT NULL, [Recht_Datenbank_Archivieren] Bit NOT NULL, [Recht_FB_Liquiditaetsvorschau_drucken] Bit NOT NULL, [Recht_EA_Kassenjournal_drucken] Bit NOT NULL, ");
        sb.Append("[Recht_FB_Zahllastliste_drucken] Bit NOT NULL, [Recht_FB_E6_drucken] Bit NOT NULL, [Recht_FB_Grafische_Auswertungen_drucken] Bit NOT NULL, [Recht_FB_Betriebliche_Kennzahlen_drucken] Bit NOT NULL, ");
        sb.Append("[Recht_FB_Mandantenstammblatt_drucken] Bit NOT NULL, [Recht_FB_Wareneingangsbuch_drucken] Bit NOT NULL)");
      }

      // The command is created without a transaction, unlike the upgrade path. The using block
      // disposes it even if ExecuteNonQuery throws, and such an exception leaves this method,
      // since nothing here catches it.
      using (cCommand cmd = new cCommand(sb.ToString(), conn))
      {
        cmd.ExecuteNonQuery();
      }
    }

    /// <summary>
    /// Receives one schema version number per call, and only 103 triggers work. For example,
    /// version 102 skips the block and returns true, while version 103 runs the ALTER TABLE and
    /// then returns true. Every path that finishes returns true; a failing ALTER ends the call with
    /// the exception from ExecuteNonQuery instead, since there is no catch.
    /// </summary>
    public override bool UpdateDatabaseObject(cConnection conn, System.Data.Common.DbTransaction trans, int version)
    {
      if (version == 103)
      {
        // Both branches below assign sql, so this initial value never reaches the command.
        string sql = string.Empty;
        if (this.Provider == cConnection.enProvider.Access)
        {
          // The Access syntax uses ADD COLUMN followed by three comma-separated definitions in one
          // statement. None of them has NOT NULL, so these columns do not share the constraint of
          // the created ones.
          sql = "ALTER TABLE [Systembenutzer_FiBu] ADD COLUMN [Recht_AfA_Hinzufuegen] Bit, [Recht_AfA_Aendern] Bit, [Recht_AfA_Loeschen] Bit";
        }
        else
        {
          // The non-Access syntax omits the COLUMN keyword but otherwise adds the same three AfA
          // columns with the same Bit type and no NOT NULL.
          sql = "ALTER TABLE [Systembenutzer_FiBu] ADD [Recht_AfA_Hinzufuegen] Bit, [Recht_AfA_Aendern] Bit, [Recht_AfA_Loeschen] Bit";
        }
        // This command, unlike table creation, is given the caller's trans. Committing or rolling
        // back is left to the caller, because this method does neither.
        using (cCommand cmd = new cCommand(sql, conn, trans))
        {
          cmd.ExecuteNonQuery();
        }
      }
      // Reached for every version number, whether or not a step ran, so the return value never
      // distinguishes "nothing to do" from "change applied".
      return true;
    }

    #endregion OVERRIDE

    #endregion METHODS
  }
}
