/*
 * Maps the JAB_OffenzulegenderAnhang table onto cDatabaseObject, following the same pattern as the
 * other JAB tables. Attributed properties declare the columns, and the constructor sets the
 * connection, provider and table name. The overrides create the table per provider and limit SQL
 * Server reads to the current Mandant and Wirtschaftsjahr. For version 2008 the upgrade adds the
 * UGBText column when it is missing. There is no ValidateObject override here.
 */
using QuavoLix;
using QuavoLix.Core;
using RalvaFen;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;

namespace PribeRel
{
    public class cJAB_OffenzulegenderAnhang : cDatabaseObject
    {
        /// <summary>
        /// Fixed identifier assigned to ObjectGUID in the constructor.
        /// </summary>
        const string objectGUID = "{88A464B3-DFA0-4C73-8B07-396E4D1F9255}";
        public enum enValidation
        {
            OK
        };
        [IsFeldAttribute(true), IsPrimaryKey(true)]
        public int Nr { get; set; }
        [IsFeldAttribute(true)]
        public string UGBText { get; set; }
        /// <summary>
        /// Stored as LongText on Access and nvarchar(max) on SQL Server, so its length is not
        /// limited the way UGBText is.
        /// </summary>
        [IsFeldAttribute(true)]
        public string Texteingabe { get; set; }
        [IsFeldAttribute(true)]
        public double Wert { get; set; }
        [IsFeldAttribute(true)]
        public int Anzahl { get; set; }
        /// <summary>
        /// Limited to SQL Server; the Access schema has no such column.
        /// </summary>
        [IsFeldAttribute(true, datenbanktyp: IsFeldAttribute.enDatabaseType.SQLServer)]
        public int? Mandant { get; set; }
        [IsFeldAttribute(true, datenbanktyp: IsFeldAttribute.enDatabaseType.SQLServer)]
        public int? Wirtschaftsjahr { get; set; }
        public cJAB_OffenzulegenderAnhang(string connectionstring, cConnection.enProvider provider)
        {
            ConnectionString = connectionstring;
            Provider = provider;
            Tabellenname = "JAB_OffenzulegenderAnhang";
            ObjectGUID = objectGUID;
            DisplayMember = "";
            ValueMember = "";
        }
        public override bool UpdateDatabaseObject(RalvaFen.cConnection conn, DbTransaction trans, int version)
        {
            // The ColumnExist check means the column is added only once, so repeating the version
            // 2008 step leaves an existing UGBText column alone.
            if ((version == 2008) && (!cHelper.ColumnExist(Tabellenname, "UGBText", conn, trans)))
            {
                string strSQL = string.Empty;
                if (Provider == cConnection.enProvider.Access)
                {
                    // Access needs the ADD COLUMN form, while SQL Server takes ADD with a
                    // bracketed name.
                    strSQL = "ALTER TABLE " + Tabellenname + @" ADD COLUMN UGBText VarChar(30)";
                }
                else
                {
                    strSQL = "ALTER TABLE " + Tabellenname + @" ADD [UGBText] nvarchar(30)";
                }
                // Runs inside the caller's transaction, so it commits or rolls back with the rest
                // of the upgrade.
                using (RalvaFen.cCommand cmd = new RalvaFen.cCommand(strSQL, conn, trans))
                {
                    cmd.ExecuteNonQuery();
                }
            }
            return true;
        }

		/// <summary>
		/// Erstellt die Datenbanktabelle für die angegebene Datenbankverbindung
		/// </summary>
		/// <param name="conn">Datenbankverbindung</param>
        public override void DatenbanktabelleErstellen(RalvaFen.cConnection conn)
        {
            string strSQL = string.Empty;
            if (Provider == cConnection.enProvider.Access)
            {
                // Neither schema includes UGBText; the version 2008 step in UpdateDatabaseObject
                // adds it when it is missing. Neither schema declares a key.
                strSQL = "CREATE TABLE [JAB_OffenzulegenderAnhang] ([Nr] Long, [Texteingabe] LongText, [Wert] Double, [Anzahl] Long)";
            }
            else
            {
                strSQL = "CREATE TABLE [JAB_OffenzulegenderAnhang] ([Nr] int, [Texteingabe] nvarchar(max), [Wert] float, [Anzahl] int, [Mandant] int NOT NULL, [Wirtschaftsjahr] int NOT NULL)";
            }
            using (RalvaFen.cCommand cmd = new RalvaFen.cCommand(strSQL, conn))
            {
                cmd.ExecuteNonQuery();
            }
        }

		/// <summary>
		/// Ermittelt die Daten aus der Bean in einer DataTable
		/// </summary>
		/// <param name="where">Where-Statement</param>
		/// <param name="orderby">Order By-Statement</param>
		/// <returns>Datentabelle</returns>
        public override DataTable TableView(string where, string orderby, List<RalvaFen.cParameter> parameter = null)
        {
            // On SQL Server, adds the Mandant and Wirtschaftsjahr filter, producing a fresh WHERE
            // clause when where is empty. Otherwise it appends " AND ...", so a supplied where
            // must start with WHERE. Both values are written into the SQL text.
            if (Provider == cConnection.enProvider.SQLServer)
            {
                if (string.IsNullOrEmpty(where))
                {
                    where = " WHERE " + Tabellenname + ".Mandant=" + Mandant.ToString() + " AND " + Tabellenname + ".Wirtschaftsjahr=" + Wirtschaftsjahr.ToString();
                }
                else
                {
                    where = where + " AND " + Tabellenname + ".Mandant=" + Mandant.ToString() + " AND " + Tabellenname + ".Wirtschaftsjahr=" + Wirtschaftsjahr.ToString();
                }
            }
            // The base class runs the query with the extended where clause.
            return base.TableView(where, orderby, parameter);
        }
   }
}
