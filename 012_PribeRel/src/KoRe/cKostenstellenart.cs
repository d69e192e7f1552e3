/*
 * Maps records of the Kostenstellenarten table to properties (auto-numbered key, description,
 * column position, change stamps and, on SQL Server only, a Mandant column) and supplies the
 * table-specific parts of database handling. The constructor sets the connection, table name,
 * dialog texts, display and value columns, and a relation to the Kostenstellen table, so it must
 * run before any SQL is built. Schema creation and the version upgrade both branch on Provider
 * because Access and SQL Server get different column types. On SQL Server the table also gets a
 * Mandant column, and list queries are filtered by it.
 */
using QuavoLix;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using RalvaFen;
using System.Data.OleDb;
using QuavoLix.Core;
using QuavoLix.UI.Grid;
using static QuavoLix.Core.IsFeldAttribute;

namespace PribeRel.KoRe
{
    public class cKostenstellenart : cDatabaseObject
    {
        #region properties
        /// <summary>
        /// Copied into ObjectGUID by the constructor.
        /// </summary>
        private const string objectGUID = "{1DE8B2DF-1CCA-45E5-B6DA-15F0377A21B5}"; // ändert sich nie! Niemals änder!!

        /// <summary>
        /// Auto-numbered primary key, hidden in grid and dropdown but still flagged as key field;
        /// the constructor uses it as ValueMember.
        /// </summary>
        [IsFeld(true), IsPrimaryKey(true), IsAutoWertFeld(true)]
        [DisplayInDropdown(Columnname = "Nr", ColumnCaption = "Nr", PrimaryKeyField = true, VisibleIndex = -1, Visible = false)]
        [DisplayInGrid(Columnname = "Nr", ColumnCaption = "Nr", VisibleIndex = -1, Visible = false, PrimaryKeyField = true)]
        public int Nr { get; set; }

        [IsFeld(true)]
        public string KostenstellenartGuid { get; set; }

        [IsFeld(true)]
        [DisplayInDropdown(Columnname = "Bezeichnung", ColumnCaption = "Bezeichnung", Visible = true, VisibleIndex = 1, SortIndex = 1, SortOrder = cGridDisplayColumn.enSortOrder.Ascending)]
        [DisplayInGrid(Columnname = "Bezeichnung", ColumnCaption = "Bezeichnung", Visible = true, VisibleIndex = 1, SortIndex = 1, SortOrder = cGridDisplayColumn.enSortOrder.Ascending)]
        public string Bezeichnung { get; set; }

        [IsFeld(true)]
        [DisplayInGrid(Columnname = "Spaltenposition", ColumnCaption = "Spaltenposition", Visible = true, VisibleIndex = 2, Nachkommastellen = 0, DisplayStyle = cGridDisplayColumn.enGridDisplayStyle.Numeric)]
        public int Spaltenposition { get; set; }

        [IsFeld(true)]
        [DisplayInGrid(Columnname = "geaendert_am", ColumnCaption = "geändert am", Visible = true, VisibleIndex = 3, DisplayStyle = cGridDisplayColumn.enGridDisplayStyle.Date)]
        [DataType(DataType = cParameter.enDataType.DateTime)]
        public DateTime Geaendert_am { get; set; }

        [IsFeld(true)]
        [DisplayInGrid(Columnname = "geaendert_von", ColumnCaption = "geändert von", Visible = true, VisibleIndex = 4)]
        public string Geaendert_von { get; set; }

        /// <summary>
        /// Limited to SQL Server, matching the table definition, where only the SQL Server variant
        /// has a Mandant column.
        /// </summary>
        [IsFeld(true, IsFeldAttribute.enDatabaseType.SQLServer)]
        public int? Mandant { get; set; }

        /// <summary>
        /// Returned boxed by ValidateObject; OK is 0.
        /// </summary>
        public enum enValidation
        {
            OK = 0,
            KeineBezeichnung = 1
        }
        #endregion

        #region constructor
        public cKostenstellenart(string connectionstring, cConnection.enProvider provider)
        {
            ConnectionString = connectionstring;
            Provider = provider;
            Tabellenname = "Kostenstellenarten";
            ObjectGUID = objectGUID;

            NeuSpeichernText = "Soll die neue Kostenstellenart gespeichert werden?";
            AenderungenSpeichernText = "Sollen die Änderungen der aktuellen Kostenstellenart gespeichert werden?";
            NeuFormText = "Kostenstellenart neu";
            BearbeitenFormText = "Kostenstellenart bearbeiten";
            LoeschenFrageText = "Kostenstellenart löschen?";
            LoeschenFrageTextMehrfach = "Markierte Kostenstellenarten löschen?";

            DisplayMember = "Bezeichnung";   // Spalte, die im Feld angezeigt wird
            ValueMember = "Nr";                 // Spalte mit der eindeutigen Zuordnung

            // Links Nr to the Art column of Kostenstellen, with the message text for a deletion
            // refused because a cost centre still uses this type.
            Relations.Add(new cDatabaseRelation() { PrimaryFeld = "Nr", FremdtabelleFeld = "Art", Fremdtabelle = "Kostenstellen", MeldungLoeschen = "Die Kostenstellenart kann nicht gelöscht werden, da sie noch einer Kostenstelle zugewiesen ist!" });
        }

        #endregion

        #region methods
        public override object ValidateObject()
        {
            // Only null or empty fails; a description of just " " passes as OK.
            if (string.IsNullOrEmpty(Bezeichnung))
                return enValidation.KeineBezeichnung;
            else
                return enValidation.OK;
        }

        public override bool UpdateDatabaseObject(cConnection conn, DbTransaction trans, int version)
        {
            // Upgrade step for databases below schema version 101, e.g. version 100 runs it while
            // 101 skips it; the method returns true in both cases.
            if (version < 101)
            {
                #region Spaltenposition hinzufügen

                // The existence check lets this step run again without failing on an existing
                // column.
                if (!cHelper.ColumnExist(Tabellenname, "Spaltenposition", conn, trans))
                {
                    string sql = string.Empty;
                    // Access gets LONG and other providers get int, the same types
                    // DatenbanktabelleErstellen uses for this column.
                    if (Provider == cConnection.enProvider.Access)
                        sql = "ALTER TABLE " + Tabellenname + " ADD COLUMN Spaltenposition LONG";
                    else
                        sql = "ALTER TABLE " + Tabellenname + " ADD COLUMN Spaltenposition int";

                    // Runs inside the caller's transaction, so the added column is committed or
                    // rolled back with the rest of the upgrade.
                    using (cCommand cmd = new cCommand(sql, conn, trans))
                    {
                        cmd.ExecuteNonQuery();
                    }
                }

                #endregion
            }
            return true;
        }

        public override void DatenbanktabelleErstellen(cConnection conn)
        {
            string strSql = string.Empty;

            #region Statement für Table-Create erstellen
            // The Access variant has no Mandant column; the SQL Server variant requires Mandant
            // NOT NULL.
            if (Provider == cConnection.enProvider.Access)
            {
                strSql = @"CREATE TABLE [" + Tabellenname + "] (" +
                       "[Nr] Long NOT NULL IDENTITY(1,1) PRIMARY KEY, " +
                       "[KostenstellenartGuid] VarChar(70), " +
                       "[Bezeichnung] VarChar(50), " +
                       "[Spaltenposition] LONG, " +
                       "[geaendert_am] DateTime, [geaendert_von] VarChar(50))"; ;
            }
            else
            {
                strSql = @"CREATE TABLE [" + Tabellenname + "] ([Nr] int NOT NULL IDENTITY(1,1) PRIMARY KEY, " +
                      "[KostenstellenartGuid] nvarchar(70), " +
                      "[Bezeichnung] nvarchar(50), " +
                      "[Spaltenposition] int, " +
                      "[geaendert_am] DateTime, " +
                      "[geaendert_von] nvarchar(50), " +
                      "[Mandant] int NOT NULL)";
            }
            #endregion

            // Unlike the upgrade, no transaction is passed, so the CREATE runs on the connection
            // alone.
            using (cCommand cmd = new cCommand(strSql, conn))
            {
                cmd.ExecuteNonQuery();
            }
        }

        public override DataTable TableView(string where, string orderby, List<cParameter> parameter = null)

        {
            // A non-empty where must already start with WHERE, since only " AND ..." is appended.
            // Example: with Mandant 3, an empty where becomes " WHERE
            // Kostenstellenarten.Mandant=3", and "WHERE Spaltenposition=1" gets " AND
            // Kostenstellenarten.Mandant=3" appended.
            if (Provider == cConnection.enProvider.SQLServer)
            {
                // Filtern nach Mandanten
                if (String.IsNullOrEmpty(where))
                    where = " WHERE " + Tabellenname + ".Mandant=" + Mandant.ToString();
                else
                    where += " AND " + Tabellenname + ".Mandant=" + Mandant.ToString();
            }

            // The base query receives the possibly extended where clause along with the unchanged
            // order and parameters.
            return base.TableView(where, orderby, parameter);
        }
        #endregion
    }
}
