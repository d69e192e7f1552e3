namespace PribeRel.StatistikAustria
{
    using QuavoLix;
    using QuavoLix.Core;

    using RalvaFen;

    /// <summary>
    /// Contact and head-count details for the report, one record per client and year on MSSQL.
    /// </summary>
    public class cStatAustriaZusatz : cDatabaseObject
    {
        private const string objectGUID = "{BCC44C38-D410-4BA4-8336-B5D3005A5F1C}";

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
        /// role:			Gets or sets the value of the Sachbearbeiter.
        /// value:		The Sachbearbeiter.
        /// </summary>
        /// <value>
        /// The Sachbearbeiter.
        /// </value>
        [IsFeld(true)]
        public string Sachbearbeiter { get; set; }

        /// <summary>
        /// role:			Gets or sets the value of the SachbearbeiterEMail.
        /// value:		The SachbearbeiterEMail.
        /// </summary>
        /// <value>
        /// The SachbearbeiterEMail.
        /// </value>
        [IsFeld(true)]
        public string SachbearbeiterEMail { get; set; }

        /// <summary>
        /// role:			Gets or sets the value of the SachbearbeiterTelefon.
        /// value:		The SachbearbeiterTelefon.
        /// </summary>
        /// <value>
        /// The SachbearbeiterTelefon.
        /// </value>
        [IsFeld(true)]
        public string SachbearbeiterTelefon { get; set; }

        /// <summary>
        /// role:			Gets or sets the value of the RespondentenID.
        /// value:		The RespondentenID.
        /// </summary>
        /// <value>
        /// The RespondentenID.
        /// </value>
        [IsFeld(true)]
        public string RespondentenID { get; set; }

        /// <summary>
        /// role:			Gets or sets the value of the RespondentenIDUebermittler.
        /// value:		The RespondentenIDUebermittler.
        /// </summary>
        /// <value>
        /// The RespondentenIDUebermittler.
        /// </value>
        [IsFeld(true)]
        public string RespondentenIDUebermittler { get; set; }

        /// <summary>
        /// role:			Gets or sets a value indicating whether the drittmelder.
        /// value:		The drittmelder.
        /// </summary>
        /// <value>
        /// The drittmelder.
        /// </value>
        [IsFeld(true)]
        public bool Drittmelder { get; set; }

        /// <summary>
        /// role:			Gets or sets the value of the UIDMelder.
        /// value:		The UIDMelder.
        /// </summary>
        /// <value>
        /// The UIDMelder.
        /// </value>
        [IsFeld(true)]
        public string UIDMelder { get; set; }

        /// <summary>
        /// role:			Gets or sets the value of the UebermittlerName.
        /// value:		The UebermittlerName.
        /// </summary>
        /// <value>
        /// The UebermittlerName.
        /// </value>
        [IsFeld(true)]
        public string UebermittlerName { get; set; }

        /// <summary>
        /// role:			Gets or sets the value of the UebermittlerTelefon.
        /// value:		The UebermittlerTelefon.
        /// </summary>
        /// <value>
        /// The UebermittlerTelefon.
        /// </value>
        [IsFeld(true)]
        public string UebermittlerTelefon { get; set; }

        /// <summary>
        /// role:			Gets or sets the value of the UebermittlerEMail.
        /// value:		The UebermittlerEMail.
        /// </summary>
        /// <value>
        /// The UebermittlerEMail.
        /// </value>
        [IsFeld(true)]
        public string UebermittlerEMail { get; set; }

        /// <summary>
        /// role:			Gets or sets the value of the OENACE.
        /// value:		The OENACE.
        /// </summary>
        /// <value>
        /// The OENACE.
        /// </value>
        [IsFeld(true)]
        public string OENACE { get; set; }

        /// <summary>
        /// role:			Gets or sets the value of the SelbststaendigeGesamt.
        /// value:		The SelbststaendigeGesamt.
        /// </summary>
        /// <value>
        /// The SelbststaendigeGesamt.
        /// </value>
        [IsFeld(true)]
        public int SelbststaendigeGesamt { get; set; }

        /// <summary>
        /// role:			Gets or sets the value of the SelbststaendigeWeiblich.
        /// value:		The SelbststaendigeWeiblich.
        /// </summary>
        /// <value>
        /// The SelbststaendigeWeiblich.
        /// </value>
        [IsFeld(true)]
        public int SelbststaendigeWeiblich { get; set; }

        /// <summary>
        /// role:			Gets or sets the value of the Unselbststaendige.
        /// value:		The Unselbststaendige.
        /// </summary>
        /// <value>
        /// The Unselbststaendige.
        /// </value>
        [IsFeld(true)]
        public int Unselbststaendige { get; set; }

        /// <summary>
        /// role:			Gets or sets the value of the Teilzeit.
        /// value:		The Teilzeit.
        /// </summary>
        /// <value>
        /// The Teilzeit.
        /// </value>
        [IsFeld(true)]
        public int Teilzeit { get; set; }

        /// <summary>
        /// role:			Gets or sets the value of the Vollzeit.
        /// value:		The Vollzeit.
        /// </summary>
        /// <value>
        /// The Vollzeit.
        /// </value>
        [IsFeld(true)]
        public int Vollzeit { get; set; }

        /// <summary>
        /// Access stores this as Short (up to 32767); hours above that fit in MSSQL int but not in
        /// Access.
        /// </summary>
        [IsFeld(true)]
        public int GeleisteteArbeitsstunden { get; set; }

        /// <summary>
        /// role:			Gets or sets the value of the AllgemeineBemerkungen.
        /// value:		The AllgemeineBemerkungen.
        /// </summary>
        /// <value>
        /// The AllgemeineBemerkungen.
        /// </value>
        [IsFeld(true)]
        public string AllgemeineBemerkungen { get; set; }

        /// <summary>
        /// role:			Gets or sets the value of the KZZ.
        /// value:		The KZZ.
        /// </summary>
        /// <value>
        /// The KZZ.
        /// </value>
        [IsFeld(true)]
        public string KZZ { get; set; }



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
        /// role:			Gets or sets the value of the Wirtschaftsjahr.
        /// value:		The Wirtschaftsjahr.
        /// </summary>
        /// <value>
        /// The Wirtschaftsjahr.
        /// </value>
        [IsFeld(true, IsFeldAttribute.enDatabaseType.SQLServer)]
        public int? Wirtschaftsjahr { get; set; }


        /// <summary>
        /// Tabellenname must match the name used in DatenbanktabelleErstellen.
        /// </summary>
        public cStatAustriaZusatz(string connectionstring, cConnection.enProvider provider)
        {
            this.Tabellenname = "StatAustriaZusatz";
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
            return enValidation.OK;
        }

        public override bool UpdateDatabaseObject(cConnection conn, System.Data.Common.DbTransaction trans, int version)
        {
            // This runs only at the step that adds AllgemeineBemerkungen and KZZ: Access step 2042
            // or MSSQL step 43.
            if ((Provider == cConnection.enProvider.Access && version == 2042) || (Provider == cConnection.enProvider.SQLServer && version == 43))
            {
                // Neuer Eintrag in 2.0.43 / 2.0.2042;

                // StatAustriaZusatz
                // AllgemeineBemerkungen VarChar(255)
                // KZZ VarChar(9)

                if (cHelper.ColumnExist(Tabellenname, "AllgemeineBemerkungen", conn, trans) == false 
                    && cHelper.ColumnExist(Tabellenname, "KZZ", conn, trans) == false)
                {
                    string strSQL = string.Empty;
                    if (Provider == cConnection.enProvider.Access)
                    {
                        // Access accepts several columns after one ADD COLUMN, separated by
                        // commas.
                        strSQL = "ALTER TABLE " + Tabellenname + " ADD COLUMN [AllgemeineBemerkungen] VarChar(255), [KZZ] VarChar(9)";
                    }
                    else
                    {
                        strSQL = "ALTER TABLE " + Tabellenname + " ADD [AllgemeineBemerkungen] nvarchar(255), [KZZ] nvarchar(9)";
                    }
                    
                    // Runs in the caller's upgrade transaction.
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
                // Counts are Short on Access but int on MSSQL, so values above 32767 only fit on
                // MSSQL. The two new columns come only through the upgrade step.
                strSQL = "CREATE TABLE [StatAustriaZusatz] ([Nr] Long PRIMARY KEY, [Sachbearbeiter] VarChar(50), [SachbearbeiterEMail] VarChar(50), [SachbearbeiterTelefon] VarChar(30), [Drittmelder] bit, [UIDMelder] VarChar(20), [RespondentenID] VarChar(7), [RespondentenIDUebermittler] VarChar(7), [UebermittlerName] VarChar(50), [UebermittlerTelefon] VarChar(30), [UebermittlerEMail] VarChar(50), [OENACE] Varchar(10), [SelbststaendigeGesamt] Short, [SelbststaendigeWeiblich] Short, [Unselbststaendige] Short, [Teilzeit] Short, [Vollzeit] Short, [GeleisteteArbeitsstunden] Short)";
            }
            else
            {
                // RespondentenID and RespondentenIDUebermittler allow at most 7 characters, OENACE
                // 10.
                strSQL = "CREATE TABLE [StatAustriaZusatz] ([Nr] int PRIMARY KEY, [Sachbearbeiter] nvarchar(50), [SachbearbeiterEMail] nvarchar(50), [SachbearbeiterTelefon] nvarchar(30), [Drittmelder] bit, [UIDMelder] nvarchar(20), [RespondentenID] nvarchar(7), [RespondentenIDUebermittler] nvarchar(7), [UebermittlerName] nvarchar(50), [UebermittlerTelefon] nvarchar(30), [UebermittlerEMail] nvarchar(50), [OENACE] nvarchar(10), [SelbststaendigeGesamt] int, [SelbststaendigeWeiblich] int, [Unselbststaendige] int, [Teilzeit] int, [Vollzeit] int, [GeleisteteArbeitsstunden] int, [Mandant] int NOT NULL, [Wirtschaftsjahr] int NOT NULL)";
            }

            using (cCommand command = new cCommand(strSQL, conn))
            {
                command.ExecuteNonQuery();
            }
        }
    }
}
