/*
 * Maps a cession-note record, made of a name and three text lines, onto the Zessionsvermerke table
 * through the cDatabaseObject base. The constructor sets the table name, dialog texts and the
 * dropdown display and value members; it defines no delete relations. DatenbanktabelleErstellen
 * creates the table and a unique name index for Access or SQL Server. TableView adds a Mandant
 * filter on SQL Server and leaves the query itself to the base. ValidateObject requires a name and
 * at least one text line, and for records that were not loaded it also rejects a name already in
 * use.
 */
using QuavoLix;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Data;
using System.Data.Common;
using System.Data.OleDb;
using static PribeRel.SMST_Win1AFiBu;
using RalvaFen;
using QuavoLix.Core;

namespace PribeRel
{
    /// <summary>
    /// Summary description for cZessionsvermerk.
    /// </summary>
    public class cZessionsvermerk : cDatabaseObject
    {
        #region Constantes

        /// <summary>
        /// Validierungsrückgabewerte
        /// </summary>
        public enum enValidation
        {
            /// <summary>
            /// ValidateObject returns these values boxed as Object; each failing value names the
            /// first check that failed.
            /// </summary>
            OK,
            KeineBezeichnung,
            KeinZessionsvermerk,
            BezeichnungVorhanden
        }

        /// <summary>
        /// The constructor hands this identifier to the base through ObjectGUID.
        /// </summary>
        private const string objectGUID = "{25178824-3D3F-492F-A8F7-17B33D4B60AC}";

        #endregion constantes


        /// <summary>
        /// Konstruktor
        /// </summary>
        /// <param name="connectionstring"></param>
        /// <param name="provider"></param>
        public cZessionsvermerk(string connectionstring, cConnection.enProvider provider)
        {
            // TableView and ValidateObject use these values, and Provider decides between the
            // Access and the SQL Server statements.
            ConnectionString = connectionstring;
            Provider = provider;

            // ValidateObject builds its SQL from this name, while DatenbanktabelleErstellen writes
            // the name out in full.
            Tabellenname = "Zessionsvermerke";

            ObjectGUID = objectGUID;

            // These texts are only stored here, for the prompts and form captions that appear when
            // a record is created, edited or deleted.
            NeuSpeichernText = "Soll der neue Zessionsvermerk gespeichert werden?";
            AenderungenSpeichernText = "Sollen die Änderungen des aktuellen Zessionsvermerkes gespeichert werden?";
            NeuFormText = "Zessionsvermerk neu";
            BearbeitenFormText = "Zessionsvermerk bearbeiten";
            LoeschenFrageText = "Zessionsvermerk löschen?";
            LoeschenFrageTextMehrfach = "Markierte Zessionsvermerke löschen?";

            // A dropdown shows Bezeichnung and gives back Nr as the selected value.
            DisplayMember = "Bezeichnung";
            ValueMember = "Nr";
        }

        /// <summary>
        /// eindeutige Nummer
        /// </summary>
        [IsFeld(true), IsPrimaryKey(true)]
        [DisplayInDropdown(Columnname = "Nr", ColumnCaption = "Nr", Visible = false, PrimaryKeyField = true, VisibleIndex = -1)]
        [DisplayInGrid(Columnname = "Nr", ColumnCaption = "Nr", Visible = false, PrimaryKeyField = true, VisibleIndex = -1)]
        public int Nr { get; set; }

        /// <summary>
        /// Bezeichnung
        /// </summary>
        [IsFeld(true)]
        [DisplayInDropdown(Columnname = "Bezeichnung", ColumnCaption = "Bezeichnung", Visible = true, VisibleIndex = 1, SortIndex = 0, SortOrder = QuavoLix.UI.Grid.cGridDisplayColumn.enSortOrder.Ascending)]
        [DisplayInGrid(Columnname = "Bezeichnung", ColumnCaption = "Bezeichnung", Visible = true, VisibleIndex = 1, SortIndex = 0, SortOrder = QuavoLix.UI.Grid.cGridDisplayColumn.enSortOrder.Ascending)]
        public string Bezeichnung { get; set; }

        /// <summary>
        /// Die drei Textzeilen für den Zessionsvermerk
        /// </summary>
        [IsFeld(true)]
        [DisplayInGrid(Columnname = "Zessionsvermerk_1", ColumnCaption = "Zessionsvermerk 1", Visible = false, VisibleIndex = -1)]
        public string Zessionsvermerk_1 { get; set; }

        /// <summary>
        /// Like the other two lines, it is limited to 75 characters by the table definition and
        /// hidden in the grid.
        /// </summary>
        [IsFeld(true)]
        [DisplayInGrid(Columnname = "Zessionsvermerk_2", ColumnCaption = "Zessionsvermerk 2", Visible = false, VisibleIndex = -1)]
        public string Zessionsvermerk_2 { get; set; }

        [IsFeld(true)]
        [DisplayInGrid(Columnname = "Zessionsvermerk_3", ColumnCaption = "Zessionsvermerk 3", Visible = false, VisibleIndex = -1)]
        public string Zessionsvermerk_3 { get; set; }

        /// <summary>
        /// letzte Änderung
        /// </summary>
        [IsFeld(true)]
        [DisplayInGrid(Columnname = "geaendert_am", ColumnCaption = "Geändert am", Visible = true, VisibleIndex = 2, DisplayStyle = QuavoLix.UI.Grid.cGridDisplayColumn.enGridDisplayStyle.DateTime)]
        [DataType(DataType = cParameter.enDataType.DateTime)]
        public DateTime Geaendert_am { get; set; }

        /// <summary>
        /// Stored in 35 characters on both providers.
        /// </summary>
        [IsFeld(true)]
        [DisplayInGrid(Columnname = "geaendert_von", ColumnCaption = "Geändert von", Visible = true, VisibleIndex = 3)]
        public string Geaendert_von { get; set; }

        /// <summary>
        /// Mandant für Datenbankversion 2
        /// </summary>
        [IsFeld(true, IsFeldAttribute.enDatabaseType.SQLServer)]
        public int? Mandant { get; set; }

        /// <summary>
        /// Datenbank aktualisieren
        /// </summary>
        /// <param name="conn"></param>
        /// <param name="trans"></param>
        /// <param name="version"></param>
        /// <returns></returns>
        public override bool UpdateDatabaseObject(cConnection conn, DbTransaction trans, int version)
        {
            // No migration steps exist for this table, so every schema version reports success.
            return true;
        }

        /// <summary>
        /// Datenbanktabelle erstellen
        /// </summary>
        /// <param name="conn"></param>
        public override void DatenbanktabelleErstellen(cConnection conn)
        {
            // Table and index are created in one transaction, and a failure in either statement
            // rolls both back.
            DbTransaction trans = conn.BeginTransaction();
            try
            {
                StringBuilder sqlstr = new StringBuilder();
                if (Provider == cConnection.enProvider.Access)
                {
                    // The Access schema has no Mandant column; on both providers Bezeichnung holds
                    // up to 150 characters.
                    sqlstr.Append("CREATE TABLE [Zessionsvermerke] ([Nr] Long PRIMARY KEY, [Bezeichnung] VarChar(150),");
                    sqlstr.Append("[Zessionsvermerk_1] VarChar(75), ");
                    sqlstr.Append("[Zessionsvermerk_2] VarChar(75), [Zessionsvermerk_3] VarChar(75), ");
                    sqlstr.Append("[geaendert_am] DateTime, [geaendert_von] VarChar(35))");
                }
                else
                {
                    // The SQL Server schema adds Mandant int NOT NULL, which matches the Mandant
                    // property that IsFeld limits to SQL Server.
                    sqlstr.Append("CREATE TABLE [Zessionsvermerke] ([Nr] int PRIMARY KEY, [Bezeichnung] nvarchar(150), ");
                    sqlstr.Append("[Zessionsvermerk_1] nvarchar(75), ");
                    sqlstr.Append("[Zessionsvermerk_2] nvarchar(75), [Zessionsvermerk_3] nvarchar(75), ");
                    sqlstr.Append("[geaendert_am] DateTime, [geaendert_von] nvarchar(35), [Mandant] int NOT NULL)");
                }
                
                using (cCommand sqlcmd = new cCommand(sqlstr.ToString(), conn, trans))
                    sqlcmd.ExecuteNonQuery();
                string sqlstr2 = string.Empty;

                // The name is unique table-wide on Access, where nulls are rejected, and unique
                // per Mandant on SQL Server.
                if (Provider == cConnection.enProvider.Access)
                    sqlstr2 = "CREATE UNIQUE INDEX [Index_Bezeichnung] ON [Zessionsvermerke] ([Bezeichnung]) WITH DISALLOW NULL";
                else
                    sqlstr2 = "CREATE UNIQUE INDEX [Index_Bezeichnung] ON [Zessionsvermerke] ([Bezeichnung], [Mandant])";

                using (cCommand sqlcmd = new cCommand(sqlstr2, conn, trans))
                    sqlcmd.ExecuteNonQuery();
                trans.Commit();
            }
            catch (Exception ex)
            {
                trans.Rollback();
                // The original exception is kept as the inner exception and its message is reused.
                throw new Exception(ex.Message, ex);
            }
        }

        /// <summary>
        /// eine Tabelle schreiben
        /// </summary>
        /// <param name="where">die where-Bedingung</param>
        /// <param name="orderby">die order-by-Sortierung</param>
        /// <returns>eine Datatable</returns>
        public override DataTable TableView(string where, string orderby, List<cParameter> parameter = null)
        {
            // Example with Mandant 4: an empty where becomes " WHERE Zessionsvermerke.Mandant=4";
            // a given where gets " AND Zessionsvermerke.Mandant=4" appended, so it must start with
            // its own " WHERE ".
            if (Provider == cConnection.enProvider.SQLServer)
            {
                if (string.IsNullOrEmpty(where))
                    where = " WHERE " + Tabellenname + ".Mandant=" + this.Mandant.ToString();
                else
                    where = where + " AND " + Tabellenname + ".Mandant=" + this.Mandant.ToString();
            }

            // The base builds and runs the query from the adjusted where, the orderby and the
            // parameters.
            return base.TableView(where, orderby, parameter);
        }

        /// <summary>
        /// zusätzliche Validierung, hier kann eine Möglichkeit zur Überprüfung eingebaut sein,
        /// die über die Validierung aus den Properties hinausgeht
        /// </summary>
        /// <returns>Validierungscode</returns>
        public override Object ValidateObject()
        {
            // Checks run in order and stop at the first failure: a missing name, then all three
            // text lines null or empty, then a duplicate name.
            if (string.IsNullOrEmpty(Bezeichnung))
                return enValidation.KeineBezeichnung;
            else if (string.IsNullOrEmpty(Zessionsvermerk_1) && string.IsNullOrEmpty(Zessionsvermerk_2) && string.IsNullOrEmpty(Zessionsvermerk_3))
                return enValidation.KeinZessionsvermerk;
            else if (!Geladen)
            {
                // Runs only when Geladen is false, so a record that was loaded skips the duplicate
                // check.
                using (cConnection conn = new cConnection(Provider, ConnectionString))
                {
                    conn.Open();

                    string sqlstr = string.Empty;
                    if (this.Provider == cConnection.enProvider.Access)
                    {
                        sqlstr = "SELECT COUNT(Nr) FROM " + this.Tabellenname + " WHERE Bezeichnung=@Bezeichnung";
                    }
                    else
                    {
                        sqlstr = "SELECT COUNT(Nr) FROM " + this.Tabellenname + " WHERE Bezeichnung=@Bezeichnung AND Mandant=@Mandant";
                    }

                    using (cCommand sqlcmd = new cCommand(sqlstr, conn))
                    {
                        sqlcmd.Parameters.Add(new cParameter("@Bezeichnung", this.Bezeichnung));

                        if (this.Provider == cConnection.enProvider.SQLServer)
                            sqlcmd.Parameters.Add(new cParameter("@Mandant", this.Mandant));

                        // Any count above zero means the name already exists within the scope that
                        // the unique index enforces.
                        if (cHelper.VarToInt(sqlcmd.ExecuteScalar()) > 0)
                            return enValidation.BezeichnungVorhanden;
                    }
                }
            }

            // Reached when the name and at least one text line are present and no duplicate was
            // found or the check did not run.
            return enValidation.OK;
        }
    }
}
