namespace PribeRel.StatistikAustria
{
    using QuavoLix.Core;

    using RalvaFen;

    using static PribeRel.SMST_Win1AFiBu;

    /// <summary>
    /// Mapping of one ledger account (Kontonr) to one report code (Gliederung). The uniqueness of a
    /// mapping is not enforced here.
    /// </summary>
    public class cStatAustriaKontenzuweisung : cDatabaseObject
    {
        private const string objectGUID = "{55040D40-AB25-430C-A47B-527FD2EAD25D}";

        ///<summary>
        /// role:			Gets or sets the value of the Nr.
        /// value:		The Nr.
        /// </summary>
        ///<value>
        /// The Nr.
        /// </value>
        [IsFeld(true)]
        [IsPrimaryKey(true)]
        public int Nr { get; set; }

        /// <summary>
        /// role:			Gets or sets the value of the Kontonr.
        /// value:		The Kontonr.
        /// </summary>
        /// <value>
        /// The Kontonr.
        /// </value>
        [IsFeld(true)]
        public int Kontonr { get; set; }

        /// <summary>
        /// role:			Gets or sets the value of the Gliederung.
        /// value:		The Gliederung.
        /// </summary>
        /// <value>
        /// The Gliederung.
        /// </value>
        [IsFeld(true)]
        public string Gliederung { get; set; }


        /// <summary>
        /// role:			Gets or sets the value of the Mandant.
        /// value:		The Mandant.
        /// </summary>
        /// <value>
        /// The Mandant.
        /// </value>
        [IsFeld(true, IsFeldAttribute.enDatabaseType.SQLServer)]
        public int? Mandant { get; set; }

        public cStatAustriaKontenzuweisung(string connectionstring, cConnection.enProvider provider)
        {
            this.ConnectionString = connectionstring;
            this.Provider = provider;

            this.Tabellenname = "StatAustriaKontenzuweisung";
            this.ObjectGUID = objectGUID;
        }

        public enum enValidation
        {
            OK,
        }

        /// <inheritdoc/>
        public override object ValidateObject()
        {
            return enValidation.OK;
        }

        public override bool UpdateDatabaseObject(cConnection conn, System.Data.Common.DbTransaction trans, int version)
        {
            // No schema upgrades exist yet for this table.
            return true;
        }

        public override void DatenbanktabelleErstellen(cConnection conn)
        {
            string strSQL = string.Empty;

            if (Provider == cConnection.enProvider.Access)
            {
                // Gliederung is limited to 30 characters and must match the code names in the XML
                // structure.
                strSQL = "CREATE TABLE [" + Tabellenname + "] ([Nr] Long PRIMARY KEY, [KontoNr] LONG NOT NULL, [Gliederung] VarChar(30) NOT NULL)";
            }
            else
            {
                strSQL = "CREATE TABLE [" + Tabellenname + "] ([Nr] int PRIMARY KEY, [KontoNr] int NOT NULL, [Gliederung] nvarchar(30) NOT NULL, [Mandant] int NOT NULL)";
            }

            using (cCommand command = new cCommand(strSQL, conn))
            {
                command.ExecuteNonQuery();
            }
        }
    }
}
