/*
 * Maps Belegkreise rows, with its own duplicate check, listing query and table creation.
 * ValidateObject opens a separate connection to count rows with the same Bezeichnung, limited to
 * the Mandant on SQL Server. TableView builds its own SELECT of three columns and adds the Mandant
 * filter on SQL Server; RowView reuses it for a single Nr. Table creation also builds
 * Belegkreis_Nummern, whose Belegkreis column has the same length of 5 as Bezeichnung.
 */
using QuavoLix;
using System;
using System.Collections.Generic;
using System.Data.Common;

using QuavoLix.Core;
using QuavoLix.UI.Grid;

using RalvaFen;

namespace PribeRel
{
    /// <summary>
    /// Repräsentiert die Tabelle Belegkreise
    /// </summary>
    public class cBelegkreis : cDatabaseObject
    {
        /// <summary>
        /// Returned by ValidateObject; the empty-name check runs before the duplicate query, so an
        /// empty name never reaches the database.
        /// </summary>
        public enum enValidation
        {
            OK = 0,
            KeineBezeichnung = 1,
            BereitsVorhanden = 2
        }

        #region Konstanten
        private const string objectGUID = "{3A19DCF5-65D1-4285-9D49-E301EA401AD9}";
        #endregion

        public cBelegkreis(string connectionstring, cConnection.enProvider provider)
        {
            this.ConnectionString = connectionstring;
            this.Provider = provider;
            this.Tabellenname = "Belegkreise";
            this.ObjectGUID = objectGUID;

            this.DisplayMember = "Bezeichnung";
            this.ValueMember = "Nr";
        }

        #region Eigenschaften

        [IsFeld(true)]
        [IsPrimaryKey(true)]
        [DisplayInDropdown(Columnname = "Nr", ColumnCaption = "Nr", Visible = false, PrimaryKeyField = true, VisibleIndex = -1)]
        [DisplayInGrid(Columnname = "Nr", ColumnCaption = "Nr", Visible = false, PrimaryKeyField = true, VisibleIndex = -1)]
        public int Nr { get; set; }

        [IsFeld(true)]
        [DisplayInDropdown(Columnname = "Bezeichnung", ColumnCaption = "Bezeichnung", Visible = true, VisibleIndex = 1, SortIndex=0, SortOrder=cGridDisplayColumn.enSortOrder.Ascending)]
        [DisplayInGrid(Columnname = "Bezeichnung", ColumnCaption = "Bezeichnung", Visible = true, VisibleIndex = 1, SortIndex = 0, SortOrder = cGridDisplayColumn.enSortOrder.Ascending)]
        public string Bezeichnung { get; set; }

        [IsFeld(true)]
        [DisplayInGrid(Columnname = "Anmerkung", ColumnCaption = "Anmerkung", Visible = true, VisibleIndex = 2)]
        public string Anmerkung { get; set; }

        /// <summary>
        /// Field only for SQL Server; ValidateObject and TableView filter by it there.
        /// </summary>
        [IsFeld(true, IsFeldAttribute.enDatabaseType.SQLServer)]
        public int? Mandant { get; set; }
        #endregion

        #region Objektmethoden
        /// <summary>
        /// Rejects an empty name, then counts rows with the same Bezeichnung; any count above zero
        /// gives BereitsVorhanden. On SQL Server the count is limited to this Mandant, so the same
        /// name may exist under another Mandant.
        /// </summary>
        public override object ValidateObject()
        {
            if (String.IsNullOrEmpty(Bezeichnung))
                return enValidation.KeineBezeichnung;

            // Prüfen, ob die Bezeichnung bereits vorhanden ist
            string CommandString = String.Empty;
            if (Provider == cConnection.enProvider.Access)
            {
                CommandString = "SELECT COUNT(Nr) AS myCounter FROM " + Tabellenname + " WHERE Bezeichnung=@Bezeichnung";
            }
            else
            {
                CommandString = "SELECT COUNT(Nr) AS myCounter FROM " + Tabellenname + " WHERE Bezeichnung=@Bezeichnung AND Mandant=@Mandant";
            }
            using (cConnection conn = new cConnection(Provider, ConnectionString))
            {
                conn.Open();
                using (cCommand cmd = new cCommand(CommandString, conn))
                {
                    cmd.Parameters.Add(new cParameter("@Bezeichnung", Bezeichnung));
                    if (Provider == cConnection.enProvider.SQLServer)
                    {
                        cmd.Parameters.Add(new cParameter("@Mandant", Mandant));
                    }
                    if (cHelper.VarToInt(cmd.ExecuteScalar()) > 0)
                        return enValidation.BereitsVorhanden;
                }
            }

            return enValidation.OK;
        }

        public override Boolean UpdateDatabaseObject(cConnection conn, DbTransaction trans, int version)
        {
            return true;
        }

        /// <summary>
        /// where and orderby are appended verbatim after the table name, so each must bring its own
        /// leading space and keyword, such as " ORDER BY Bezeichnung". On SQL Server the Mandant
        /// filter is added the same way as in cBank.TableView.
        /// </summary>
        public override System.Data.DataTable TableView(string where, string orderby, List<cParameter> parameter = null)
        {
            string CommandString = "SELECT Nr, Bezeichnung, Anmerkung FROM " + this.Tabellenname;
            if (Provider == cConnection.enProvider.SQLServer)
            {
                if (String.IsNullOrEmpty(where))
                {
                    where = " WHERE " + Tabellenname + ".Mandant=" + Mandant.ToString();
                }
                else
                {
                    where = where + " AND " + Tabellenname + ".Mandant=" + Mandant.ToString();
                }
            }
            if (!String.IsNullOrEmpty(where))
                CommandString += where;

            if (!String.IsNullOrEmpty(orderby))
                CommandString += orderby;

            // Runs on its own connection and returns the first table of the filled DataSet.
            using (cConnection conn = new cConnection(Provider, ConnectionString))
            {
                conn.Open();
                using (cCommand cmd = new cCommand(CommandString, conn))
                {
                    using (cDataAdapter da = new cDataAdapter(cmd))
                    {
                        using (System.Data.DataSet ds = new System.Data.DataSet())
                        {
                            da.Fill(ds);
                            return ds.Tables[0];
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Runs on the given connection without a transaction, so if the second CREATE fails the
        /// first table remains. Nr gets no key or index here.
        /// </summary>
        public override void DatenbanktabelleErstellen(cConnection conn)
        {
            string sql = string.Empty;
            if (Provider == cConnection.enProvider.Access)
            {
                sql = "CREATE TABLE [Belegkreise] (" +
                                  "[Nr] Long," +
                                  "[Bezeichnung] VarChar(5)," +
                                  "[Anmerkung] VarChar(255))";
            }
            else
            {
                sql = "CREATE TABLE [Belegkreise] (" +
                                  "[Nr] int," +
                                  "[Bezeichnung] nvarchar(5)," +
                                  "[Anmerkung] nvarchar(255)," +
                                  "[Mandant] int NOT NULL)";
            }

            using (cCommand cmd = new cCommand(sql, conn))
            {
                cmd.ExecuteNonQuery();
            }

            if (Provider == cConnection.enProvider.Access)
            {
                sql = "CREATE TABLE [Belegkreis_Nummern] (" +
                              "[Belegkreis] VarChar(5)," +
                              "[letzte_Belegnummer] VarChar(20)," +
                              "[letzte_OPNummer] VarChar(20))";
            }
            else
            {
                // SQL Server adds Mandant and Wirtschaftsjahr, both required.
                sql = "CREATE TABLE [Belegkreis_Nummern] (" +
                              "[Belegkreis] nvarchar(5)," +
                              "[letzte_Belegnummer] nvarchar(20)," +
                              "[letzte_OPNummer] nvarchar(20)," +
                              "[Mandant] int NOT NULL," +
                              "[Wirtschaftsjahr] int NOT NULL)";
            }

            using (cCommand cmd = new cCommand(sql, conn))
            {
                cmd.ExecuteNonQuery();
            }
        }

        /// <summary>
        /// Passes a WHERE on Nr to TableView, so on SQL Server the Mandant filter is joined to it
        /// with AND.
        /// </summary>
        public override System.Data.DataTable RowView()
        {
            return this.TableView(" WHERE Nr=" + Nr.ToString(), string.Empty, null);
        }
        #endregion
    }
}
