/*
 * Models one fixed asset stored in the AFA table and builds its depreciation schedule, one
 * cAFA_Detail row per fiscal year. BerechneAFANeu chooses a path by AFATyp, then calls
 * berechneafaDetail once per year, passing running totals, the fiscal-year window and flags by ref
 * so each call continues from the previous year. For straight-line assets, berechneAfAAenderung
 * then reworks the rows using the loaded change records, and BerechneAFANeu closes any remaining
 * balance and the residual value. LoadFromDB fills the account display fields and the change list
 * that the calculation reads. Validation, table creation, schema updates, list views and inventory
 * numbering share the connection settings set in the constructor.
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
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading.Tasks;

namespace PribeRel.AFA
{
    /// <summary>
    /// Persistent asset record. The base class maps the [IsFeld] properties to columns of the table
    /// named in the constructor. The DisplayIn... attributes give column captions, order and
    /// visibility for grids and dropdowns.
    /// </summary>
    public class cAFA : cDatabaseObject
    {
        /// <summary>
        /// Result codes of ValidateObject. The checks run in a fixed order and only the first
        /// failing one is returned, so one call reports at most one problem.
        /// </summary>
        public enum enValidation
        {
            OK,
            KeineInventarnummer,
            InventarnummerVorhanden,
            KeineBezeichnung,
            KeineAfa,
            WechselAfaJahr,
            KeinAnlagekonto,
            AnlageKontoGleichAFAKonto,
            GemischteAFAPlusAFASatzAenderung,
            AFASatzAenderungAnschaffungsjahr
        }

        /// <summary>
        /// The integer values are what the AFATyp column stores and what the calculation compares
        /// against, partly as literals such as 0 for GWG and 1 for linear. Reordering or inserting
        /// members would change the meaning of existing rows.
        /// </summary>
        public enum enAFATyp
        {
            Geringwertig,
            Linear,
            Gemischt,
            Betriebsgebaeude,
            Wohngebaeude,
            Manuell,
            Keine
        }

        /// <summary>
        /// Objektguid. Indentifiziert das Objekt in einer Datenbank. Objektguid einer Tabelle darf in jeder Datenbank nur einmal verwendet werden.
        /// </summary>
        private const String objectGUID = "{0E5C66EA-5112-4903-A1A4-ABD69CF127D1}";

        /// <summary>
        /// Set to false at the start of each BerechneAFANeu call. berechneafaDetail sets it to true
        /// once straight-line depreciation first exceeds the declining amount. It then stays true
        /// for the remaining years of that schedule.
        /// </summary>
        private bool wechselDegressivZuLinear;
        /// <summary>
        /// Straight-line amount for the mixed type. It is recalculated each year until the switch
        /// to straight-line happens. After the switch it is no longer updated, so every later year
        /// reuses the amount from the switch year.
        /// </summary>
        private Double lineareAFA;
       
        /// <summary>
        /// Change records for this asset (partial additions, partial disposals, unplanned
        /// write-downs, value adjustments). The constructor creates an empty list,
        /// AFAAenderungenLaden replaces it, and BerechneAFANeu sets it to null when the acquisition
        /// cost is negative.
        /// </summary>
        List<cAFAAenderung> _afaaenderungen;

        #region Eigenschaften

        /// <summary>
        /// Liste aller Änderungen eines Anlageguts
        /// </summary>
        public List<cAFAAenderung> AFAAenderungen
        {
            get
            {
                // Hands out the live list, so callers see and change the same instances the
                // calculation uses. It is null after BerechneAFANeu has run with a negative
                // acquisition cost.
                return _afaaenderungen;
            }
        }

        /// <summary>
        /// Fortlaufende Nummer
        /// </summary>
        [IsFeld(true)]
        [IsPrimaryKey(true)]
        [DisplayInDropdown(Columnname = "Nr", ColumnCaption = "Nr", PrimaryKeyField = true, Visible = false, VisibleIndex = -1)]
        [DisplayInGrid(Columnname = "Nr", ColumnCaption = "Nr", PrimaryKeyField = true, Visible = false, VisibleIndex = -1)]
        public int Nr { get; set; }

        /// <summary>
        /// Eindeutige ID, um auch nach Änderung des Primärschlüssels verlinkte Daten zu halten.
        /// </summary>
        [IsFeld(true)]
        public Guid AFAGuid { get; set; }

        /// <summary>
        /// Inventarnummer
        /// </summary>
        [IsFeld(true)]
        [DisplayInDropdown(Columnname = "Inventarnummer", ColumnCaption = "Inventarnummer", Visible = true, VisibleIndex = 1, SortIndex = 0, SortOrder = cGridDisplayColumn.enSortOrder.Ascending)]
        [DisplayInGrid(Columnname = "Inventarnummer", ColumnCaption = "Inventarnummer", Visible = true, VisibleIndex = 1, SortIndex = 0, SortOrder = cGridDisplayColumn.enSortOrder.Ascending)]
        public String Inventarnummer{ get; set; }

        /// <summary>
        /// Bezeichnung
        /// </summary>
        [IsFeld(true)]
        [DisplayInDropdown(Columnname = "Bezeichnung", ColumnCaption = "Bezeichnung", Visible = true, VisibleIndex = 2)]
        [DisplayInGrid(Columnname = "Bezeichnung", ColumnCaption = "Bezeichnung", Visible = true, VisibleIndex = 2)]
        public String Bezeichnung { get; set; }

        /// <summary>
        /// Anschaffungsdatum
        /// </summary>
        [IsFeld(true)]
        [DisplayInGrid(Columnname = "Anschaffungsdatum", ColumnCaption = "Anschaffungsdatum", Visible = true, VisibleIndex = 3, DisplayStyle = cGridDisplayColumn.enGridDisplayStyle.Date)]
        public DateTime Anschaffungsdatum { get; set; }

        /// <summary>
        /// Datum der Inbetriebnahme
        /// </summary>
        [IsFeld(true)]
        [DisplayInGrid(Columnname = "Inbetriebnahme", ColumnCaption = "Inbetriebnahme", Visible = true, VisibleIndex = 4, DisplayStyle = cGridDisplayColumn.enGridDisplayStyle.Date)]
        public DateTime Inbetriebnahme { get; set; }

        /// <summary>
        /// Nutzungsdauer in Jahren
        /// </summary>
        [IsFeld(true)]
        [DisplayInGrid(Columnname = "Nutzungsdauer", ColumnCaption = "Nutzungsdauer", Visible = true, VisibleIndex = 5, DisplayStyle = cGridDisplayColumn.enGridDisplayStyle.Numeric, Nachkommastellen = 2)]
        public Double Nutzungsdauer { get; set; }

        /// <summary>
        /// AFA Satz in % pro Jahr
        /// </summary>
        [IsFeld(true)]
        [DisplayInGrid(Columnname = "AFASatz", ColumnCaption = "AFA Satz", Visible = true, VisibleIndex = 6, DisplayStyle = cGridDisplayColumn.enGridDisplayStyle.Numeric, Nachkommastellen = 2)]
        public Double AFASatz { get; set; }

        /// <summary>
        /// Anschaffungskosten
        /// </summary>
        [IsFeld(true)]
        [DisplayInGrid(Columnname = "Anschaffungskosten", ColumnCaption = "Anschaffungskosten", Visible = true, VisibleIndex = 7, DisplayStyle = cGridDisplayColumn.enGridDisplayStyle.Numeric, Nachkommastellen = 2)]
        public Double Anschaffungskosten { get; set; }

        /// <summary>
        /// Datum des Ausscheidens
        /// </summary>
        [IsFeld(true)]
        [DisplayInGrid(Columnname = "Ausgeschieden_am", ColumnCaption = "Ausgeschieden am", Visible = true, VisibleIndex = 8, DisplayStyle = cGridDisplayColumn.enGridDisplayStyle.Date)]
        public DateTime? Ausgeschieden_am{ get; set; }

        /// <summary>
        /// Beweglich oder unbeweglich
        /// </summary>
        [IsFeld(true)]
        [DisplayInGrid(Columnname = "Beweglich", ColumnCaption = "Beweglich", Visible = true, VisibleIndex = 9, DisplayStyle = cGridDisplayColumn.enGridDisplayStyle.Boolean)]
        public bool Beweglich { get; set; }

        /// <summary>
        /// Buchwert beim Ausscheiden
        /// </summary>
        [IsFeld(true)]
        [DisplayInGrid(Columnname = "Buchwert_bei_Ausscheidung", ColumnCaption = "BW beim Ausscheiden", Visible = true, VisibleIndex = 11, DisplayStyle = cGridDisplayColumn.enGridDisplayStyle.Numeric, Nachkommastellen = 2)]
        public Double Buchwert_bei_Ausscheidung { get; set; }

        /// <summary>
        /// Begünstigungsfähige Investition
        /// </summary>
        [IsFeld(true)]
        [DisplayInGrid(Columnname = "KMUFoerderung", ColumnCaption = "begünstigungsfähige Investition", Visible = false, VisibleIndex = -1, DisplayStyle = cGridDisplayColumn.enGridDisplayStyle.Boolean)]
        public bool KMUFoerderung { get; set; }

        /// <summary>
        ///  Begünstigungsfähige Investition Wertpapiere
        /// </summary>
        [IsFeld(true)]
        [DisplayInGrid(Columnname = "KMUFoerderungWertpapier", ColumnCaption = "begünstigungsfähige Investition Wertpapiere", Visible = false, VisibleIndex = -1, DisplayStyle = cGridDisplayColumn.enGridDisplayStyle.Boolean)]
        public bool KMUFoerderungWertpapier { get; set; }

        /// <summary>
        /// Vorzeitige AFA in % im ersten Jahr
        /// </summary>
        [IsFeld(true)]
        [DisplayInGrid(Columnname = "VorzeitigeAFA", ColumnCaption = "vorzeitige AFA", Visible = false, VisibleIndex = -1, DisplayStyle = cGridDisplayColumn.enGridDisplayStyle.Boolean)]
        public Double VorzeitigeAFA { get; set; }

        /// <summary>
        /// Erinnerungswert
        /// </summary>
        [IsFeld(true)]
        [DisplayInGrid(Columnname = "Erinnerungswert", ColumnCaption = "Erinnerungswert", Visible = false, VisibleIndex = -1, DisplayStyle = cGridDisplayColumn.enGridDisplayStyle.Numeric, Nachkommastellen = 2)]
        public Double Erinnerungswert { get; set; }

        /// <summary>
        /// Konto für die Buchungen der monatlichen/jährlichen Abschreibungen
        /// </summary>
        [IsFeld(true)]
        public Int32? AFAKonto { get; set; }

        /// <summary>
        /// AFA für das Jahr und alle Folgejahre ändern (Ja=true / Nein=False)
        /// </summary>
        [IsFeld(true)]
        public bool AFAAenderung { get; set; }

        /// <summary>
        /// Geplante AFAAenderung für dieses Jahr
        /// </summary>
        [IsFeld(true)]
        [DisplayInGrid(Columnname = "NeueAFAAbJahr", ColumnCaption = "Änderung AfA Satz ab Jahr", Visible = false, VisibleIndex = -1, DisplayStyle = cGridDisplayColumn.enGridDisplayStyle.Standard)]
        public Int32? NeueAFAAbJahr { get; set; }

        /// <summary>
        /// Wert um den AFA-Satz für das Jahr und alle Folgejahre zu ändern
        /// </summary>
        [IsFeld(true)]
        [DisplayInGrid(Columnname = "NeuerAFASatz", ColumnCaption = "Geänderter AfA Satz", Visible = false, VisibleIndex = -1, DisplayStyle = cGridDisplayColumn.enGridDisplayStyle.Numeric, Nachkommastellen = 2)]
        public Double? NeuerAFASatz { get; set; }

        /// <summary>
        /// Free-text note. Its column is added by one of the schema update steps in
        /// UpdateDatabaseObject and is read back in the list query.
        /// </summary>
        [IsFeld(true)]
        [DisplayInGrid(Columnname = "Anmerkung", ColumnCaption = "Anmerkung", Visible = false, VisibleIndex = -1)]
        public string Anmerkung { get; set; }

        /// <summary>
        /// Stored as a double. Its column is added by a schema update step and it is one of the
        /// columns returned by the list query.
        /// </summary>
        [IsFeld(true)]
        [DisplayInGrid(Columnname = "IFB", ColumnCaption = "IFB", Visible = false, VisibleIndex = -1, DisplayStyle = cGridDisplayColumn.enGridDisplayStyle.Numeric, Nachkommastellen = 2)]
        public Double IFB { get; set; }

        /// <summary>
        /// Anlagekonto
        /// </summary>
        [IsFeld(true)]
        public Int32 Konto { get; set; }

        /// <summary>
        /// Lieferantennummer
        /// </summary>
        [IsFeld(true)]
        public Int32? LieferantenNr { get; set; }

        /// <summary>
        /// Lieferant
        /// </summary>
        [IsFeld(true)]
        [DisplayInGrid(Columnname = "Lieferantenname", ColumnCaption = "Lieferantenname", Visible = false, VisibleIndex = -1)]
        public String Lieferantenname { get; set; }

        /// <summary>
        /// Belegdatum
        /// </summary>
        [IsFeld(true)]
        public DateTime? Belegdatum { get; set; }

        /// <summary>
        /// Laufende Buchungsnummer für den Import
        /// </summary>
        [IsFeld(true)]
        public Int32? BuchungNr { get; set; }

        /// <summary>
        /// Fortlaufende Splitnummer für den Import
        /// </summary>
        [IsFeld(true)]
        public Int32? Splitnr { get; set; }

        /// <summary>
        /// Stapelbuchung?
        /// </summary>
        [IsFeld(true)]
        public bool Stapel { get; set; }

        /// <summary>
        /// Datum der letzten Änderung
        /// </summary>
        [IsFeld(true)]
        [DisplayInGrid(Columnname = "Geaendert_am", ColumnCaption = "Geändert am", Visible = false, VisibleIndex = -1, DisplayStyle = cGridDisplayColumn.enGridDisplayStyle.DateTime)]
        [DataType(DataType = cParameter.enDataType.DateTime)]
        public DateTime Geaendert_am { get; set; }

        /// <summary>
        /// Windowsusername des letzten Änderers
        /// </summary>
        [IsFeld(true)]
        [DisplayInGrid(Columnname = "Geaendert_von", ColumnCaption = "Geändert von", Visible = false, VisibleIndex = -1)]
        public String Geaendert_von { get; set; }

        /// <summary>
        /// Kontonummer des Anlagekontos (wird nicht in der db persistiert)
        /// </summary>
        [DisplayInGrid(Columnname = "Anlagekontonummer", ColumnCaption = "Anlagekontonummer", Visible = false, VisibleIndex = -1)]
        public String Anlagekontonummer { get; set; }

        /// <summary>
        /// Bezeichnung des Kontos (wird nicht in der db persistiert)
        /// </summary>
        [DisplayInGrid(Columnname = "Anlagekontobezeichnung", ColumnCaption = "Anlagekontobezeichnung", Visible = false, VisibleIndex = -1)]
        public String Anlagekontobezeichnung { get; set; }

        /// <summary>
        /// Kontonummer des AFA-Kontos (wird nicht in der db persistiert)
        /// </summary>
        [DisplayInGrid(Columnname = "AFAKontonummer", ColumnCaption = "AfA-Kontonummer", Visible = false, VisibleIndex = -1)]
        public String AFAKontonummer { get; set; }

        /// <summary>
        /// Bezeichnung des AFA-Kontos (wird nicht in der db persistiert)
        /// </summary>
        [DisplayInGrid(Columnname = "AFAKontobezeichnung", ColumnCaption = "AfA-Kontobezeichnung", Visible = false, VisibleIndex = -1)]
        public String AFAKontobezeichnung { get; set; }

        /// <summary>
        /// Mandant: Nurfür Server-DB
        /// </summary>
        [IsFeld(true, IsFeldAttribute.enDatabaseType.SQLServer)]
        public Int32? Mandant { get; set; }

        /// <summary>
        /// AfA-Typ 
        /// 0 = GWG
        /// 1 = Lineare AfA
        /// 2 = Gemischte AfA
        /// 3 = Betriebsgebäude
        /// 4 = Wohngebäude 
        /// 5 = manuell verbuchte AfA
        /// 6 = keine AfA
        /// </summary>
        [IsFeld(true)]
        public int AFATyp { get; set; }

        /// <summary>
        /// Bezeichnung des AfA-Typ (wird nicht in der db persistiert)
        /// </summary>
        [DisplayInGrid(Columnname = "AFATypBezeichnung", ColumnCaption = "AfA-Typ", Visible = false, VisibleIndex = -1)]
        public string AFATypBezeichnung { get; set; }

        /// <summary>
        /// Kept as a string rather than a Guid. The schema update step creates it as a 70-character
        /// text column under both providers.
        /// </summary>
        [IsFeld(true)]
        public string KostenstelleGuid { get; set; }

        /// <summary>
        /// Same storage as KostenstelleGuid and added by the same schema update step.
        /// </summary>
        [IsFeld(true)]
        public string KostentraegerGuid { get; set; }
        #endregion

        /// <summary>
        /// Sets everything the base class needs before any database call: the connection, the
        /// provider, the dialog texts, the table name, the object GUID and the dropdown display and
        /// value members.
        /// </summary>
        public cAFA(String connectionstring, cConnection.enProvider provider)
        {
            // Connectionstring setzen
            this.ConnectionString = connectionstring;

            // DB-Provider setzen
            this.Provider = provider;

            // Texte der Dispositionsklasse setzen
            this.NeuSpeichernText = "Soll das neue Anlagegut gespeichert werden?";
            // Prompt texts that the base class uses in its new, edit and delete dialogs for this
            // record type.
            this.AenderungenSpeichernText = "Sollen die Änderungen des aktuellen Anlageguts gespeichert werden?";
            this.NeuFormText = "Anlagegut neu";
            this.BearbeitenFormText = "Anlagegut bearbeiten";
            this.LoeschenFrageText = "Anlagegut löschen?";
            this.LoeschenFrageTextMehrfach = "Markierte Anlagegüter löschen?";

            // Datenbanktabellenname setzen
            this.Tabellenname = "AFA";

            // Objektguid für Klasse setzen
            this.ObjectGUID = objectGUID;

            // Feld setzen, welches in einer Dropdown als Textfeld angezeigt werden soll
            this.DisplayMember = "Inventarnummer";

            // Feld setzen, welches in einer Dropdown als Werte Member verwendet werden soll
            this.ValueMember = "Nr";

            // Starts with an empty change list so that the calculation also works on an object
            // that was never loaded. With an empty list, every change-processing branch is
            // skipped.
            _afaaenderungen = new List<cAFAAenderung>();
        }

        /// <summary>
        /// Counts whole calendar months between two dates, ignoring the day of the month and the
        /// order of the arguments. For example, the last day of one month and the first day of the
        /// next give 1, while two days in the same month give 0.
        /// </summary>
        private int getMonthDifference(DateTime startDate, DateTime endDate)
        {
            int monthsApart = Math.Abs(12 * (startDate.Year - endDate.Year) + startDate.Month - endDate.Month);
            return Math.Abs(monthsApart);
        }

        /// <summary>
        /// Finds the fiscal year that contains dt. It takes only the month and day from beginnWJ
        /// and tries each year of the loop in turn, building a window from that day up to the day
        /// before the same day one year later. Example: with a start of 1 July, a date in March
        /// falls into the window from 1 July of the previous year to 30 June of its own year. If no
        /// window fits, both outputs stay null and the method returns false.
        /// </summary>
        public bool FindWJ(DateTime beginnWJ, DateTime dt, out DateTime? von, out DateTime? bis)
        {
            von = null;
            bis = null;

            for (int year = 1980; year < 2200; year++)
            {
                DateTime currentBeginn = new DateTime(year, beginnWJ.Month, beginnWJ.Day);
                // End of the window is one year after the start, minus one day, so consecutive
                // windows touch without overlapping.
                DateTime currentEnd = currentBeginn.AddYears(1).AddDays(-1);
                if (dt >= currentBeginn && dt <= currentEnd)
                {
                    von = currentBeginn;
                    bis = currentEnd;
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Returns the total number of schedule years when the depreciation rate changes in
        /// NeueAFAAbJahr. Years already depreciated at the old rate are added to the years the
        /// remaining percentage needs at the new rate. If no change year is set, or if anything
        /// throws (for example when FindWJ finds no window and von.Value is read), the result is 1.
        /// </summary>
        private int nutzungsdauerBeiAFASatzAenderung(DateTime beginnWJ)
        {
            try
            {
                if (cHelper.VarToInt(NeueAFAAbJahr) == 0) return 1;
                
                DateTime? von = null;
                DateTime? bis = null;

                FindWJ(beginnWJ, Inbetriebnahme, out von, out bis);
                bool inbetriebnahmeHalbjahresAfa = false;

                // A first fiscal year counts as a half year when commissioning is six or more
                // calendar months after the window start. Example: with a January start,
                // commissioning in July gives a difference of 6, so the half-year rule applies.
                if (getMonthDifference(von.Value, Inbetriebnahme) >= 6)
                {
                    inbetriebnahmeHalbjahresAfa = true;
                }

                // 100 / AFASatz is the original life in years. The years already used, reduced by
                // 0.5 for a half first year, leave a remaining share of the life. Multiplying by
                // the old rate gives the remaining percentage, which is divided by the new rate
                // and rounded up. Example: rate 10 changed to 20 three full years after
                // commissioning: (10 - 3) * 10 / 20 = 3.5, rounded up to 4, plus 3 gives 7.
                var restbuchwert = 100 / AFASatz;
                var nutzungsjahre = NeueAFAAbJahr.Value - Inbetriebnahme.Year;
                var nenner = (nutzungsjahre - (inbetriebnahmeHalbjahresAfa ? 0.5 : 0));
                var ergebnis = (Math.Ceiling(((restbuchwert - nenner) * AFASatz / cHelper.VarToDbl(NeuerAFASatz))));

                if(inbetriebnahmeHalbjahresAfa)
                {
                    // Adds back the half year removed in the denominator. In the example above
                    // with a half first year: 7.5 * 10 / 20 = 3.75, rounded up to 4, plus 0.5
                    // gives 4.5, rounded up to 5, plus 3 gives 8.
                    ergebnis += 0.5;
                }

                return (int)Math.Ceiling(ergebnis) + ((int)nutzungsjahre);

            }
            catch { return 1;  }
        }

        /// <summary>
        /// Berechnung des AFA-Plans.
        /// Jede Listeneinträge entspricht einem Wirtschaftsjahr
        /// </summary>
        /// <param name="beginnWJ">Beginn des Wirtschaftsjahres</param>
        /// <returns>Eine Liste aller currentBeginn - Enddaten des Wirtschaftsjahres</returns>
        public List<cAFA_Detail> BerechneAFANeu(DateTime beginnWJ)
        {
            // Resets the mixed-type switch so that a previous calculation on the same object
            // cannot carry over into this one.
            this.wechselDegressivZuLinear = false;

            // Erinnerungswert setzen wenn Anschaffungskosten kleiner Null ist
            if (Anschaffungskosten < 0)
            {
                // A negative acquisition cost clears the residual value and drops the change list
                // on the object itself. Later calls therefore also run without changes until
                // AFAAenderungenLaden is called again.
                Erinnerungswert = 0;
                _afaaenderungen = null;
            }

            // State shared by ref with berechneafaDetail across the yearly loop. The flag turns on
            // in the year of a planned rate change and keeps the new per-year amount active from
            // then on.
            bool afaSatzAenderungAktiv = false;
            double afaSatzaenderungRestnutzungsdauer = 0;
            double restbuchwertBeiAFASatzAenderung = 0;

            // Liste für die erstellten Buchungsvorschläge
            List<cAFA_Detail> afadetail = new List<cAFA_Detail>();

            // Low-value asset: a single row. The full cost is written off only if commissioning
            // falls in the window that starts at beginnWJ itself, including its year, unlike
            // FindWJ, which uses only the month and day. Otherwise the row shows zero
            // depreciation. No book values are set on this row.
            if (AFATyp == 0) // AFA Typ für GWG
            {
                cAFA_Detail nachstahltyp1 = new cAFA_Detail();
                nachstahltyp1.Jahr = Inbetriebnahme.Year;

                if (Inbetriebnahme >= beginnWJ)
                {
                    if (Inbetriebnahme <= beginnWJ.AddYears(1).AddDays(-1))
                    {
                        nachstahltyp1.Abschreibung_lfd_Jahr = Anschaffungskosten;
                    }
                    else
                    {
                        nachstahltyp1.Abschreibung_lfd_Jahr = 0;
                    }

                }
                else
                {
                    nachstahltyp1.Abschreibung_lfd_Jahr = 0;
                }

                nachstahltyp1.Anschaffungskosten = Anschaffungskosten;
                afadetail.Add(nachstahltyp1);

                return afadetail;
            }
            // Manual assets skip this check, so a manual asset with a zero useful life still goes
            // through the yearly loop.
            if (AFATyp != (int)enAFATyp.Manuell)
            {
                // Zero useful life, or type Keine, gives one row in which the book value equals
                // the cost at both ends. If any value-adjustment change exists, that row is
                // discarded and the per-year adjustment schedule is returned instead.
                if (Nutzungsdauer == 0 || AFATyp == (int)enAFATyp.Keine)
                {
                    cAFA_Detail nutzungzero = new cAFA_Detail();
                    nutzungzero.Jahr = Inbetriebnahme.Year;
                    nutzungzero.Buchwert_0101 = Anschaffungskosten;
                    nutzungzero.Buchwert_3112 = Anschaffungskosten;
                    nutzungzero.Anschaffungskosten = Anschaffungskosten;
                    afadetail.Add(nutzungzero);

                    if (_afaaenderungen != null)
                    {
                        if (_afaaenderungen.FindAll(x => x.AenderungTyp == cAFAAenderung.enAFAAenderungTyp.Wertberichtigung).Count > 0)
                        {
                            return berechneWertberichtigungen(afadetail, beginnWJ);
                        }
                    }

                    return afadetail;
                }
            }

            DateTime? wjInbetriebnahmeVon = null;
            DateTime? wjInbetriebnahmeBis = null;

            // The fiscal-year window that contains commissioning is the starting point for the
            // first yearly row. berechneafaDetail moves it forward one year per later row.
            FindWJ(beginnWJ, Inbetriebnahme, out wjInbetriebnahmeVon, out wjInbetriebnahmeBis);

            
            // Commissioning outside every window the search tries yields an empty schedule.
            if (wjInbetriebnahmeVon == null) return afadetail;

            int nutzungsdauer = 0;
            // Without a planned rate change, the number of years is 100 / AFASatz rounded half
            // away from zero. For example, rate 12.5 gives 8 years, rate 15 gives 6.67 and
            // therefore 7, and rate 2.5 gives 40.
            if (!AFAAenderung)
            {
                // Nutzungsdauer mit Funktion f(x) = 100 / x berechnen
                nutzungsdauer = (int)Math.Round(100 / AFASatz, MidpointRounding.AwayFromZero);
            }
            else
            {
                nutzungsdauer = nutzungsdauerBeiAFASatzAenderung(beginnWJ);
            }

            // For manual assets the year count is the number of manual detail rows stored for this
            // AFAGuid. This overrides the count derived from the rate, and each stored row stands
            // for one year.
            if (AFATyp == (int)enAFATyp.Manuell)
            {
                cAFA_DetailManuell manuell = new cAFA_DetailManuell(ConnectionString, Provider);
                ListDictionary parameter = new ListDictionary();
                parameter.Add("AFAGuid", AFAGuid);
                using (DataTable tblmanuell = manuell.ErmittleTabellenWerte(parameter, new[] { "Nr" }))
                {
                    nutzungsdauer = tblmanuell.Rows.Count;
                }
                
            }

            // Wird bei der Berechnung des ersten Wirtschaftsjahres gesetzt
            var halbjahresafaaktiv = false;

            // These locals are passed by ref, so each call of berechneafaDetail starts from the
            // cumulative total, the disposal flag and the fiscal-year window left by the previous
            // call.
            Double kumuliereteAFA = 0;
            bool ausgeschieden = false;
            double anschaffungskosten = Anschaffungskosten;
            for (int cnt = 0; cnt < nutzungsdauer; cnt++)
            {
                // cnt is the zero-based year index. It is turned into the calendar year
                // Inbetriebnahme.Year + cnt inside the call.
                var nutzungdetail = berechneafaDetail(cnt, nutzungsdauer,beginnWJ, ref anschaffungskosten, ref wjInbetriebnahmeVon, ref wjInbetriebnahmeBis, ref kumuliereteAFA, ref ausgeschieden, ref halbjahresafaaktiv, ref afaSatzAenderungAktiv, ref restbuchwertBeiAFASatzAenderung,ref afaSatzaenderungRestnutzungsdauer);

                // Bei AFA-Ende abbrechen
                if (cHelper.Round(nutzungdetail.Abschreibung_lfd_Jahr, 2) == 0) break;

                // Buchungsvorschlag hinzufügen
                afadetail.Add(nutzungdetail);

                // Wenn Ausgeschieden true, Berechnung abbrechen
                if (ausgeschieden) break;
            }

            // AFA Änderungen verarbeiten
            if (AFATyp == 1 && _afaaenderungen != null && _afaaenderungen.Count > 0)
            {
                // Only the straight-line type (value 1) has its rows rebuilt with the change
                // records. The cumulative total is then taken from the last rebuilt row, so the
                // remainder check below uses the adjusted figures.
                afadetail = berechneAfAAenderung(afadetail, halbjahresafaaktiv, beginnWJ);
                if (afadetail.Count > 0)
                {
                    kumuliereteAFA = afadetail[afadetail.Count - 1].Kumulierte_Abschreibung;
                }
            }     

                // Closes any difference between the total depreciation and the cost, unless the
                // asset was disposed of. The cost compared against includes net partial additions
                // minus partial disposals, rounded to cents.
                if (!ausgeschieden && afadetail.Count > 0)
                {
                    if (_afaaenderungen != null && _afaaenderungen.Count > 0)
                    {
                        anschaffungskosten = cHelper.Round(anschaffungskosten + _afaaenderungen.Where(y => y.AenderungTyp == cAFAAenderung.enAFAAenderungTyp.Teilzugang).Sum(x=>x.AenderungWert), 2);
                        anschaffungskosten = cHelper.Round(anschaffungskosten - _afaaenderungen.Where(y => y.AenderungTyp == cAFAAenderung.enAFAAenderungTyp.Teilabgang).Sum(x => x.AenderungWert), 2);
                    }

                    // A difference after rounding means the loop ended before the whole cost was
                    // written off, for example because of the half first year or because of
                    // rounding of 100 / AFASatz.
                    if (cHelper.Round(kumuliereteAFA - anschaffungskosten,2) != 0)
                    {
                        // Wenn Halbjahresafa aktiv
                        if (halbjahresafaaktiv)
                        {
                            // Nächste Abschreibung mit dem Rest
                            cAFA_Detail nachstahlung = new cAFA_Detail();
                            // The extra row is the year after the last loop year. The window is
                            // moved one year on from the window the last loop call left behind.
                            // Example: cost 1000 at rate 20 with a half first year gives 100 and
                            // then four times 200, which is 900 after five rows, so this row takes
                            // the remaining 100.
                            var jahr = Inbetriebnahme.Year + nutzungsdauer;
                            wjInbetriebnahmeVon = wjInbetriebnahmeVon.Value.AddYears(1);
                            wjInbetriebnahmeBis = wjInbetriebnahmeBis.Value.AddYears(1);

                            nachstahlung.Jahr = jahr;
                            if(beginnWJ.Day==1 && beginnWJ.Month==1)
                            {
                                nachstahlung.JahrDarstellung = jahr.ToString();
                            }
                            else
                            {
                                nachstahlung.JahrDarstellung = wjInbetriebnahmeVon.Value.Year.ToString() + "/" + wjInbetriebnahmeBis.Value.Year.ToString();
                            }

                            // Copies the type label of the previous row, because this row
                            // continues the same method.
                            nachstahlung.AFATyp = afadetail[afadetail.Count -1].AFATyp;
                            nachstahlung.Abschreibung_lfd_Jahr = cHelper.Round(anschaffungskosten - kumuliereteAFA, 2);
                            nachstahlung.Buchwert_0101 = cHelper.Round(anschaffungskosten - kumuliereteAFA, 2);
                            nachstahlung.Abschreibung_lfd_Jahr = cHelper.Round(anschaffungskosten - kumuliereteAFA, 2);
                            nachstahlung.Anschaffungskosten = anschaffungskosten;
                            kumuliereteAFA = cHelper.Round(kumuliereteAFA + nachstahlung.Abschreibung_lfd_Jahr, 2);
                            nachstahlung.Kumulierte_Abschreibung = kumuliereteAFA;

                            nachstahlung.Buchwert_3112 = cHelper.Round(anschaffungskosten - kumuliereteAFA, 2);
                            nachstahlung.Von = wjInbetriebnahmeVon.Value;
                            nachstahlung.Bis = wjInbetriebnahmeBis.Value;
                            // The extra row represents the half year cut from the first year, so
                            // it shows half the annual rate.
                            nachstahlung.Satz = cHelper.Round(AFASatz / 2, 7);

                            afadetail.Add(nachstahlung);

                        }
                        else
                        {
                            if (afadetail.Count > 0)
                            {
                                // Without a half year, the remainder is added to the last existing
                                // row instead of creating a new one. Example: cost 100 at rate 30
                                // gives 3 years of 30; the missing 10 is added, so the last row
                                // shows 40 with an end book value of 0 and a cumulative total of
                                // 100.
                                afadetail[afadetail.Count - 1].Kumulierte_Abschreibung = anschaffungskosten;
                                afadetail[afadetail.Count - 1].Abschreibung_lfd_Jahr = cHelper.Round(afadetail[afadetail.Count-1].Abschreibung_lfd_Jahr + cHelper.Round(anschaffungskosten - kumuliereteAFA, 2), 2);
                                    afadetail[afadetail.Count - 1].Buchwert_3112 = 0;
                            }
                            
                        }
                    }
                }
                

            // Erinnerungswert berücksichtigen
            if (Erinnerungswert != 0 && afadetail.Count > 0)
            {
                // Asset still in use: the residual value is taken off the last row's depreciation
                // and cumulative total and stays as its end book value. A following "lfd." row
                // then carries the residual value with no depreciation. Example: residual 1 and
                // last amount 200 give 199 and an end book value of 1.
                if (!Ausgeschieden_am.HasValue)
                {
                    afadetail[afadetail.Count - 1].Kumulierte_Abschreibung = cHelper.Round(afadetail[afadetail.Count - 1].Kumulierte_Abschreibung - Erinnerungswert, 2);
                    afadetail[afadetail.Count - 1].Abschreibung_lfd_Jahr = cHelper.Round(afadetail[afadetail.Count - 1].Abschreibung_lfd_Jahr - Erinnerungswert, 2);
                    afadetail[afadetail.Count - 1].Buchwert_3112 = Erinnerungswert;

                    cAFA_Detail erinnerungswert = new cAFA_Detail();
                    erinnerungswert.Anschaffungskosten = anschaffungskosten;
                    erinnerungswert.Abschreibung_lfd_Jahr = 0;
                    erinnerungswert.Jahr = (afadetail[afadetail.Count - 1].Jahr) + 1;
                    erinnerungswert.Buchwert_0101 = Erinnerungswert;
                    erinnerungswert.Buchwert_3112 = Erinnerungswert;
                    erinnerungswert.Kumulierte_Abschreibung = afadetail[afadetail.Count - 1].Kumulierte_Abschreibung;
                    erinnerungswert.Erinnerungswert = true;
                    erinnerungswert.AFATyp = "Erinnerungsw.";
                    erinnerungswert.JahrDarstellung = "lfd.";
                    afadetail.Add(erinnerungswert);
                }
               
            }

            // Erinnerungswert berücksichtigen wenn Ausgeschieden true
            if (Erinnerungswert != 0 && afadetail.Count > 0)
            {
                // Asset disposed of after its schedule ended, so the loop never marked it as
                // disposed. The residual value is held back from the last row and then carried one
                // row per year up to the disposal year, in which it is written off and the book
                // value and cumulative total drop to zero.
                if (Ausgeschieden_am.HasValue)
                {
                    if (!ausgeschieden)
                    {
                        afadetail[afadetail.Count - 1].Kumulierte_Abschreibung = cHelper.Round(afadetail[afadetail.Count - 1].Kumulierte_Abschreibung - Erinnerungswert, 2);
                        afadetail[afadetail.Count - 1].Abschreibung_lfd_Jahr = cHelper.Round(afadetail[afadetail.Count - 1].Abschreibung_lfd_Jahr - Erinnerungswert, 2);
                        afadetail[afadetail.Count - 1].Buchwert_3112 = Erinnerungswert;

                        // Default end when no disposal date exists. It is replaced by the disposal
                        // date, which the enclosing check guarantees is present.
                        DateTime bis = beginnWJ.AddYears(1).AddDays(-1);
                        if (Ausgeschieden_am.HasValue)
                        {
                            bis = Ausgeschieden_am.Value;
                        }

                        // Continues with the calendar year after the last existing row. The loop
                        // adds no rows if that year is already past the disposal year.
                        int cnt = afadetail[afadetail.Count - 1].Jahr + 1;

                        var kumuliert = afadetail[afadetail.Count - 1].Kumulierte_Abschreibung;

                        for (int jahr = cnt; jahr <= bis.Year; jahr++)
                        {
                            cAFA_Detail ausgeschiedenEW = new cAFA_Detail();
                            ausgeschiedenEW.Anschaffungskosten = anschaffungskosten;
                            ausgeschiedenEW.Abschreibung_lfd_Jahr = 0;
                            ausgeschiedenEW.AFATyp = "Erinnerungsw.";
                            ausgeschiedenEW.Jahr = jahr;
                            if (beginnWJ.Day == 1 && beginnWJ.Month == 1)
                            {
                                ausgeschiedenEW.JahrDarstellung = jahr.ToString();
                            }
                            else
                            {
                                // With a non-calendar fiscal year, the label advances one window
                                // per added row, starting from the window the earlier steps left
                                // behind.
                                wjInbetriebnahmeVon = wjInbetriebnahmeVon.Value.AddYears(1);
                                wjInbetriebnahmeBis = wjInbetriebnahmeBis.Value.AddYears(1);
                                ausgeschiedenEW.JahrDarstellung = wjInbetriebnahmeVon.Value.Year.ToString() + "/" + wjInbetriebnahmeBis.Value.Year.ToString();
                            }
                            ausgeschiedenEW.Buchwert_0101 = Erinnerungswert;

                            // In the disposal year the residual value becomes that year's
                            // depreciation. Both the book value and the cumulative total are shown
                            // as zero in that row.
                            if (jahr == bis.Year)
                            {
                                ausgeschiedenEW.Buchwert_3112 = 0;
                                ausgeschiedenEW.Kumulierte_Abschreibung = 0;
                                ausgeschiedenEW.Abschreibung_lfd_Jahr = Erinnerungswert;
                            }
                            else
                            {
                                ausgeschiedenEW.Buchwert_3112 = Erinnerungswert;
                                ausgeschiedenEW.Kumulierte_Abschreibung = kumuliert;
                            }

                            ausgeschiedenEW.Erinnerungswert = true;
                            afadetail.Add(ausgeschiedenEW);
                        }
                    }
                }
            }

            return afadetail;
        }

        /// <summary>
        /// Builds the schedule for an asset without regular depreciation that has value
        /// adjustments. It produces one row per calendar year from the commissioning year up to the
        /// year of the latest adjustment, followed by a "lfd." summary row. The list passed in is
        /// cleared first. The caller only comes here when at least one adjustment exists, so taking
        /// element [0] after sorting finds an entry.
        /// </summary>
        private List<cAFA_Detail> berechneWertberichtigungen(List<cAFA_Detail> afadetail, DateTime beginnWJ)
        {
            afadetail.Clear();

            DateTime maxWbrWertbilanz = _afaaenderungen.Where(x => x.AenderungTyp == cAFAAenderung.enAFAAenderungTyp.Wertberichtigung).OrderByDescending(y => y.DatumAenderung).ToList()[0].DatumAenderung;

            DateTime? wjInbetriebnahmeVon = null;
            DateTime? wjInbetriebnahmeBis = null;

            FindWJ(beginnWJ, Inbetriebnahme, out wjInbetriebnahmeVon, out wjInbetriebnahmeBis);

            int von = Inbetriebnahme.Year;
            int bis = maxWbrWertbilanz.Year;

            double kumuliert = 0;

            double anschaffungskosten = Anschaffungskosten;

            double buchwert_3112 = 0;

            // Each row starts from the previous row's end book value. Negative adjustments count
            // as depreciation and raise the cumulative total; positive ones lower it. Example:
            // cost 1000, -200 in year 2 and +50 in year 3 give book values 1000, 800 and 850, with
            // cumulative totals 0, 200 and 150.
            for (int cnt = von; cnt <= bis; cnt++)
            {
                cAFA_Detail detail = new cAFA_Detail();
                detail.Jahr = cnt;
                // A window that lies inside one calendar year shows the plain year; otherwise the
                // label joins the start and end years with a slash.
                if (wjInbetriebnahmeVon.Value.Year == wjInbetriebnahmeBis.Value.Year)
                {
                    detail.JahrDarstellung = cnt.ToString();
                }
                else
                {
                    detail.JahrDarstellung = wjInbetriebnahmeVon.Value.Year.ToString() + "/" + wjInbetriebnahmeBis.Value.Year.ToString();
                }
               
                // Adds up all adjustments dated in this calendar year, so several adjustments in
                // one year make a single row.
                var wertberichtigung = (double)_afaaenderungen.Where(x => x.AenderungTyp == cAFAAenderung.enAFAAenderungTyp.Wertberichtigung && x.DatumAenderung.Year == cnt).Sum(y => y.AenderungWert);

                detail.ZuAbgang = wertberichtigung;

                if (wertberichtigung < 0)
                {
                    detail.Abschreibung_lfd_Jahr = Math.Abs(wertberichtigung);
                    kumuliert = cHelper.Round(kumuliert + Math.Abs(wertberichtigung),2);
                    detail.Kumulierte_Abschreibung = kumuliert;
                }
                else
                {
                    kumuliert = cHelper.Round(kumuliert - wertberichtigung, 2);
                    detail.Kumulierte_Abschreibung = kumuliert;
                }

                // The end book value is the start value plus the signed adjustment. It becomes the
                // start value of the next row.
                buchwert_3112 = cHelper.Round(anschaffungskosten + wertberichtigung,2);
               
                detail.Buchwert_0101 = anschaffungskosten;
                detail.Buchwert_3112 = buchwert_3112;

                detail.Anschaffungskosten = Anschaffungskosten;
                detail.AFATyp = "keine AfA";

                detail.Von = wjInbetriebnahmeVon.Value;
                detail.Bis = wjInbetriebnahmeBis.Value;
                afadetail.Add(detail);

                anschaffungskosten = buchwert_3112;

                wjInbetriebnahmeVon = wjInbetriebnahmeVon.Value.AddYears(1);
                wjInbetriebnahmeBis = wjInbetriebnahmeBis.Value.AddYears(1);
            }

            // AfA Details (abzüglich saldierter AfA-Wertberichtigungen)
            cAFA_Detail bilanz = new cAFA_Detail();
            // After the loop, anschaffungskosten already holds the last end book value, so the
            // summary row shows the same value at start and end.
            bilanz.Buchwert_0101 = anschaffungskosten;
            bilanz.Buchwert_3112 = buchwert_3112;
            bilanz.Anschaffungskosten = Anschaffungskosten;
            bilanz.JahrDarstellung = "lfd.";
            bilanz.AFATyp = "keine AfA";
            bilanz.Kumulierte_Abschreibung = kumuliert;
            afadetail.Add(bilanz);

            return afadetail;
        }

        /// <summary>
        /// Reworks straight-line rows produced by the yearly loop. It walks the rows in order and,
        /// for each row, applies every change dated on or before that row's end, so a change
        /// affects its own year and all later years. Partial additions add a yearly slice, partial
        /// disposals subtract one, and an unplanned write-down replaces the amount. Two final
        /// passes recompute the cumulative totals and book values from the per-row amounts and
        /// ZuAbgang values.
        /// </summary>
        private List<cAFA_Detail> berechneAfAAenderung(List<cAFA_Detail> afadetail, bool halbjahresafaaktiv, DateTime beginnWJ)
        {
            // teilzugang and teilabgang are running totals of change values, counted only in the
            // row where each change takes effect. The ...Aktuell variables hold the slice computed
            // for the current change in the current row.
            Double teilzugangAktuell = 0;
            Double teilabgangAktuell = 0;
            Double teilzugang = 0;
            Double teilabgang = 0;
            Int32 jahr = 0;

            // Remaining value of a partial addition at the point of a rate change. It is divided
            // by hilfsfaktor, the remaining years at the new rate.
            double anschaffungskosten = 0;
            double hilfsfaktor = 0;
            // Becomes true once the rate-change year is reached. From then on partial additions
            // are spread over hilfsfaktor instead of the remaining original life.
            bool afaAenderungTatigen = false;
            int nutzungsdauer = (int)Math.Round(100 / AFASatz, MidpointRounding.AwayFromZero);
            // Remaining value after an unplanned write-down. Later rows spread it over their
            // remaining years.
            double wertabgangsanteil = 0;
            double buchwertAbschreibungsTeilabgang = 0;

            // KumulierteAfA zurücksetzen
            foreach (cAFAAenderung aenderung in _afaaenderungen.FindAll(y=>y.AenderungTyp==cAFAAenderung.enAFAAenderungTyp.Teilzugang).OrderBy(x=>x.DatumAenderung))
            {
                // Clears the per-addition state kept on the change objects, so that a repeated
                // calculation does not build on totals from an earlier run. Only partial additions
                // are reset here.
                aenderung.RestbuchwertNachAFAAenderungBerechnet = false;
                aenderung.KumulierteAFA = 0;
            }

            foreach (var jahresdetail in afadetail)
            {
                // The calendar year follows from the row's position. IndexOf finds the position
                // because each row is a separate instance.
                jahr = Inbetriebnahme.Year + afadetail.IndexOf(jahresdetail);

                // In the rate-change year, the remaining years at the new rate are computed with
                // the same formula as nutzungsdauerBeiAFASatzAenderung, using the row index as the
                // years already used. The total life is also switched to the value from that
                // method. A null NeueAFAAbJahr never matches.
                if (jahr == NeueAFAAbJahr)
                {
                    var restbuchwert = 100 / AFASatz;
                    var nenner = (afadetail.IndexOf(jahresdetail) - (halbjahresafaaktiv ? 0.5 : 0));
                    hilfsfaktor = Math.Ceiling(((restbuchwert - nenner) * AFASatz / cHelper.VarToDbl(NeuerAFASatz)));

                    if (halbjahresafaaktiv)
                    {
                        hilfsfaktor = hilfsfaktor + 0.5;
                    }

                    afaAenderungTatigen = true;
                    nutzungsdauer = this.nutzungsdauerBeiAFASatzAenderung(beginnWJ);
                }

                foreach (var zugang in _afaaenderungen.OrderBy(x => x.DatumAenderung))
                {
                    if (zugang.DatumAenderung <= jahresdetail.Bis) // nur wenn Änderung im Zuge des Wj'es
                    {
                        switch (zugang.AenderungTyp)
                        {
                            case cAFAAenderung.enAFAAenderungTyp.Teilzugang:

                                // Position of the row whose window contains the change date. It
                                // equals the row count if no window contains the date.
                                int hilfesafifo = 0;
                                foreach (cAFA_Detail hilfes in afadetail)
                                {
                                    if (zugang.DatumAenderung >= hilfes.Von && zugang.DatumAenderung <= hilfes.Bis)
                                    {
                                        break;
                                    }

                                    hilfesafifo++;
                                }

                                // A partial addition made fewer than six calendar months before
                                // the end of its own row is marked as a half year. The flag stays
                                // on the change object for all later rows.
                                if (afadetail.IndexOf(jahresdetail) == hilfesafifo && getMonthDifference(zugang.DatumAenderung, jahresdetail.Bis) < 6)
                                {
                                    zugang.HalbjahresAFA = true;
                                }

                                if (AFAAenderung)
                                {
                                    // After the rate change, each partial addition is re-based
                                    // once. Its remaining value (amount minus what has already
                                    // been depreciated) is spread over the remaining years at the
                                    // new rate, which are adjusted by half a year for a half first
                                    // year of the asset and for a half-year addition.
                                    if (jahr >= NeueAFAAbJahr && zugang.RestbuchwertNachAFAAenderungBerechnet==false)
                                    {
                                        anschaffungskosten = cHelper.Round((zugang.AenderungWert - zugang.KumulierteAFA), 2);


                                        var restbuchwert = 100 / AFASatz;
                                        var nenner = (afadetail.IndexOf(jahresdetail) - (halbjahresafaaktiv ? 0.5 : 0));
                                        hilfsfaktor = Math.Ceiling(((restbuchwert - nenner) * AFASatz / cHelper.VarToDbl(NeuerAFASatz)));

                                        if (halbjahresafaaktiv)
                                        {
                                            hilfsfaktor = hilfsfaktor + 0.5;
                                        }
                                        if (zugang.HalbjahresAFA)
                                        {
                                            hilfsfaktor = hilfsfaktor - 0.5;
                                        }

                                        afaAenderungTatigen = true;
                                        zugang.RestbuchwertNachAFAAenderungBerechnet = true;
                                    }
                                }

                                if (!afaAenderungTatigen)
                                {
                                    if (!halbjahresafaaktiv)
                                    {
                                        if (!zugang.HalbjahresAFA)
                                        {
                                            // Spreads the addition over the years left from its
                                            // own row onward. Example: life 10, an addition of
                                            // 1000 in row 3 gives 1000 / 7 = 142.86 per year; as a
                                            // half-year addition it gives 1000 / 6.5 = 153.85,
                                            // which is halved in its first row below.
                                            teilzugangAktuell = cHelper.Round(zugang.AenderungWert / (double)(nutzungsdauer - hilfesafifo), 2);
                                        }
                                        else
                                        {
                                            teilzugangAktuell = cHelper.Round(zugang.AenderungWert / (double)(nutzungsdauer - hilfesafifo - 0.5), 2);
                                        }

                                    }
                                    else
                                    {
                                        // If the asset itself started with a half year, half a
                                        // year is added to the remaining years unless the addition
                                        // is itself a half-year addition. In the asset's first row
                                        // the slice is halved.
                                        if (afadetail.IndexOf(jahresdetail) == 0)
                                        {
                                            teilzugangAktuell = cHelper.Round(zugang.AenderungWert / (nutzungsdauer - hilfesafifo + (!zugang.HalbjahresAFA ? 0.5 : 0)) / 2, 2);
                                        }
                                        else
                                        {

                                            teilzugangAktuell = cHelper.Round(zugang.AenderungWert / (nutzungsdauer - hilfesafifo + (!zugang.HalbjahresAFA ? 0.5 : 0)), 2);
                                        }
                                    }
                                }
                                else
                                {
                                    // After the rate change, the re-based remaining value is
                                    // divided by the remaining years at the new rate.
                                    teilzugangAktuell = cHelper.Round(anschaffungskosten / hilfsfaktor, 2);
                                }

                                if (zugang.HalbjahresAFA)
                                {
                                    if (afadetail.IndexOf(jahresdetail) == hilfesafifo)
                                    {
                                        teilzugangAktuell = cHelper.Round(teilzugangAktuell / 2, 2);
                                    }

                                }

                                // The addition amount is booked as ZuAbgang and added to the
                                // running total only in the row where the addition takes effect.
                                // Later rows only take its yearly slice.
                                if (afadetail.IndexOf(jahresdetail) == hilfesafifo)
                                {
                                    afadetail[afadetail.IndexOf(jahresdetail)].ZuAbgang = zugang.AenderungWert;
                                    teilzugang = cHelper.Round(teilzugang + zugang.AenderungWert, 2);
                                }

                                // The row's cost is the original cost plus the additions minus the
                                // disposals reached so far in the walk.
                                afadetail[afadetail.IndexOf(jahresdetail)].Anschaffungskosten = cHelper.Round(Anschaffungskosten + teilzugang - teilabgang, 2);

                                afadetail[afadetail.IndexOf(jahresdetail)].Abschreibung_lfd_Jahr = cHelper.Round(afadetail[afadetail.IndexOf(jahresdetail)].Abschreibung_lfd_Jahr + teilzugangAktuell, 2);
                                zugang.KumulierteAFA = cHelper.Round(zugang.KumulierteAFA + teilzugangAktuell, 2);
                                // This cumulative value is temporary; the final passes below
                                // overwrite it.
                                afadetail[afadetail.IndexOf(jahresdetail)].Kumulierte_Abschreibung = cHelper.Round(afadetail[afadetail.IndexOf(jahresdetail)].Kumulierte_Abschreibung + zugang.KumulierteAFA, 2);
                                break;
                            case cAFAAenderung.enAFAAenderungTyp.Teilabgang:

                                int hilfesafiafo = 0;
                                foreach (cAFA_Detail hilfes in afadetail)
                                {
                                    if (zugang.DatumAenderung >= hilfes.Von && zugang.DatumAenderung <= hilfes.Bis)
                                    {
                                        break;
                                    }

                                    hilfesafiafo++;
                                }

                                // A partial disposal more than six calendar months before the end
                                // of its own row is marked as a half year, which is the opposite
                                // direction to the rule for additions.
                                if (afadetail.IndexOf(jahresdetail) == hilfesafiafo && getMonthDifference(zugang.DatumAenderung, jahresdetail.Bis) > 6)
                                {
                                    zugang.HalbjahresAFA = true;
                                }

                                // The disposed part is removed over the original life: each row
                                // from the disposal onward loses value / nutzungsdauer, halved in
                                // the disposal row if the disposal is marked as a half year.
                                teilabgangAktuell = cHelper.Round(zugang.AenderungWert / (nutzungsdauer), 2);


                                if (zugang.HalbjahresAFA)
                                {
                                    if (afadetail.IndexOf(jahresdetail) == hilfesafiafo)
                                    {
                                        teilabgangAktuell = cHelper.Round(teilabgangAktuell / 2, 2);
                                    }

                                }

                                if (afadetail.IndexOf(jahresdetail) == hilfesafiafo)
                                {
                                    afadetail[afadetail.IndexOf(jahresdetail)].ZuAbgang = cHelper.Round(zugang.AenderungWert * -1, 2);
                                    teilabgang = cHelper.Round(teilabgang + zugang.AenderungWert, 2);
                                }

                                afadetail[afadetail.IndexOf(jahresdetail)].Anschaffungskosten = cHelper.Round(Anschaffungskosten + teilzugang - teilabgang, 2);

                                afadetail[afadetail.IndexOf(jahresdetail)].Abschreibung_lfd_Jahr = cHelper.Round(afadetail[afadetail.IndexOf(jahresdetail)].Abschreibung_lfd_Jahr - teilabgangAktuell, 2);
                                zugang.KumulierteAFA = cHelper.Round(zugang.KumulierteAFA - teilabgangAktuell, 2);

                                // In the disposal row, TeilabgangBW gets the depreciation already
                                // attributable to the disposed part: one full slice for each
                                // earlier row plus this year's slice. Example: disposal of 500,
                                // life 10, row 3 with no half year gives 3 * 50 + 50 = 200. The
                                // value is also carried into every later row.
                                if (afadetail.IndexOf(jahresdetail) == hilfesafiafo)
                                {
                                    //Buchwert bei Teilabgang im jeweilgen Ursprungsjahr
                                    for (int i = 0; i < afadetail.IndexOf(jahresdetail); i++)
                                    {
                                        buchwertAbschreibungsTeilabgang = cHelper.Round(buchwertAbschreibungsTeilabgang + (zugang.AenderungWert / (double)nutzungsdauer),2);
                                    }

                                    buchwertAbschreibungsTeilabgang = cHelper.Round(buchwertAbschreibungsTeilabgang + teilabgangAktuell,2);
                                }

                                 afadetail[afadetail.IndexOf(jahresdetail)].TeilabgangBW = buchwertAbschreibungsTeilabgang;

                                break;

                            case cAFAAenderung.enAFAAenderungTyp.AusserplanmaessigeAFA:
                                if (zugang.DatumAenderung <= jahresdetail.Bis)
                                {
                                    var hilfsindex = 0;
                                    foreach (var hilfsdatum in afadetail)
                                    {
                                        if (zugang.DatumAenderung >= hilfsdatum.Von && zugang.DatumAenderung <= hilfsdatum.Bis)
                                        {
                                            break;
                                        }

                                        hilfsindex++;
                                    }

                                    // In the write-down's own row, the regular amount is replaced
                                    // by the write-down and the cumulative total is corrected by
                                    // the difference. The remaining value (row cost minus
                                    // cumulative) is kept for the following rows.
                                    if (afadetail.IndexOf(jahresdetail) == hilfsindex)
                                    {
                                        afadetail[afadetail.IndexOf(jahresdetail)].Kumulierte_Abschreibung = cHelper.Round(afadetail[afadetail.IndexOf(jahresdetail)].Kumulierte_Abschreibung - afadetail[afadetail.IndexOf(jahresdetail)].Abschreibung_lfd_Jahr + zugang.AenderungWert, 2);
                                        afadetail[afadetail.IndexOf(jahresdetail)].Abschreibung_lfd_Jahr = zugang.AenderungWert;
                                        wertabgangsanteil = cHelper.Round((double)(afadetail[afadetail.IndexOf(jahresdetail)].Anschaffungskosten - afadetail[afadetail.IndexOf(jahresdetail)].Kumulierte_Abschreibung), 2);
                                        afadetail[afadetail.IndexOf(jahresdetail)].AFATyp = "außerplanm.";
                                    }
                                    else
                                    {
                                        // Later rows spread the remaining value over the years
                                        // left after this row, minus one full year, or half a year
                                        // when the first year was a half year. Example: life 10,
                                        // write-down in row 2 leaving 4000: each later row gets
                                        // 4000 / 7 = 571.43.
                                        afadetail[afadetail.IndexOf(jahresdetail)].Abschreibung_lfd_Jahr = cHelper.Round(wertabgangsanteil / ((double)nutzungsdauer - (double)hilfsindex - (!halbjahresafaaktiv ? 1 : 0.5)), 2);
                                    }
                                }
                                break;
                        } // end Switch
                    } // end AfA-Änderung im WJ
                }   // Afa-Änderung
            }       // end WJ-Loop

            // Recomputes each row from the per-row amounts. The cumulative total is the sum of
            // amounts up to this row minus TeilabgangBW. The end book value is cost plus net
            // additions minus that sum plus TeilabgangBW. A row whose window contains the disposal
            // date gets an end book value of zero.
            for (int jaindex = afadetail.Count - 1; jaindex >= 0; jaindex--)
            {
                double summeAfA = 0;
                double summeTeilzugang = 0;

                for (int hilfsi = 0; hilfsi <= jaindex; hilfsi++)
                {
                    summeAfA = cHelper.Round(summeAfA + afadetail[hilfsi].Abschreibung_lfd_Jahr, 2);
                    summeTeilzugang =cHelper.Round(summeTeilzugang + afadetail[hilfsi].ZuAbgang, 2);
                }

                afadetail[jaindex].Kumulierte_Abschreibung = cHelper.Round(summeAfA - afadetail[jaindex].TeilabgangBW, 2);
                afadetail[jaindex].Buchwert_3112 =cHelper.Round(Anschaffungskosten + summeTeilzugang - summeAfA + afadetail[jaindex].TeilabgangBW, 2);

                if (Ausgeschieden_am.HasValue)
                {
                    if (Ausgeschieden_am.Value >= afadetail[jaindex].Von)
                    {
                        if (Ausgeschieden_am.Value <= afadetail[jaindex].Bis)
                        {
                            afadetail[jaindex].Buchwert_3112 = 0;
                        }
                    }
                }
            }

            // Start book value of each row from the second row on, built from all earlier rows.
            // The first row keeps the start value set by berechneafaDetail.
            for (int jaindex = 1; jaindex < afadetail.Count; jaindex++)
            {
                double summeAfA = 0;
                double summeTeilzugang = 0;

                for (int hilfsi = jaindex - 1; hilfsi >= 0; hilfsi--)
                {
                    summeAfA = cHelper.Round(summeAfA + afadetail[hilfsi].Abschreibung_lfd_Jahr, 2);
                    summeTeilzugang = cHelper.Round(summeTeilzugang + afadetail[hilfsi].ZuAbgang, 2);

                }

                afadetail[jaindex].Buchwert_0101 = cHelper.Round(Anschaffungskosten + summeTeilzugang - summeAfA + afadetail[jaindex].TeilabgangBW, 2);
            }
            return afadetail;
        }

        /// <summary>
        /// Berechnet den Abschreibungsdetail
        /// </summary>
        /// <returns></returns>
        private cAFA_Detail berechneafaDetail(int cnt, int nutzungsdauer, DateTime beginnWJ ,ref double anschaffungskosten, ref DateTime? wjInbetriebnahmeVon, ref DateTime? wjInbetriebnahmeBis, ref double kumulierteAFA, ref bool ausgeschieden, ref bool halbjahresafaaktiv, ref bool afaSatzAenderungAktiv, ref double restbuchwertBeiAFASatzAenderung, ref double afaSatzaenderungRestnutzungsdauer)
        {
            // Computes one year of the schedule. cnt is the zero-based year index; the ref
            // arguments carry the running state between years. The rate is chosen by type
            // (straight-line with optional accelerated first years, or declining with a switch to
            // straight-line), then replaced by the planned rate change if one applies, capped at
            // the remaining book value and halved in a disposal year when rules allow.
            cAFA_Detail afa = new cAFA_Detail();

            // Wirtschaftsjahr in dem gerade abgeschrieben wird (also nicht das Startjahr)
            var jahr = Inbetriebnahme.Year + cnt;

            // The window is moved forward only from the second year onward, so the caller must
            // pass the commissioning window for cnt 0.
            if (cnt > 0)
            {
                wjInbetriebnahmeVon = wjInbetriebnahmeVon.Value.AddYears(1);
                wjInbetriebnahmeBis = wjInbetriebnahmeBis.Value.AddYears(1);
            }

            afa.Jahr = jahr;
            // A fiscal year starting on 1 January is labelled with the calendar year; any other
            // start shows the two years the window spans.
            if(beginnWJ.Day==1 && beginnWJ.Month==1)
            {
                afa.JahrDarstellung = jahr.ToString();
            }
            else
            {
                afa.JahrDarstellung = wjInbetriebnahmeVon.Value.Year.ToString() + "/" + wjInbetriebnahmeBis.Value.Year.ToString();
            }

            afa.Von = (DateTime)wjInbetriebnahmeVon;
            afa.Bis = (DateTime)wjInbetriebnahmeBis;

            // Anschaffungskosten
            afa.Anschaffungskosten = Anschaffungskosten;

            double satz = 0;
            bool halbjahresafaAktiv = false;
            double ziyltkumulierteAFA = 0;

            // The half-year decision is made only in the first year and is handed back through the
            // ref flag. The local flag is true only in the first year, while the ref flag keeps
            // the first-year result for all later years.
            if (cnt == 0)
            {
                // Wenn im ersten WJ nur ein Halbjahr abgeschrieben wird, ist der AFA-Satz nur halb so hoch
                if(getMonthDifference(wjInbetriebnahmeVon.Value,Inbetriebnahme) >= 6)
                {
                    halbjahresafaAktiv = true;
                }
                halbjahresafaaktiv=halbjahresafaAktiv;
            }

            // Abschreibungssatz ermitteln

            // ######## Linear und Wohngebäude und Betriebsgebäude ########
            if (AFATyp == 1 || AFATyp == 3 || AFATyp == 4)
            {
                // In a half first year the annual rate is halved, rounded to 7 decimals.
                if(halbjahresafaAktiv)
                {
                    satz = cHelper.Round(AFASatz / 2, 7);
                }
                else
                {
                    satz = AFASatz;
                }

                // Vorzeitige Absetzung für Abnutzung?
                if (VorzeitigeAFA != 0)
                {
                    // For rates 1.5 or 2.5 combined with an accelerated rate of 7.5 or 4.5, the
                    // first year uses the accelerated rate and the second year uses 5 or 3. Later
                    // years fall back to the normal rate. The accelerated rate replaces the halved
                    // rate even in a half first year.
                    if ((AFASatz == 1.5 || AFASatz == 2.5) && (VorzeitigeAFA == 7.5 || VorzeitigeAFA == 4.5))
                    {
                        if (cnt == 0)
                        {
                            satz = VorzeitigeAFA;
                            afa.AFATyp = "beschleunigt";
                        }
                        if (cnt == 1)
                        {
                            if (VorzeitigeAFA == 7.5)
                            {
                                satz = 5;
                            }
                            else
                            {
                                satz = 3;
                            }

                            afa.AFATyp = "beschleunigt";
                        }
                    }
                    else
                    {
                        // Steuerbegünstigt erneuerbare Energien
                        if (cnt == 0)
                        {
                            // Any other accelerated rate applies in the first year only. The rest
                            // of the 100 percent is then spread evenly over the remaining years of
                            // the Nutzungsdauer property. Example: 30 in the first year and a
                            // useful life of 8 give (100 - 30) / 7 = 10 percent per year.
                            satz = VorzeitigeAFA;
                            afa.AFATyp = "beschleunigt";
                        }
                        else
                        {
                            satz = cHelper.Round((100 - VorzeitigeAFA) / (Nutzungsdauer - 1), 7);
                        }
                    }

                }
                // The label stays "beschleunigt" for accelerated years and is "linear" otherwise.
                if (string.IsNullOrEmpty(afa.AFATyp))
                {
                    afa.AFATyp = "linear";
                }
            }
            else // ####### Degressive AFA #######
            {
                // bei im Wirtschaftsjahr angeschaffte Anlagen, die degressiv abgeschrieben werden nur der halbe degressivsatz verwendet.
                if (halbjahresafaAktiv)
                {
                    // The declining rate is a fixed 30 percent, or 15 percent in a half first
                    // year; AFASatz is not used for it.
                    satz = 15;
                }
                else
                {
                    satz = 30;
                }

                // Kumulierte AFA berechnen
                ziyltkumulierteAFA = cHelper.Round(((anschaffungskosten - kumulierteAFA)/ 100) * satz,2);

                if (!wechselDegressivZuLinear)
                {
                        // Straight-line alternative: remaining book value over the remaining
                        // years, with half a year added back when the asset started with a half
                        // year.
                        if(halbjahresafaaktiv)
                        {
                            lineareAFA = cHelper.Round((anschaffungskosten - kumulierteAFA) / (double)(nutzungsdauer - cnt+0.5), 2);
                           
                        }
                        else
                        {
                            lineareAFA = cHelper.Round((anschaffungskosten - kumulierteAFA) / (double)(nutzungsdauer - (cnt)), 2);
                      
                        }
                     


                    // The switch happens in the first year after the start in which straight-line
                    // gives more than the declining amount. Example: cost 10000 over 10 full years
                    // declines to 823.54 after seven years; year index 7 offers 247.06 declining
                    // against 823.54 / 3 = 274.51, so 274.51 is used from then on and the last
                    // 0.01 is closed by the caller.
                    if (cnt > 0 && Math.Abs(lineareAFA) > Math.Abs(ziyltkumulierteAFA))
                    {
                        wechselDegressivZuLinear = true;
                    }
                        
                    
                }
            }

            // Geplanter AFA-Satzänderung
            if (AFAAenderung)
            {
                // In the rate-change year, the remaining years at the new rate are computed as in
                // nutzungsdauerBeiAFASatzAenderung, and the remaining book value is frozen. Both
                // stay in the ref state, so every later year divides the same frozen value by the
                // same count. Example: rate 10 changed to 20 after three full years on a cost of
                // 1000: (10 - 3) * 10 / 20 rounds up to 4, and 700 / 4 = 175 per year.
                if (jahr == NeueAFAAbJahr)
                {
                    
                    var restbuchwert = 100 / AFASatz;
                    var hilfswertvorJahr = cnt - ((halbjahresafaaktiv) ? 0.5 : 0);
                    var hilfswert = restbuchwert - hilfswertvorJahr;


                    afaSatzaenderungRestnutzungsdauer = Math.Ceiling(( hilfswert * AFASatz / cHelper.VarToDbl(NeuerAFASatz)));
                    
                    if (halbjahresafaaktiv)
                    {
                        afaSatzaenderungRestnutzungsdauer = afaSatzaenderungRestnutzungsdauer + 0.5;
                    }

                    restbuchwertBeiAFASatzAenderung = cHelper.Round(anschaffungskosten - kumulierteAFA, 2);
                    afaSatzAenderungAktiv = true;
                }
            }

           
            double afawert = 0;

            if (!afaSatzAenderungAktiv)
            {
                // Straight-line types always apply the rate to the cost, not to the remaining book
                // value, so every full year has the same amount until the cap below applies.
                switch ((enAFATyp)AFATyp)
                {
                    case enAFATyp.Betriebsgebaeude:
                    case enAFATyp.Wohngebaeude:
                    case enAFATyp.Linear:
                        // linear - keine degressive AFA
                        afawert = cHelper.Round((anschaffungskosten / 100 * satz), 2);
                        break;
                    // Manual amounts are read from the stored detail row for the calendar year
                    // Inbetriebnahme.Year + cnt. A missing row leaves 0, which ends the caller's
                    // loop.
                    case enAFATyp.Manuell:
                        cAFA_DetailManuell manuAFA = new cAFA_DetailManuell(ConnectionString, Provider);
                        ListDictionary wheresM = new ListDictionary();
                        wheresM.Add("AFAGuid", AFAGuid);
                        wheresM.Add("AFAJahr", Inbetriebnahme.AddYears(cnt).Year);
                        using (DataTable tblAfaM = manuAFA.ErmittleTabellenWerte(wheresM, new[] { "Abschreibung_lfd_Jahr" }))
                        {
                            if (tblAfaM.Rows.Count > 0)
                            {
                                afawert = cHelper.VarToDbl(tblAfaM.Rows[0]["Abschreibung_lfd_Jahr"]);
                            }
                        }
                            
                        afa.AFATyp = "manuell";
                        break;
                    case enAFATyp.Gemischt:
                            if (!wechselDegressivZuLinear)
                            {
                                afawert = ziyltkumulierteAFA;
                                afa.AFATyp = "degressiv";
                            }
                            else
                            {
                                // Wechsel auf linear
                                afawert = lineareAFA;
                                afa.AFATyp = "linear";
                            }
                        break;
                    // Any other type produces no amount.
                    default:
                        break;
                }
            }
            else
            {
                afawert = cHelper.Round(restbuchwertBeiAFASatzAenderung / afaSatzaenderungRestnutzungsdauer, 2);
            }

            // AFA auf den Restbuchwert begrenzen
            if (Anschaffungskosten>0)
            {
                if(cHelper.Round(anschaffungskosten - kumulierteAFA - afawert,2) < 0)
                {
                    afawert = cHelper.Round(anschaffungskosten-kumulierteAFA, 2);
                }
            }
            else
            {
                if (cHelper.Round(anschaffungskosten - kumulierteAFA - afawert,2) > 0)
                {
                    afawert = cHelper.Round(anschaffungskosten - kumulierteAFA, 2);
                }
            }

            // Disposal inside this year's window marks the year as the last one. The amount is
            // halved when the disposal falls fewer than six calendar months after the window
            // start. In the first two years this halving is skipped when the first year already
            // used the half-year rate, which the local flag can only show in year 0.
            if (Ausgeschieden_am.HasValue)
                {
                if (Ausgeschieden_am.Value >= (DateTime)wjInbetriebnahmeVon)
                {
                    if (Ausgeschieden_am.Value <= (DateTime)wjInbetriebnahmeBis)
                    {
                        if (cnt > 1)
                        {
                            if (getMonthDifference(wjInbetriebnahmeVon.Value, Ausgeschieden_am.Value) < 6)
                            {
                                afawert = cHelper.Round(afawert / 2, 2);
                            }
                        }
                        else
                        {
                            if (!halbjahresafaAktiv)
                            {
                                if (getMonthDifference(wjInbetriebnahmeVon.Value, Ausgeschieden_am.Value) < 6)
                                {
                                    afawert = cHelper.Round(afawert / 2, 2);
                                }
                            }
                        }

                        ausgeschieden = true;
                    }
                    
                }
            }
            else
            {
                // With no disposal date, the stored book value at disposal is reset on the object.
                Buchwert_bei_Ausscheidung = 0;
            }

            // Buchwert am 01.01
            afa.Buchwert_0101 = cHelper.Round(anschaffungskosten - kumulierteAFA, 2);

            kumulierteAFA = cHelper.Round(kumulierteAFA + afawert, 2);

            afa.Abschreibung_lfd_Jahr = afawert;
            afa.Kumulierte_Abschreibung = kumulierteAFA;

            // Buchwert am Jahresende
            afa.Buchwert_3112 = cHelper.Round(anschaffungskosten - kumulierteAFA, 2);

            afa.Satz = satz;

            if (ausgeschieden)
            {
                // In the disposal year the computed end book value is kept on the object as the
                // book value at disposal, while the row itself shows zero book value and zero
                // cumulative total.
                Buchwert_bei_Ausscheidung = afa.Buchwert_3112;
                afa.Buchwert_3112 = 0;
                afa.Kumulierte_Abschreibung = 0;

            }
            return afa;
        }

        /// <summary>
        /// Dispositions spezifische Prüfung - z.B.: Ist alles ausgefüllt?
        /// </summary>
        /// <returns>0 = OK; ungleich Null = Fehler</returns>
        public override Object ValidateObject()
        {
            // Checks run in this order and the first failure is returned, so an empty inventory
            // number hides every other problem.
            if (String.IsNullOrEmpty(this.Inventarnummer)) return enValidation.KeineInventarnummer;

            // Existenz der Inventarnummer überprüfen
            if (this.Geladen == false)
            {
                using (cConnection conn = new cConnection(this.Provider, this.ConnectionString))
                {
                    conn.Open();

                    String sql = String.Empty;
                    if (Provider == cConnection.enProvider.Access) sql = "SELECT COUNT(Nr) AS myCounter FROM " + this.Tabellenname + " WHERE Inventarnummer=@Inventarnummer";
                    else sql = "SELECT COUNT(Nr) AS myCounter FROM " + this.Tabellenname + " WHERE Inventarnummer=@Inventarnummer AND Mandant=@Mandant";

                    using (cCommand cmd = new cCommand(sql, conn))
                    {
                        cmd.Parameters.Add(new cParameter("@Inventarnummer", this.Inventarnummer));
                        if (Provider == cConnection.enProvider.SQLServer) cmd.Parameters.Add(new cParameter("@Mandant", Mandant));
                        int myCounter = cHelper.VarToInt(cmd.ExecuteScalar());

                        if (myCounter > 0)
                        {
                            return enValidation.InventarnummerVorhanden;
                        }
                    }
                }
            }


            // An asset account is required; 0 counts as missing.
            if (Konto == 0) return enValidation.KeinAnlagekonto;
            if (String.IsNullOrEmpty(Bezeichnung)) return enValidation.KeineBezeichnung;

            // A planned rate change needs a change year, and that year may not be the
            // commissioning year.
            if (AFAAenderung)
            {
                if (cHelper.VarToInt(NeueAFAAbJahr) == 0)
                {
                    return enValidation.WechselAfaJahr;
                }

                if (cHelper.VarToInt(NeueAFAAbJahr) == this.Inbetriebnahme.Year)
                {
                    return enValidation.AFASatzAenderungAnschaffungsjahr;
                }
            }

            // The asset account and the depreciation account must be different accounts.
            if (cHelper.VarToInt(Konto) == cHelper.VarToInt(AFAKonto)) return enValidation.AnlageKontoGleichAFAKonto;

            // A planned rate change is refused for the mixed declining/straight-line type.
            if (AFATyp == (int)enAFATyp.Gemischt && AFAAenderung)
            {
                return enValidation.GemischteAFAPlusAFASatzAenderung;
            }
            
            return enValidation.OK;
        }

        /// <summary>
        /// Anpassung der Datenbank
        /// </summary>
        /// <param name="conn">Offene Datenbankverbindung</param>
        /// <param name="trans">Datenbanktransaktion</param>
        /// <returns></returns>
        public override Boolean UpdateDatabaseObject(cConnection conn, DbTransaction trans, int version)
        {
            // Each block runs for exactly one schema version. Access and SQL Server have their own
            // version numbers for the same step.
            if (Provider == cConnection.enProvider.Access && version == 2039 || Provider==cConnection.enProvider.SQLServer && version==40)
            {
                // Spalte hinzufügen
                String sql = String.Empty;
                // Both providers add the AFATyp column as NOT NULL; the SQL Server variant fills
                // existing rows with the straight-line value through the default.
                if (Provider == cConnection.enProvider.Access)
                {
                    // Under Access the column is added without a default. It is then filled row by
                    // row below, before the old flag columns are dropped.
                    sql = "ALTER TABLE " + this.Tabellenname + " ADD COLUMN [AFATyp] LONG NOT NULL";
                }
                else
                {
                    sql = "ALTER TABLE " + this.Tabellenname + " ADD [AFATyp] int NOT NULL DEFAULT " + ((int)enAFATyp.Linear).ToString();
                }

                using (cCommand cmd = new cCommand(sql, conn, trans))
                {
                    cmd.ExecuteNonQuery();
                }

                // Spalte befüllen
                sql = "SELECT Nr, GWG, GemischteAFA, Anschaffungsdatum, VorzeitigeAFA FROM " + this.Tabellenname;
                using (cCommand cmd = new cCommand(sql, conn, trans))
                {
                    // The reader is loaded into a table and closed before any update command runs
                    // on the same connection and transaction.
                    DbDataReader reader = cmd.ExecuteReader();

                    using (DataTable tbl = new DataTable())
                    {
                        tbl.Load(reader);

                        reader.Close();

                        foreach (DataRow row in tbl.Rows)
                        {
                            // Maps the old flag columns to the new type. GWG takes priority over
                            // GemischteAFA. Otherwise the asset is straight-line, unless it was
                            // acquired on or after a fixed cutoff date with an accelerated rate of
                            // 4.5 (Wohngebaeude) or 7.5 (Betriebsgebaeude).
                            enAFATyp TypAFA = enAFATyp.Linear;
                            if (cHelper.VarToBool(row["GWG"]) == true)
                            {
                                TypAFA = enAFATyp.Geringwertig;
                            }
                            else if (cHelper.VarToBool(row["GemischteAFA"]) == true)
                            {
                                TypAFA = enAFATyp.Gemischt;
                            }
                            else 
                            {
                                TypAFA = enAFATyp.Linear;
                                if (cHelper.VarToDate(row["Anschaffungsdatum"]) >= new DateTime(2020,6,30) && cHelper.Round(cHelper.VarToDbl(row["VorzeitigeAFA"]),2)==4.5)
                                {
                                    TypAFA = enAFATyp.Wohngebaeude;
                                }
                                if (cHelper.VarToDate(row["Anschaffungsdatum"]) >= new DateTime(2020, 6, 30) && cHelper.Round(cHelper.VarToDbl(row["VorzeitigeAFA"]), 2) == 7.5)
                                {
                                    TypAFA = enAFATyp.Betriebsgebaeude;
                                }
                            }
                           
                            // Each row is updated by its Nr inside the same transaction as the
                            // column changes.
                            using (cCommand cmdUpdate = new cCommand("UPDATE " + this.Tabellenname + " SET AFATyp=@AFATyp WHERE Nr=@Nr", conn, trans))
                            {
                                cmdUpdate.Parameters.Add(new cParameter("@AFATyp", (int)TypAFA));
                                cmdUpdate.Parameters.Add(new cParameter("@Nr", cHelper.VarToInt(row["Nr"])));
                                cmdUpdate.ExecuteNonQuery();
                            }
                        }
                    }
                }

                // Spalten löschen
                sql = "ALTER TABLE " + this.Tabellenname + " DROP COLUMN GWG, GemischteAFA";
                // The old flag columns are dropped only after every row has its type, so the
                // mapping can still read them.
                using (cCommand cmd = new cCommand(sql, conn, trans))
                {
                    cmd.ExecuteNonQuery();
                }
              
            }

            // Adds the Anmerkung text column, 255 characters under both providers.
            if (Provider == cConnection.enProvider.Access && version == 2041 || Provider == cConnection.enProvider.SQLServer && version == 42)
            {
                // Spalte hinzufügen
                String sql = String.Empty;
                if (Provider == cConnection.enProvider.Access)
                {
                    sql = "ALTER TABLE " + this.Tabellenname + " ADD COLUMN [Anmerkung] VarChar(255)";
                }
                else
                {
                    sql = "ALTER TABLE " + this.Tabellenname + " ADD [Anmerkung] nvarchar(255)";
                }

                using (cCommand cmd = new cCommand(sql, conn, trans))
                {
                    cmd.ExecuteNonQuery();
                }
            }

            // Adds the IFB column as a double-precision number.
            if (Provider == cConnection.enProvider.Access && version == 2044 || Provider == cConnection.enProvider.SQLServer && version == 45)
            {
                // Spalte hinzufügen
                String sql = String.Empty;
                if (Provider == cConnection.enProvider.Access)
                {
                    sql = "ALTER TABLE " + this.Tabellenname + " ADD COLUMN [IFB] Double";
                }
                else
                {
                    sql = "ALTER TABLE " + this.Tabellenname + " ADD [IFB] float";
                }

                using (cCommand cmd = new cCommand(sql, conn, trans))
                {
                    cmd.ExecuteNonQuery();
                }
            }

            // Adds both cost-object columns in one statement.
            if (Provider == cConnection.enProvider.Access && version == 2045 || Provider == cConnection.enProvider.SQLServer && version == 53)
            {
                // Spalte hinzufügen
                String sql = String.Empty;
                if (Provider == cConnection.enProvider.Access)
                {
                    sql = "ALTER TABLE " + this.Tabellenname + " ADD COLUMN [KostenstelleGuid] VarChar(70), [KostentraegerGuid] VarChar(70)";
                }
                else
                {
                    sql = "ALTER TABLE " + this.Tabellenname + " ADD [KostenstelleGuid] nvarchar(70), [KostentraegerGuid] nvarchar(70)";
                }

                using (cCommand cmd = new cCommand(sql, conn, trans))
                {
                    cmd.ExecuteNonQuery();
                }
            }

            // Returns true whether or not any step matched the given version.
            return true;
        }

        /// <summary>
        /// Erstellung der Datenbanktabelle
        /// </summary>
        public override void DatenbanktabelleErstellen(cConnection conn)
        {
            // Creates the table with its original column set; columns such as AFATyp, Anmerkung,
            // IFB and the cost-object GUIDs come from the update steps in UpdateDatabaseObject.
            // The create statement and the unique index run in one transaction.
            DbTransaction trans = conn.BeginTransaction();
            try
            {
                String sql = String.Empty;
                if (Provider == cConnection.enProvider.Access) sql = "CREATE TABLE [AFA] ([Nr] Long, [AFAGuid] GUID NOT NULL, [AFAKonto] Long, [Inventarnummer] VarChar(35), [Bezeichnung] VarChar(255), [Anschaffungsdatum] DateTime, [Inbetriebnahme] DateTime, [Nutzungsdauer] Double, [AFASatz] Double, [Anschaffungskosten] Double, [Ausgeschieden_am] DateTime, [Beweglich] Bit, [GWG] Bit, [Buchwert_bei_Ausscheidung] Double, [KMUFoerderung] Bit, [KMUFoerderungWertpapier] Bit, [VorzeitigeAFA] Double, [GemischteAFA] Bit, [AFAAenderung] Bit, [NeueAFAAbJahr] Long, [NeuerAFASatz] Double, [Erinnerungswert] Double, [Konto] Long, [LieferantenNr] Long, [Lieferantenname] VarChar(255), [Belegdatum] DateTime, [BuchungNr] Long, [SplitNr] Long, [Stapel] Bit, [Geaendert_am] DateTime, [Geaendert_von] VarChar(35))";
                else sql = "CREATE TABLE [AFA] ([Nr] int, [AFAGuid] UNIQUEIDENTIFIER NOT NULL, [AFAKonto] int, [Inventarnummer] nvarchar(35), [Bezeichnung] nvarchar(255), [Anschaffungsdatum] DateTime, [Inbetriebnahme] DateTime, [Nutzungsdauer] float, [AFASatz] float, [Anschaffungskosten] float, [Ausgeschieden_am] DateTime, [Beweglich] Bit, [GWG] Bit, [Buchwert_bei_Ausscheidung] float, [KMUFoerderung] Bit, [KMUFoerderungWertpapier] Bit, [VorzeitigeAFA] float, [GemischteAFA] Bit, [AFAAenderung] Bit, [NeueAFAAbJahr] int, [NeuerAFASatz] float, [Erinnerungswert] float, [Konto] int, [LieferantenNr] int, [Lieferantenname] nvarchar(255), [Belegdatum] DateTime, [BuchungNr] int, [SplitNr] int, [Stapel] Bit, [Geaendert_am] DateTime, [Geaendert_von] nvarchar(35), [Mandant] int NOT NULL)";

                using (cCommand cmd = new cCommand(sql, conn, trans))
                {
                    cmd.ExecuteNonQuery();
                }

                // A unique index on Nr serves as the primary key; under Access it is declared WITH
                // PRIMARY.
                if (Provider == cConnection.enProvider.Access) sql = "CREATE UNIQUE INDEX PrimaryKey ON AFA(Nr) WITH PRIMARY";
                else sql = "CREATE UNIQUE INDEX PrimaryKey ON AFA(Nr)";

                using (cCommand cmd = new cCommand(sql, conn, trans))
                {
                    cmd.ExecuteNonQuery();
                }

                trans.Commit();


            }
            catch (Exception ex)
            {
                // On any failure both statements are rolled back and the error is rethrown with
                // the same message and the original as inner exception.
                trans.Rollback();
                throw new Exception(ex.Message, ex);
            }
        }

        /// <summary>
        /// Laden der Dispositionsdaten aus der Datenbank
        /// </summary>
        /// <param name="conn">Objekt für bestehende aktive Verbindung zu einer OLE-Datenbank</param>
        /// <param name="where">Suchstring</param>
        public override bool LoadFromDB(cConnection conn, ListDictionary where)
        {
            // The base class loads the persisted fields first, because Konto, AFAKonto and Nr are
            // needed for the lookups below.
            base.LoadFromDB(conn, where);

            // Bezeichnung aus dem SAchkonto holen
            cSachkonto sk = new cSachkonto(this.ConnectionString, this.Provider);
            where = new ListDictionary();
            where.Add("Nr", this.Konto);

            // Fills the asset account's number and name from the account table. If no account row
            // matches, these display fields keep their previous values.
            using (DataTable tbl = sk.ErmittleTabellenWerte(where, new string[] { "Kontonummer", "Bezeichnung" }))
            {
                if (tbl.Rows.Count > 0)
                {
                    this.Anlagekontonummer = cHelper.VarToString(tbl.Rows[0]["Kontonummer"]);
                    this.Anlagekontobezeichnung = cHelper.VarToString(tbl.Rows[0]["Bezeichnung"]);
                }
            }

            // Bezeichnung AFA-Konto holen
            if (AFAKonto.HasValue)
            {
                where = new ListDictionary();
                where.Add("Nr", this.AFAKonto);


                // The depreciation account is optional and is looked up only when it is set.
                using (DataTable tbl = sk.ErmittleTabellenWerte(where, new string[] { "Kontonummer", "Bezeichnung" }))
                {
                    if (tbl.Rows.Count > 0)
                    {
                        this.AFAKontonummer = cHelper.VarToString(tbl.Rows[0]["Kontonummer"]);
                        this.AFAKontobezeichnung = cHelper.VarToString(tbl.Rows[0]["Bezeichnung"]);
                    }
                }
            }

            // AFA-Änderungen laden
            AFAAenderungenLaden();

            // Returns true regardless of what the base load returned.
            return true;
        }

        /// <summary>
        /// Reloads the change records by Nr. This must run before BerechneAFANeu for changes to be
        /// taken into account, and also after a calculation with a negative cost has set the list
        /// to null.
        /// </summary>
        public void AFAAenderungenLaden()
        {
            cAFAAenderung aaend = new cAFAAenderung(this.ConnectionString, this.Provider);
            _afaaenderungen = aaend.AenderungenZuAnlagegut(Nr);
        }

        /// <summary>
        /// Speichern der Dispositionsdaten in der Datenbank
        /// </summary>
        /// <param name="conn">Objekt für bestehende aktive Verbindung zu einer OLE-Datenbank</param>
        /// <param name="transaction">Datenbanktransaktion</param>
        public override bool SaveToDB(cConnection conn, DbTransaction transaction = null, object gridview = null)
        {
            // A new record gets an AFAGuid before it is saved. Manual detail rows are linked to
            // the asset through this GUID, and DeleteFromDB removes them by it.
            if (!Geladen && AFAGuid == Guid.Empty) AFAGuid = Guid.NewGuid();

            return base.SaveToDB(conn, transaction, gridview);
        }

        public override DataTable TableView(string where, string orderby, List<cParameter> parameter = null)
        {
            return tableViewData(where, orderby, parameter);
        }

        /// <summary>
        /// Alle Datensätze der Klasse laden
        /// </summary>
        /// <param name="where">Bedingungen für die Auswahl (mit WHERE)</param>
        /// <param name="orderby">Sortierung (mit ORDER BY)</param>
        /// <returns></returns>
        public override async Task<DataTable> TableViewAsync(string where, string orderby, List<cParameter> parameter = null)
        {
            // Runs the same synchronous query on the thread pool and returns its table.
            return await Task.Run(() =>
            {
                return tableViewData(where, orderby, parameter);
            });
        }

        /// <summary>
        /// Builds the list query for grids. The asset account uses an inner join, so assets whose
        /// Konto has no matching account row are left out; the depreciation account uses a left
        /// join and may be empty. A non-empty where must start with " WHERE", and orderby must
        /// carry its own ORDER BY keyword, because both are appended as they are.
        /// </summary>
        private DataTable tableViewData(string where, string orderby, List<cParameter> parameter = null)
        {
            String sql = "SELECT AFA.Nr, AFA.Inventarnummer, AFA.Bezeichnung, AFA.Anschaffungsdatum, AFA.Inbetriebnahme, AFA.Lieferantenname, AFA.Nutzungsdauer, AFA.AFASatz, AFA.Anschaffungskosten, AFA.Ausgeschieden_am, AFA.Beweglich, AFA.Buchwert_bei_Ausscheidung, AFA.KMUFoerderung, AFA.KMUFoerderungWertpapier, AFA.IFB, AFA.VorzeitigeAFA, AFA.Erinnerungswert, AFA.Lieferantenname, AFA.NeueAFAAbJahr, AFA.NeuerAFASatz, AFA.AFATyp, AFA.Anmerkung, Konten_1.Kontonummer AS Anlagekontonummer, Konten_1.Bezeichnung AS Anlagekontobezeichnung, Konten.Kontonummer AS AFAKontonummer, Konten.Bezeichnung AS AFAKontobezeichnung FROM (AFA LEFT JOIN Konten ON AFA.AFAKonto = Konten.Nr) INNER JOIN Konten AS Konten_1 ON AFA.Konto = Konten_1.Nr";
            
            // Under SQL Server the Mandant filter is always added, either as the whole WHERE
            // clause or joined to the given one with AND.
            if (Provider == cConnection.enProvider.SQLServer)
            {
                if (String.IsNullOrEmpty(where))
                {
                    where = " WHERE " + Tabellenname + ".Mandant=" + Mandant.ToString();
                }
                else
                {
                    where += " AND " + Tabellenname + ".Mandant=" + Mandant.ToString();
                }
            }

            sql += where + orderby;
            using (cConnection conn = new cConnection(this.Provider, this.ConnectionString))
            {
                conn.Open();

                using (cCommand cmd = new cCommand(sql, conn))
                {
                    if (parameter!=null) cmd.Parameters.AddRange(parameter);
                    DbDataReader reader = cmd.ExecuteReader();
                    //Tabelle mit den benötigten Spalten erstellen
                    DataTable tbl = new DataTable();
                    tbl.Load(reader);
                    //Satzobjekt freigeben
                    reader.Close();

                    // Adds a display column with a text label for each type value. A value without
                    // a case leaves the label empty.
                    tbl.Columns.Add(new DataColumn("AFATypBezeichnung"));
                    foreach (DataRow row in tbl.Rows)
                    {
                        switch ((enAFATyp)cHelper.VarToInt(row["AFATyp"]))
                        {
                            case enAFATyp.Geringwertig:
                                row["AFATypBezeichnung"] = "GWG";
                                break;
                            case enAFATyp.Gemischt:
                                row["AFATypBezeichnung"] = "Gemischte AfA";
                                break;
                            case enAFATyp.Linear:
                                row["AFATypBezeichnung"] = "Lineare AfA";
                                break;
                            case enAFATyp.Betriebsgebaeude:
                                row["AFATypBezeichnung"] = "beschleunigt Betriebsgebäude";
                                break;
                            case enAFATyp.Wohngebaeude:
                                row["AFATypBezeichnung"] = "beschleunigt Wohngebäude";
                                break;
                            case enAFATyp.Manuell:
                                row["AFATypBezeichnung"] = "manuelle AfA";
                                break;
                            case enAFATyp.Keine:
                                row["AFATypBezeichnung"] = "keine AfA";
                                break;

                        }
                    }

                    return tbl;
                }
            }
        }

        /// <summary>
        /// Ermitteln des aktuellen Datensatzes
        /// </summary>
        /// <returns>Datentabelle</returns>
        public override DataTable RowView()
        {
            // Reuses the list query filtered to this record's Nr, so a single row has the same
            // columns and labels as the grid.
            String sql = " WHERE AFA.Nr=" + this.Nr.ToString();
            
            return tableViewData(sql, String.Empty);
        }

        /// <summary>
        /// Proposes the next inventory number from the value that sorts last as text. Leading
        /// letters are kept as a prefix, the rest is parsed and increased by one, and the zero
        /// padding keeps the old width unless the increase reaches the next power of ten. Examples:
        /// "INV099" becomes "INV100", "99" becomes "100" and "A9" becomes "A10". No existing
        /// number, or any exception, gives "001".
        /// </summary>
        public string InventarnummerErmitteln()
        {
            try
            {
                string value = "001";
                using (cConnection conn = new cConnection(this.Provider, this.ConnectionString))
                {
                    conn.Open();

                    String sql = String.Empty;
                    if (Provider == cConnection.enProvider.Access) sql = "SELECT DISTINCT Inventarnummer FROM AFA ORDER BY Inventarnummer DESC";
                    else sql = "SELECT DISTINCT Inventarnummer FROM AFA WHERE Mandant=@Mandant ORDER BY Inventarnummer DESC";

                    using (cCommand cmd = new cCommand(sql, conn))
                    {
                        if (Provider == cConnection.enProvider.SQLServer) cmd.Parameters.Add(new cParameter("@Mandant", Mandant));
                        value = cHelper.VarToString(cmd.ExecuteScalar());
                    }
                }

                if (String.IsNullOrEmpty(value)) return "001";
                var prefix = @"^[a-zA-Z]+";
                var x = Regex.Match(value, prefix).Value;
                var y = Regex.Replace(value, prefix, "");
                int currentnumber = 0;
                int.TryParse(y, out currentnumber);
                int length = y.Length;
                // The width grows by one digit only when the new number equals exactly 10 to the
                // power of the old width, for example 100 with a width of 2.
                length = ((currentnumber + 1) / Math.Pow(10, length))== 1 ? length + 1 : length;

                return (x + (currentnumber + 1).ToString("D" + length.ToString())).ToString();
            }
            catch
                { return "001";  }
        }

        /// <summary>
        /// Opens its own connection in place of the one passed in. Manual detail rows are deleted
        /// by AFAGuid before the base class deletes the asset record.
        /// </summary>
        public override Boolean DeleteFromDB(cConnection conn, DbTransaction transaction = null)
        {
            // Neuverbindung zur Datenbank
            using (conn = new cConnection(this.Provider, this.ConnectionString))
            {
                conn.Open();

                // Datensätze in der Tabelle AFA_DetailManuell löschen
                using (cCommand cmd = new cCommand("DELETE FROM AFA_DetailManuell WHERE AFAGuid=@AFAGuid", conn))
                {
                    cmd.Parameters.Add(new cParameter("@AFAGuid", this.AFAGuid));
                    cmd.ExecuteNonQuery();
                }

                // Basisklasse ausführen
                return base.DeleteFromDB(conn, transaction);
            }
        }
    }
}
