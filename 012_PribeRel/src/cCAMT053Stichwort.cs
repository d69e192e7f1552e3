/*
 * Maps one row of the CAMT053Stichwoerter table onto its field-marked properties: a search
 * keyword, the account number it points to, and flags for whether the booking text or the purpose
 * text is searched. The constructor sets the connection string, provider and table name, and every
 * other method reads these. ValidateObject checks the two required values.
 * DatenbanktabelleErstellen builds the schema, with a separate statement for each provider, and
 * UpdateDatabaseObject later adds the Buchungstext column. TableView reads the rows, limited to
 * the current Mandant on SQL Server, and TableViewAsync runs that same read on a thread-pool
 * thread.
 */
using QuavoLix;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Threading.Tasks;
using QuavoLix.Core;
using RalvaFen;

namespace PribeRel
{
    /// <summary>
    /// Stichwort für das Setzen opmal Konten
    /// </summary>
    public class cCAMT053Stichwort : cDatabaseObject
    {
        #region Objekteigenschaften

        /// <summary>
        /// Fixed identifier that the constructor copies into ObjectGUID.
        /// </summary>
        private const string objectGUID = "{CC75CEE1-004E-4C46-8A8A-9AC05D7E354A}";

        /// <summary>
        /// Key column; both create statements declare it as IDENTITY(1,1), so the database assigns
        /// the number.
        /// </summary>
        [IsFeld(true)]
        [IsPrimaryKey(true)]
        [IsAutoWertFeld(true)]
        public int Nr { get; set; }

        [IsFeld(true)]
        public bool BuchungstextDurchsuchen { get; set; }

        [IsFeld(true)]
        public bool VerwendungszweckDurchsuchen { get; set; }

        [IsFeld(true)]
        public bool Hauptregel { get; set; }

        [IsFeld(true)]
        public string Stichwort { get; set; }

        [IsFeld(true)]
        public int Konto { get; set; }

        [IsFeld(true)]
        public string Buchungstext { get; set; }

        /// <summary>
        /// Marked as a field only for SQL Server, matching the create statements: only the SQL
        /// Server table has a NOT NULL Mandant column.
        /// </summary>
        [IsFeld(true, IsFeldAttribute.enDatabaseType.SQLServer)]
        public int Mandant { get; set; }

        /// <summary>
        /// Carries no IsFeld attribute, so it is not one of the mapped columns.
        /// </summary>
        public bool Veraendert { get; set; }

        #endregion
        #region Konstruktor
        /// <summary>
        /// Initialisierung.
        /// </summary>
        /// <param name="connectionstring">Connectionstring zur Datenbank</param>
        /// <param name="provider">DB-Provider MicrosoftSqlServer oder MicrosoftAccess</param>
        public cCAMT053Stichwort(string connectionstring, cConnection.enProvider provider)
        {
            this.ConnectionString = connectionstring;
            this.Provider = provider;
            // Table name used by the ALTER in UpdateDatabaseObject and the SELECT in TableView.
            this.Tabellenname = "CAMT053Stichwoerter";

            this.ObjectGUID = objectGUID;

            this.DisplayMember = "";
            this.ValueMember = "";
        }

        #endregion

        /// <summary>
        /// Checks run in order and the first failure wins, so a record missing both keyword and
        /// account reports KeinStichwort; an account number of 0 counts as missing.
        /// </summary>
        public override object ValidateObject()
        {
            if (string.IsNullOrEmpty(this.Stichwort)) return enValidation.KeinStichwort;
            if (this.Konto == 0) return enValidation.KeinKonto;

            return enValidation.OK;
        }

        public override void DatenbanktabelleErstellen(cConnection conn)
        {
            string strCreate = string.Empty;

            // The Access statement uses Long and VarChar, the SQL Server one int and nvarchar plus
            // a NOT NULL Mandant column; neither includes Buchungstext, which UpdateDatabaseObject
            // adds.
            if (this.Provider == cConnection.enProvider.Access)
            {
                strCreate = "CREATE TABLE [CAMT053Stichwoerter] ([Nr] Long NOT NULL IDENTITY(1,1) PRIMARY KEY, [BuchungstextDurchsuchen] BIT, [VerwendungszweckDurchsuchen] BIT, [Hauptregel] BIT, [Stichwort] VarChar(255), [Konto] LONG)";
            }
            else
            {
                strCreate = "CREATE TABLE [CAMT053Stichwoerter] ([Nr] int NOT NULL IDENTITY(1,1) PRIMARY KEY, [BuchungstextDurchsuchen] BIT, [VerwendungszweckDurchsuchen] BIT, [Hauptregel] BIT, [Stichwort] nvarchar(255), [Konto] int, [Mandant] int NOT NULL)";
            }

            // Runs on the passed connection without a transaction.
            using (cCommand cmdCreate = new cCommand(strCreate, conn))
            {
                cmdCreate.ExecuteNonQuery();
            }
        }

        public override bool UpdateDatabaseObject(cConnection conn, DbTransaction trans, int version)
        {
            // Acts only when the schema version matches the one given for the active provider; any
            // other version leaves the table as it is and still returns true.
            if ((this.Provider == cConnection.enProvider.Access && version == 2030)
                || (this.Provider == cConnection.enProvider.SQLServer && version == 26))
            {
                // Guarding with a column check keeps a repeated run of this step from failing on
                // an ALTER for a column that already exists.
                if (!cHelper.ColumnExist(this.Tabellenname, "Buchungstext", conn, trans))
                {
                    string strUpdate = string.Empty;

                    if (this.Provider == cConnection.enProvider.Access)
                    {
                        // Access syntax needs ADD COLUMN, while the SQL Server branch uses plain
                        // ADD.
                        strUpdate = "ALTER TABLE " + this.Tabellenname + " ADD COLUMN [Buchungstext] VarChar(255)";
                    }
                    else
                    {
                        strUpdate = "ALTER TABLE " + this.Tabellenname + " ADD [Buchungstext] nvarchar(255)";
                    }

                    using (cCommand cmdCreate = new cCommand(strUpdate, conn, trans))
                    {
                        cmdCreate.ExecuteNonQuery();
                    }
                }
            }

            return true;
        }

        public override DataTable TableView(string where, string orderby, List<cParameter> parameter = null)
        {
            using (cConnection conn = new cConnection(this.Provider, this.ConnectionString))
            {
                conn.Open();

                string strSelect = string.Empty;

                // On SQL Server only the rows of this object's Mandant are selected through the
                // @Mandant parameter; on Access every row is returned.
                if (this.Provider == cConnection.enProvider.Access)
                {
                    strSelect = "SELECT * FROM " + this.Tabellenname;
                }
                else
                {
                    strSelect = "SELECT * FROM " + this.Tabellenname + " WHERE Mandant=@Mandant";
                }

                using (cCommand cmd = new cCommand(strSelect, conn))
                {
                    if (this.Provider == cConnection.enProvider.SQLServer)
                    {
                        cmd.Parameters.Add(new cParameter("@Mandant", this.Mandant));
                    }

                    DbDataReader dataReader = cmd.ExecuteReader();
                    DataTable table = new DataTable();
                    // Load reads the reader to its end while the connection is still open, so the
                    // returned table stays usable after the using blocks close the connection.
                    table.Load(dataReader);

                    return table;
                }
            }
        }

        public override Task<DataTable> TableViewAsync(string @where, string orderby, List<cParameter> parameter = null)
        {
            // Wraps the synchronous TableView, which opens its own connection inside the worker
            // task.
            return Task.Run(() =>
            {
                return this.TableView(where, orderby, parameter);
            });
        }

        #region Enumeartors
        /// <summary>
        /// Values returned by ValidateObject, boxed as object.
        /// </summary>
        public enum enValidation
        {
            OK = 0,
            KeinStichwort = 1,
            KeinKonto = 2
        }
        #endregion
    }
}
