namespace PribeRel.StatistikAustria
{
    using QuavoLix;
    using System;

    using QuavoLix.Core;

    using RalvaFen;

    /// <summary>
    /// One workplace of a client for the report. On MSSQL rows are kept apart per client by
    /// Mandant; on Access the column is not written.
    /// </summary>
    public class cStatAustriaArbeitsstaette : cDatabaseObject
    {
        /// <summary>
        /// Identifies this object type to cDatabaseObject; it must not change once tables exist.
        /// </summary>
        private const string objectGUID = "{D85D0B3D-5D5D-4EE1-A063-E5C2FD7D1F98}";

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
        /// role:			Gets or sets the value of the Arbeitsstaette.
        /// value:		The Arbeitsstaette.
        /// </summary>
        /// <value>
        /// The Arbeitsstaette.
        /// </value>
        [IsFeld(true)]
        public string Arbeitsstaette { get; set; }

        /// <summary>
        /// role:			Gets or sets the value of the Adresse.
        /// value:		The Adresse.
        /// </summary>
        /// <value>
        /// The Adresse.
        /// </value>
        [IsFeld(true)]
        public string Adresse { get; set; }

        /// <summary>
        /// role:			Gets or sets the value of the PLZ.
        /// value:		The PLZ.
        /// </summary>
        /// <value>
        /// The PLZ.
        /// </value>
        [IsFeld(true)]
        public string PLZ { get; set; }

        /// <summary>
        /// role:			Gets or sets the value of the Ort.
        /// value:		The Ort.
        /// </summary>
        /// <value>
        /// The Ort.
        /// </value>
        [IsFeld(true)]
        public string Ort { get; set; }

        /// <summary>
        /// Stored as VarChar(20) / nvarchar(20); longer values will not fit.
        /// </summary>
        [IsFeld(true)]
        public string OENACE { get; set; }


        /// <summary>
        /// role:			Gets or sets the value of the Beschaeftigte.
        /// value:		The Beschaeftigte.
        /// </summary>
        /// <value>
        /// The Beschaeftigte.
        /// </value>
        [IsFeld(true)]
        public int Beschaeftigte { get; set; }

        /// <summary>
        /// role:			Gets or sets the value of the Loehne.
        /// value:		The Loehne.
        /// </summary>
        /// <value>
        /// The Loehne.
        /// </value>
        [IsFeld(true)]
        public double Loehne { get; set; }

        /// <summary>
        /// role:			Gets or sets the value of the Investitionen.
        /// value:		The Investitionen.
        /// </summary>
        /// <value>
        /// The Investitionen.
        /// </value>
        [IsFeld(true)]
        public double Investitionen { get; set; }

        /// <summary>
        /// role:			Gets or sets the value of the Umsatzerloese.
        /// value:		The Umsatzerloese.
        /// </summary>
        /// <value>
        /// The Umsatzerloese.
        /// </value>
        [IsFeld(true)]
        public double Umsatzerloese { get; set; }

        /// <summary>
        /// role:			Gets or sets the value of the KZS.
        /// value:		The KZS.
        /// </summary>
        /// <value>
        /// The KZS.
        /// </value>
        [IsFeld(true)]
        public string KZS { get; set; }

        /// <summary>
        /// role:			Gets or sets the value of the Mandant.
        /// value:		The Mandant.
        /// </summary>
        /// <value>
        /// The Mandant.
        /// </value>
        [IsFeld(true, IsFeldAttribute.enDatabaseType.SQLServer)]
        public int? Mandant { get; set; }

        /// <summary>
        /// Für UI: Soll aktualisiert werden ...
        /// </summary>
        public bool Aktualisieren { get; set; }

        /// <summary>
        /// Tabellenname must match the name in DatenbanktabelleErstellen, because
        /// UpdateDatabaseObject and the base class address the table through it.
        /// </summary>
        public cStatAustriaArbeitsstaette(string connectionstring, cConnection.enProvider provider)
        {
            this.Tabellenname = "StatAustriaArbeitsstaette";
            this.ObjectGUID = objectGUID;

            this.ConnectionString = connectionstring;
            this.Provider = provider;
        }

        public enum enValidation
        {
            OK,
        }

        /// <inheritdoc/>
        public override object ValidateObject()
        {
            // No field is checked, so every instance validates as OK.
            return enValidation.OK;
        }

        public override bool UpdateDatabaseObject(cConnection conn, System.Data.Common.DbTransaction trans, int version)
        {
            // This runs only at the one schema step that brings in KZS: Access step 2043 or MSSQL
            // step 44. Other steps leave the table as it is.
            if ((Provider == cConnection.enProvider.Access && version == 2043) || (Provider == cConnection.enProvider.SQLServer && version == 44))
            {
                // Neuer Eintrag in 2.0.44 / 2.0.2043;

                // StatAustriaArbeitsstaette
                // KZS        VarChar (9)

                if (cHelper.ColumnExist(Tabellenname, "KZS", conn, trans) == false)
                {
                    // ColumnExist guards the change, so running this step twice adds nothing and
                    // does not fail.
                    string strSQL = string.Empty;
                    if (Provider == cConnection.enProvider.Access)
                    {
                        // Access wants ADD COLUMN and VarChar. MSSQL wants plain ADD and nvarchar,
                        // in the branch below.
                        strSQL = "ALTER TABLE " + Tabellenname + " ADD COLUMN [KZS] VarChar(9)";
                    }
                    else
                    {
                        strSQL = "ALTER TABLE " + Tabellenname + " ADD [KZS] nvarchar(9)";
                    }

                    // Runs inside the caller's transaction, so a failure rolls back together with
                    // the rest of the upgrade.
                    using (cCommand command = new cCommand(strSQL, conn, trans))
                    {
                        command.ExecuteNonQuery();
                    }
                }
            }

            return true;
        }

        public override void DatenbanktabelleErstellen(cConnection conn)
        {
            string strSQL = string.Empty;

            if (Provider == cConnection.enProvider.Access)
            {
                // Access has no Mandant column, and the new-table script has no KZS on either
                // provider; KZS is added only by the upgrade step, so a newly made table stays
                // without it.
                strSQL = "CREATE TABLE [StatAustriaArbeitsstaette] ([Nr] Long PRIMARY KEY, [Arbeitsstaette] Varchar(255), [Adresse] VarChar(255), [PLZ] VarChar(4), [Ort] VarChar(255), [OENACE] VarChar(20), [Beschaeftigte] Long, [Loehne] Double, [Investitionen] Double, [Umsatzerloese] Double)";
            }
            else
            {
                // PLZ holds at most 4 characters.
                strSQL = "CREATE TABLE [StatAustriaArbeitsstaette] ([Nr] int PRIMARY KEY, [Arbeitsstaette] nvarchar(255), [Adresse] nvarchar(255), [PLZ] nvarchar(4), [Ort] nvarchar(255), [OENACE] nvarchar(20), [Beschaeftigte] int, [Loehne] float, [Investitionen] float, [Umsatzerloese] float, [Mandant] int NOT NULL)";
            }

            using (cCommand command = new cCommand(strSQL, conn))
            {
                command.ExecuteNonQuery();
            }
        }
    }
}
