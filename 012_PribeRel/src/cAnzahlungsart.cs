/*
 * Maps one row of the Anzahlungsarten table to properties and creates that table on demand. The
 * constructor stores the connection, the provider and the table name. DatenbanktabelleErstellen
 * later reads Provider to choose between an Access schema and a SQL Server schema, and only the
 * Access path also seeds default rows.
 */
using QuavoLix.Core;
using QuavoLix.UI.Grid;
using RalvaFen;
using System;
using System.Data.Common;

namespace PribeRel
{
    public class cAnzahlungsart : cDatabaseObject
    {
        private const string objectGUID = "{57BD59D0-3FE7-431B-99E5-086B48625257}";

        /// <summary>
        /// The database fills this key: both schemas declare Nr as IDENTITY(1,1), so the first row
        /// gets 1 and later rows count up.
        /// </summary>
        [IsFeldAttribute(true)]
        [IsPrimaryKey(true)]
        [IsAutoWertFeld(true)]
        public Int32 Nr { get; set; }

        [IsFeldAttribute(true)]
        public Boolean Debitor { get; set; }

        [IsFeldAttribute(true)]
        public String Bezeichnung { get; set; }

        [IsFeldAttribute(true)]
        public Boolean Standard { get; set; }

        /// <summary>
        /// Only the SQL Server schema has a Mandant column, declared NOT NULL, so keep this
        /// attribute's database type in step with the DDL below.
        /// </summary>
        [IsFeldAttribute(true, QuavoLix.Core.IsFeldAttribute.enDatabaseType.SQLServer)]
        public Int32? Mandant { get; set; }


        #region Constructors
        public cAnzahlungsart(string connectionstring, cConnection.enProvider provider)
        {
            ConnectionString = connectionstring;
            Provider = provider;

            Tabellenname = "Anzahlungsarten";

            ObjectGUID = objectGUID;

            DisplayMember = "";
            ValueMember = "";

        }
        public enum enValidation
        {
            OK,
        }
        #endregion
        #region Methods
        public override object ValidateObject()
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// Reports success for every version without running any command.
        /// </summary>
        public override bool UpdateDatabaseObject(cConnection conn, DbTransaction trans, int version)
        {
            return true;
        }

        public override void DatenbanktabelleErstellen(cConnection conn)
        {
            string strSQL = string.Empty;

            if (Provider == cConnection.enProvider.Access)
            {
                // Access keeps Standard NOT NULL and has no Mandant column, while SQL Server lets
                // Standard be null.
                strSQL = "CREATE TABLE [Anzahlungsarten] ([Nr] Long NOT NULL IDENTITY(1,1) PRIMARY KEY, [Debitor] Bit NOT NULL, [Bezeichnung] VarChar(50), [Standard] Bit NOT NULL)";
            }
            else
            {
                strSQL = "CREATE TABLE [Anzahlungsarten] ([Nr] int NOT NULL IDENTITY(1,1) PRIMARY KEY, [Debitor] Bit NOT NULL, [Bezeichnung] nvarchar(50), [Standard] Bit, [Mandant] int NOT NULL)";
            }

            using (cCommand cmd = new cCommand(strSQL, conn))
            {
                cmd.ExecuteNonQuery();

            }
            if (Provider == cConnection.enProvider.Access)
            {
                // Seeds two rows on Access only, after the CREATE TABLE above has made the table.
                // i = 0 writes Debitor true and i = 1 writes Debitor false, and both rows are
                // named Standard with the Standard flag set. The SQL Server table starts empty.
                for (int i = 0; i <= 1; i++)
                {
                    using (cCommand insertCmd = new cCommand("INSERT INTO Anzahlungsarten (Debitor, Bezeichnung, Standard) VALUES (@Debitor, @Bezeichnung, @Standard)", conn))
                    {
                        insertCmd.Parameters.Add(new cParameter("@Debitor", (i == 0) ? true : false));
                        insertCmd.Parameters.Add(new cParameter("@Bezeichnung", "Standard"));
                        insertCmd.Parameters.Add(new cParameter("@Standard", true));

                        insertCmd.ExecuteNonQuery();
                    }
                }

            }
        }
        #endregion
    }
}
