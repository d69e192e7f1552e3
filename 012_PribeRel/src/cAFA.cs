/*
 * Holds one fixed asset as a database record in table "AFA" and computes its year-by-year
 * write-down schedule. The attributes on the properties tell the base class which ones are stored
 * columns and how they show in grids and dropdowns. BerechneAFANeu locates the fiscal year that
 * contains Inbetriebnahme, works out the number of years, and calls berechneafaDetail once per
 * year. The ref variables and the four private fields carry running totals from one year to the
 * next. Change records loaded through LoadFromDB or AFAAenderungenLaden must be present before the
 * calculation for part additions and disposals to count. Validation, table creation, grid queries
 * filtered by Mandant on SQL Server, and proposing the next inventory number complete the record's
 * lifecycle.
 */
using QuavoLix;
using QuavoLix.Core;
using QuavoLix.UI.Grid;
using RalvaFen;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Collections.Specialized;
using System.Threading.Tasks;
using System.Text.RegularExpressions;

namespace PribeRel
{
    public class cAFA : cDatabaseObject
    {
        /// <summary>
        /// Handed to the base class as ObjectGUID in the constructor.
        /// </summary>
        private const string objectGUID = "{0E5C66EA-5112-4903-A1A4-ABD69CF127D1}";

        /// <summary>
        /// Set in berechneafaDetail under GemischteAFA once the straight-line amount exceeds the
        /// declining amount. After that, lineareAFA is no longer recomputed, so later years reuse
        /// the last linear amount.
        /// </summary>
        private bool wechselDegressivZuLinear = false;
        /// <summary>
        /// Last straight-line amount under GemischteAFA: the remaining book value divided by the
        /// remaining years, rounded to 2 places.
        /// </summary>
        private double lineareAFA = 0;
        /// <summary>
        /// Yearly share of a Teilzugang spread over the remaining years. It is reset by
        /// BerechneAFANeu and then added to the write-down of every following year of the same run.
        /// </summary>
        private double afaTeilZugang = 0;
        /// <summary>
        /// Running sum of Teilzugang amounts in the current run. The linear branch subtracts it
        /// from the base, so added cost is written off only through afaTeilZugang.
        /// </summary>
        private double zugang = 0;

        /// <summary>
        /// Change records for this asset. Only the first record whose date falls in a fiscal year
        /// is applied to that year.
        /// </summary>
        private List<cAFAAenderung> _afaaenderungen;

        #region Eigenschaften
        /// <summary>
        /// Hidden primary key, also the ValueMember for dropdowns, and the key used by RowView and
        /// by the change lookup.
        /// </summary>
        [IsFeld(true)]
        [IsPrimaryKey(true)]
        [DisplayInDropdown(Columnname = "Nr", ColumnCaption = "Nr", Visible = false, PrimaryKeyField = true, VisibleIndex = -1)]
        [DisplayInGrid(Columnname = "Nr", ColumnCaption = "Nr", Visible = false, PrimaryKeyField = true, VisibleIndex = -1)]
        public int Nr { get; set; }

        /// <summary>
        /// Replaced with a new Guid by SaveToDB whenever the object was not loaded from the
        /// database.
        /// </summary>
        [IsFeld(true)]
        public Guid AFAGuid { get; set; }

        /// <summary>
        /// DisplayMember and default ascending sort key. ValidateObject requires it and checks that
        /// new records do not reuse it, and InventarnummerErmitteln proposes the next value.
        /// </summary>
        [IsFeld(true)]
        [DisplayInDropdown(Columnname = "Inventarnummer", ColumnCaption = "Inventarnummer", Visible = true, VisibleIndex = 1, SortIndex = 0, SortOrder = cGridDisplayColumn.enSortOrder.Ascending)]
        [DisplayInGrid(Columnname = "Inventarnummer", ColumnCaption = "Inventarnummer", Visible = true, VisibleIndex = 1, SortIndex = 0, SortOrder = cGridDisplayColumn.enSortOrder.Ascending)]
        public string Inventarnummer { get; set; }

        [IsFeld(true)]
        [DisplayInDropdown(Columnname = "Bezeichnung", ColumnCaption = "Bezeichnung", Visible = true, VisibleIndex = 2)]
        [DisplayInGrid(Columnname = "Bezeichnung", ColumnCaption = "Bezeichnung", Visible = true, VisibleIndex = 2)]
        public string Bezeichnung { get; set; }

        [IsFeld(true)]
        [DisplayInGrid(Columnname = "Anschaffungsdatum", ColumnCaption = "Anschaffungsdatum", Visible = true, VisibleIndex = 3, DisplayStyle = cGridDisplayColumn.enGridDisplayStyle.Date)]
        public DateTime Anschaffungsdatum { get; set; }

        /// <summary>
        /// Drives the calculation: year numbers are Inbetriebnahme.Year plus an offset, and its
        /// month within the fiscal year decides whether the first year gets half the rate.
        /// </summary>
        [IsFeld(true)]
        [DisplayInGrid(Columnname = "Inbetriebnahme", ColumnCaption = "Inbetriebnahme", Visible = true, VisibleIndex = 4, DisplayStyle = cGridDisplayColumn.enGridDisplayStyle.Date)]
        public DateTime Inbetriebnahme { get; set; }

        /// <summary>
        /// The calculation checks it only for zero, which gives a single row with no write-down.
        /// The number of years is derived from AFASatz instead.
        /// </summary>
        [IsFeld(true)]
        [DisplayInGrid(Columnname = "Nutzungsdauer", ColumnCaption = "Nutzungsdauer", Visible = true, VisibleIndex = 5, DisplayStyle = cGridDisplayColumn.enGridDisplayStyle.Numeric, Nachkommastellen = 2)]
        public double Nutzungsdauer { get; set; }

        /// <summary>
        /// Percent per year. The default number of years is 100 / AFASatz rounded away from zero,
        /// e.g. 20 gives 5, and 40 gives 2.5, which rounds to 3.
        /// </summary>
        [IsFeld(true)]
        [DisplayInGrid(Columnname = "AFASatz", ColumnCaption = "AFA Satz", Visible = true, VisibleIndex = 6, DisplayStyle = cGridDisplayColumn.enGridDisplayStyle.Numeric, Nachkommastellen = 2)]
        public double AFASatz{ get; set; }

        /// <summary>
        /// Starting base of the schedule. The calculation copies it into a local, so Teilabgang and
        /// Teilzugang adjustments do not change this property.
        /// </summary>
        [IsFeld(true)]
        [DisplayInGrid(Columnname = "Anschaffungskosten", ColumnCaption = "Anschaffungskosten", Visible = true, VisibleIndex = 7, DisplayStyle = cGridDisplayColumn.enGridDisplayStyle.Numeric, Nachkommastellen = 2)]
        public double Anschaffungskosten{ get; set; }

        /// <summary>
        /// Null means the asset is still held. A date inside a computed fiscal year makes that year
        /// the last row and moves its closing book value into Buchwert_bei_Ausscheidung.
        /// </summary>
        [IsFeld(true)]
        [DisplayInGrid(Columnname = "Ausgeschieden_am", ColumnCaption = "Ausgeschieden am", Visible = true, VisibleIndex = 8, DisplayStyle = cGridDisplayColumn.enGridDisplayStyle.Date)]
        public DateTime? Ausgeschieden_am { get; set; }

        [IsFeld(true)]
        [DisplayInGrid(Columnname = "Beweglich", ColumnCaption = "Beweglich", Visible = true, VisibleIndex = 9, DisplayStyle = cGridDisplayColumn.enGridDisplayStyle.Boolean)]
        public bool Beweglich { get; set; }

        /// <summary>
        /// When true, BerechneAFANeu returns one row that writes off the full cost in the
        /// Inbetriebnahme year, with no book values set.
        /// </summary>
        [IsFeld(true)]
        [DisplayInGrid(Columnname = "GWG", ColumnCaption = "geringwertigtes Wirtschaftsgut", Visible = true, VisibleIndex = 10, DisplayStyle = cGridDisplayColumn.enGridDisplayStyle.Boolean)]
        public bool GWG { get; set; }

        /// <summary>
        /// Written by berechneafaDetail: zeroed in every year when there is no Ausgeschieden_am,
        /// otherwise set to the closing value of the year the asset left.
        /// </summary>
        [IsFeld(true)]
        [DisplayInGrid(Columnname = "Buchwert_bei_Ausscheidung", ColumnCaption = "BW beim Ausscheiden", Visible = true, VisibleIndex = 11, DisplayStyle = cGridDisplayColumn.enGridDisplayStyle.Numeric, Nachkommastellen = 2)]
        public double Buchwert_bei_Ausscheidung { get; set; }

        [IsFeld(true)]
        [DisplayInGrid(Columnname = "KMUFoerderung", ColumnCaption = "begünstigungsfähige Investition", Visible = false, VisibleIndex = -1, DisplayStyle = cGridDisplayColumn.enGridDisplayStyle.Boolean)]
        public bool KMUFoerderung { get; set; }

        [IsFeld(true)]
        [DisplayInGrid(Columnname = "KMUFoerderungWertpapier", ColumnCaption = "begünstigungsfähige Investition Wertpapiere", Visible = false, VisibleIndex = -1, DisplayStyle = cGridDisplayColumn.enGridDisplayStyle.Boolean)]
        public bool KMUFoerderungWertpapier { get; set; }

        [IsFeld(true)]
        [DisplayInGrid(Columnname = "VorzeitigeAFA", ColumnCaption = "vorzeitige AFA", Visible = false, VisibleIndex = -1, DisplayStyle = cGridDisplayColumn.enGridDisplayStyle.Boolean)]
        public double VorzeitigeAFA { get; set; }

        /// <summary>
        /// Selects the 30 percent declining method (15 percent in a half first year) with a switch
        /// to straight-line. ValidateObject rejects combining it with AFAAenderung.
        /// </summary>
        [IsFeld(true)]
        [DisplayInGrid(Columnname = "GemischteAFA", ColumnCaption = "gemischte AFA", Visible = false, VisibleIndex = -1, DisplayStyle = cGridDisplayColumn.enGridDisplayStyle.Boolean)]
        public bool GemischteAFA { get; set; }

        /// <summary>
        /// Value kept on the books after the schedule. When non-zero and the asset is still held,
        /// the last row is reduced by it and one extra row carrying it is appended.
        /// </summary>
        [IsFeld(true)]
        [DisplayInGrid(Columnname = "Erinnerungswert", ColumnCaption = "Erinnerungswert", Visible = false, VisibleIndex = -1, DisplayStyle = cGridDisplayColumn.enGridDisplayStyle.Numeric, Nachkommastellen = 2)]
        public double Erinnerungswert { get; set; }

        /// <summary>
        /// Optional second account, looked up in LoadFromDB and left-joined in tableViewData.
        /// ValidateObject requires it to differ from Konto.
        /// </summary>
        [IsFeld(true)]
        public int? AFAKonto { get; set; }

        /// <summary>
        /// Turns on the rate change from NeueAFAAbJahr onward at NeuerAFASatz, which also changes
        /// how the number of years is computed.
        /// </summary>
        [IsFeld(true)]
        public bool AFAAenderung { get; set; }

        /// <summary>
        /// Calendar year compared with Inbetriebnahme.Year plus the year index to find the year in
        /// which the new rate starts.
        /// </summary>
        [IsFeld(true)]
        [DisplayInGrid(Columnname = "NeueAFAAbJahr", ColumnCaption = "Änderung AfA Satz ab Jahr", Visible = false, VisibleIndex = -1, DisplayStyle = cGridDisplayColumn.enGridDisplayStyle.Standard)]
        public int? NeueAFAAbJahr { get; set; }

        [IsFeld(true)]
        [DisplayInGrid(Columnname = "NeuerAFASatz", ColumnCaption = "Geänderter AfA Satz", Visible = false, VisibleIndex = -1, DisplayStyle = cGridDisplayColumn.enGridDisplayStyle.Numeric, Nachkommastellen = 2)]
        public double? NeuerAFASatz { get; set; }

        /// <summary>
        /// Required account (ValidateObject rejects 0). tableViewData inner-joins it to Konten, so
        /// rows without a matching account do not appear in the grid.
        /// </summary>
        [IsFeld(true)]
        public int Konto { get; set; }

        [IsFeld(true)]
        public int? LieferantenNr { get; set; }

        [IsFeld(true)]
        public DateTime? Belegdatum { get; set; }

        [IsFeld(true)]
        public int? BuchungNr { get; set; }

        [IsFeld(true)]
        public int? Splitnr { get; set; }

        [IsFeld(true)]
        public bool Stapel { get; set; }

        [IsFeld(true)]
        [DisplayInGrid(Columnname = "Geaendert_am", ColumnCaption = "Geändert am", Visible = false, VisibleIndex = -1, DisplayStyle = cGridDisplayColumn.enGridDisplayStyle.DateTime)]
        [DataType(DataType = cParameter.enDataType.DateTime)]
        public DateTime Geaendert_am { get; set; }

        [IsFeld(true)]
        [DisplayInGrid(Columnname = "Geaendert_von", ColumnCaption = "Geändert von", Visible = false, VisibleIndex = -1)]
        public string Geaendert_von { get; set; }

        [IsFeld(true)]
        [DisplayInGrid(Columnname = "Lieferantenname", ColumnCaption = "Lieferantenname", Visible = false, VisibleIndex = -1)]
        public string Lieferantenname { get; set; }

        /// <summary>
        /// Not a stored column: filled by LoadFromDB from the Konto account or by the aliases in
        /// tableViewData. The following three properties work the same way for the account number,
        /// name and AFAKonto.
        /// </summary>
        [DisplayInGrid(Columnname = "Anlagekontonummer", ColumnCaption = "Anlagekontonummer", Visible = false, VisibleIndex = -1)]
        public string Anlagekontonummer { get; set; }

        [DisplayInGrid(Columnname = "Anlagekontobezeichnung", ColumnCaption = "Anlagekontobezeichnung", Visible = false, VisibleIndex = -1)]
        public string Anlagekontobezeichnung { get; set; }

        [DisplayInGrid(Columnname = "AFAKontonummer", ColumnCaption = "AfA-Kontonummer", Visible = false, VisibleIndex = -1)]
        public string AFAKontonummer { get; set; }

        [DisplayInGrid(Columnname = "AFAKontobezeichnung", ColumnCaption = "AfA-Kontobezeichnung", Visible = false, VisibleIndex = -1)]
        public string AFAKontobezeichnung { get; set; }

        /// <summary>
        /// Stored only on SQL Server. It scopes the duplicate check, the grid query and the
        /// inventory number lookup to one Mandant.
        /// </summary>
        [IsFeld(true, cIsFeldAttribute.enDatabaseType.SQLServer)]
        public int? Mandant { get; set; }

        /// <summary>
        /// The list object is replaced on every AFAAenderungenLaden call, so references held from
        /// earlier calls do not see reloaded data.
        /// </summary>
        public List<cAFAAenderung> AFAAenderungen { get { return _afaaenderungen; } }
        #endregion

        /// <summary>
        /// Result codes of ValidateObject. It returns the first failing check in a fixed order, or
        /// OK.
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
            GemischteAFAPlusAFASatzAenderung
        }

        /// <summary>
        /// Configures the base class: table, prompts, identity, and the display and value members.
        /// No database access happens here.
        /// </summary>
        public cAFA(string connectionstring, cConnection.enProvider provider) : base()
        {
            base.ConnectionString = connectionstring;
            base.Provider = provider;

            base.NeuSpeichernText = "Soll das neue Anlagegut gespeichert werden?";
            base.AenderungenSpeichernText = "Sollen die Änderungen des aktuellen Anlageguts gespeichert werden?";

            base.NeuFormText = "Anlagegut neu";
            base.BearbeitenFormText = "Anlagegut bearbeiten";
            
            base.LoeschenFrageText = "Anlagegut löschen?";
            base.LoeschenFrageTextMehrfach = "Markierte Anlagegüter löschen?";

            // Used both by the base class and by the SQL built in this class, and must match the
            // table created in DatenbanktabelleErstellen.
            base.Tabellenname = "AFA";
            base.ObjectGUID = objectGUID;

            base.DisplayMember = "Inventarnummer";
            base.ValueMember = "Nr";            

            // Starts with an empty list so a calculation before any load sees no changes instead
            // of failing.
            _afaaenderungen = new List<cAFAAenderung>();
        }

        /// <summary>
        /// Counts whole months between the two dates, ignoring the day and the order. For example,
        /// 2023-01-01 and 2023-07-15 give |12·0 + 1 − 7| = 6.
        /// </summary>
        private int getMonthDifference(DateTime startDate, DateTime endDate)
        {
            return Math.Abs((12 * (startDate.Year - endDate.Year)) + startDate.Month - endDate.Month);
        }

        /// <summary>
        /// Finds the fiscal year that contains dt by trying each year from 1980 to 2199 with
        /// beginnWJ's month and day as the start. For beginnWJ = 1 July and dt = 2023-03-10 it
        /// returns 2022-07-01 to 2023-06-30. It returns false with both dates null when nothing
        /// matches.
        /// </summary>
        private bool findWJ(DateTime beginnWJ, DateTime dt, out DateTime? von, out DateTime? bis)
        {
            von = null;
            bis = null;
           
            for (int i = 1980; i < 2200; i++)
            {
                DateTime tmpVon = new DateTime(i, beginnWJ.Month, beginnWJ.Day);
                // The end is one day before the next start, so neighbouring fiscal years never
                // overlap.
                DateTime tmpBis = tmpVon.AddYears(1).AddDays(-1);

                if (dt >= tmpVon && dt <= tmpBis)
                {
                    von = tmpVon;
                    bis = tmpBis;
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Number of years when the rate changes: the years before NeueAFAAbJahr plus the remaining
        /// share of the old rate, converted to the new rate and rounded up. Example: AFASatz 20,
        /// Inbetriebnahme 2020-03-01, calendar fiscal year, change in 2022 to 10 percent gives 2 +
        /// ceil((5 − 2)·20/10) = 8. Any exception, or a missing year, yields 1.
        /// </summary>
        private int nutzungsdauerBeiAFASatzAenderung(DateTime beginnWJ)
        {
            try
            {
                    if (cHelper.VarToInt(NeueAFAAbJahr) == 0)
                    {
                        return 1;
                    }

                    DateTime? NeueAFAAbJahrBeginnWJ = null, NeueAFAAbJahrEndeWJ = null;
                    // Looks up the fiscal year of Inbetriebnahme, whatever the variable names say.
                    // Its start decides the half-year case below.
                    findWJ(beginnWJ, Inbetriebnahme, out NeueAFAAbJahrBeginnWJ, out NeueAFAAbJahrEndeWJ);                    

                    bool monatwenigerAls6 = false;

                    // Six or more months after the fiscal start counts as a half first year. With
                    // Inbetriebnahme 2020-09-01 in the example above, the running years become
                    // 1.5, and the new part becomes ceil(3.5·2) + 0.5 = 7.5, giving ceil(7.5) + 2
                    // = 10.
                    if (getMonthDifference(NeueAFAAbJahrBeginnWJ.Value, Inbetriebnahme) >= 6)
                    {
                        monatwenigerAls6 = true;
                    }

                    double nutzungsdauerBisher = (100 / AFASatz);
                    double nutzplus = NeueAFAAbJahr.Value - Inbetriebnahme.Year;
                    double nutzungsdauerlaufend = nutzplus - (monatwenigerAls6 ? 0.5 : 0);

                    double nutzungsdauerNeu = Math.Ceiling((nutzungsdauerBisher - nutzungsdauerlaufend) * AFASatz / cHelper.VarToDbl(NeuerAFASatz));

                    if (monatwenigerAls6)
                    {
                        nutzungsdauerNeu += 0.5;
                    }

                    return (int)Math.Ceiling(nutzungsdauerNeu) + (int)nutzplus;                    
                
            }
            catch
            {
                return 1;
            }
        }

        /// <summary>
        /// Builds the schedule rows in year order. GWG and zero Nutzungsdauer are handled as
        /// special cases; otherwise one berechneafaDetail call runs per year until the years end or
        /// the asset leaves. Rounding residue is then settled, and the Erinnerungswert row is added
        /// last.
        /// </summary>
        public List<cAFA_Detail> BerechneAFANeu(DateTime beginnWJ)
        {
            List<cAFA_Detail> rc = new List<cAFA_Detail>();
            // Reset here because berechneafaDetail only adds to these fields.
            afaTeilZugang = 0;
            zugang = 0;

            if (GWG == true)
            {
                cAFA_Detail tmp = new cAFA_Detail();                
                tmp.Jahr = Inbetriebnahme.Year;
                tmp.Abschreibung_lfd_Jahr = Anschaffungskosten;              
                
                rc.Add(tmp);
                return rc;
            }

            if (Nutzungsdauer == 0)
            {
                cAFA_Detail tmp = new cAFA_Detail();
                
                tmp.Jahr = beginnWJ.Year;

                // A fiscal year starting 1 January is labelled with the single year. Any other
                // start gets a "year/year" label.
                if (beginnWJ.Day == 1 && beginnWJ.Month == 1)
                    tmp.JahrDarstellung = beginnWJ.Year.ToString();
                else
                    tmp.JahrDarstellung = beginnWJ.Year.ToString() + "/" + beginnWJ.Year.ToString();

                tmp.Buchwert_0101 = Anschaffungskosten;
                tmp.Buchwert_3112 = Anschaffungskosten;

                rc.Add(tmp);
                return rc;
            }

            DateTime? von, bis;
            // von and bis start as the fiscal year of Inbetriebnahme and are advanced by
            // berechneafaDetail through ref, so after the loop they hold the last year shown.
            findWJ(beginnWJ, Inbetriebnahme, out von, out bis);

            if (von == null)
            {
                // Inbetriebnahme outside the years findWJ scans gives an empty schedule.
                return rc;
            }
            
            int nutzungsdauer = 0;

            if (AFAAenderung == false)
            {
                nutzungsdauer = (int)Math.Round(100 / AFASatz, MidpointRounding.AwayFromZero);
            }
            else
            {
                nutzungsdauer = nutzungsdauerBeiAFASatzAenderung(beginnWJ);
            }

            // These locals are passed by ref so each year sees the totals, adjusted base and
            // rate-change state left by the year before.
            double kumulierteAFA = 0;
            bool ausgeschieden = false;
            double anschaffungskosten = Anschaffungskosten;
            bool afaSatzAenderungAktiv = false;
            double restbuchwertBeiAFASatzAenderung = 0;
            double afaSatzaenderungRestnutzungsdauer = 0;
            // Receives halbjahresafaaktiv from the first year: true when the first year ran at
            // half rate.
            bool wertHalbiert = false;

            for (int i = 0; i < nutzungsdauer; i++)
            {
                rc.Add(berechneafaDetail(i, nutzungsdauer, beginnWJ, ref anschaffungskosten, ref von, ref bis, ref kumulierteAFA, ref ausgeschieden , ref wertHalbiert , ref afaSatzAenderungAktiv, ref restbuchwertBeiAFASatzAenderung, ref afaSatzaenderungRestnutzungsdauer));

                if (ausgeschieden == true)
                {
                    break;
                }
            }

            // Settles any amount not yet written off after rounding, unless the asset left during
            // the schedule.
            if (ausgeschieden == false && rc.Count > 0 && cHelper.Round(kumulierteAFA - anschaffungskosten, 2) != 0)
            {
                // With a half first year the schedule needs one more year. Example: cost 1000 at
                // 20 percent over 5 years gives 100 + 4·200 = 900, so a sixth row writes off the
                // remaining 100.
                if (wertHalbiert)
                {
                    cAFA_Detail tmp = new cAFA_Detail();
                    int jahr = Inbetriebnahme.Year + nutzungsdauer;
                    von = von.Value.AddYears(1);
                    bis = bis.Value.AddYears(1);

                    tmp.Jahr = jahr;

                    if (beginnWJ.Day == 1 && beginnWJ.Month == 1)
                    {
                        tmp.JahrDarstellung = jahr.ToString();
                    }
                    else
                    {
                        tmp.JahrDarstellung = von.Value.Year.ToString() + "/" + bis.Value.Year.ToString();
                    }

                    tmp.AFATyp = rc[rc.Count - 1].AFATyp;
                    tmp.Abschreibung_lfd_Jahr = cHelper.Round(anschaffungskosten - kumulierteAFA, 2);
                    tmp.Buchwert_0101 = cHelper.Round(anschaffungskosten - kumulierteAFA, 2);
                    tmp.Abschreibung_lfd_Jahr = cHelper.Round(anschaffungskosten - kumulierteAFA, 2);
                        
                    kumulierteAFA = cHelper.Round(kumulierteAFA + tmp.Abschreibung_lfd_Jahr, 2);

                    tmp.Kumulierte_Abschreibung = kumulierteAFA;                            
                    tmp.Buchwert_3112 = cHelper.Round(anschaffungskosten - kumulierteAFA, 2);

                    rc.Add(tmp);
                }
                else if (rc.Count>0)
                {
                    // Without a half first year the residue goes into the last row. Example: cost
                    // 1000 at 30 percent gives 3 years of 300, so the last row grows to 400 and
                    // closes at 0.
                    rc[rc.Count-1].Abschreibung_lfd_Jahr = cHelper.Round(rc[rc.Count-1].Abschreibung_lfd_Jahr + (anschaffungskosten - kumulierteAFA), 2);
                    rc[rc.Count-1].Kumulierte_Abschreibung = cHelper.Round(rc[rc.Count-1].Kumulierte_Abschreibung + (anschaffungskosten - kumulierteAFA), 2);
                    rc[rc.Count-1].Buchwert_3112 = cHelper.Round(rc[rc.Count-1].Buchwert_3112 + (kumulierteAFA - anschaffungskosten), 2);
                }
            }

            if (Erinnerungswert != 0 && rc.Count > 0)
            {
                // Only for assets still held. The last row stops at the kept value, and a
                // following row with Jahr + 1 carries it. Example: kept value 1 turns a final
                // write-down of 400 into 399 and leaves a closing value of 1.
                if (Ausgeschieden_am == null)
                {
                    rc[rc.Count - 1].Kumulierte_Abschreibung = cHelper.Round(rc[rc.Count - 1].Kumulierte_Abschreibung - Erinnerungswert, 2);
                    rc[rc.Count - 1].Abschreibung_lfd_Jahr = cHelper.Round(rc[rc.Count - 1].Abschreibung_lfd_Jahr - Erinnerungswert, 2);
                    rc[rc.Count - 1].Buchwert_3112 = Erinnerungswert;

                    cAFA_Detail tmp = new cAFA_Detail();

                    tmp.Abschreibung_lfd_Jahr = Erinnerungswert;                   
                    tmp.Jahr = rc[rc.Count - 1].Jahr + 1;                    
                    tmp.Buchwert_0101 = Erinnerungswert;
                    tmp.Buchwert_3112 = Erinnerungswert;                    
                    tmp.Kumulierte_Abschreibung = rc[rc.Count - 1].Kumulierte_Abschreibung;
                    tmp.Erinnerungswert = true;

                    rc.Add(tmp);                    
                }
            }

            return rc;
        }

        /// <summary>
        /// Computes one year's row. It applies that year's change record, picks the rate, adds
        /// change-related amounts, caps the write-down at the remaining value, and handles
        /// retirement. The ref arguments are updated for the next year and for BerechneAFANeu's
        /// final corrections.
        /// </summary>
        private cAFA_Detail berechneafaDetail(int cnt, int nutzungsdauer, DateTime beginnWJ, ref double anschaffungskosten, ref DateTime? wjInbetriebnahmeVon, ref DateTime? wjInbetriebnahmeBis, ref double kumulierteAFA, ref bool ausgeschieden, ref bool halbjahresafaaktiv, ref bool afaSatzAenderungAktiv, ref double restbuchwertBeiAFASatzAenderung, ref double afaSatzaenderungRestnutzungsdauer)
        {
            cAFA_Detail rc = new cAFA_Detail();


            int jahr = Inbetriebnahme.Year + cnt;

            // Moves the fiscal window one year forward for every year after the first, so the
            // window always matches jahr.
            if (cnt > 0)
            {
                wjInbetriebnahmeVon = wjInbetriebnahmeVon.Value.AddYears(1);
                wjInbetriebnahmeBis = wjInbetriebnahmeBis.Value.AddYears(1);
            }

            rc.Jahr = jahr;            

            double? aenderungWert = null;
            DateTime? aenderungDatum = null;
            cAFAAenderung.enAFAAenderungTyp aenderungTyp = cAFAAenderung.enAFAAenderungTyp.Teilabgang;

            if (_afaaenderungen != null)
            {
                foreach (cAFAAenderung Aenderung in _afaaenderungen)
                {
                    // Only the first change dated inside this fiscal window counts. Its effect on
                    // anschaffungskosten lasts for all later years because the base is passed by
                    // ref.
                    if (Aenderung.DatumAenderung >= wjInbetriebnahmeVon && Aenderung.DatumAenderung <= wjInbetriebnahmeBis)
                    {
                        aenderungWert = Aenderung.AenderungWert;

                        if (Aenderung.AenderungTyp == cAFAAenderung.enAFAAenderungTyp.Teilabgang)
                        {
                            // Teilabgang lowers the base; any other change type raises it.
                            anschaffungskosten = cHelper.Round(anschaffungskosten - aenderungWert.Value,2);
                        }
                        else
                        {                                
                            anschaffungskosten = cHelper.Round(anschaffungskosten + aenderungWert.Value, 2);
                        }

                        aenderungDatum = Aenderung.DatumAenderung;
                        aenderungTyp = Aenderung.AenderungTyp;

                        break;
                    }
                }
            }

            if (beginnWJ.Day == 1 && beginnWJ.Month == 1)
                rc.JahrDarstellung = jahr.ToString();
            else
                rc.JahrDarstellung = wjInbetriebnahmeVon.Value.Year.ToString() + "/" + wjInbetriebnahmeBis.Value.Year.ToString();

            double afasatz = 0;

            bool monatwenigerAls6 = false;

            double afaBetragDegressiv = 0;

            // Only the first year can be a half year: six or more months between the fiscal start
            // and Inbetriebnahme. Later years leave monatwenigerAls6 false, and halbjahresafaaktiv
            // keeps the first year's answer.
            if (cnt == 0)
            {
                if (getMonthDifference(wjInbetriebnahmeVon.Value, Inbetriebnahme) >= 6)
                {
                    monatwenigerAls6 = true;
                }

                    halbjahresafaaktiv = monatwenigerAls6;
            }

            if (GemischteAFA == false)
            {
                if (monatwenigerAls6 == true)
                {
                    // Half rate in a half first year, e.g. AFASatz 20 gives 10.
                    afasatz = cHelper.Round(AFASatz / 2, 7);
                }
                else
                {
                    afasatz = AFASatz;
                }

                rc.AFATyp = "linear";
            }
            else
            {
                if (monatwenigerAls6)
                {
                    afasatz = 15d;
                }
                else
                {
                    afasatz = 30d;
                }

                // Declining amount on the current remaining value. Example: 10000 at 30 percent in
                // a full first year gives 3000, against a linear 10000 / 10 years = 1000.
                afaBetragDegressiv = cHelper.Round(((anschaffungskosten - kumulierteAFA) / 100 * afasatz), 2);

                if (wechselDegressivZuLinear == false)
                {
                    if (halbjahresafaaktiv == false)
                    {
                        lineareAFA = cHelper.Round(((anschaffungskosten - kumulierteAFA) / (nutzungsdauer - cnt)), 2);
                    }
                    else
                    {
                        // The extra half year accounts for the half first year still to be spread
                        // over the remaining years.
                        lineareAFA = cHelper.Round(((anschaffungskosten - kumulierteAFA) / (nutzungsdauer - cnt + 0.5)), 2);
                    }

                    if (lineareAFA > afaBetragDegressiv)
                    {
                        wechselDegressivZuLinear = true;
                    }
                }
            }


            if (AFAAenderung)
            {
                // In the change year the remaining value is frozen and divided over the remaining
                // years from then on. Example: cost 1000 at 20 percent, change at year index 2 to
                // 10 percent gives ceil((5 − 2)·20/10) = 6 years, 600 / 6 = 100 per year.
                // afaSatzAenderungAktiv stays true through ref.
                if (jahr == NeueAFAAbJahr)
                {
                    double acht = (100 / AFASatz);
                    double monat = cnt - (halbjahresafaaktiv ? 0.5 : 0);
                    double kamero = (acht - monat);
                    afaSatzaenderungRestnutzungsdauer = Math.Ceiling(kamero * AFASatz / cHelper.VarToDbl(NeuerAFASatz));

                    if (halbjahresafaaktiv)
                    {
                        afaSatzaenderungRestnutzungsdauer += 0.5;
                    }

                    restbuchwertBeiAFASatzAenderung = cHelper.Round(anschaffungskosten - kumulierteAFA, 2);
                    afaSatzAenderungAktiv = true;
                }
            }

            double afaAenderungsbetrag = 0;
            double afaAenderungsbetragHalb = 0;

            if (aenderungWert != null)
            {
                switch (aenderungTyp)
                {
                    case cAFAAenderung.enAFAAenderungTyp.Teilabgang:

                        // The disposed part's write-downs from earlier years (amount × rate × year
                        // index) come off the cumulative total. This year's share is added to the
                        // write-down and halved when the change falls within six months of the
                        // fiscal start. Example: 500 at 20 percent, index 2, month 3 gives 200 off
                        // the cumulative and 50 this year.
                        afaAenderungsbetrag = cHelper.Round(aenderungWert.Value / 100 * afasatz, 2) * cnt;
                        afaAenderungsbetragHalb = cHelper.Round(aenderungWert.Value / 100 * afasatz, 2);

                        if (getMonthDifference(wjInbetriebnahmeVon.Value, aenderungDatum.Value) <= 6)
                        {
                            afaAenderungsbetragHalb = cHelper.Round(afaAenderungsbetragHalb / 2, 2);
                        }

                        rc.ZuAbgang = aenderungWert.Value * -1;

                        break;
                    case cAFAAenderung.enAFAAenderungTyp.Teilzugang:

                        
                        if (halbjahresafaaktiv == false)
                        {                            
                            // The added amount is spread evenly over the remaining years, plus
                            // half a year if the first year was halved. The result then adds to
                            // every later year's write-down.
                            afaTeilZugang = cHelper.Round(aenderungWert.Value / (nutzungsdauer-cnt), 2);                                
                        }
                        else
                        {
                            afaTeilZugang = cHelper.Round(aenderungWert.Value / (nutzungsdauer-cnt  + 0.5), 2);                            
                        }                        

                        rc.ZuAbgang = aenderungWert.Value;
                        zugang = cHelper.Round(zugang + aenderungWert.Value,2);

                            
                        break;
                }
            }

            double afaWert = 0;

            if (afaSatzAenderungAktiv == false)
            {
                if (GemischteAFA == false)
                {
                    // The linear base excludes the added parts collected in zugang, because those
                    // are written off through afaTeilZugang.
                    afaWert = cHelper.Round(((anschaffungskosten - zugang) / 100 * afasatz), 2);
                }
                else
                {
                    // Takes whichever amount is higher and labels the row with the method used.
                    if (afaBetragDegressiv > lineareAFA)
                    {
                        afaWert = afaBetragDegressiv;
                        rc.AFATyp = "degressiv";
                    }
                    else
                    {
                        afaWert = lineareAFA;
                        rc.AFATyp = "linear";
                    }
                }
            }
            else
            {
                afaWert = cHelper.Round(restbuchwertBeiAFASatzAenderung / afaSatzaenderungRestnutzungsdauer,2);
            }

            afaWert = cHelper.Round(afaWert + afaAenderungsbetragHalb + afaTeilZugang , 2);

            // Caps the write-down so the closing value never goes below zero.
            if (cHelper.Round(anschaffungskosten - kumulierteAFA - afaWert, 2) < 0)
            {
                afaWert = cHelper.Round(anschaffungskosten - kumulierteAFA  ,2);
            }


            if (Ausgeschieden_am != null)
            {
                if (Ausgeschieden_am >= wjInbetriebnahmeVon && Ausgeschieden_am <= wjInbetriebnahmeBis)
                {
                    // From the third year on, leaving within six months of the fiscal start halves
                    // the write-down. In the first year this only happens when the rate was not
                    // already halved; in the second year monatwenigerAls6 is always false, so the
                    // same rule applies.
                    if (cnt > 1)
                    {
                        if (getMonthDifference(wjInbetriebnahmeVon.Value, Ausgeschieden_am.Value) < 6)
                        {
                            afaWert = cHelper.Round(afaWert / 2, 2);
                        }
                    }
                    else
                    {
                        if (monatwenigerAls6 == false)
                        {
                            if (getMonthDifference(wjInbetriebnahmeVon.Value, Ausgeschieden_am.Value) < 6)
                            {
                                afaWert = cHelper.Round(afaWert / 2, 2);
                            }
                        }
                    }

                    ausgeschieden = true;
                }
            }
            else
            {
                Buchwert_bei_Ausscheidung = 0;
            }

            // The opening value adds this year's raw change amount onto the already adjusted base.
            rc.Buchwert_0101 = cHelper.Round(anschaffungskosten - kumulierteAFA + cHelper.VarToDbl(aenderungWert), 2);

            // Removing afaAenderungsbetrag takes the disposed part's earlier write-downs out of
            // the running total.
            kumulierteAFA = cHelper.Round(kumulierteAFA + afaWert - afaAenderungsbetrag,2);

            rc.Abschreibung_lfd_Jahr = afaWert;
            rc.Kumulierte_Abschreibung = kumulierteAFA;       
            rc.Buchwert_3112 = cHelper.Round(anschaffungskosten - kumulierteAFA, 2);

            // In the leaving year the closing value moves to the property, and the row shows zero
            // for both value and cumulative total.
            if (ausgeschieden)
            {
                Buchwert_bei_Ausscheidung = rc.Buchwert_3112;
                rc.Buchwert_3112 = 0;
                rc.Kumulierte_Abschreibung = 0;
            }

            return rc;
        }

        /// <summary>
        /// Checks run in this order, and the first failure wins. The database lookup runs only for
        /// objects not yet loaded, so an existing record can keep its own inventory number.
        /// </summary>
        public override object ValidateObject()
        {
            if (string.IsNullOrEmpty(Inventarnummer))
            {
                return enValidation.KeineInventarnummer;
            }
            else
            {
                if (Geladen == false)
                {
                    using (cConnection conn = new cConnection(base.Provider, ConnectionString))
                    {
                        conn.Open();

                        string sqlcmd = string.Empty;

                        // Access databases have no Mandant column, so the uniqueness check there
                        // spans the whole table.
                        if (base.Provider == cConnection.enProvider.Access)
                        {
                             sqlcmd = "SELECT COUNT(Nr) AS myCounter FROM " + Tabellenname + " WHERE Inventarnummer=@Inventarnummer";
                        }
                        else
                        {
                            sqlcmd = "SELECT COUNT(Nr) AS myCounter FROM " + Tabellenname + " WHERE Inventarnummer=@Inventarnummer AND Mandant=@Mandant";
                        }

                        using (cCommand cmd = new cCommand(sqlcmd, conn))
                        {
                            cmd.Parameters.Add(new cParameter("@Inventarnummer", Inventarnummer));

                            if (base.Provider == cConnection.enProvider.SQLServer)
                            {
                                cmd.Parameters.Add(new cParameter("@Mandant", Mandant));
                            }

                            // Any existing row with the same number rejects a new record.
                            if (cHelper.VarToInt(cmd.ExecuteScalar()) > 0)
                            {
                                return enValidation.InventarnummerVorhanden;
                            }                            
                        }
                    }
                }
            }
            
            if (Konto == 0)
            {
                return enValidation.KeinAnlagekonto;
            }

            if (string.IsNullOrEmpty(Bezeichnung))
            {
                return enValidation.KeineBezeichnung;
            }

            if (AFAAenderung == true)
            {
                // Requires a start year when the rate change is switched on.
                if (NeueAFAAbJahr == 0)
                {
                    return enValidation.WechselAfaJahr;
                }
            }

            // Both account numbers pass through VarToInt before comparing.
            if (cHelper.VarToInt(Konto) == cHelper.VarToInt(AFAKonto))
            {
                return enValidation.AnlageKontoGleichAFAKonto;
            }

            if (GemischteAFA && AFAAenderung)
            {
                return enValidation.GemischteAFAPlusAFASatzAenderung;
            }

            return enValidation.OK;            
        }

        /// <summary>
        /// Creates the table and a unique index on Nr in one transaction, with column types
        /// matching each provider. Only the SQL Server version has the required Mandant column. On
        /// failure the transaction is rolled back, and a new exception with the same message wraps
        /// the original as its inner exception.
        /// </summary>
        public override void DatenbanktabelleErstellen(cConnection conn)
        {
            DbTransaction trans = conn.BeginTransaction();

            try
            {
                string sqlcreate = string.Empty;

                if (base.Provider == cConnection.enProvider.Access)
                {
                    sqlcreate = "CREATE TABLE [AFA] ([Nr] Long, [AFAGuid] GUID NOT NULL, [AFAKonto] Long, [Inventarnummer] VarChar(35), [Bezeichnung] VarChar(255), [Anschaffungsdatum] DateTime, [Inbetriebnahme] DateTime, [Nutzungsdauer] Double, [AFASatz] Double, [Anschaffungskosten] Double, [Ausgeschieden_am] DateTime, [Beweglich] Bit, [GWG] Bit, [Buchwert_bei_Ausscheidung] Double, [KMUFoerderung] Bit, [KMUFoerderungWertpapier] Bit, [VorzeitigeAFA] Double, [GemischteAFA] Bit, [AFAAenderung] Bit, [NeueAFAAbJahr] Long, [NeuerAFASatz] Double, [Erinnerungswert] Double, [Konto] Long, [LieferantenNr] Long, [Lieferantenname] VarChar(255), [Belegdatum] DateTime, [BuchungNr] Long, [SplitNr] Long, [Stapel] Bit, [Geaendert_am] DateTime, [Geaendert_von] VarChar(35))";
                }
                else
                {
                    sqlcreate = "CREATE TABLE [AFA] ([Nr] int, [AFAGuid] UNIQUEIDENTIFIER NOT NULL, [AFAKonto] int, [Inventarnummer] nvarchar(35), [Bezeichnung] nvarchar(255), [Anschaffungsdatum] DateTime, [Inbetriebnahme] DateTime, [Nutzungsdauer] float, [AFASatz] float, [Anschaffungskosten] float, [Ausgeschieden_am] DateTime, [Beweglich] Bit, [GWG] Bit, [Buchwert_bei_Ausscheidung] float, [KMUFoerderung] Bit, [KMUFoerderungWertpapier] Bit, [VorzeitigeAFA] float, [GemischteAFA] Bit, [AFAAenderung] Bit, [NeueAFAAbJahr] int, [NeuerAFASatz] float, [Erinnerungswert] float, [Konto] int, [LieferantenNr] int, [Lieferantenname] nvarchar(255), [Belegdatum] DateTime, [BuchungNr] int, [SplitNr] int, [Stapel] Bit, [Geaendert_am] DateTime, [Geaendert_von] nvarchar(35), [Mandant] int NOT NULL)";
                }                

                using (cCommand cmdcreate = new cCommand(sqlcreate, conn, trans))
                {
                    cmdcreate.ExecuteNonQuery();
                }

                if (base.Provider == cConnection.enProvider.Access)
                {
                    sqlcreate = "CREATE UNIQUE INDEX PrimaryKey ON AFA(Nr) WITH PRIMARY";
                }
                else
                {
                    sqlcreate = "CREATE UNIQUE INDEX PrimaryKey ON AFA(Nr)";
                }
                using (cCommand cmdcreate = new cCommand(sqlcreate, conn, trans))
                {
                    cmdcreate.ExecuteNonQuery();
                }

                trans.Commit();
            }
            catch (Exception ex)
            {
                trans.Rollback();
                throw new Exception(ex.Message, ex);
            }
        }

        public override bool LoadFromDB(cConnection conn, ListDictionary where)
        {
            // The base class fills the stored properties first, so Konto, AFAKonto and Nr are set
            // for the lookups below.
            base.LoadFromDB(conn, where);

            cSachkonto sachkonto = new cSachkonto(base.ConnectionString, base.Provider);

            where = new ListDictionary();
            where.Add("Nr", Konto);

            using (DataTable dt = sachkonto.ErmittleTabellenWerte(where, new string[] { "Kontonummer", "Bezeichnung" }))
            {
                // Account number and name stay unchanged when no account row matches.
                if (dt.Rows.Count > 0)
                {
                    Anlagekontonummer = cHelper.VarToString(dt.Rows[0]["Kontonummer"]);
                    Anlagekontobezeichnung = cHelper.VarToString(dt.Rows[0]["Bezeichnung"]);
                }
            }

            if (AFAKonto != null)
            {
                where = new ListDictionary();
                where.Add("Nr", AFAKonto);

                using (DataTable dt2 = sachkonto.ErmittleTabellenWerte(where, new string[] { "Kontonummer", "Bezeichnung" }))
                {
                    if (dt2.Rows.Count > 0)
                    {
                        AFAKontonummer = cHelper.VarToString(dt2.Rows[0]["Kontonummer"]);
                        AFAKontobezeichnung = cHelper.VarToString(dt2.Rows[0]["Bezeichnung"]);
                    }

                }
            }

            // Refreshes the change records so a following BerechneAFANeu includes them.
            AFAAenderungenLaden();

            return true;
        }

        /// <summary>
        /// Replaces the change list with the records found for the current Nr. The result is only
        /// correct after Nr is set.
        /// </summary>
        public void AFAAenderungenLaden()
        {
            cAFAAenderung afaaenderung = new cAFAAenderung(base.ConnectionString, base.Provider);
            _afaaenderungen = afaaenderung.AenderungenZuAnlagegut(Nr);
        }

        public override bool SaveToDB(cConnection conn, DbTransaction transaction = null, object gridview = null)
        {
            // Only records never loaded get a new Guid, so an existing record keeps its
            // identifier.
            if (Geladen == false)
            {
                AFAGuid = Guid.NewGuid();
            }

            return base.SaveToDB(conn, transaction, gridview);
        }

        public override DataTable TableView(string where, string orderby, List<cParameter> parameter = null)
        {
            return tableViewData(where, orderby, parameter);
        }

        /// <summary>
        /// Runs the same synchronous query on a thread-pool thread via Task.Run.
        /// </summary>
        public async override Task<DataTable> TableViewAsync(string where, string orderby, List<cParameter> parameter = null)
        {
            return await Task<DataTable>.Run(() =>
            {
                return tableViewData(where, orderby, parameter);
            });
        }

        /// <summary>
        /// Builds the grid query. The asset account is inner-joined and AFAKonto is left-joined, so
        /// assets without AFAKonto still appear. The caller's where text must start with " WHERE"
        /// when not empty, because the Mandant condition is added with " AND". orderby is appended
        /// as given, so it needs its own leading space and ORDER BY.
        /// </summary>
        private DataTable tableViewData(string where, string orderby, List<cParameter> parameter = null)
        {
            string sqlcommand = "SELECT AFA.Nr, AFA.Inventarnummer, AFA.Bezeichnung, AFA.Anschaffungsdatum, AFA.Inbetriebnahme, AFA.Lieferantenname, AFA.Nutzungsdauer, AFA.AFASatz, AFA.Anschaffungskosten, AFA.Ausgeschieden_am, AFA.Beweglich, AFA.GWG, AFA.Buchwert_bei_Ausscheidung, AFA.KMUFoerderung, AFA.KMUFoerderungWertpapier, AFA.VorzeitigeAFA, AFA.GemischteAFA, AFA.Erinnerungswert, AFA.Lieferantenname, AFA.NeueAFAAbJahr, AFA.NeuerAFASatz, Konten_1.Kontonummer AS Anlagekontonummer, Konten_1.Bezeichnung AS Anlagekontobezeichnung, Konten.Kontonummer AS AFAKontonummer, Konten.Bezeichnung AS AFAKontobezeichnung " +
            "FROM (AFA LEFT JOIN Konten ON AFA.AFAKonto = Konten.Nr) INNER JOIN Konten AS Konten_1 ON AFA.Konto = Konten_1.Nr";

            if (base.Provider == cConnection.enProvider.SQLServer)
            {
                if (string.IsNullOrEmpty(where))
                {
                    where = " WHERE " + Tabellenname + ".Mandant=" + Mandant.ToString();
                }
                else
                {
                    where += " AND " + Tabellenname + ".Mandant=" + Mandant.ToString();
                }
            }


            sqlcommand += where + orderby;


            using (cConnection conn = new cConnection(base.Provider,ConnectionString))
            {
                conn.Open();

                using (cCommand cmd = new cCommand(sqlcommand, conn))
                {
                    if (parameter != null)
                    {
                        // Parameters named in the caller's where text are bound here; the Mandant
                        // value is written into the SQL text instead.
                        cmd.Parameters.AddRange(parameter);
                    }

                    DbDataReader dr = cmd.ExecuteReader();

                    DataTable rc = new DataTable();
                    // The whole result is read into memory before the connection closes at the end
                    // of the using block.
                    rc.Load(dr);

                    dr.Close();
                    return rc;
                }
            }
        }

        public override DataTable RowView()
        {
            // Reuses the grid query for the single row with this Nr, so the account aliases are
            // filled the same way.
            string where = " WHERE AFA.Nr=" + Nr.ToString();
            return tableViewData(where, string.Empty, null);
        }

        /// <summary>
        /// Proposes the next inventory number. It takes the top value in descending text order,
        /// keeps its leading letters, and increments the numeric rest at the same width. Example:
        /// "INV099" becomes "INV100". No rows, or any exception, gives "001".
        /// </summary>
        public string InventarnummerErmitteln()
        {
            try
            {
                string Inventarnummer = "001";
                string letters = "^[a-zA-Z]+";

                using (cConnection conn = new cConnection(base.Provider, ConnectionString))
                {
                    conn.Open();

                    string sqlcmd = string.Empty;

                    if (base.Provider == cConnection.enProvider.Access)
                    {
                        sqlcmd = "SELECT DISTINCT Inventarnummer FROM AFA ORDER BY Inventarnummer DESC";
                    }
                    else
                    {
                        sqlcmd = "SELECT DISTINCT Inventarnummer FROM AFA WHERE Mandant=@Mandant ORDER BY Inventarnummer DESC";
                    }

                    using (cCommand cmd = new cCommand(sqlcmd, conn))
                    {
                        if (base.Provider == cConnection.enProvider.SQLServer)
                        {
                            cmd.Parameters.Add(new cParameter("@Mandant", Mandant));
                        }

                        // ExecuteScalar returns only the first row, which is the highest value in
                        // text order.
                        Inventarnummer = cHelper.VarToString(cmd.ExecuteScalar());
                    }
                }

                if (string.IsNullOrEmpty(Inventarnummer))
                {
                    return ("001");
                }

                string input = Inventarnummer;

                string zeichenkette = Regex.Match(input, letters).Value;

                input = Regex.Replace(input, letters, "");

                int x = 0;
                // A rest that does not parse leaves x at 0, so the result becomes 1 padded to the
                // rest's length.
                int.TryParse(input, out x);

                int L = input.Length;                

                // Widens the number when the increment reaches the next power of ten. For "99" the
                // rest length is 2 and 100 / 10² = 1, so the width becomes 3 and the result is
                // "100". For "A9" the result is "A10".
                L = ((x + 1) / Math.Pow(10, L)) == 1 ? (L + 1) : L;

                return (zeichenkette + (x + 1).ToString("D" + L.ToString()));

            }
            catch
            {
                return "001";
            }
        }
    }
}
