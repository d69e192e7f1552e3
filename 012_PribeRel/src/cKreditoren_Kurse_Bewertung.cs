/*
 * Maps one row of the Kreditoren_Kurse_Bewertung table onto properties marked with IsFeld, and can
 * create that table. The constructor stores the connection string and provider, and
 * DatenbanktabelleErstellen uses that provider to pick one of two CREATE TABLE statements. The two
 * nullable properties carry a SQL Server argument on their attribute, which matches the Access
 * statement leaving out their columns.
 */
namespace PribeRel
{
    using QuavoLix.Core;
    using RalvaFen;
    using System;
    using System.Data.Common;

    public class cKreditoren_Kurse_Bewertung : cDatabaseObject
    {

        /// <summary>
        /// Copied into ObjectGUID by the constructor.
        /// </summary>
        private const String objectGUID = "{C911713F-C2D3-4F97-8C3F-2107C3641166}";

        public enum enValidation
        {
            OK
        }

        /// <summary>
        /// Both CREATE statements declare this column as IDENTITY(1,1), so the database assigns the
        /// values, starting at 1 and rising by 1.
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
        public String Konto { get; set; }

        [IsFeld(true)]
        public double AusstandBewertet { get; set; }

        /// <summary>
        /// The nullable type allows no value, but the SQL Server table declares this column NOT
        /// NULL, so a row saved there needs a value.
        /// </summary>
        [IsFeld(true, IsFeldAttribute.enDatabaseType.SQLServer)]
        public int? Mandant { get; set; }

        [IsFeld(true, IsFeldAttribute.enDatabaseType.SQLServer)]
        public int? Wirtschaftsjahr { get; set; }



        /// <param name="connectionstring"></param>
        /// <param name="provider"></param>
        public cKreditoren_Kurse_Bewertung(string connectionstring, cConnection.enProvider provider)
        {
            this.ConnectionString = connectionstring;
            // Read later by DatenbanktabelleErstellen to choose the SQL dialect.
            this.Provider = provider;
            this.Tabellenname = "Kreditoren_Kurse_Bewertung";
            this.ObjectGUID = objectGUID;
            this.DisplayMember = "";
            this.ValueMember = "";
        }


        /// <summary>
        /// Returns true for every version without running any statement.
        /// </summary>
        public override Boolean UpdateDatabaseObject(cConnection conn, DbTransaction trans, int version)
        {
            return true;
        }

        /// <param name="conn"></param>
        public override void DatenbanktabelleErstellen(cConnection conn)
        {
            String sql = string.Empty;

            // Only Access gets Long, Double and VarChar types. Every other provider takes the
            // second statement, which uses int, float and nvarchar and adds the NOT NULL Mandant
            // and Wirtschaftsjahr columns.
            if (this.Provider == cConnection.enProvider.Access)
                sql = "CREATE TABLE [Kreditoren_Kurse_Bewertung] ([NR] Long NOT NULL IDENTITY(1,1) PRIMARY KEY," +
                                              " [OPNr] Long," +
                                              " [Kurs] Double," +
                                              " [Gueltig_Von] DateTime," +
                                              " [Gueltig_Bis] DateTime, " +
                                              " [Bewertungsbetrag] Double," +
                                              " [Konto] VarChar(20)," +
                                              " [AusstandBewertet] Double)";
            else
                sql = "CREATE TABLE [Kreditoren_Kurse_Bewertung] ([NR] int NOT NULL IDENTITY(1,1) PRIMARY KEY," +
                                              " [OPNr] int," +
                                              " [Kurs] float," +
                                              " [Gueltig_Von] DateTime," +
                                              " [Gueltig_Bis] DateTime, " +
                                              " [Bewertungsbetrag] float," +
                                              " [Konto] nvarchar(20)," +
                                              " [AusstandBewertet] float," +
                                              " [Mandant] int NOT NULL," +
                                              " [Wirtschaftsjahr] int NOT NULL)";

            // Nothing here catches a failure, so an exception from the execution reaches the
            // caller. The using block disposes the command in either case.
            using (var command = new cCommand(sql, conn))
            {
                command.ExecuteNonQuery();
            }
        }


    }
}
