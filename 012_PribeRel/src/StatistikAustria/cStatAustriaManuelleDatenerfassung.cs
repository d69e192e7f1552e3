/*
 * Stores manually entered values, one per Gliederung key, in the StatAustriaManuelleDatenerfassung
 * table through the cDatabaseObject base, for both Access and SQL Server.
 * DatenbanktabelleErstellen builds the table with provider-specific column types, and only the SQL
 * Server table has the Mandant and Wirtschaftsjahr columns. SaveToDB works as an upsert: it first
 * runs an UPDATE on the matching row and runs an INSERT only when that UPDATE changed no row.
 * ValidateObject always reports OK, and UpdateDatabaseObject changes no schema for any version.
 */
namespace PribeRel.StatistikAustria
{
    using System;

    using QuavoLix.Core;

    using RalvaFen;

    public class cStatAustriaManuelleDatenerfassung : cDatabaseObject
    {
        /// <summary>
        /// Handed to the base class as ObjectGUID in the constructor.
        /// </summary>
        private const string objectGUID = "{E0F96C12-F379-4D40-B766-E42FE9EC8809}";

        ///<summary>
        /// role:			Gets or sets the value of the Nr.
        /// value:		The Nr.
        /// </summary>
        ///<value>
        /// The Nr.
        /// </value>
        [IsFeld(true)]
        [IsPrimaryKey(true)]
        [IsAutoWertFeld(true)]
        public int Nr { get; set; }

        /// <summary>
        /// role:			Gets or sets the value of the Wert.
        /// value:		The Wert.
        /// </summary>
        /// <value>
        /// The Wert.
        /// </value>
        [IsFeld(true)]
        public double Wert { get; set; }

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
        /// The stored connection string and provider are what SaveToDB uses to open its own
        /// connection when the caller passes none.
        /// </summary>
        public cStatAustriaManuelleDatenerfassung(string connectionstring, cConnection.enProvider provider)
        {
            this.ConnectionString = connectionstring;
            this.Provider = provider;

            this.Tabellenname = "StatAustriaManuelleDatenerfassung";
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
            return true;
        }

        /// <summary>
        /// Nr is an identity column, which is why SaveToDB's INSERT leaves it out; the Access table
        /// has no Mandant or Wirtschaftsjahr, matching the SQLServer-only field attributes on those
        /// properties.
        /// </summary>
        public override void DatenbanktabelleErstellen(cConnection conn)
        {
            string strSQL = string.Empty;

            if (Provider == cConnection.enProvider.Access)
            {
                strSQL = "CREATE TABLE [" + Tabellenname + "] ([Nr] Long NOT NULL IDENTITY(1,1) PRIMARY KEY, [Wert] Double, [Gliederung] VarChar(30) NOT NULL)";
            }
            else
            {
                strSQL = "CREATE TABLE [" + Tabellenname + "] ([Nr] int NOT NULL IDENTITY(1,1) PRIMARY KEY, [Wert] Float, [Gliederung] nvarchar(30) NOT NULL, [Mandant] int NOT NULL, [Wirtschaftsjahr] int NOT NULL)";
            }

            using (cCommand command = new cCommand(strSQL, conn))
            {
                command.ExecuteNonQuery();
            }
        }

        /// <inheritdoc/>
        public override bool SaveToDB(cConnection conn, System.Data.Common.DbTransaction transaction = null, object gridview = null)
        {
            // Marks a connection opened here, so that only such a connection is disposed at the
            // end; a connection passed in by the caller stays open.
            bool myown = false;
            if (conn == null)
            {
                conn = new cConnection(Provider, ConnectionString);
                conn.Open();
                myown = true;
            }

            // Kennziffer schon vorhanden? → UPDATE oder INSERT

            string sql = string.Empty;

            // On Access the row is found by Gliederung alone, so the table keeps at most one value
            // per Gliederung there.
            if (Provider == cConnection.enProvider.Access)
            {
                sql = $"UPDATE {Tabellenname} SET Wert=@Wert WHERE Gliederung=@Gliederung";
            }
            else
            {
                // On SQL Server the row key is Gliederung plus Mandant plus Wirtschaftsjahr, so
                // the same Gliederung can hold separate values per client and fiscal year.
                sql = $"UPDATE {Tabellenname} SET Wert=@Wert WHERE Gliederung=@Gliederung AND Mandant=@Mandant AND Wirtschaftsjahr=@Wirtschaftsjahr";
            }

            int rowsaffected = 0;
            using (cCommand comm = new cCommand(sql, conn))
            {
                comm.Parameters.Add(new cParameter("@Wert", Wert));
                comm.Parameters.Add(new cParameter("@Gliederung", Gliederung));
                // On SQL Server both Mandant and Wirtschaftsjahr must be set: reading Value of a
                // null int? throws InvalidOperationException.
                if (Provider == cConnection.enProvider.SQLServer)
                {
                    comm.Parameters.Add(new cParameter("@Mandant", Mandant.Value));
                    comm.Parameters.Add(new cParameter("@Wirtschaftsjahr", Wirtschaftsjahr.Value));
                }
                // The number of updated rows decides the next step.
                rowsaffected = comm.ExecuteNonQuery();
            }

            // Example: the first save of a Gliederung for a given Mandant and Wirtschaftsjahr
            // updates 0 rows and so inserts one; a later save with a new Wert updates 1 row and
            // skips the insert.
            if (rowsaffected == 0)
            {
                // Insert

                sql = string.Empty;
                if (Provider == cConnection.enProvider.Access)
                {
                    sql = $"INSERT INTO {Tabellenname} (Wert, Gliederung) VALUES (@Wert, @Gliederung)";
                }
                else
                {
                    // Nr is left out because the database assigns it.
                    sql = $"INSERT INTO {Tabellenname} (Wert, Gliederung, Mandant, Wirtschaftsjahr) VALUES (@Wert, @Gliederung, @Mandant, @Wirtschaftsjahr)";
                }

                using (cCommand comm = new cCommand(sql, conn))
                {
                    comm.Parameters.Add(new cParameter("@Wert", Wert));
                    comm.Parameters.Add(new cParameter("@Gliederung", Gliederung));
                    if (Provider == cConnection.enProvider.SQLServer)
                    {
                        comm.Parameters.Add(new cParameter("@Mandant", Mandant.Value));
                        comm.Parameters.Add(new cParameter("@Wirtschaftsjahr", Wirtschaftsjahr.Value));
                    }
                    comm.ExecuteNonQuery();
                }
            }

            if (myown)
            {
                conn.Dispose();
            }

            // Returns true on every path that finishes; database errors are not caught here.
            return true;
        }
    }
}
