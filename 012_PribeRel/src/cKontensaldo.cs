/*
 * Represents one row of the Kontensalden table, holding Vorjahres, Anfangs, Soll/Haben and
 * Stapelbuchung totals for an account and Wirtschaftsjahr, and computes a balance from that table.
 * The constructor sets ConnectionString, Provider and the table name. DatenbanktabelleErstellen
 * creates the table with an identity key. SaldoErmitteln reads four of the totals back on a
 * connection of its own built from ConnectionString and Provider.
 */
using QuavoLix;
using System.Data.Common;
using RalvaFen;

namespace PribeRel
{
    public class cKontensaldo : QuavoLix.Core.cDatabaseObject
    {
        private const string objectGUID = "{C97DD2FF-239D-47CB-B0CA-08DFB3F5D0A2}";

        /// <summary>
        /// Auto-numbered key, created as IDENTITY(1,1); KontoNr and Wirtschaftsjahr are the columns
        /// SaldoErmitteln filters on.
        /// </summary>
        [QuavoLix.Core.IsPrimaryKey(true)]
        [QuavoLix.Core.IsFeld(true)]
        [QuavoLix.Core.IsAutoWertFeld(true)]
        public int Nr { get; set; }
        [QuavoLix.Core.IsFeld(true)]
        public int KontoNr { get; set; }
        /// <summary>
        /// Each amount has a _2 twin column; SaldoErmitteln reads neither the _2 columns nor the
        /// Vorjahres and Stapelbuchung ones.
        /// </summary>
        [QuavoLix.Core.IsFeld(true)]
        public double Vorjahressoll { get; set; }
        [QuavoLix.Core.IsFeld(true)]
        public double Vorjahressoll_2 { get; set; }
        [QuavoLix.Core.IsFeld(true)]
        public double Vorjahreshaben { get; set; }
        [QuavoLix.Core.IsFeld(true)]
        public double Vorjahreshaben_2 { get; set; }
        [QuavoLix.Core.IsFeld(true)]
        public double Anfangssoll { get; set; }
        [QuavoLix.Core.IsFeld(true)]
        public double Anfangssoll_2 { get; set; }
        [QuavoLix.Core.IsFeld(true)]
        public double Anfangshaben { get; set; }
        [QuavoLix.Core.IsFeld(true)]
        public double Anfangshaben_2 { get; set; }
        [QuavoLix.Core.IsFeld(true)]
        public double Haben { get; set; }
        [QuavoLix.Core.IsFeld(true)]
        public double Haben_2 { get; set; }
        [QuavoLix.Core.IsFeld(true)]
        public double Stapelbuchung_Haben { get; set; }
        [QuavoLix.Core.IsFeld(true)]
        public double Stapelbuchung_Haben_2 { get; set; }
        [QuavoLix.Core.IsFeld(true)]
        public double Soll { get; set; }
        [QuavoLix.Core.IsFeld(true)]
        public double Soll_2 { get; set; }
        [QuavoLix.Core.IsFeld(true)]
        public double Stapelbuchung_Soll { get; set; }
        [QuavoLix.Core.IsFeld(true)]
        public double Stapelbuchung_Soll_2 { get; set; }
        [QuavoLix.Core.IsFeld(true)]
        public int Wirtschaftsjahr { get; set; }

        public cKontensaldo(string connectionstring, cConnection.enProvider provider)
        {
            ConnectionString = connectionstring;
            Provider = provider;
            Tabellenname = "Kontensalden";
            ObjectGUID = objectGUID;
            DisplayMember = string.Empty;
            ValueMember = string.Empty;
        }

        public enum enValidation
        {
            OK
        }

        public override void DatenbanktabelleErstellen(cConnection conn)
        {
            // Only Nr, KontoNr and Wirtschaftsjahr are NOT NULL; the float amount columns may hold
            // null, which SaldoErmitteln passes through cHelper.VarToDbl before adding.
            using (cCommand command = new cCommand("CREATE TABLE [Kontensalden] ([Nr] int NOT NULL IDENTITY(1,1) PRIMARY KEY, [KontoNr] int NOT NULL, [Vorjahressoll] float, [Vorjahressoll_2] float, [Vorjahreshaben] float, [Vorjahreshaben_2] float, [Anfangssoll] float, [Anfangssoll_2] float, [Anfangshaben] float, [Anfangshaben_2] float, [Haben] float, [Haben_2] float, [Stapelbuchung_Haben] float, [Stapelbuchung_Haben_2] float, [Soll] float, [Soll_2] float, [Stapelbuchung_Soll] float, [Stapelbuchung_Soll_2] float, [Wirtschaftsjahr] int NOT NULL)", conn))
                command.ExecuteNonQuery();
        }

        /// <summary>
        /// Returns Anfangshaben + Haben - Anfangssoll - Soll for the given account and year,
        /// rounded to 2 places by cHelper.Round; for example 100 + 50 - 30 - 20 gives 100. It reads
        /// the table, not this object's properties.
        /// </summary>
        public double SaldoErmitteln(int kontonr, int wirtschaftsjahr)
        {
            // Stays 0 when no row matches.
            double wert = 0;
            // Opens its own connection, so it takes part in no caller's transaction.
            using (cConnection conn = new cConnection(Provider, ConnectionString))
            {
                conn.Open();
                using (cCommand cmd = new cCommand("SELECT Anfangshaben, Haben, Anfangssoll, Soll FROM " + Tabellenname + " WHERE KontoNr=@KontoNr AND Wirtschaftsjahr=@Wirtschaftsjahr", conn))
                {
                    cmd.Parameters.Add(new cParameter("@KontoNr", kontonr));
                    cmd.Parameters.Add(new cParameter("@Wirtschaftsjahr", wirtschaftsjahr));
                    var tabelle = cmd.ExecuteReader();
                    // Only the first row returned is used.
                    if (tabelle.HasRows)
                    {
                        tabelle.Read();
                        wert = cHelper.Round(cHelper.VarToDbl(tabelle["Anfangshaben"]) + cHelper.VarToDbl(tabelle["Haben"]) - cHelper.VarToDbl(tabelle["Anfangssoll"]) - cHelper.VarToDbl(tabelle["Soll"]), 2);
                    }
                    tabelle.Close();
                }
            }

            return wert;
        }
    }
}
