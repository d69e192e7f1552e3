/*
 * Maps the JAB_Bilanzdaten table onto cDatabaseObject. The attributed properties declare the
 * columns, and the constructor supplies the connection, provider and table name that the base
 * class and the overrides work with. The overrides create the table with a provider-specific
 * schema and restrict SQL Server reads to the current Mandant and Wirtschaftsjahr. For version
 * 2009 the upgrade empties the table, adds a unique primary index on Nr, and reinserts the saved
 * rows with new numbers. Mandant and Wirtschaftsjahr exist as columns only on SQL Server.
 */
using QuavoLix.Core;
using RalvaFen;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;

namespace PribeRel
{
    public class cJAB_Bilanzdaten : cDatabaseObject
    {
        /// <summary>
        /// Fixed identifier assigned to ObjectGUID in the constructor.
        /// </summary>
        const string objectGUID = "{6784F613-E80D-46A0-9F17-9F3735A425D7}";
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
        public double Wert { get; set; }
        [IsFeldAttribute(true)]
        public double Vorjahreswert { get; set; }
        [IsFeldAttribute(true)]
        public bool EBilanz { get; set; }
        /// <summary>
        /// Restricted to SQL Server by datenbanktyp, matching the SQL Server CREATE TABLE, which is
        /// the only schema here with this column.
        /// </summary>
        [IsFeldAttribute(true, datenbanktyp: IsFeldAttribute.enDatabaseType.SQLServer)]
        public int? Mandant { get; set; }
        [IsFeldAttribute(true, datenbanktyp: IsFeldAttribute.enDatabaseType.SQLServer)]
        public int? Wirtschaftsjahr { get; set; }
        /// <summary>
        /// Tabellenname set here is concatenated into the SQL of TableView and
        /// UpdateDatabaseObject.
        /// </summary>
        public cJAB_Bilanzdaten(string connectionstring, cConnection.enProvider provider)
        {
            ConnectionString = connectionstring;
            Provider = provider;
            Tabellenname = "JAB_Bilanzdaten";
            ObjectGUID = objectGUID;
            DisplayMember = "";
            ValueMember = "";
        }
        /// <summary>
		/// Führt die allgemeine Bean-Validation durch wobei Abhängigkeiten zu anderen Properties
		/// berücksichtigt werden. (Zusätzliche Validation in ableitenden Klassen notwendig)
		/// </summary>
		/// <returns>Gibt ein Enum-Wert vom Typ cJAB_Bilanzdaten.enValidation (OK = alles ok)</returns>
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
                // The Access schema has no key and no Mandant or Wirtschaftsjahr columns.
                strSQL = "CREATE TABLE [JAB_Bilanzdaten] ([Nr] Long, [UGBText] VarChar(50), [Wert] Double, [Vorjahreswert] Double, [EBilanz] Bit NOT NULL)";
            }
            else
            {
                // On SQL Server, Nr is the primary key, and Mandant and Wirtschaftsjahr are
                // required.
                strSQL = "CREATE TABLE [JAB_Bilanzdaten] ([Nr] int NOT NULL PRIMARY KEY, [UGBText] nvarchar(50), [Wert] float, [Vorjahreswert] float, [EBilanz] Bit NOT NULL, [Mandant] int NOT NULL, [Wirtschaftsjahr] int NOT NULL)";
            }
            // Runs on the given connection without a transaction, unlike the commands in
            // UpdateDatabaseObject.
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
            // Appends the filter for the current Mandant and Wirtschaftsjahr; with Mandant 3,
            // Wirtschaftsjahr 2020 and an empty where, the result is " WHERE
            // JAB_Bilanzdaten.Mandant=3 AND JAB_Bilanzdaten.Wirtschaftsjahr=2020". A non-empty
            // where must already contain WHERE, because only " AND ..." is added. Both values
            // should be set before the call, since they are written into the SQL text.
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
            return base.TableView(where, orderby, parameter);
        }

        /// <summary>
        /// Acts only for version 2009; every other version returns true without touching the table.
        /// </summary>
        public override bool UpdateDatabaseObject(RalvaFen.cConnection conn, DbTransaction trans, int version)
        {
            if (version == 2009)
            {
                /// Daten kopieren
                DataTable dTable = null;
                // All rows are first copied into memory inside the transaction, because the table
                // is emptied before they are written back.
                using (RalvaFen.cCommand cmd = new RalvaFen.cCommand("SELECT * FROM JAB_Bilanzdaten", conn, trans))
                {
                    DbDataReader dataReader = cmd.ExecuteReader();
                    dTable = new DataTable();
                    dTable.Load(dataReader);
                    // The reader is closed before the next command runs on the same connection and
                    // transaction.
                    dataReader.Close();
                }
                if (dTable.Rows.Count > 0)
                {
                    using (RalvaFen.cCommand cmd = new RalvaFen.cCommand("DELETE FROM " + Tabellenname, conn, trans))
                    {
                        cmd.ExecuteNonQuery();
                    }
                }
                // The index is created on the empty table, so duplicate Nr values in the old data
                // cannot make it fail.
                using (RalvaFen.cCommand cmd = new RalvaFen.cCommand("CREATE UNIQUE INDEX PrimaryKey ON " + Tabellenname + " (Nr) WITH PRIMARY", conn, trans))
                {
                    cmd.ExecuteNonQuery();
                }
                if (dTable.Rows.Count > 0)
                {
                    // Rows get new consecutive numbers in read order, and the old Nr values are
                    // dropped; for example, rows with Nr 5, 5 and 7 become 1, 2 and 3.
                    int i = 1;
                    foreach (DataRow dRow in dTable.Rows)
                    {
                        // Only these five columns are copied back.
                        using (RalvaFen.cCommand cmd = new RalvaFen.cCommand("INSERT INTO " + Tabellenname + " (Nr, UGBText, Wert, Vorjahreswert, EBilanz) VALUES (@Nr, @UGBText, @Wert, @Vorjahreswert, @EBilanz)", conn, trans))
                        {
                            cmd.Parameters.Add(new RalvaFen.cParameter("@Nr", i));
                            cmd.Parameters.Add(new RalvaFen.cParameter("@UGBText", dRow["UGBText"]));
                            cmd.Parameters.Add(new RalvaFen.cParameter("@Wert", dRow["Wert"]));
                            cmd.Parameters.Add(new RalvaFen.cParameter("@Vorjahreswert", dRow["Vorjahreswert"]));
                            cmd.Parameters.Add(new RalvaFen.cParameter("@EBilanz", dRow["EBilanz"]));
                            cmd.ExecuteNonQuery();
                        }
                        i++;
                    }
                }
            }

            // There is no false path; a failing command throws out of the method.
            return true;
        }
    }
}
