/*
 * Maps one row of the UVABeilagen table to an object through cDatabaseObject, where properties
 * marked with IsFeld act as columns. The constructor sets the connection string, provider and
 * table name that the base class and the overrides here rely on. UpdateDatabaseObject builds and
 * changes the schema in steps keyed by a version number: it creates the table, then widens the BIC
 * column, then adds AS32Gutschrift. LoadFromDB loads nothing until the table and its newest column
 * exist, and then unpacks the AS30Abgabearten string into AS30Abgabenartenliste. SaveToDB packs
 * that list back into the string before the base class writes the row.
 */
using QuavoLix;
using QuavoLix.Core;
using RalvaFen;
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Data.Common;
using System.Linq;
using System.Text;

namespace PribeRel.UVA
{
    public class cUVABeilagen : cDatabaseObject
    {
        private const string objectGUID = @"{420F6A7C-1E10-4721-A31A-5B34FBC95438}";
        #region Properties

        #region Feldmappings
        /// <summary>
        /// Marked as primary key and auto-value field, matching the IDENTITY(1,1) PRIMARY KEY
        /// column in both CREATE TABLE statements.
        /// </summary>
        [IsPrimaryKey(true)]
        [IsAutoWertFeld(true)]
        [IsFeld(true)]
        public int Nr { get; set; }

        [IsFeld(true)]
        public DateTime UVAZRVon { get; set; }

        [IsFeld(true)]
        public DateTime UVAZRBis { get; set; }

        [IsFeld(true)]
        public bool AS30FormularVerwenden { get; set; }

        /// <summary>
        /// Holds the packed form of AS30Abgabenartenliste: entries are separated by '|', and each
        /// entry holds Abgabenart, Betrag and Zeitraum separated by '^'. For example, two entries
        /// become "A^12.00^M1|B^3.50^M2" under a culture that uses '.' as the decimal separator.
        /// </summary>
        [IsFeld(true)]
        public string AS30Abgabearten { get; set; }

        [IsFeld(true)]
        public string AS30Monat { get; set; }

        [IsFeld(true)]
        public string AS30Quartal { get; set; }

        [IsFeld(true)]
        public bool AS31AntragUebertragung { get; set; }

        /// <summary>
        /// This property and the next carry no IsFeld attribute, and neither CREATE TABLE statement
        /// has a matching column.
        /// </summary>
        public string AS31UebertragenVonFinanzamt { get; set; }

        public string AS31UebertragenVonSteuernummer { get; set; }

        [IsFeld(true)]
        public string AS31UebertragenAufSteuernummer { get; set; }

        [IsFeld(true)]
        public string AS31UebertragenAufFinanzamt { get; set; }

        [IsFeld(true)]
        public double AS31Betrag { get; set; }

        [IsFeld(true)]
        public string AS31Monat { get; set; }

        [IsFeld(true)]
        public string AS31Quartal { get; set; }

        [IsFeld(true)]
        public bool AS32AntragRueckzahlung { get; set; }

        [IsFeld(true)]
        public string AS32Name { get; set; }

        [IsFeld(true)]
        public double AS32Betrag { get; set; }

        [IsFeld(true)]
        public string AS32IBAN { get; set; }

        [IsFeld(true)]
        public string AS32BIC { get; set; }

        [IsFeld(true)]
        public string AS32Bankbezeichnung { get; set; }

        [IsFeld(true)]
        public string AS32Monat { get; set; }

        [IsFeld(true)]
        public string AS32Quartal { get; set; }

        [IsFeld(true)]
        public bool AS32COV { get; set; }

        [IsFeld(true)]
        public bool AS32Gutschrift { get; set; }

        /// <summary>
        /// Mapped only for SQL Server. Only the SQL Server CREATE TABLE statement defines Mandant,
        /// as int NOT NULL, while the Access table has no such column.
        /// </summary>
        [IsFeld(true, IsFeldAttribute.enDatabaseType.SQLServer)]
        public int? Mandant { get; set; }

        /// <summary>
        /// Not a mapped column. LoadFromDB rebuilds it from AS30Abgabearten, and SaveToDB writes it
        /// back into that string.
        /// </summary>
        public List<cAS30Abgabenart> AS30Abgabenartenliste { get; set; }
        #endregion

        #endregion

        #region Konstruktor
        /// <summary>
        /// Erzeugt ein cUVABeilagen-Objekt.
        /// </summary>
        public cUVABeilagen(string connectionstring, cConnection.enProvider provider)
        {
            this.ConnectionString = connectionstring;
            this.Provider = provider;
            // LoadFromDB uses this name for its table and column existence checks.
            this.Tabellenname = "UVABeilagen";
            this.ObjectGUID = objectGUID;

            this.DisplayMember = string.Empty;
            this.ValueMember = string.Empty;
        }

        #endregion

        public enum enValidation
        {
            OK
        }

        /// <summary>
        /// No checks are made, so every object validates as enValidation.OK.
        /// </summary>
        public override object ValidateObject()
        {
            return enValidation.OK;
        }

        /// <summary>
        /// The version blocks are matched on disjoint values, so one call runs at most one block.
        /// SQL Server runs the create step at 2001, the BIC change at 18 and the Gutschrift column
        /// at 35, while Access uses 2001, 2026 and 2035. Nothing here catches exceptions, and the
        /// method returns true whenever no command throws.
        /// </summary>
        public override bool UpdateDatabaseObject(cConnection conn, DbTransaction trans, int version)
        {
            #region 2001
            if (version == 2001)
            {

                // Remove the wrong table !
                if (cHelper.TableExist("UVA_Antrag", conn, trans))
                {
                    // The existing UVA_Antrag table is dropped inside the same transaction, before
                    // UVABeilagen is created.
                    using (cCommand comm = new cCommand($"DROP TABLE UVA_Antrag", conn, trans))
                    {
                        comm.ExecuteNonQuery();
                    }
                }

                string strSQL = string.Empty;
                if (Provider == cConnection.enProvider.Access)
                {
                    // The Access layout has no Mandant or AS32Gutschrift column, and its AS32BIC
                    // starts at 10 characters. The later steps widen AS32BIC to 11 and add
                    // AS32Gutschrift.
                    strSQL = "CREATE TABLE [UVABeilagen] ([Nr] Long NOT NULL IDENTITY(1,1) PRIMARY KEY, [UVAZRVon] DateTime, [UVAZRBis] DateTime, [AS30FormularVerwenden] BIT, [AS30Abgabearten] VarChar(255), [AS30Monat] VarChar(6), [AS30Quartal] VarChar(8), " +
                        "[AS31AntragUebertragung] Bit, [AS31UebertragenAufSteuernummer] VarChar(9), [AS31UebertragenAufFinanzamt] VarChar(50), [AS31Betrag] Double, [AS31Monat] VarChar(6), [AS31Quartal] VarChar(8), " +
                        "[AS32AntragRueckzahlung] Bit, [AS32Name] VarChar(50), [AS32Betrag] Double, [AS32IBAN] VarChar(30), [AS32BIC] VarChar(10), [AS32Bankbezeichnung] VarChar(50), [AS32Monat] VarChar(6), [AS32Quartal] VarChar(8), " +
                        "[AS32COV] Bit)";
                }
                else
                {
                    strSQL = "CREATE TABLE [UVABeilagen] ([Nr] int NOT NULL IDENTITY(1,1) PRIMARY KEY, [UVAZRVon] DateTime, [UVAZRBis] DateTime, [AS30FormularVerwenden] BIT, [AS30Abgabearten] nvarchar(255), [AS30Monat] nvarchar(6), [AS30Quartal] nvarchar(8), " +
                        "[AS31AntragUebertragung] Bit, [AS31UebertragenAufSteuernummer] nvarchar(9), [AS31UebertragenAufFinanzamt] nvarchar(50), [AS31Betrag] float, [AS31Monat] nvarchar(6), [AS31Quartal] nvarchar(8), " +
                        "[AS32AntragRueckzahlung] Bit, [AS32Name] nvarchar(50), [AS32Betrag] float, [AS32IBAN] nvarchar(30), [AS32BIC] nvarchar(10), [AS32Bankbezeichnung] nvarchar(50), [AS32Monat] nvarchar(6), [AS32Quartal] nvarchar(8), " +
                        "[AS32COV] Bit, [Mandant] int NOT NULL)";
                }

                using (cCommand comm = new cCommand(strSQL, conn, trans))
                {
                    comm.ExecuteNonQuery();
                }
            }
            #endregion

            #region 2026
            // The two providers number their schema versions differently, so the same BIC change
            // is tied to 2026 for Access and to 18 for SQL Server.
            if ((Provider == cConnection.enProvider.Access && version == 2026) ||
                (Provider == cConnection.enProvider.SQLServer && version == 18))
            {
                string strSQL = string.Empty;
                if (Provider == cConnection.enProvider.Access)
                {
                    strSQL = $"ALTER TABLE [UVABeilagen] ALTER COLUMN [AS32BIC] VarChar(11)";
                }
                else
                {
                    strSQL = $"ALTER TABLE [UVABeilagen] ALTER COLUMN [AS32BIC] nvarchar(11)";
                }

                using (cCommand comm = new cCommand(strSQL, conn, trans))
                {
                    comm.ExecuteNonQuery();
                }
            }
            #endregion

            #region 2035
            if ((Provider == cConnection.enProvider.Access && version == 2035) ||
                (Provider == cConnection.enProvider.SQLServer && version == 35))
            {
                string strSQL = string.Empty;
                if (Provider == cConnection.enProvider.Access)
                {
                    // Access needs the ADD COLUMN keyword here, while SQL Server takes a plain
                    // ADD.
                    strSQL = $"ALTER TABLE [UVABeilagen] ADD COLUMN [AS32Gutschrift] bit";
                }
                else
                {
                    strSQL = $"ALTER TABLE [UVABeilagen] ADD [AS32Gutschrift] bit";
                }

                using (cCommand comm = new cCommand(strSQL, conn, trans))
                {
                    comm.ExecuteNonQuery();
                }
            }
            #endregion

            return true;
        }

        public override bool LoadFromDB(cConnection conn, ListDictionary where)
        {
            // The existence checks use ConnectionString and Provider, not conn. Returning false
            // skips the load, so the properties keep whatever values they already had.
            if (!cHelper.TableExist(Tabellenname, ConnectionString, Provider))
            {
                return false;
            }
            // AS32Gutschrift is added only by the last schema step, so a table that has not
            // reached that step is treated as not loadable.
            if (!cHelper.ColumnExist(Tabellenname, "AS32Gutschrift", ConnectionString, Provider))
            {
                return false;
            }

            bool bRetVal = base.LoadFromDB(conn, where);

            // The list is rebuilt only when the form flag is set and the packed string is
            // non-empty. Otherwise AS30Abgabenartenliste keeps its current value, which is null on
            // a freshly built object.
            if (this.AS30FormularVerwenden && !string.IsNullOrEmpty(this.AS30Abgabearten))
            {
                this.AS30Abgabenartenliste = new List<cAS30Abgabenart>();
                string[] Zeilen = this.AS30Abgabearten.Split('|');
                for (int i = 0; i <= Zeilen.GetUpperBound(0); i++)
                {
                    // Each entry must split into at least three parts, or the index accesses below
                    // throw. For example, "A^12.00^M1" gives Abgabenart "A", a Betrag parsed by
                    // VarToDbl, and Zeitraum "M1".
                    string[] teilinfo = Zeilen[i].Split('^');
                    cAS30Abgabenart aa = new cAS30Abgabenart();
                    aa.Abgabenart = teilinfo[0];
                    aa.Betrag = cHelper.VarToDbl(teilinfo[1]);
                    aa.Zeitraum = teilinfo[2];
                    this.AS30Abgabenartenliste.Add(aa);
                }
            }

            return bRetVal;
        }

        public override bool SaveToDB(cConnection conn, DbTransaction transaction = null, object gridview = null)
        {
            // When the flag is off or the list is null or empty, AS30Abgabearten keeps its current
            // value. Emptying the list therefore does not clear the stored string.
            if (this.AS30FormularVerwenden && this.AS30Abgabenartenliste != null && this.AS30Abgabenartenliste.Count > 0)
            {
                StringBuilder sb = new StringBuilder();
                foreach (cAS30Abgabenart aa in this.AS30Abgabenartenliste)
                {
                    sb.Append(aa.Abgabenart);
                    sb.Append("^");
                    // The "n2" format writes two decimals with the current culture's group and
                    // decimal separators, for example 1234.5 becomes "1,234.50" under en-US.
                    // LoadFromDB reads this text back through VarToDbl.
                    sb.Append(string.Format("{0:n2}", aa.Betrag));
                    sb.Append("^");
                    sb.Append(aa.Zeitraum);
                    sb.Append("|");
                }
                // letztes '|' entfernen
                sb = sb.Remove(sb.Length - 1, 1);
                this.AS30Abgabearten = sb.ToString();
            }

            // The base save runs after the packing above, so the row gets the freshly built
            // AS30Abgabearten string.
            return base.SaveToDB(conn, transaction, gridview);
        }

        /// <summary>
        /// Erzeugt die Datenbanktabelle, falls diese nicht existiert.
        /// </summary>
        /// <param name="conn"></param>
        public override void DatenbanktabelleErstellen(cConnection conn)
        {
            // Does nothing; the table is created by the version 2001 step in UpdateDatabaseObject.
            return;
        }
    }
}
