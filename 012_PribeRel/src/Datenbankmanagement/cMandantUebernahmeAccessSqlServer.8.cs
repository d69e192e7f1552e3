/*
 * Copies one user's settings for a client from Access databases into SQL Server during a client
 * migration, and removes a partly migrated client after a failure.
 * einstellungenFuerBenutzerUebernehmen reads the Settings rows for an Access user and client, then
 * inserts them one by one under the SQL Server user and client numbers.
 * gridEinstellungenFuerBenutzerUebernehmen loads every row of a named table for one user from a
 * separate settings database, swaps the user number in memory and bulk-copies the rows into the
 * same-named SQL Server table. Both methods read all Access data into a DataTable and close that
 * connection before opening SQL Server.
 */
using QuavoLix;
using RalvaFen;
using System;
using System.Collections.Concurrent;
using System.Data;
using System.Data.SqlClient;
using System.Diagnostics.CodeAnalysis;

namespace PribeRel.Datenbankmanagement
{
    public sealed partial class cMandantUebernahmeAccessSqlServer
    {
        #region Einstellungen

        /// <summary>
        /// The client number written is this._mandantNrSQLServer, not the mandant parameter, which
        /// only filters the Access query. Text columns go through VarToString and numeric ones
        /// through VarToInt. Each row is its own INSERT, so rows already inserted stay if a later
        /// one fails.
        /// </summary>
        private void einstellungenFuerBenutzerUebernehmen(int benutzernrAccess, int benutzernrSQLServer, int mandant)
        {
            System.Data.DataTable dt = new System.Data.DataTable();


            using (cConnection c = new cConnection(cConnection.enProvider.Access, this.AccessMandantdatenbankConnectionstring))
            {
                c.Open();

                using (cCommand cmd = new cCommand("SELECT * FROM Settings WHERE Benutzer=@Benutzer AND Mandant=@Mandant", c))
                {
                    cmd.Parameters.Add(new cParameter("@Benutzer", benutzernrAccess));
                    cmd.Parameters.Add(new cParameter("@Mandant", mandant));
                    System.Data.Common.DbDataReader dr = cmd.ExecuteReader();
                    // Load consumes the whole reader, so the connection can be closed before any
                    // SQL Server work begins.
                    dt.Load(dr);
                    dr.Close();
                }
            }




            using (cConnection c = new cConnection(cConnection.enProvider.SQLServer, this.SQLServerConnectionstring))
            {
                c.Open();

                foreach (DataRow dr in dt.Rows)
                {
                    using (cCommand cmd = new cCommand("INSERT INTO Settings (Abschnitt, Schluessel, Wert, Benutzer, Mandant, Version, FeldTyp, Gueltigkeit) VALUES (@Abschnitt, @Schluessel, @Wert, @Benutzer, @Mandant, @Version, @FeldTyp, @Gueltigkeit)", c))
                    {
                        cmd.Parameters.Add(new cParameter("@Abschnitt", cHelper.VarToString(dr["Abschnitt"])));
                        cmd.Parameters.Add(new cParameter("@Schluessel", cHelper.VarToString(dr["Schluessel"])));
                        cmd.Parameters.Add(new cParameter("@Wert", cHelper.VarToString(dr["Wert"])));
                        cmd.Parameters.Add(new cParameter("@Benutzer", benutzernrSQLServer));
                        cmd.Parameters.Add(new cParameter("@Mandant", this._mandantNrSQLServer));
                        cmd.Parameters.Add(new cParameter("@Version", cHelper.VarToInt(dr["Version"])));
                        cmd.Parameters.Add(new cParameter("@FeldTyp", cHelper.VarToInt(dr["FeldTyp"])));
                        cmd.Parameters.Add(new cParameter("@Gueltigkeit", cHelper.VarToInt(dr["Gueltigkeit"])));

                        cmd.ExecuteNonQuery();
                    }
                }
            }

        }

        private void gridEinstellungenFuerBenutzerUebernehmen(string tabelle, int benutzernrAccess, int benutzernrSQLServer)
        {
            System.Data.DataTable dt = new System.Data.DataTable();


            using (cConnection c = new cConnection(cConnection.enProvider.Access, this.AccessEinstellungenConnectionstring))
            {
                c.Open();

                // The table name cannot be passed as a parameter, so it is bracket-quoted with
                // each ] doubled; a null name becomes an empty identifier.
                using (cCommand cmd = new cCommand("SELECT * FROM [" + (tabelle ?? string.Empty).Replace("]", "]]") + "] WHERE Systembenutzer=@Systembenutzer", c))
                {
                    cmd.Parameters.Add(new cParameter("@Systembenutzer", benutzernrAccess));
                    System.Data.Common.DbDataReader dr = cmd.ExecuteReader();
                    dt.Load(dr);
                    dr.Close();
                }
            }

            // With no rows for this user, no SQL Server connection is opened at all.
            if (dt.Rows.Count == 0)
            {
                return;
            }


            //Systembenutzer ändern
            foreach (System.Data.DataRow dr in dt.Rows)
            {
                // Only the in-memory copy is changed; the Access table keeps its original user
                // numbers.
                dr["Systembenutzer"] = benutzernrSQLServer;
            }


            using (cConnection c = new cConnection(cConnection.enProvider.SQLServer, this.SQLServerConnectionstring))
            {
                c.Open();

                // The cast throws InvalidCastException if the wrapped connection is not a
                // SqlConnection.
                using (var bulkCopy = new System.Data.SqlClient.SqlBulkCopy((System.Data.SqlClient.SqlConnection)c.Connection))
                {
                    bulkCopy.DestinationTableName = tabelle;

                    // Mapping
                    foreach (System.Data.DataColumn dcol in dt.Columns)
                    {
                        // Nr is left unmapped, so its Access values are not copied. The comparison
                        // is case-sensitive, so a column named "nr" would still be mapped.
                        if (!dcol.ColumnName.Equals("Nr"))
                        {
                            // Mapping is by name, so the destination table needs a column with
                            // each remaining source column name.
                            bulkCopy.ColumnMappings.Add(new System.Data.SqlClient.SqlBulkCopyColumnMapping(dcol.ColumnName, dcol.ColumnName));
                        }

                    }

                    bulkCopy.WriteToServer(dt);
                }

            }
        }

        #endregion

        private void datenuebernahmeFehlgeschlagenMandantLoeschen(IProgress<cMandantenUebernahmeProgress> progress)
        {
            // Without a client object nothing was created, so there is nothing to roll back.
            if (this.mandant == null)
            {
                return;
            }

            try
            {
                // Any exception, including one from Report on a null progress, is swallowed by the
                // empty catch and skips the deletions below.
                progress.Report(new cMandantenUebernahmeProgress("Die Datenübernahme wurde aufgrund eines Fehlers abgebrochen, bereits übernommene Daten werden zurückgesetzt", cMandantenUebernahmeProgress.enProgressStep.MandantErstellen));

                //Mandant aus DB löschen
                this.mandant.LoeschenEinstellungen(this.SQLServerConnectionstring);
                this.mandant.DeleteFromDB(null, null);
            }
            catch
            {
            }
        }

        string _dokumentenpfadGUIDAccess = string.Empty;
    }
}
