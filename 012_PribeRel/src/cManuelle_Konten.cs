using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Data.SqlClient;
using RalvaFen;
using QuavoLix;
using QuavoLix.Core;
using QuavoLix.UI.Grid;

namespace PribeRel
{
    /// <summary>
    /// manuelle_Konten  
    /// </summary>
    public class cManuelle_Konten : cDatabaseObject
    {
        /// <summary>
        /// Identifies this object type to the cDatabaseObject base; it must stay the same for an
        /// existing table.
        /// </summary>
        private const string objectGUID = "{A5AA2383-57CB-47E9-9CD9-02C9D1E96E96}";

        /// <summary>
        ///     <para></para>
        ///     <para>IsPrimaryKey: True</para>
        ///     <para>Feldtyp: Long (Datenbank: int)</para>
        ///     <para>Am Objekt ist der Automatikwert gesetzt</para>
        /// </summary>
        [IsFeldAttribute(true)]
        [IsPrimaryKeyAttribute(true)]
        [IsAutoWertFeldAttribute(true)]
        public int Nr { get; set; }


        /// <summary>
        ///     <para></para>
        ///     <para>IsPrimaryKey: False</para>
        ///     <para>Feldtyp: String (Datenbank: VarChar(8), nvarchar(8))</para>
        /// </summary>
        [IsFeldAttribute(true)]
        [DisplayInGrid(ColumnCaption = "Kontonummer", Columnname = "Kontonummer", Visible = true, VisibleIndex = 1, SortIndex = 0, SortOrder = cGridDisplayColumn.enSortOrder.Ascending)]
        public string Kontonummer { get; set; }


        /// <summary>
        ///     <para></para>
        ///     <para>IsPrimaryKey: False</para>
        ///     <para>Feldtyp: String (Datenbank: VarChar(50), nvarchar(50))</para>
        /// </summary>
        [IsFeldAttribute(true)]
        [DisplayInGrid(ColumnCaption = "Bezeichnung", Columnname = "Bezeichnung", Visible = true, VisibleIndex = 2)]
        public string Bezeichnung { get; set; }


        /// <summary>
        ///     <para></para>
        ///     <para>IsPrimaryKey: False</para>
        ///     <para>Feldtyp: Long (Datenbank: int)</para>
        /// </summary>
        [IsFeldAttribute(true, IsFeldAttribute.enDatabaseType.SQLServer)]
        public int? Mandant { get; set; }


        /// <summary>
        ///     <para></para>
        ///     <para>IsPrimaryKey: False</para>
        ///     <para>Feldtyp: Long (Datenbank: int)</para>
        /// </summary>
        [IsFeldAttribute(true, IsFeldAttribute.enDatabaseType.SQLServer)]
        public int? Wirtschaftsjahr { get; set; }


        /// <summary>
        /// Konstruktor
        /// </summary>
        /// <param name="connectionstring">Datenbankverbindung</param>
        /// <param name="provider">Provider</param>
        public cManuelle_Konten(string connectionstring, cConnection.enProvider provider)
        {
            // The base class reads these values, so they must be set before any database access.
            this.ConnectionString = connectionstring;
            this.Provider = provider;
            // Must match the table name used in CREATE TABLE and in the filter built in TableView.
            this.Tabellenname = "manuelle_Konten";
            this.ObjectGUID = objectGUID;
            this.DisplayMember = "";
            this.ValueMember = "";
        }


        /// <summary>
        /// Diese Routine aktualisiert eine bestehende Tabelle bezüglich spalten und indizies.
        /// Es muß der Parameter Version zur Überprüfung ob Felder zu erstellen sind mittels der Switch Anweisung hinzugefügt werden.
        /// </summary>
        /// <param name="conn">Datenbankverbindung</param>
        /// <param name="trans">Datenbank Transaktionsobjekt</param>
        /// <param name="version">Versionsnummer der Datenbank</param>
        /// <returns></returns>
        public override bool UpdateDatabaseObject(cConnection conn, DbTransaction trans, int version)
        {
            // No schema changes are registered for any version; new columns need a case added here
            // for existing databases.
            return true;
        }


        /// <summary>
        /// Diese Routine erstellt eine leere Tabelle für dieses Objekt (bei Bedarf auch mehrere).
        /// Es muß vor dem Erstellen der Tabelle überprüft werden, ob die Tabelle bereits vorhanden ist.
        /// </summary>
        /// <param name="conn">Datenbankverbindung</param>
        /// <returns></returns>
        public override void DatenbanktabelleErstellen(cConnection conn)
        {
            // Per the summary, the caller has to check beforehand that the table is absent; a
            // second run fails.
            string sql = string.Empty;

            // The Access table gets no Mandant or Wirtschaftsjahr columns, although both
            // properties are marked as required fields; TableView only filters on them for SQL
            // Server.
            if (this.Provider == cConnection.enProvider.Access)
            {
                sql =
                "CREATE TABLE [manuelle_Konten] (" +
                    "[Nr] Long NOT NULL IDENTITY(1,1), " +
                    "[Kontonummer] VarChar(8), " +
                    "[Bezeichnung] VarChar(50)" +
                ")";
            }
            else
            {
                // Nr has no primary key constraint here, unlike in SteuerStammdaten; Mandant and
                // Wirtschaftsjahr are NOT NULL, so every insert needs both set.
                sql =
                "CREATE TABLE [manuelle_Konten] (" +
                    "[Nr] int NOT NULL IDENTITY(1,1), " +
                    "[Kontonummer] nvarchar(8), " +
                    "[Bezeichnung] nvarchar(50), " +
                    "[Mandant] int NOT NULL, " +
                    "[Wirtschaftsjahr] int NOT NULL" +
                ")";
            }

            using (cCommand cmd = new cCommand(sql, conn))
            {
                cmd.ExecuteNonQuery();
            }
        }

        /// <summary>
        /// Restricts the list to the current client and business year by appending a filter on the
        /// object's own Mandant and Wirtschaftsjahr.
        /// </summary>
        public override DataTable TableView(string where, string orderby, List<cParameter> parameter = null)
        {
            // Only SQL Server gets the filter, because only that table has the Mandant and
            // Wirtschaftsjahr columns.
            if (this.Provider == cConnection.enProvider.SQLServer)
            {
                // With no caller filter a WHERE is opened here; otherwise the passed text is
                // expected to contain its own WHERE, and the filter is joined with AND.
                if (string.IsNullOrEmpty(where))
                {
                    where = " WHERE " + this.Tabellenname + ".Mandant=" + this.Mandant.ToString() + " AND " + this.Tabellenname + ".Wirtschaftsjahr=" + this.Wirtschaftsjahr.ToString();
                }
                else
                {
                    where = where + " AND " + this.Tabellenname + ".Mandant=" + this.Mandant.ToString() + " AND " + this.Tabellenname + ".Wirtschaftsjahr=" + this.Wirtschaftsjahr.ToString();
                }
            }

            // Example: Mandant 3 and Wirtschaftsjahr 2 give " WHERE manuelle_Konten.Mandant=3 AND
            // manuelle_Konten.Wirtschaftsjahr=2". A null value turns into an empty string and
            // leaves "Mandant=" without a number.
            return base.TableView(where, orderby, parameter);
        }

        public enum enValidation
        {
            OK
        }
    }

}
