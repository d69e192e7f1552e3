/*
 * Maps the AFABuchungen table. Each row records an amount posted for an asset (by AFAGuid)
 * together with the posting number, document date and batch flag. cAFABuchenAktion writes a row
 * after every successful depreciation posting and reads the rows back to subtract already posted
 * amounts from new proposals. Mandant and Wirtschaftsjahr exist only in the SQL Server layout.
 */
using System;
using System.Collections.Generic;

using System.Data.Common;
using System.Data;
using QuavoLix.Core;

namespace PribeRel.AFA
{
    /// <summary>
    /// Hilfstabelle für die anlagengenaue Abfrage ob schon eine Buchung stattgefunden hat
    /// </summary>
    internal class cAFABuchung : cDatabaseObject
    {
        #region Datenbankobjekt
        #region Konstruktor
        const string objectGUID = "{59D0B69E-44C1-4613-A13D-C57EE82CE53E}";

        /// <summary>
        /// Only sets the connection data, table name and object identifier; it does no database
        /// access.
        /// </summary>
        public cAFABuchung(string connectionstring, RalvaFen.cConnection.enProvider provider)
        {
            this.ConnectionString = connectionstring;
            this.Provider = provider;
            this.Tabellenname = "AFABuchungen";
            this.ObjectGUID = objectGUID;
        }
        #endregion
        #endregion

        #region DatenbankObjektVerwaltung
        public override object ValidateObject()
        {
            throw new NotImplementedException();
        }

        public override bool UpdateDatabaseObject(RalvaFen.cConnection conn, DbTransaction trans, int version)
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// Creates the table with an identity key. Access gets Long/GUID/Double columns. Any other
        /// provider gets the SQL Server layout with int/UNIQUEIDENTIFIER/float and NOT NULL client
        /// and fiscal year columns, so rows saved there need both values.
        /// </summary>
        public override void DatenbanktabelleErstellen(RalvaFen.cConnection conn)
        {
            string sql = string.Empty;

            if (this.Provider == RalvaFen.cConnection.enProvider.Access) // AccessSql
            {
                sql = "CREATE TABLE [" + this.Tabellenname + @"] ([Nr] Long NOT NULL IDENTITY(1,1) PRIMARY KEY, [AFAGuid] GUID NOT NULL, [BuchungNr] Long NOT NULL, " +
                    "[Belegdatum] DateTime NOT NULL, [Stapelbuchung] Bit NOT NULL, [AFABetrag] Double)";
            }
            else // Sql-Server
            {
                sql = "CREATE TABLE [" + this.Tabellenname + @"] ([Nr] int NOT NULL IDENTITY(1,1) PRIMARY KEY, [AFAGuid] UNIQUEIDENTIFIER NOT NULL, [BuchungNr] int NOT NULL, " +
                    "[Belegdatum] DateTime NOT NULL, [Stapelbuchung] Bit NOT NULL, [AFABetrag] float, [Mandant] int NOT NULL, [Wirtschaftsjahr] int NOT NULL)";
            }

            using (RalvaFen.cCommand cmd = new RalvaFen.cCommand(sql, conn))
            {
                cmd.ExecuteNonQuery();
            }
        }
        #endregion

        #region Felder/Ansichten (von der Basis-Klasse etwas anders)
        [IsFeld(true)]
        [IsPrimaryKey(true)]
        [IsAutoWertFeld(true)]
        public int Nr { get; set; }

        [IsFeld(true)]
        public int BuchungNr { get; set; }

        [IsFeld(true)]
        public DateTime Belegdatum { get; set; }

        [IsFeld(true)]
        public bool Stapelbuchung { get; set; }

        [IsFeld(true)]
        public Guid AFAGuid { get; set; }

        [IsFeld(true)]
        public double AFABetrag { get; set; }

        #region SQL-Server
        /// <summary>
        /// Both properties are marked as fields only for SQL Server, matching the columns only that
        /// table has. They are nullable here although the table declares them NOT NULL.
        /// </summary>
        [IsFeld(true, IsFeldAttribute.enDatabaseType.SQLServer)]
        public int? Mandant { get; set; }

        [IsFeld(true, IsFeldAttribute.enDatabaseType.SQLServer)]
        public int? Wirtschaftsjahr { get; set; }
        #endregion

        /// <summary>
        /// Both view methods just pass through to the base implementation.
        /// </summary>
        public override DataTable TableView(string where, string orderby, List<RalvaFen.cParameter> parameter = null)
        {
            return base.TableView(where, orderby, parameter);
        }

        public override async System.Threading.Tasks.Task<DataTable> TableViewAsync(string where, string orderby, List<RalvaFen.cParameter> parameter = null)
        {
            return await base.TableViewAsync(where, orderby, parameter);
        }
        #endregion
    }
}
