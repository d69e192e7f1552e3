/*
 * Maps rows of the Kosten table, which define costs by Bezeichnung, cost kind, Sachkontoart, GKZ
 * and Verteilungsgrundlage. The constructor sets the connection, the table name and the dialog
 * texts. DatenbanktabelleErstellen creates the table with provider-specific column types inside a
 * transaction. TableView reads rows, adds a Mandant filter on SQL Server, and appends two
 * display-only text columns filled for each row. The first comes from
 * GetGemeinkostenartBezeichnung and the second from a Sachkontoart lookup. RowView narrows
 * TableView to the current Nr. ValidateObject only requires a Bezeichnung.
 */
namespace PribeRel.KoRe
{
    using System;
    using System.Collections.Generic;
    using System.Data;
    using System.Data.Common;
    using System.Text;

    using QuavoLix.Core;
    using QuavoLix.UI.Grid;
    using RalvaFen;

    public class cKalkulatorischeKosten : cDatabaseObject
    {
        #region Nested types

        /// <summary>
        /// Returned boxed as object from ValidateObject. The only failure case is a missing
        /// Bezeichnung.
        /// </summary>
        public enum enValidation
        {
            OK,
            KeineBezeichnung,
        }

        /// <summary>
        /// The numeric values 1 to 3 match the integers stored in Gemeinkostenart, which TableView
        /// casts to this enum. Any other stored value, including 0, has no member here.
        /// </summary>
        public enum enKostenart
        {
            Einzelkosten = 1,
            Gemeinkosten = 2,
            kalkulatorischeKosten = 3,
        }
        #endregion

        #region Constructors

        /// <summary>
        /// Dropdowns show Bezeichnung and use Nr as the key value.
        /// </summary>
        public cKalkulatorischeKosten(string connectionstring, cConnection.enProvider provider)
        {
            this.ConnectionString = connectionstring;
            this.Provider = provider;

            this.Tabellenname = "Kosten";

            ObjectGUID = objectGUID;
            DisplayMember = "Bezeichnung";
            ValueMember = "Nr";

            NeuSpeichernText = "Soll die neue Kosten-Definition gespeichert werden?";
            AenderungenSpeichernText = "Sollen die Änderungen der aktuellen Kosten-Definition gespeichert werden?";

            NeuFormText = "Kosten-Definition neu";
            BearbeitenFormText = "Kosten-Definition bearbeiten";

            LoeschenFrageText = "Kosten-Definition löschen?";
            LoeschenFrageTextMehrfach = "Markierte Kosten-Definitionen löschen?";
        }

        #endregion

        #region Public variables

        /// <summary>
        /// Marked as an auto-value key, matching the IDENTITY(1,1) column created in
        /// DatenbanktabelleErstellen.
        /// </summary>
        [IsFeld(true), IsPrimaryKey(true), IsAutoWertFeld(true)]
        [DisplayInDropdown(Columnname = "Nr", ColumnCaption = "Nr", PrimaryKeyField = true, Visible = false)]
        [DisplayInGrid(Columnname = "Nr", ColumnCaption = "Nr", Visible = false, PrimaryKeyField = true)]
        public int Nr { get; set; }

        [IsFeld(true)]
        [DisplayInDropdown(Columnname = "Bezeichnung", ColumnCaption = "Bezeichnung", Visible = true, VisibleIndex = 1, SortIndex = 1, SortOrder = cGridDisplayColumn.enSortOrder.Ascending)]
        [DisplayInGrid(Columnname = "Bezeichnung", ColumnCaption = "Bezeichnung", Visible = true, VisibleIndex = 1, SortIndex = 1, SortOrder = cGridDisplayColumn.enSortOrder.Ascending)]
        public string Bezeichnung { get; set; }

        /// <summary>
        /// Holds an enKostenart value as an int. It is turned into GemeinkostenartText when rows
        /// are read.
        /// </summary>
        [IsFeld(true)]
        public int Gemeinkostenart { get; set; }

        [IsFeld(true)]
        public int Sachkontoart { get; set; }

        [IsFeld(true)]
        public int GKZ { get; set; }

        [IsFeld(true)]
        [DisplayInGrid(Columnname = "Verteilungsgrundlage", ColumnCaption = "Verteilungsgrundlage", Visible = false)]
        public string Verteilungsgrundlage { get; set; }

        [IsFeld(true)]
        [DisplayInGrid(Columnname = "geaendert_am", ColumnCaption = "Geändert am", Visible = true, VisibleIndex = 3, DisplayStyle = cGridDisplayColumn.enGridDisplayStyle.DateTime)]
        [DataType(DataType = cParameter.enDataType.DateTime)]
        public DateTime Geaendert_am { get; set; }

        [IsFeld(true)]
        [DisplayInGrid(Columnname = "geaendert_von", ColumnCaption = "Geändert von", Visible = true, VisibleIndex = 4)]
        public string Geaendert_von { get; set; }

        /// <summary>
        /// Marked for SQL Server only. Only the SQL Server table definition has a Mandant column,
        /// and there it is NOT NULL.
        /// </summary>
        [IsFeld(true, IsFeldAttribute.enDatabaseType.SQLServer)]
        public int? Mandant { get; set; }

        /// <summary>
        /// Carries no IsFeld attribute and has no column in the table. TableView fills it per row
        /// so the grid can show a readable cost kind.
        /// </summary>
        [DisplayInGrid(Columnname = "GemeinkostenartText", ColumnCaption = "Kostenart", Visible = true, VisibleIndex = 2)]
        public string GemeinkostenartText { get; set; }

        /// <summary>
        /// Also not stored. TableView fills it from the Sachkontoart lookup, and the grid column is
        /// hidden by default.
        /// </summary>
        [DisplayInGrid(Columnname = "SachkontoartText", ColumnCaption = "Sachkontoart", Visible = false)]
        public string SachkontoartText { get; set; }
        #endregion

        #region Public methods

        /// <summary>
        /// Only checks that Bezeichnung is not null or empty. No uniqueness check is made.
        /// </summary>
        public override object ValidateObject()
        {
            if (string.IsNullOrEmpty(Bezeichnung))
            {
                return enValidation.KeineBezeichnung;
            }

            return enValidation.OK;
        }

        /// <summary>
        /// Reports success without running any statement for the given version.
        /// </summary>
        public override bool UpdateDatabaseObject(cConnection conn, DbTransaction trans, int version)
        {
            return true;
        }

        /// <summary>
        /// Runs the CREATE TABLE inside a transaction on the passed connection. Access uses Long
        /// and VarChar columns. SQL Server uses int and nvarchar and adds a required Mandant
        /// column. On any error the transaction is rolled back if it was started. The exception is
        /// then rethrown wrapped, keeping the original message and inner exception.
        /// </summary>
        public override void DatenbanktabelleErstellen(cConnection conn)
        {
            DbTransaction trans = null;
            try
            {
                trans = conn.BeginTransaction();

                string sql = string.Empty;

                if (Provider == cConnection.enProvider.Access)
                {
                    sql = "CREATE TABLE [" + this.Tabellenname + "] " +
                        "([Nr] Long NOT NULL IDENTITY(1,1) PRIMARY KEY, " +
                        "[Bezeichnung] VarChar(100), " +
                        "[Gemeinkostenart] Long, " +
                        "[Sachkontoart] Long, " +
                        "[GKZ] Long, " +
                        "[Verteilungsgrundlage] VarChar(50), " +
                        "[geaendert_am] DateTime, " +
                        "[geaendert_von] VarChar(50)" +
                        ")";

                    using (cCommand cmd = new cCommand(sql, conn, trans))
                    {
                        cmd.ExecuteNonQuery();
                    }

                    trans.Commit();
                }
                else
                {
                    sql = "CREATE TABLE [" + Tabellenname + "] " +
                        "([Nr] int NOT NULL IDENTITY(1,1) PRIMARY KEY, " +
                        "[Bezeichnung] nvarchar(100), " +
                        "[Gemeinkostenart] int, " +
                        "[Sachkontoart] int, " +
                        "[GKZ] int, " +
                        "[Verteilungsgrundlage] nvarchar(50), " +
                        "[geaendert_am] datetime, " +
                        "[geaendert_von] nvarchar(50), " +
                        "[Mandant] int NOT NULL)";

                    using (cCommand cmd = new cCommand(sql, conn, trans))
                    {
                        cmd.ExecuteNonQuery();
                    }

                    trans.Commit();
                }
            }
            catch (Exception ex)
            {
                if (trans != null)
                {
                    trans.Rollback();
                }
                // Rethrows after the rollback, so callers still see the failure and no
                // half-created state is committed.
                throw new Exception(ex.Message, ex);
            }
        }

        /// <summary>
        /// Unlike cGliederungskennzahlKostenhierarchie, the Mandant filter is added on every SQL
        /// Server call, whether or not where is empty. Caller-supplied parameters are attached to
        /// the command, so where may use placeholders.
        /// </summary>
        public override DataTable TableView(string where, string orderby, List<cParameter> parameter = null)
        {
            StringBuilder sql = new StringBuilder();
            sql.Append("SELECT Kosten.Nr, Kosten.Bezeichnung, Kosten.Gemeinkostenart, Kosten.Sachkontoart, Kosten.GKZ, Kosten.Verteilungsgrundlage, Kosten.geaendert_am, Kosten.geaendert_von FROM Kosten");

            if (Provider == cConnection.enProvider.SQLServer)
            {
                // Example: Mandant 2 with where " WHERE Kosten.GKZ=@GKZ" becomes " WHERE
                // Kosten.GKZ=@GKZ AND Kosten.Mandant=2". With an empty where it becomes " WHERE
                // Kosten.Mandant=2".
                if (string.IsNullOrEmpty(where))
                {
                    where = " WHERE Kosten.Mandant=" + QuavoLix.cHelper.VarToInt(Mandant);
                }
                else
                {
                    where += " AND Kosten.Mandant=" + QuavoLix.cHelper.VarToInt(Mandant);
                }
            }

            if (!string.IsNullOrEmpty(where))
            {
                sql.Append(where);
            }

            if (!string.IsNullOrEmpty(orderby))
            {
                // Appended after the filter, so orderby must include " ORDER BY".
                sql.Append(orderby);
            }

            using (cConnection conn = new cConnection(Provider, ConnectionString))
            {
                conn.Open();

                using (cCommand cmd = new cCommand(sql.ToString(), conn))
                {
                    if (parameter != null)
                    {
                        cmd.Parameters.AddRange(parameter);
                    }

                    using (cDataAdapter da = new cDataAdapter(cmd))
                    {
                        using (DataSet ds = new DataSet())
                        {
                            da.Fill(ds);

                            // Both text columns are added after Fill, so they are not part of the
                            // SQL. They are filled in the loop below before the table is returned.
                            ds.Tables[0].Columns.Add(new DataColumn() { ColumnName = "GemeinkostenartText" });
                            ds.Tables[0].Columns.Add(new DataColumn() { ColumnName = "SachkontoartText" });

                            foreach (DataRow row in ds.Tables[0].Rows)
                            {
                                // Example: a stored Gemeinkostenart of 2 casts to
                                // enKostenart.Gemeinkosten and shows "Gemeinkosten". A stored 0
                                // shows "nicht definiert".
                                row["GemeinkostenartText"] = GetGemeinkostenartBezeichnung((enKostenart)QuavoLix.cHelper.VarToInt(row["Gemeinkostenart"]));
                                row["SachkontoartText"] = SMST_Win1AFiBu.GetSachkontoartBezeichnung((SMST_Win1AFiBu.EnumKONTO_SAKO_ART)QuavoLix.cHelper.VarToInt(row["Sachkontoart"]));
                            }

                            return ds.Tables[0];
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Maps each enKostenart member to its display text. Any value outside the three members
        /// falls through to "nicht definiert".
        /// </summary>
        private string GetGemeinkostenartBezeichnung(enKostenart Gemeinkostenart)
        {
            switch (Gemeinkostenart)
            {
                case enKostenart.Einzelkosten:
                    return "Einzelkosten";

                case enKostenart.Gemeinkosten:
                    return "Gemeinkosten";

                case enKostenart.kalkulatorischeKosten:
                    return "kalkulatorische Kosten";
            }
            return "nicht definiert";
        }

        /// <summary>
        /// For Nr 7 on SQL Server with Mandant 1, TableView produces " WHERE Kosten.Nr=7 AND
        /// Kosten.Mandant=1". A row of another Mandant therefore comes back as an empty table.
        /// </summary>
        public override DataTable RowView()
        {
            string where = " WHERE Kosten.Nr=" + Nr;

            return TableView(where, string.Empty, null);
        }
        #endregion

        #region private & protected variables

        /// <summary>
        /// Assigned to ObjectGUID in the constructor.
        /// </summary>
        private const string objectGUID = "{38CB8B61-436D-4B93-9BD3-6B89A247680D}";

        #endregion
    }
}
