/*
 * Maps a row of the USt table onto cDatabaseObject. The constructor sets connection data, table
 * name, prompt texts and the relations that guard deletion. DatenbanktabelleErstellen builds the
 * table and its unique index in one transaction, with column types chosen per provider. TableView,
 * TableViewAsync and RowView all run tableViewData, which joins Konten twice for account numbers,
 * keeps only the current Mandant on SQL Server and adds a computed TypBezeichnung column.
 * SerializeToJSON fills the Kontonummer properties from Konten before the base serializer runs.
 */
using QuavoLix;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Text;
using System.Threading.Tasks;

using QuavoLix.Core;
using QuavoLix.UI.Grid;
using RalvaFen;

namespace PribeRel {
	/// <summary>
	/// Properties marked IsFeld match the columns created in DatenbanktabelleErstellen one to one;
	/// the Kontonummer and TypBezeichnung properties have no USt column and get their values from
	/// queries.
	/// </summary>
	public class cUSt : cDatabaseObject {

		//**************************************************************************************

		private const string objectGUID = "{D09B936F-0AC6-4E3A-A297-342B427AA5AB}";

        //**************************************************************************************
        //**************************************************************************************

        public enum enValidation {
            OK,
            /// <summary>
            /// Returned for a null or empty Bezeichnung only; a Bezeichnung of spaces counts as
            /// present, because ValidateObject uses string.IsNullOrEmpty.
            /// </summary>
            KeineBezeichnung
		}

        //**************************************************************************************
        //**************************************************************************************

        #region Properties

        [IsFeld(true), IsPrimaryKey(true)]
        [DisplayInDropdown(Columnname = "Nr", ColumnCaption = "Nr", Visible = false, PrimaryKeyField = true, VisibleIndex = -1)]
        [DisplayInGrid(Columnname = "Nr", ColumnCaption = "Nr", Visible = false, PrimaryKeyField = true, VisibleIndex = -1)]
        public int Nr { get; set; }

        /// <summary>
        /// Unique: on Access the index covers Bezeichnung alone and disallows null, on SQL Server
        /// it covers Bezeichnung and Mandant; the column holds up to 50 characters.
        /// </summary>
        [IsFeld(true)]
        [DisplayInDropdown(Columnname = "Bezeichnung", ColumnCaption = "Bezeichnung", Visible = true, VisibleIndex = 1, SortIndex = 0)]
        [DisplayInGrid(Columnname = "Bezeichnung", ColumnCaption = "Bezeichnung", Visible = true, VisibleIndex = 1, SortIndex = 0)]
        public string Bezeichnung { get; set; }

        [IsFeld(true)]
        [DisplayInDropdown(Columnname = "Satz", ColumnCaption = "Satz", Nachkommastellen = 2, DisplayStyle = cGridDisplayColumn.enGridDisplayStyle.Standard, VisibleIndex = 2)]
        [DisplayInGrid(Columnname = "Satz", ColumnCaption = "Satz", Nachkommastellen = 2, DisplayStyle = cGridDisplayColumn.enGridDisplayStyle.Standard, VisibleIndex = 2)]
        public double Satz { get; set; }

        /// <summary>
        /// Stored in a 16-bit column (Short or smallint), so the value must lie between -32768 and
        /// 32767; tableViewData casts it to SMST_Win1AFiBu.EnumUST_TYP to produce TypBezeichnung.
        /// </summary>
        [IsFeld(true)]
        public int Typ { get; set; }

        [DisplayInGrid(Columnname = "TypBezeichnung", ColumnCaption = "Typ", DisplayStyle = cGridDisplayColumn.enGridDisplayStyle.Standard, VisibleIndex = -1)]
        public string TypBezeichnung { get; set; }

        /// <summary>
        /// Nullable Nr of a Konten row; tableViewData joins it as Konten for
        /// ErhalteneSkontiKontonummer, and SerializeToJSON skips the lookup when cHelper.VarToInt
        /// yields 0 for it.
        /// </summary>
        [IsFeld(true)]
        public int? ErhalteneSkonti { get; set; }

        [DisplayInGrid(Columnname = "ErhalteneSkontiKontonummer", ColumnCaption = "erhaltene Skonti", VisibleIndex = -1, Visible = false)]
        public string ErhalteneSkontiKontonummer { get; set; }

        [IsFeld(true)]
        public int? GewaehrteSkonti { get; set; }

        [DisplayInGrid(Columnname = "GewaehrteSkontiKontonummer", ColumnCaption = "gewährte Skonti", VisibleIndex = -1, Visible = false)]
        public string GewaehrteSkontiKontonummer { get; set; }

        [IsFeld(true)]
        public int? EVB { get; set; }

        [SerializeToJson(true)]
        public string EVBKontonummer { get; set; }

        #region USt.geaendert_am

        [IsFeld(true)]
        [DataType(DataType = cParameter.enDataType.DateTime)]
        [DisplayInGrid(Columnname = "geaendert_am", ColumnCaption = "Geändert am", Visible = true, VisibleIndex = 3, DisplayStyle = cGridDisplayColumn.enGridDisplayStyle.DateTime)]
        public System.DateTime Geaendert_am { get; set; }

        #endregion

        #region USt.geaendert_von

        [IsFeld(true)]
        [DisplayInGrid(Columnname = "geaendert_von", ColumnCaption = "Geändert von", Visible = true, VisibleIndex = 4)]
        public string Geaendert_von { get; set; }

        #endregion

        [IsFeld(true)]
        public bool AnzahlungssatzDebitor { get; set; }

        [IsFeld(true)]
        public bool AnzahlungssatzKreditor { get; set; }

        /// <summary>
        /// A column only on SQL Server, where it is NOT NULL and part of the unique index;
        /// tableViewData filters on it for SQL Server only.
        /// </summary>
        [IsFeld(true, IsFeldAttribute.enDatabaseType.SQLServer)]
        public int? Mandant { get; set; }

        #endregion

        //**************************************************************************************
        //**************************************************************************************

        #region Methods

        public cUSt(string connectionstring, cConnection.enProvider provider) {
            // tableViewData and SerializeToJSON open their own connections from these two values,
            // so both must be set before either runs.
            ConnectionString = connectionstring;
            Provider = provider;

            // Standard
            Tabellenname = "USt";
            ObjectGUID = objectGUID;

            NeuSpeichernText = "Soll der neue USt-Satz gespeichert werden?";
            AenderungenSpeichernText = "Sollen die Änderungen des aktuellen USt-Satzes gespeichert werden?";

            NeuFormText = "USt-Satz neu";
            BearbeitenFormText = "USt-Satz anzeigen";

            LoeschenFrageText = "Markierten USt-Satz löschen?";
            LoeschenFrageTextMehrfach = "Markierte USt-Sätze löschen?";

            DisplayMember = "Bezeichnung";
            ValueMember = "Nr";

            // Verknüpfungsprüfung
            Relations.Add(new cDatabaseRelation { PrimaryFeld = "Nr", Fremdtabelle = "Konten", FremdtabelleFeld = "USt", MeldungLoeschen = "Der USt-Satz kann nicht gelöscht werden da er noch in den Konten verwendet wird!" });
            // With the Konten relation before it, each relation names a table and column holding a
            // USt Nr, plus the message for a delete refused because rows there still use this
            // rate.
            Relations.Add(new cDatabaseRelation { PrimaryFeld = "Nr", Fremdtabelle = "Debitoren_OP_Steuersaetze", FremdtabelleFeld = "UStNummer", MeldungLoeschen = "Der USt-Satz kann nicht gelöscht werden da er noch in den Debitoren OP's verwendet wird!" });
            Relations.Add(new cDatabaseRelation { PrimaryFeld = "Nr", Fremdtabelle = "Kreditoren_OP_Steuersaetze", FremdtabelleFeld = "UStNummer", MeldungLoeschen = "Der USt-Satz kann nicht gelöscht werden da er noch in den Kreditoren OP's verwendet wird!" });
        }

        /// <summary>
        /// Only Bezeichnung is checked, so any Satz or Typ still yields OK; the enValidation value
        /// comes back boxed as object.
        /// </summary>
        public override object ValidateObject() {
            if (string.IsNullOrEmpty(Bezeichnung))
                return enValidation.KeineBezeichnung;

            return enValidation.OK;
        }

        /// <summary>
        /// Both statements share one transaction, so a failing index statement also undoes the
        /// table; any exception is rethrown with the same message and the original as inner
        /// exception.
        /// </summary>
        public override void DatenbanktabelleErstellen(cConnection conn) {
            var trans = conn.BeginTransaction();

            try {
                StringBuilder sb = new StringBuilder();
                // Access gets Long, Short, Double and VarChar and no Mandant column; SQL Server
                // gets int, smallint, float, nvarchar and a NOT NULL Mandant.
                if (Provider == cConnection.enProvider.Access) {
                    sb.Append("CREATE TABLE [USt] ([Nr] Long PRIMARY KEY, [Bezeichnung] VarChar(50), [Satz] Double, [Typ] Short, [ErhalteneSkonti] Long, [GewaehrteSkonti] Long, ");
                    sb.Append("[EVB] Long, [geaendert_am] DateTime, [geaendert_von] VarChar(35), [AnzahlungssatzDebitor] Bit NOT NULL, [AnzahlungssatzKreditor] Bit NOT NULL)");
                } else {
                    sb.Append("CREATE TABLE [USt] ([Nr] int PRIMARY KEY, [Bezeichnung] nvarchar(50), [Satz] float, [Typ] smallint, [ErhalteneSkonti] int, [GewaehrteSkonti] int, ");
                    sb.Append("[EVB] int, [geaendert_am] DateTime, [geaendert_von] nvarchar(35), [AnzahlungssatzDebitor] Bit NOT NULL, [AnzahlungssatzKreditor] Bit NOT NULL, [Mandant] int NOT NULL)");
                }

                using (cCommand cmd1 = new cCommand(sb.ToString(), conn, trans))
                    cmd1.ExecuteNonQuery();

                // The builder is reused for the index statement, so it must be cleared or both
                // statements would end up in one command text.
                sb.Clear();
                if (Provider == cConnection.enProvider.Access) {
                    sb.Append("CREATE UNIQUE INDEX [Index_Bezeichnung] ON [USt] ([Bezeichnung]) WITH DISALLOW NULL");
                } else {
                    // With Mandant in the key, Mandant 1 and Mandant 2 may each have a rate named
                    // "USt 20 %", but a second one within Mandant 1 is rejected.
                    sb.Append("CREATE UNIQUE INDEX [Index_Bezeichnung] ON [USt] ([Bezeichnung], [Mandant])");
                }
                using (cCommand cmd2 = new cCommand(sb.ToString(), conn, trans))
                    cmd2.ExecuteNonQuery();

                trans.Commit();

            } catch (Exception ex) {
                trans.Rollback();
                throw new Exception(ex.Message, ex);
            }
        }

        public override bool UpdateDatabaseObject(cConnection conn, DbTransaction trans, int version) {
            return true;
        }

        public override DataTable TableView(string where, string orderby, List<cParameter> parameter = null) {
            return tableViewData(where, orderby, parameter);
        }

        /// <summary>
        /// Runs the same synchronous query on a thread-pool thread; each call opens its own
        /// connection.
        /// </summary>
        public async override Task<DataTable> TableViewAsync(string where, string orderby, List<cParameter> parameter = null) {
            return await Task.Run(() => {
                return tableViewData(where, orderby, parameter);
            });
        }

        /// <summary>
        /// where and orderby are appended unchanged, so each carries its own leading space and
        /// keyword, as in " WHERE USt.Nr=5" or " ORDER BY USt.Bezeichnung". The result omits EVB,
        /// the Anzahlungssatz flags and Mandant.
        /// </summary>
        private DataTable tableViewData(string where, string orderby, List<cParameter> parameter = null) {
            string query = "SELECT USt.Nr, USt.Bezeichnung, Satz, USt.Typ, Konten.Kontonummer AS ErhalteneSkontiKontonummer, Konten_1.Kontonummer AS GewaehrteSkontiKontonummer, USt.geaendert_am, USt.geaendert_von" +
                    " FROM ((" + Tabellenname + " LEFT JOIN Konten ON USt.ErhalteneSkonti = Konten.Nr) LEFT JOIN Konten AS Konten_1 ON Ust.GewaehrteSkonti = Konten_1.Nr)";

            // For Mandant 2 an empty where becomes " WHERE USt.Mandant=2", and " WHERE USt.Nr=5"
            // becomes " WHERE USt.Nr=5 AND USt.Mandant=2", so a caller's where must be able to
            // take a trailing AND.
            if (Provider == cConnection.enProvider.SQLServer) {
                if (string.IsNullOrEmpty(where))
                    where = " WHERE " + Tabellenname + ".Mandant=" + Mandant.ToString();
                else
                    where += " AND " + Tabellenname + ".Mandant=" + Mandant.ToString();
            }

            if (!string.IsNullOrEmpty(where))
                query += where;
            if (!string.IsNullOrEmpty(orderby))
                query += orderby;

            using (cConnection conn = new cConnection(Provider, ConnectionString)) {
                conn.Open();

                using (cCommand cmd = new cCommand(query, conn))
                using (cDataAdapter dataAdapter = new cDataAdapter(cmd))
                using (DataSet ds = new DataSet()) {
                    dataAdapter.Fill(ds);
                    // Added after Fill because the query has no such field; a DataColumn created
                    // without a type holds strings.
                    ds.Tables[0].Columns.Add(new DataColumn { ColumnName = "TypBezeichnung" });
                    foreach (DataRow drow in ds.Tables[0].Rows) {
                        drow["TypBezeichnung"] = SMST_Win1AFiBu.GetUStTypBezeichnung((SMST_Win1AFiBu.EnumUST_TYP)cHelper.VarToInt(drow["Typ"]));
                    }
                    return ds.Tables[0];
                }
            }
        }

        public override DataTable RowView() {
            // Filters on the current Nr through tableViewData, so on SQL Server the Mandant filter
            // is added too; with no matching row the table is empty.
            return TableView(" WHERE USt.Nr=" + Nr.ToString(), string.Empty);
        }

        /// <summary>
        /// Each of the three account links is resolved to its Kontonummer by a parameterized query
        /// on one shared connection. A link for which cHelper.VarToInt yields 0 is skipped, and its
        /// Kontonummer property keeps whatever value it had.
        /// </summary>
        public override string SerializeToJSON() {
            using (RalvaFen.cConnection conn = new RalvaFen.cConnection(Provider, ConnectionString)) {
                conn.Open();

                if (cHelper.VarToInt(GewaehrteSkonti) != 0) {
                    using (RalvaFen.cCommand cmd = new RalvaFen.cCommand("SELECT Kontonummer FROM Konten WHERE Nr=@Nr", conn)) {
                        cmd.Parameters.Add(new cParameter("@Nr", GewaehrteSkonti));
                        this.GewaehrteSkontiKontonummer = cHelper.VarToString(cmd.ExecuteScalar());
                    }
                }

                if (cHelper.VarToInt(ErhalteneSkonti) != 0) {
                    using (RalvaFen.cCommand cmd = new RalvaFen.cCommand("SELECT Kontonummer FROM Konten WHERE Nr=@Nr", conn)) {
                        cmd.Parameters.Add(new cParameter("@Nr", ErhalteneSkonti));
                        this.ErhalteneSkontiKontonummer = cHelper.VarToString(cmd.ExecuteScalar());
                    }
                }

                if (cHelper.VarToInt(EVB) != 0) {
                    using (RalvaFen.cCommand cmd = new RalvaFen.cCommand("SELECT Kontonummer FROM Konten WHERE Nr=@Nr", conn)) {
                        cmd.Parameters.Add(new cParameter("@Nr", EVB));
                        this.EVBKontonummer = cHelper.VarToString(cmd.ExecuteScalar());
                    }
                }

            }

            // Runs last so that the Kontonummer properties set above are already filled when the
            // object is serialized.
            return base.SerializeToJSON();
        }

        #endregion

    }

}
