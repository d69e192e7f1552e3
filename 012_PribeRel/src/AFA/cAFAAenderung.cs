/*
 * Stores and lists changes to an asset's depreciation record: partial disposals, partial
 * additions, unscheduled depreciation and value adjustments, each linked by AFANr to a cAFA row.
 * The constructor sets the table name, object GUID and prompt texts on the cDatabaseObject base,
 * and the attributes on the properties mark which ones are columns and how the grid shows them.
 * ValidateObject loads the parent cAFA and rejects a change dated before its Inbetriebnahme.
 * DatenbanktabelleErstellen creates the table with provider-specific types, AenderungenZuAnlagegut
 * loads the changes for one asset, and TableView and TableViewAsync return grid rows for the
 * instance's AFANr with the type written out as text.
 */
using QuavoLix;
using QuavoLix.Core;
using RalvaFen;
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Data;
using System.Data.Common;
using System.Threading.Tasks;

namespace PribeRel.AFA
{
    public class cAFAAenderung : cDatabaseObject
    {
        private const string objectGUID = "{08C3CA51-F178-4433-8B0B-6AE574278561}";
        /// <summary>
        /// Values are stored as integers in the AenderungTyp column and cast back in tableViewData,
        /// so renumbering them would misread existing rows.
        /// </summary>
        public enum enAFAAenderungTyp { Teilabgang = 0, Teilzugang = 1, AusserplanmaessigeAFA = 2, Wertberichtigung = 3 }
        /// <summary>
        /// Returned boxed as object from ValidateObject.
        /// </summary>
        public enum enValidation { OK = 0, VorInbetriebnahme = 1 }

        /// <summary>
        /// Identity column, so the database assigns the value on insert.
        /// </summary>
        [IsFeldAttribute(true), IsPrimaryKey(true), IsAutoWertFeld(true), DisplayInGrid(Columnname = "Nr", ColumnCaption = "Nr", Visible = false, PrimaryKeyField = true, VisibleIndex = -1)]
        public int Nr { get; set; }


        #region Datenbankfelder

        /// <summary>
        /// Matches the Nr of a cAFA row; ValidateObject loads the parent by it, and tableViewData
        /// filters on this instance's value.
        /// </summary>
        [IsFeld(true)]
        public int AFANr { get; set; }

        [IsFeld(true), DisplayInGrid(Columnname = "DatumAenderung", ColumnCaption = "Datum der Änderung", Visible = true,VisibleIndex = 1, DisplayStyle = QuavoLix.UI.Grid.cGridDisplayColumn.enGridDisplayStyle.Date, SortOrder = QuavoLix.UI.Grid.cGridDisplayColumn.enSortOrder.Ascending, SortIndex = 0)]
        public DateTime DatumAenderung { get; set; }

        [IsFeld(true), DisplayInGrid(Columnname = "AenderungWert", ColumnCaption = "Betrag", Visible = true, VisibleIndex = 2, DisplayStyle = QuavoLix.UI.Grid.cGridDisplayColumn.enGridDisplayStyle.Numeric, Nachkommastellen = 2)]
        public double AenderungWert { get; set; }

        [IsFeld(true)]
        public enAFAAenderungTyp AenderungTyp { get; set; }

        [IsFeld(true), DisplayInGrid(Columnname = "Geaendert_am", ColumnCaption = "Geändert am", Visible = false, VisibleIndex = -1, DisplayStyle = QuavoLix.UI.Grid.cGridDisplayColumn.enGridDisplayStyle.DateTime)]
        public DateTime Geaendert_am { get; set; }

        [IsFeld(true), DisplayInGrid(Columnname = "Geaendert_von", ColumnCaption = "Geändert von", Visible = false, VisibleIndex = -1)]
        public string Geaendert_von { get; set; }

        #endregion
        #region Datenbankabfragen

        /// <summary>
        /// Not marked IsFeld and not in CREATE TABLE; tableViewData fills it from AenderungTyp.
        /// </summary>
        [DisplayInGrid(ColumnCaption = "Typ", Columnname = "AenderungTypBezeichnung", DisplayStyle = QuavoLix.UI.Grid.cGridDisplayColumn.enGridDisplayStyle.Standard, Visible = true, VisibleIndex = 3)]
        public string AenderungTypBezeichnung { get; set; }

        #endregion
        #region

        /// <summary>
        /// These three carry no IsFeld attribute and have no column in CREATE TABLE.
        /// </summary>
        public bool HalbjahresAFA { get; set; }
        public double KumulierteAFA { get; set; }
        public bool RestbuchwertNachAFAAenderungBerechnet { get; set; }

        #endregion

        public cAFAAenderung(string connectionstring, cConnection.enProvider provider)
        {
            this.ConnectionString = connectionstring;
            this.Provider = provider;
            NeuSpeichernText = "Soll der Zu-/Abgang gespeichert werden?";
            AenderungenSpeichernText = "Sollen die Änderungen am aktuellen Zu-/Abgang gespeichert werden?";
            NeuFormText = "Zu-/Abgang neu";
            BearbeitenFormText = "Zu-/Abgang bearbeiten";
            LoeschenFrageText = "Zu-/Abgang löschen?";
            LoeschenFrageTextMehrfach = "Markierte Zu-/Abgänge löschen?";

            base.Tabellenname = "AFAAenderung";
            base.ObjectGUID = objectGUID;

            base.DisplayMember = string.Empty;
            base.ValueMember = string.Empty;
        }

        public override object ValidateObject()
        {
            cAFA afa = new cAFA(this.ConnectionString, this.Provider);
            ListDictionary filterdic = new ListDictionary();
            filterdic.Add("Nr", this.AFANr);
            afa.LoadFromDB(null, filterdic);
            // The comparison is strict, so a change dated on the commissioning day itself passes
            // as OK.
            if(this.DatumAenderung < afa.Inbetriebnahme)
            {
                return enValidation.VorInbetriebnahme;
            }

            return enValidation.OK;
        }

        public override void DatenbanktabelleErstellen(cConnection conn)
        {
            try
            {
                string sql = string.Empty;
                // Access gets Long, Double and VarChar, every other provider int, float and
                // nvarchar; both cap Geaendert_von at 35 characters.
                if (Provider == cConnection.enProvider.Access)
                {
                    sql = "CREATE TABLE [" + this.Tabellenname + "] ([Nr] Long NOT NULL IDENTITY(1,1) PRIMARY KEY, " +
                          "[AFANr] Long, [DatumAenderung] DateTime, [AenderungWert] Double, [AenderungTyp] Long, " +
                          "[Geaendert_am] DateTime, [Geaendert_von] VarChar(35))";
                }
                else
                {
                    sql = "CREATE TABLE [" + this.Tabellenname + "] ([Nr] int NOT NULL IDENTITY(1,1) PRIMARY KEY, " +
                          "[AFANr] int, [DatumAenderung] DateTime, [AenderungWert] float, [AenderungTyp] int, [Geaendert_am] DateTime, [Geaendert_von] nvarchar(35))";
                }
                using (cCommand cmd = new cCommand(sql, conn))
                {
                    cmd.ExecuteNonQuery();
                }
            }
            catch(Exception ex)
            {
                // Rethrows with the same message and the original exception as inner exception.
                throw new Exception(ex.Message, ex);
            }
        }

        /// <summary>
        /// Works in two passes: first it reads the Nr of each row with this AFANr, then it loads
        /// each row as a full object. Rows that fail to load (Geladen false) are skipped, and an
        /// asset with no changes gives an empty list.
        /// </summary>
        public List<cAFAAenderung> AenderungenZuAnlagegut(int afanr)
        {
            List<cAFAAenderung> aenderungen = new List<cAFAAenderung>();
            ListDictionary filterdic = new ListDictionary();
            filterdic.Add("AFANr", afanr);
            using (DataTable dt = this.ErmittleTabellenWerte(filterdic, new[] { "Nr" }))
            {
                foreach (DataRow row in dt.Rows)
                {
                    // A new dictionary is needed because the filter is now the row's own Nr rather
                    // than AFANr.
                    filterdic = new ListDictionary();
                    filterdic.Add("Nr", cHelper.VarToInt(row["Nr"]));
                    cAFAAenderung aenderung = new cAFAAenderung(this.ConnectionString, this.Provider);
                    aenderung.LoadFromDB(null, filterdic);
                    if (aenderung.Geladen)
                    {
                        aenderungen.Add(aenderung);
                    }
                }
            }
            return aenderungen;
        }

        public override DataTable TableView(string where, string orderby, List<cParameter> parameter = null)
        {
            return tableViewData(where, orderby, parameter);
        }

        public override async Task<DataTable> TableViewAsync(string where, string orderby, List<cParameter> parameter = null)
        {
            // Runs the synchronous query on a thread-pool thread.
            return await Task.Run(() =>
            {
                return tableViewData(where, orderby, parameter);
            });
        }

        /// <summary>
        /// Always restricts to this instance's AFANr, so AFANr must be set before the grid asks for
        /// data.
        /// </summary>
        private DataTable tableViewData(string where, string orderby, List<cParameter> parameter = null)
        {
            DataTable dt = new DataTable();
            using (cConnection conn = new cConnection(this.Provider, this.ConnectionString))
            {
                conn.Open();
                // A given where is taken to start with its own WHERE, since only AND is appended.
                // Example: where " WHERE DatumAenderung>@d" and orderby " ORDER BY DatumAenderung"
                // give "SELECT ... FROM AFAAenderung WHERE DatumAenderung>@d AND AFANr=@AFANr
                // ORDER BY DatumAenderung".
                if (!string.IsNullOrEmpty(where))
                {
                    where += " AND AFANr=@AFANr";
                }
                else
                {
                    where = " WHERE AFANr=@AFANr";
                }
                // orderby is concatenated directly, so it must bring its leading space and ORDER
                // BY keyword. Only four columns are read; Geaendert_am and Geaendert_von stay out
                // of the result.
                string sql = "SELECT Nr, DatumAenderung, AenderungWert, AenderungTyp FROM " + this.Tabellenname + where + orderby;
                using (cCommand cmd = new cCommand(sql, conn))
                {
                    if (parameter != null)
                    {
                        cmd.Parameters.AddRange(parameter);
                    }
                    // Added after any caller parameters.
                    cmd.Parameters.Add(new cParameter("@AFANr", this.AFANr));
                    DbDataReader reader = cmd.ExecuteReader();
                    dt.Load(reader);
                    // The reader is closed here; the connection is closed when its using block
                    // ends after the loop.
                    reader.Close();
                }
                //Typ als Text anzeigen:
                dt.Columns.Add("AenderungTypBezeichnung");
                foreach (DataRow row in dt.Rows)
                {
                    // Values outside the enum hit default and leave the text column empty.
                    switch ((enAFAAenderungTyp)cHelper.VarToInt(row["AenderungTyp"]))
                    {
                        case enAFAAenderungTyp.Teilabgang:
                            row["AenderungTypBezeichnung"] = "Teilabgang";
                            break;
                        case enAFAAenderungTyp.Teilzugang:
                            row["AenderungTypBezeichnung"] = "Teilzugang";
                            break;
                        case enAFAAenderungTyp.AusserplanmaessigeAFA:
                            row["AenderungTypBezeichnung"] = "außerplanmässige AfA";
                            break;
                        case enAFAAenderungTyp.Wertberichtigung:
                            row["AenderungTypBezeichnung"] = "Wertberichtigung";
                            break;
                        default:
                            break;
                    }
                }
                return dt;
            }
        }

    }
}
