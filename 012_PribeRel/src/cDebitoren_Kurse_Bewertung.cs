/*
 * Describes one row of the Debitoren_Kurse_Bewertung table as a database object whose
 * attribute-marked properties map to columns. The constructor records the connection, the provider
 * and the table name for the base class. DatenbanktabelleErstellen then creates the table with
 * column types chosen by provider. Only the non-Access layout includes Mandant and
 * Wirtschaftsjahr.
 */
using QuavoLix.Core;
using RalvaFen;
using System;
using System.Data.Common;

namespace PribeRel
{
    public class cDebitoren_Kurse_Bewertung : cDatabaseObject
    {
        private const string objectGUID = "{EFCE9F52-9A69-4F78-9016-B0E0019B29FC}";

        /// <summary>
        /// Both CREATE statements declare NR as IDENTITY(1,1), so the database assigns this key.
        /// </summary>
        [IsFeld(true), IsPrimaryKey(true), IsAutoWertFeld(true)]
        public int Nr { get; set; }

        [IsFeld(true)]
        public int OPNr { get; set; }

        [IsFeld(true)]
        public double Kurs { get; set; }

        [IsFeld(true)]
        public DateTime Gueltig_Von { get; set; }

        [IsFeld(true)]
        public DateTime Gueltig_Bis { get; set; }

        [IsFeld(true)]
        public double Bewertungsbetrag { get; set; }

        [IsFeld(true)]
        public string Konto { get; set; }

        [IsFeld(true)]
        public double AusstandBewertet { get; set; }

        /// <summary>
        /// The SQLServer marker matches the DDL: only the non-Access table has this column,
        /// declared NOT NULL there. The same holds for Wirtschaftsjahr.
        /// </summary>
        [IsFeld(true, IsFeldAttribute.enDatabaseType.SQLServer)]
        public int? Mandant { get; set; }

        [IsFeld(true, IsFeldAttribute.enDatabaseType.SQLServer)]
        public int? Wirtschaftsjahr { get; set; }


        /// <summary>
        /// DisplayMember and ValueMember are left empty, so no column is named as a display or
        /// value member.
        /// </summary>
        public cDebitoren_Kurse_Bewertung(string connectionstring, cConnection.enProvider provider)
        {
            this.ConnectionString = connectionstring;
            this.Provider = provider;

            this.Tabellenname = "Debitoren_Kurse_Bewertung";
            this.ObjectGUID = objectGUID;

            this.DisplayMember = "";
            this.ValueMember = "";
        }

        /// <summary>
        /// Reports success for every version without running any statement.
        /// </summary>
        public override bool UpdateDatabaseObject(cConnection conn, DbTransaction trans, int version)
        {
            return true;
        }

        public override void DatenbanktabelleErstellen(cConnection conn)
        {
            var strSQL = string.Empty;

            // Access gets Long, Double and VarChar types. Every other provider falls to the else
            // branch with int, float and nvarchar types.
            if (this.Provider == cConnection.enProvider.Access)
            {
                strSQL = "CREATE TABLE [Debitoren_Kurse_Bewertung] (" +
                    "[NR] Long NOT NULL IDENTITY(1,1) PRIMARY KEY, " +
                    "[OPNr] Long, " +
                    "[Kurs] Double, " +
                    "[Gueltig_Von] DateTime, " +
                    "[Gueltig_Bis] DateTime, " +
                    " [Bewertungsbetrag] Double, " +
                    "[Konto] VarChar(20), " +
                    "[AusstandBewertet] Double)";
            }
            else
            {
                strSQL = "CREATE TABLE [Debitoren_Kurse_Bewertung] (" +
                    "[NR] int NOT NULL IDENTITY(1,1) PRIMARY KEY, " +
                    "[OPNr] int, " +
                    "[Kurs] float, " +
                    "[Gueltig_Von] DateTime, " +
                    "[Gueltig_Bis] DateTime, " +
                    " [Bewertungsbetrag] float, " +
                    "[Konto] nvarchar(20), " +
                    "[AusstandBewertet] float, " +
                    "[Mandant] int NOT NULL, " +
                    "[Wirtschaftsjahr] int NOT NULL)";
            }

            // The command runs with the connection only and no transaction, and it is disposed
            // right after executing.
            using (var comm = new cCommand(strSQL, conn))
            {
                comm.ExecuteNonQuery();
            }
        }

        public enum enValidation
        {
            OK
        }
    }
}
