/*
 * Maps one row of Kostentraegersalden: the Soll, Haben and Stapelbuchung amounts plus the Vorjahr
 * figures of one KostentraegerNr in one Wirtschaftsjahr. The constructor sets the connection and
 * table name and leaves DisplayMember and ValueMember empty. DatenbanktabelleErstellen creates the
 * table with a single CREATE TABLE statement.
 */
namespace PribeRel.KoRe
{
    using System.Data.Common;

    using QuavoLix.Core;
    using RalvaFen;

    public class cKostentraegerSaldo : cDatabaseObject
    {
        #region Constructors

        /// <summary>
        /// DisplayMember and ValueMember are empty, so no column is named for display or value
        /// binding.
        /// </summary>
        public cKostentraegerSaldo(string connectionstring, cConnection.enProvider provider)
        {
            this.ConnectionString = connectionstring;
            this.Provider = provider;

            this.Tabellenname = "Kostentraegersalden";

            ObjectGUID = objectGUID;
            DisplayMember = "";
            ValueMember = "";
        }

        #endregion

        #region Public variables

        /// <summary>
        /// Auto-value key, matching the IDENTITY column in the table definition.
        /// </summary>
        [IsPrimaryKey(true), IsFeld(true), IsAutoWertFeld(true)]
        public int Nr { get; set; }

        /// <summary>
        /// Required in the table definition (NOT NULL), as is Wirtschaftsjahr. The amount columns
        /// allow NULL.
        /// </summary>
        [IsFeld(true)]
        public int KostentraegerNr { get; set; }

        [IsFeld(true)]
        public double Vorjahressoll { get; set; }

        [IsFeld(true)]
        public double Vorjahreshaben { get; set; }

        [IsFeld(true)]
        public double Haben { get; set; }

        [IsFeld(true)]
        public double Stapelbuchung_Haben { get; set; }

        [IsFeld(true)]
        public double Soll { get; set; }

        [IsFeld(true)]
        public double Stapelbuchung_Soll { get; set; }

        [IsFeld(true)]
        public int Wirtschaftsjahr { get; set; }

        #endregion

        #region Public methods

        /// <summary>
        /// Uses the same int and float column types for every provider. It runs without a
        /// transaction on the passed connection, so a failure surfaces as the command's exception.
        /// </summary>
        public override void DatenbanktabelleErstellen(cConnection conn)
        {
            string sql = "CREATE TABLE [" + this.Tabellenname + "] " +
                            "([Nr] int NOT NULL IDENTITY(1,1) PRIMARY KEY, " +
                             "[KostentraegerNr] int NOT NULL, " +
                            "[Vorjahressoll] float, " +
                            "[Vorjahreshaben] float, " +
                            "[Haben] float, " +
                            "[Stapelbuchung_Haben] float, " +
                            "[Soll] float, " +
                            "[Stapelbuchung_Soll] float, " +
                            "[Wirtschaftsjahr] int NOT NULL" +
                            ")";

            using (cCommand cmd = new cCommand(sql, conn))
            {
                cmd.ExecuteNonQuery();
            }
        }

        #endregion

        #region private & protected variables

        private const string objectGUID = "{0AEB730F-E60F-4335-B221-B6DE6907B1FD}";

        #endregion

        #region Nested types

        /// <summary>
        /// Has OK as its single value.
        /// </summary>
        public enum enValidation
        {
            OK,
        }

        #endregion
    }
}
