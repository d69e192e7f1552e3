/*
 * Sets up and upgrades the cost accounting database for a client (`cMandant`).
 * `NeueKoReDatenbankErstellen` builds the schema in a fixed order: tables from the domain objects,
 * then Access-only tables, stored procedures and relations. It then writes the starting version
 * row and hands off to `UpdateKoredatenbank`. That method reads the stored version, rejects
 * databases older than the supported minimum, and applies each numbered schema step in its own
 * transaction. Each step commits its schema change together with the new version number. A failed
 * step therefore leaves the database at the last completed version.
 */
using QuavoLix;
using RalvaFen;
using PribeRel.KoRe;
using System;
using System.Data.Common;
using System.IO;

namespace PribeRel.Datenbankmanagement
{
    public class cKoRedatenbankAccess
    {
        /// <summary>
        /// Serves both as the version written into a new database and as the lowest version
        /// `UpdateKoredatenbank` accepts. A fresh database starting at 11 therefore always runs the
        /// 101 and 102 steps.
        /// </summary>
        private const int letzteKoredatenbankVersionsnummerVB6Fibu = 11;

        /// <summary>
        /// For Access, `datenbank` is a file path and any existing file there is overwritten. For
        /// other providers, `datenbank` is used directly as the connection string.
        /// </summary>
        public void NeueKoReDatenbankErstellen(string datenbank, cMandant mandant)
        {
            // Writes the embedded template database so the file exists before a connection is
            // opened on it.
            if (mandant.Provider == cConnection.enProvider.Access)
                File.WriteAllBytes(datenbank, Properties.Resources.Programmdatenbank);

            string connectionstring = string.Empty;
            if (mandant.Provider == cConnection.enProvider.Access)
                connectionstring = cHelper.BuildConnectionStringWithoutPassword(datenbank);
            else
                connectionstring = datenbank;

            using (cConnection conn = new cConnection(mandant.Provider, connectionstring))
            {
                conn.Open();
                // Tables must exist before the relations below are created, since the foreign keys
                // refer to them.
                koreDatenbankTabellenAusDatenbankobjektenErstellen(connectionstring, conn);

                // Belegkreise, Buchungstexte and Version are only created here for Access. The
                // Version insert below relies on that table already existing.
                if (conn.Provider == cConnection.enProvider.Access)
                    koreDatenbankTabellenErstellen(conn);

                koreStoredProceduresErstellen(conn);
                koredatenbankBeziehungenErstellen(conn);

                // Inserts a single row. `UpdateKoredatenbank` reads the version with
                // `ExecuteScalar`, so it only ever looks at one value.
                using (cCommand cmd = new cCommand("INSERT INTO Version (Nr) VALUES (@Nr)", conn))
                {
                    cmd.Parameters.Add(new cParameter("@Nr", letzteKoredatenbankVersionsnummerVB6Fibu));
                    cmd.ExecuteNonQuery();
                }
            }

            // Runs after the creation connection has been disposed and opens its own connection.
            // Starting at version 11, it runs step 101 and then step 102.
            UpdateKoredatenbank(connectionstring, mandant.Provider);
        }

        /// <summary>
        /// Each domain object creates its own table on the open connection, with no shared
        /// transaction. A failure partway leaves the tables created so far in place.
        /// </summary>
        private void koreDatenbankTabellenAusDatenbankobjektenErstellen(string connectionstring, cConnection conn)
        {
            new cBABFormel(connectionstring, conn.Provider).DatenbanktabelleErstellen(conn);
            new cBABFormel_Position(connectionstring, conn.Provider).DatenbanktabelleErstellen(conn);
            new cKalkulatorischeKosten(connectionstring, conn.Provider).DatenbanktabelleErstellen(conn);
            new cKostenstellenart(connectionstring, conn.Provider).DatenbanktabelleErstellen(conn);
            new cKostenstelle(connectionstring, conn.Provider).DatenbanktabelleErstellen(conn);
            new cKostentraeger(connectionstring, conn.Provider).DatenbanktabelleErstellen(conn);
            new cKostenUmlage(connectionstring, conn.Provider).DatenbanktabelleErstellen(conn);
            new cKostenUmlagePosition(connectionstring, conn.Provider).DatenbanktabelleErstellen(conn);
            new cKostenBuchung(connectionstring, conn.Provider).DatenbanktabelleErstellen(conn);
            new cKostenBuchungPosition(connectionstring, conn.Provider).DatenbanktabelleErstellen(conn);
            new cKostenBuchungSchablone(connectionstring, conn.Provider).DatenbanktabelleErstellen(conn);
            new cKostenBuchungSchablonePosition(connectionstring, conn.Provider).DatenbanktabelleErstellen(conn);
            new cKostenaufteilungsschema(connectionstring, conn.Provider).DatenbanktabelleErstellen(conn);
        }

        private void koreDatenbankTabellenErstellen (cConnection conn)
        {
            string sql = string.Empty;
            // All three tables are created in one transaction, so either all of them exist
            // afterwards or none do.
            DbTransaction trans = conn.BeginTransaction();

            try
            {
                #region Belegkreise erstellen
                // Access DDL: `Long` with `IDENTITY(1,1)` gives an autonumber key starting at 1.
                sql = "CREATE TABLE [Belegkreise] (" +
                                   "[Nr] Long NOT NULL IDENTITY(1,1), " +
                                   "[Bezeichnung] VarChar(5))";
                using (cCommand cmd = new cCommand(sql, conn, trans))
                {
                    cmd.ExecuteNonQuery();
                }
                #endregion

                #region Buchungstexte erstellen
                sql = "CREATE TABLE [Buchungstexte] (" +
                          "[Nr] Long NOT NULL IDENTITY(1,1), " +
                          "[Bezeichnung] VarChar(255))";
                using (cCommand cmd = new cCommand(sql, conn, trans))
                {
                    cmd.ExecuteNonQuery();
                }
                #endregion

                #region Version erstellen
                // The Version table has no key and is meant to hold one row. `Nr` is a `Short`,
                // which limits version numbers to 16 bits.
                sql = "CREATE TABLE [Version] (" +
                          "[Nr] Short, " +
                          "[Bezeichnung] VarChar(50))";
                using (cCommand cmd = new cCommand(sql, conn, trans))
                {
                    cmd.ExecuteNonQuery();
                }
                #endregion

                trans.Commit();
            }
            catch(Exception ex)
            {
                trans.Rollback();
                // The original exception is wrapped as the inner exception and its message is
                // kept, after the rollback has run.
                throw new Exception(ex.Message, ex);
            }
        }

        /// <summary>
        /// Each procedure wraps the query text supplied by the matching domain class. These run
        /// without a transaction, so the first one can remain if the second fails.
        /// </summary>
        private void koreStoredProceduresErstellen(cConnection conn)
        {
            string sql = "CREATE PROCEDURE qry_bebuchte_Kostenstellen AS " + cKostenstelle.QueryBebuchteKostenstellen(cConnection.enProvider.Access);
            using (cCommand cmd = new cCommand(sql, conn))
            {
                cmd.ExecuteNonQuery();
            }

            sql = "CREATE PROCEDURE qry_bebuchte_Kostentraeger AS " + cKostentraeger.QueryBebuchteKostentraeger(cConnection.enProvider.Access);
            using (cCommand cmd = new cCommand(sql, conn))
            {
                cmd.ExecuteNonQuery();
            }
        }

        /// <summary>
        /// Each call links a positions table to its header table, joining the positions' foreign
        /// key column to the header's `Nr`.
        /// </summary>
        private void koredatenbankBeziehungenErstellen(cConnection conn)
        {
            cHelper.BeziehungErstellen("FK_Formeln_Positionen", "Formeln_Positionen", "Formeln", "FormelNr", "Nr", true, true, conn);
            cHelper.BeziehungErstellen("FK_Kosten_Buchungen_Positionen", "Kosten_Buchungen_Positionen", "Kosten_Buchungen", "KostenNr", "Nr", true, true, conn);
            cHelper.BeziehungErstellen("FK_Umlagen_Positionen", "Umlagen_Positionen", "Umlagen", "UmlageNr", "Nr", true, true, conn);
            cHelper.BeziehungErstellen("FK_Schablonen_Positionen", "Schablonen_Positionen", "Schablonen", "SchabloneNr", "Nr", true, true, conn);
        }

        /// <summary>
        /// The `UPDATE` has no `WHERE` clause, so it sets every row in Version. It runs inside the
        /// caller's transaction so the number only changes when that step's schema changes commit.
        /// </summary>
        private void koredatenbankVersionSetzen(int version, cConnection conn, DbTransaction trans)
        {
            using (cCommand cmd = new cCommand("UPDATE Version SET Nr=@Nr", conn, trans))
            {
                cmd.Parameters.Add(new cParameter("@Nr", version));
                cmd.ExecuteNonQuery();
            }
        }

        /// <summary>
        /// Every step compares against the `dbVersion` read at the start, which is not re-read
        /// after a step. This works because the thresholds rise step by step. Example: a stored 101
        /// skips step 101 and runs only step 102, ending at 102.
        /// </summary>
        public void UpdateKoredatenbank(string connectionstring, cConnection.enProvider provider)
        {
            int dbVersion = 0;

            using (cConnection conn = new cConnection(provider, connectionstring))
            {
                conn.Open();
                using (cCommand cmd = new cCommand("SELECT Nr FROM Version", conn))
                {
                    dbVersion = cHelper.VarToInt(cmd.ExecuteScalar());
                }

                #region uptodate?
                // Any value from 11 upward passes. Anything lower, including a missing row that
                // converts to a smaller number, is refused.
                if (dbVersion < letzteKoredatenbankVersionsnummerVB6Fibu)
                {
                    throw new Exception("Die angegebene Kore-Datenbank kann nicht geöffnet werden!\n\n" +
                        "Um mit dieser Programmdatenbank arbeiten zu können muss diese mit der Win1A-FiBu Version 18.00e geöffnet werden damit alle nötigen Datenbankupdates durchgeführt wurden");
                }
                #endregion

                #region Updates
                #region Version 7.00
                // Passes the old version to the domain object so it can choose which of its own
                // changes to apply.
                if (dbVersion < 101)
                {
                    using (DbTransaction trans = conn.BeginTransaction())
                    {
                        try
                        {
                            new cKostenstellenart(connectionstring, provider).UpdateDatabaseObject(conn, trans, dbVersion);
                            koredatenbankVersionSetzen(101, conn, trans);
                            trans.Commit();
                        }
                        catch (Exception ex)
                        {
                            trans.Rollback();
                            throw new Exception(ex.Message, ex);
                        }
                    }
                }
                #endregion

                #region Version 8.00
                if (dbVersion < 102)
                {
                    using (DbTransaction trans = conn.BeginTransaction())
                    {
                        try
                        {
                            // The existence checks let this step succeed whether or not the
                            // planned value tables were ever created.
                            if (cHelper.TableExist("Kostenstellen_Planwerte", conn, trans))
                            {
                                using (cCommand cmd = new cCommand("DROP TABLE Kostenstellen_Planwerte", conn, trans))
                                {
                                    cmd.ExecuteNonQuery();
                                }
                            }

                            if (cHelper.TableExist("Kostentraeger_Planwerte", conn, trans))
                            {
                                using (cCommand cmd = new cCommand("DROP TABLE Kostentraeger_Planwerte", conn, trans))
                                {
                                    cmd.ExecuteNonQuery();
                                }
                            }

                            // Written in the same transaction as the drops, so a failed drop
                            // leaves the version at its previous value.
                            koredatenbankVersionSetzen(102, conn, trans);

                            trans.Commit();
                        }
                        catch (Exception ex)
                        {
                            trans.Rollback();
                            throw new Exception(ex.Message, ex);
                        }
                    }
                }
                #endregion
                #endregion
            }
        }

    }
}
