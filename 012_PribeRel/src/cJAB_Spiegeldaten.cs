/*
 * Maps the JAB_Spiegeldaten table onto cDatabaseObject. Attributed properties declare the columns,
 * and the constructor sets the connection, provider and table name. ValidateObject always reports
 * OK, and UpdateDatabaseObject changes nothing for any version. Table creation is
 * provider-specific, and SQL Server reads are limited to the current Mandant and Wirtschaftsjahr.
 */
using QuavoLix.Core;
using RalvaFen;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;

namespace PribeRel
{
    public class cJAB_Spiegeldaten : cDatabaseObject
    {
        /// <summary>
        /// Fixed identifier assigned to ObjectGUID in the constructor.
        /// </summary>
        const string objectGUID = "{DD075C25-027D-4EE0-92DF-2CC6AB3E8D67}";
        /// <summary>
        /// Has only OK, which ValidateObject returns unconditionally.
        /// </summary>
        public enum enValidation
        {
            OK
        };
        [IsFeldAttribute(true), IsPrimaryKey(true)]
        public int Nr { get; set; }
        [IsFeldAttribute(true)]
        public string UGBText { get; set; }
        [IsFeldAttribute(true)]
        public int Zeile { get; set; }
        [IsFeldAttribute(true)]
        public double Wert { get; set; }
        [IsFeldAttribute(true)]
        public bool EBilanz { get; set; }
        /// <summary>
        /// Restricted to SQL Server, like Wirtschaftsjahr; the Access schema has neither column.
        /// </summary>
        [IsFeldAttribute(true, datenbanktyp: IsFeldAttribute.enDatabaseType.SQLServer)]
        public int? Mandant { get; set; }
        [IsFeldAttribute(true, datenbanktyp: IsFeldAttribute.enDatabaseType.SQLServer)]
        public int? Wirtschaftsjahr { get; set; }
        /// <summary>
        /// Tabellenname set here is the name TableView uses when building its filter.
        /// </summary>
        public cJAB_Spiegeldaten(string connectionstring, cConnection.enProvider provider)
        {
            ConnectionString = connectionstring;
            Provider = provider;
            Tabellenname = "JAB_Spiegeldaten";
            ObjectGUID = objectGUID;
            DisplayMember = "";
            ValueMember = "";
        }
        /// <summary>
        /// Führt die allgemeine Bean-Validation durch wobei Abhängigkeiten zu anderen Properties
        /// berücksichtigt werden. (Zusätzliche Validation in ableitenden Klassen notwendig)
        /// </summary>
        /// <returns>Gibt ein Enum-Wert vom Typ cJAB_Spiegeldaten.enValidation (OK = alles ok)</returns>
        public override object ValidateObject()
        {
            // No property is checked, so every object passes.
            return enValidation.OK;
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
                // The Access schema omits Mandant and Wirtschaftsjahr and declares no key.
                strSQL = "CREATE TABLE [JAB_Spiegeldaten] ([Nr] Long, [UGBText] VarChar(30), [Zeile] Long, [Wert] Double, [EBilanz] Bit NOT NULL)";
            }
            else
            {
                // SQL Server requires Mandant and Wirtschaftsjahr but, unlike JAB_Bilanzdaten,
                // declares no primary key on Nr.
                strSQL = "CREATE TABLE [JAB_Spiegeldaten] ([Nr] int, [UGBText] nvarchar(30), [Zeile] int, [Wert] float, [EBilanz] Bit NOT NULL, [Mandant] int NOT NULL, [Wirtschaftsjahr] int NOT NULL)";
            }
            // Runs on the given connection without a transaction.
            using (RalvaFen.cCommand cmd = new RalvaFen.cCommand(strSQL, conn))
            {
                cmd.ExecuteNonQuery();
            }
        }

        /// <summary>
        /// Returns true for every version without running any statement.
        /// </summary>
        public override bool UpdateDatabaseObject(RalvaFen.cConnection conn, DbTransaction trans, int version)
        {
            return true;
        }
		/// <summary>
		/// Ermittelt die Daten aus der Bean in einer DataTable
		/// </summary>
		/// <param name="where">Where-Statement</param>
		/// <param name="orderby">Order By-Statement</param>
		/// <returns>Datentabelle</returns>
		public override DataTable TableView(string where, string orderby, List<RalvaFen.cParameter> parameter = null)
        {
            // On SQL Server, adds the filter for the current Mandant and Wirtschaftsjahr; with
            // Mandant 3 and Wirtschaftsjahr 2021 the appended condition reads
            // "JAB_Spiegeldaten.Mandant=3 AND JAB_Spiegeldaten.Wirtschaftsjahr=2021". A supplied
            // where must already contain WHERE, because only " AND ..." is added.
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
