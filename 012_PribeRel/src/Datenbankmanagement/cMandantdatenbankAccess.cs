/*
 * Creates and migrates one client database through the shared connection, command and helper
 * types. NeueMandantdatenbankErstellen builds a fresh database: for Access it first writes a
 * template file, then it creates tables through the data-object classes and raw DDL, adds
 * relationships, imports the default tax offices, sets the Access password and stores version 64.
 * UpdateMandantendatenbank reads that stored number and runs, in ascending order, each migration
 * step whose target number is higher, all on one open connection. Each step writes its new number
 * into Version_FiBu when it finishes, so a later run resumes after the last completed step. Both
 * methods rely on Version_FiBu holding a single row.
 */
using QuavoLix;
using RalvaFen;
using PribeRel.Datenbankmanagement;
using PribeRel.Properties;
using System;
using System.Data;
using System.Data.Common;
using System.IO;

namespace PribeRel.Datenbankmanagement
{
    /// <summary>
    /// Keeps no connection between calls; every public method opens and disposes its own
    /// connections, so one instance can be reused for several databases.
    /// </summary>
    public class cMandantdatenbankAccess
    {

        /// <summary>
        /// Directory searched for Finanzaemter.txt during creation; it has to be set before
        /// NeueMandantdatenbankErstellen runs, because the tax-office import combines it into a
        /// path.
        /// </summary>
        public string Programmverzeichnis { get; set; }
        /// <summary>
        /// Version number stored in every newly created database; being below 99, it makes the
        /// first UpdateMandantendatenbank call run the VB6 step and then every later step.
        /// </summary>
        private const int letzteMandantdatenbankVersionsnummerVB6FiBu = 64;

        /// <summary>
        /// For Access, datenbank is a file path; for other providers it is used unchanged as the
        /// connection string. The order matters: tables first, then relationships that reference
        /// them, then data, then the password, then the version row.
        /// </summary>
        public void NeueMandantdatenbankErstellen(RalvaFen.cConnection.enProvider provider, string datenbank)
        {
            if (provider == cConnection.enProvider.Access)
            {
                // File.WriteAllBytes overwrites any existing file at that path, so an existing
                // database of the same name is replaced by the template bytes.
                File.WriteAllBytes(datenbank, Resources.Programmdatenbank);
            }

            string connString = "";
            if (provider == cConnection.enProvider.Access)
            {
                // Only the Access path needs a connection string built from the file path; the
                // helper's result is reused for every later connection in this method.
                connString = cHelper.BuildMandantConnectionString(datenbank);
            }
            else
            {
                connString = datenbank;
            }

            // This first connection is disposed before the password step, because that step opens
            // the file in exclusive mode and would fail while this connection still holds it.
            using (cConnection conn = new cConnection(provider, connString))
            {
                // Erstellung der DB-Tabellen
                conn.Open();

                // Tables owned by the data-object classes are created first, because the
                // relationships added below refer to them.
                mandantdatenbankTabellenAusDatenbankobjektenErstellen(connString, conn);

                // Creates the remaining tables, including the empty Version_FiBu that receives the
                // version row at the end of this method.
                mandantdatenbankTabellenErstellen(conn);

                // Has to run after both table-creation steps; a relationship can only be added
                // once its tables and columns exist.
                mandantdatenbankBeziehungenErstellen(conn);

                // Runs while conn is still open but receives only the connection string, so the
                // import works through its own connection rather than through conn.
                standardfinanzaemterHinterlegen(connString, provider);
            }

            // Only acts for Access; for other providers this call does nothing and the method goes
            // straight on to the version row.
            mandantendatenbankPasswortSetzen(connString, provider);

            // A new connection is opened because the first one was disposed before the exclusive
            // password step.
            using (cConnection conn = new cConnection(provider, connString))
            {
                //Datenbankversion
                conn.Open();

                // An INSERT rather than the UPDATE used by mandantendatenbankVersionSetzen,
                // because Version_FiBu was just created empty; this creates the single row that
                // all later updates change.
                using (cCommand comm = new cCommand("INSERT INTO Version_FiBu (Nr) VALUES (@Nr)", conn))
                {
                    comm.Parameters.Add(new cParameter("@Nr", letzteMandantdatenbankVersionsnummerVB6FiBu));

                    comm.ExecuteNonQuery();
                }
            }
        }

        /// <summary>
        /// Each step below runs only if the stored number is lower than its target. For example, a
        /// stored 64 goes through the VB6 update and then steps 100 to 106, while a stored 103 runs
        /// only 104, 105 and 106. Any failure is rethrown wrapped in a new Exception, and the steps
        /// after it are not attempted.
        /// </summary>
        public void UpdateMandantendatenbank(string connectionstring, RalvaFen.cConnection.enProvider provider)
        {

            // Local copy of the stored number; every completed step raises it so the following if
            // statements skip what is already done.
            int Version = 0;

            //Version der Mandantendatenbank holen
            using (cConnection conn = new cConnection(provider, connectionstring))
            {
                conn.Open();

                using (cCommand comm = new cCommand("SELECT Nr FROM Version_FiBu", conn))
                {
                    // ExecuteScalar returns the first column of the first row, so with a single
                    // row this is the stored number.
                    Version = cHelper.VarToInt(comm.ExecuteScalar());
                }

                // Version is not raised after the VB6 update, so a database below 99 also goes
                // through the step to 100 right after it.
                if (Version < 99)
                {
                    // VB6Access Update
                    cDatenbankUpdateVB6Access update = new cDatenbankUpdateVB6Access();
                    // Gets the open connection and no transaction, so any transaction handling for
                    // this part is left to the called class.
                    update.UpdateMandantendatenbank(conn, provider);
                }

                //Update von 99 auf 100
                if (Version < 100)
                {
                    // The data-object change and the new number are written in one transaction, so
                    // a failure in either leaves the database at its previous number.
                    using (DbTransaction trans = conn.BeginTransaction())
                    {
                        try
                        {
                            cMandant mandant = new cMandant(connectionstring, provider);
                            // The number passed names the target version, so the data object can
                            // apply the changes it has for that step.
                            mandant.UpdateDatabaseObject(conn, trans, 100);

                            mandantendatenbankVersionSetzen(100, conn, trans);

                            trans.Commit();
                            // Raised only after Commit succeeds, so the next step is skipped if
                            // this one fails.
                            Version = 100;
                        }
                        catch (Exception ex)
                        {
                            trans.Rollback();
                            // Rolls back, then rethrows with the same message and the original
                            // exception as InnerException; the steps below are not attempted.
                            throw new Exception(ex.Message, ex);
                        }
                    }
                }

                //Update von 100 auf 101
                if (Version < 101)
                {
                    try

                    {

                        // An empty restrictions array applies no filter, so the schema table lists
                        // every foreign key in the database.
                        string[] restrictions = { };

                        // Reads the OLE DB foreign-key schema through the underlying
                        // OleDbConnection; each row names the child table (FK_TABLE_NAME), the
                        // referenced table (PK_TABLE_NAME) and the constraint (FK_NAME).
                        DataRowCollection rows = ((System.Data.OleDb.OleDbConnection)conn.Connection).GetOleDbSchemaTable(System.Data.OleDb.OleDbSchemaGuid.Foreign_Keys, restrictions).Rows;

                        // Constraints that point at tables dropped below are removed first,
                        // because a table cannot be dropped while another table still refers to
                        // it.
                        foreach (DataRow row in rows)
                        {

                            // Equals is an ordinal, case-sensitive comparison, so a table name
                            // that differs only in letter case does not match and its constraint
                            // is kept.
                            if (cHelper.VarToString(row["FK_TABLE_NAME"]).Equals("Ausdruckseinstellungen_FiBu") && cHelper.VarToString(row["PK_TABLE_NAME"]).Equals("Ausdrucke_FiBu"))
                            {
                                // Runs without a transaction, so each successful DROP CONSTRAINT
                                // stays in effect even if a later part of this step fails; a
                                // failing drop is ignored and the loop goes on.
                                try
                                {
                                    using (cCommand comm = new cCommand("ALTER TABLE " + cHelper.VarToString(row["FK_TABLE_NAME"]) + " DROP CONSTRAINT " + cHelper.VarToString(row["FK_NAME"]), conn))
                                    {
                                        comm.ExecuteNonQuery();
                                    }
                                }
                                catch
                                { }
                            }

                            // Same pattern as above for the next child table that refers to
                            // Ausdrucke_FiBu.
                            if (cHelper.VarToString(row["FK_TABLE_NAME"]).Equals("Ausdruckseinstellungen_Positionen_FiBu") && cHelper.VarToString(row["PK_TABLE_NAME"]).Equals("Ausdrucke_FiBu"))
                            {
                                try
                                {
                                    using (cCommand comm = new cCommand("ALTER TABLE " + cHelper.VarToString(row["FK_TABLE_NAME"]) + " DROP CONSTRAINT " + cHelper.VarToString(row["FK_NAME"]), conn))
                                    {
                                        comm.ExecuteNonQuery();
                                    }
                                }
                                catch
                                { }
                            }


                            // Same pattern for the third child table that refers to
                            // Ausdrucke_FiBu.
                            if (cHelper.VarToString(row["FK_TABLE_NAME"]).Equals("Ausdruckseinstellungen_EAAuswertung_FiBu") && cHelper.VarToString(row["PK_TABLE_NAME"]).Equals("Ausdrucke_FiBu"))
                            {
                                try
                                {
                                    using (cCommand comm = new cCommand("ALTER TABLE " + cHelper.VarToString(row["FK_TABLE_NAME"]) + " DROP CONSTRAINT " + cHelper.VarToString(row["FK_NAME"]), conn))
                                    {
                                        comm.ExecuteNonQuery();
                                    }
                                }
                                catch
                                { }
                            }

                            // Same pattern for the fourth child table that refers to
                            // Ausdrucke_FiBu.
                            if (cHelper.VarToString(row["FK_TABLE_NAME"]).Equals("Ausdrucksbilder_FiBu") && cHelper.VarToString(row["PK_TABLE_NAME"]).Equals("Ausdrucke_FiBu"))
                            {
                                try
                                {
                                    using (cCommand comm = new cCommand("ALTER TABLE " + cHelper.VarToString(row["FK_TABLE_NAME"]) + " DROP CONSTRAINT " + cHelper.VarToString(row["FK_NAME"]), conn))
                                    {
                                        comm.ExecuteNonQuery();
                                    }
                                }
                                catch
                                { }
                            }

                            // This pair references sonstigeAusdrucke_FiBu rather than
                            // Ausdrucke_FiBu, freeing that table for its own DROP below.
                            if (cHelper.VarToString(row["FK_TABLE_NAME"]).Equals("sonstigeAusdruckseinstellungen_FiBu") && cHelper.VarToString(row["PK_TABLE_NAME"]).Equals("sonstigeAusdrucke_FiBu"))
                            {
                                try
                                {
                                    using (cCommand comm = new cCommand("ALTER TABLE " + cHelper.VarToString(row["FK_TABLE_NAME"]) + " DROP CONSTRAINT " + cHelper.VarToString(row["FK_NAME"]), conn))
                                    {
                                        comm.ExecuteNonQuery();
                                    }
                                }
                                catch
                                { }
                            }

                        }
                    }
                    catch (Exception ex)
                    {
                        // Only failures outside the individual drops get here, for example reading
                        // the schema table; the transaction below is then not started.
                        throw new Exception(ex.Message, ex);
                    }


                    // All table drops and the new number 101 share one transaction, so either
                    // every listed table is gone and the number is 101, or a rollback leaves both
                    // unchanged.
                    using (DbTransaction trans = conn.BeginTransaction())
                    {
                        try
                        {
                            // Each DROP is guarded by an existence check in the same transaction,
                            // so tables that are already missing are skipped and this step can be
                            // run again after a partial failure.
                            if (cHelper.TableExist("Ausdrucke_FiBu", conn, trans))
                            {
                                using (cCommand comm = new cCommand("DROP TABLE Ausdrucke_FiBu", conn, trans))
                                {
                                    comm.ExecuteNonQuery();
                                }
                            }

                            if (cHelper.TableExist("Ausdrucksbilder_FiBu", conn, trans))
                            {
                                using (cCommand comm = new cCommand("DROP TABLE Ausdrucksbilder_FiBu", conn, trans))
                                {
                                    comm.ExecuteNonQuery();
                                }
                            }

                            if (cHelper.TableExist("Ausdruckseinstellungen_EAAuswertung_FiBu", conn, trans))
                            {
                                using (cCommand comm = new cCommand("DROP TABLE Ausdruckseinstellungen_EAAuswertung_FiBu", conn, trans))
                                {
                                    comm.ExecuteNonQuery();
                                }
                            }

                            if (cHelper.TableExist("Ausdruckseinstellungen_FiBu", conn, trans))
                            {
                                using (cCommand comm = new cCommand("DROP TABLE Ausdruckseinstellungen_FiBu", conn, trans))
                                {
                                    comm.ExecuteNonQuery();
                                }
                            }


                            if (cHelper.TableExist("Ausdruckseinstellungen_Positionen_FiBu", conn, trans))
                            {
                                using (cCommand comm = new cCommand("DROP TABLE Ausdruckseinstellungen_Positionen_FiBu", conn, trans))
                                {
                                    comm.ExecuteNonQuery();
                                }
                            }


                            // The drops continue in the same check-then-drop pattern; each table
                            // is independent, so the order only matters where a constraint would
                            // still link two of them.
                            if (cHelper.TableExist("Ausdrucksvorlagen_FiBu", conn, trans))
                            {
                                using (cCommand comm = new cCommand("DROP TABLE Ausdrucksvorlagen_FiBu", conn, trans))
                                {
                                    comm.ExecuteNonQuery();
                                }
                            }

                            if (cHelper.TableExist("Einstellungen_allgemein_FiBu", conn, trans))
                            {
                                using (cCommand comm = new cCommand("DROP TABLE Einstellungen_allgemein_FiBu", conn, trans))
                                {
                                    comm.ExecuteNonQuery();
                                }
                            }


                            if (cHelper.TableExist("Einstellungen_FiBu", conn, trans))
                            {
                                using (cCommand comm = new cCommand("DROP TABLE Einstellungen_FiBu", conn, trans))
                                {
                                    comm.ExecuteNonQuery();
                                }
                            }


                            if (cHelper.TableExist("EinstellungenDetailfenster_FiBu", conn, trans))
                            {
                                using (cCommand comm = new cCommand("DROP TABLE EinstellungenDetailfenster_FiBu", conn, trans))
                                {
                                    comm.ExecuteNonQuery();
                                }
                            }


                            if (cHelper.TableExist("EinstellungenFilter_allgemein_FiBu", conn, trans))
                            {
                                using (cCommand comm = new cCommand("DROP TABLE EinstellungenFilter_allgemein_FiBu", conn, trans))
                                {
                                    comm.ExecuteNonQuery();
                                }
                            }


                            if (cHelper.TableExist("EinstellungenFilter_Ausnahmen_FiBu", conn, trans))
                            {
                                using (cCommand comm = new cCommand("DROP TABLE EinstellungenFilter_Ausnahmen_FiBu", conn, trans))
                                {
                                    comm.ExecuteNonQuery();
                                }
                            }

                            if (cHelper.TableExist("EinstellungenFilter_Felder_FiBu", conn, trans))
                            {
                                using (cCommand comm = new cCommand("DROP TABLE EinstellungenFilter_Felder_FiBu", conn, trans))
                                {
                                    comm.ExecuteNonQuery();
                                }
                            }

                            if (cHelper.TableExist("EinstellungenFilter_Mandant_FiBu", conn, trans))
                            {
                                using (cCommand comm = new cCommand("DROP TABLE EinstellungenFilter_Mandant_FiBu", conn, trans))
                                {
                                    comm.ExecuteNonQuery();
                                }
                            }


                            if (cHelper.TableExist("EinstellungenSchnellauswahl_FiBu", conn, trans))
                            {
                                using (cCommand comm = new cCommand("DROP TABLE EinstellungenSchnellauswahl_FiBu", conn, trans))
                                {
                                    comm.ExecuteNonQuery();
                                }
                            }


                            if (cHelper.TableExist("EinstellungenSortierung_Felder_FiBu", conn, trans))
                            {
                                using (cCommand comm = new cCommand("DROP TABLE EinstellungenSortierung_Felder_FiBu", conn, trans))
                                {
                                    comm.ExecuteNonQuery();
                                }
                            }

                            if (cHelper.TableExist("EinstellungenSortierung_FiBu", conn, trans))
                            {
                                using (cCommand comm = new cCommand("DROP TABLE EinstellungenSortierung_FiBu", conn, trans))
                                {
                                    comm.ExecuteNonQuery();
                                }
                            }

                            if (cHelper.TableExist("EinstellungenSortierung_Mandant_FiBu", conn, trans))
                            {
                                using (cCommand comm = new cCommand("DROP TABLE EinstellungenSortierung_Mandant_FiBu", conn, trans))
                                {
                                    comm.ExecuteNonQuery();
                                }
                            }


                            if (cHelper.TableExist("FensterEinstellungen_FiBu", conn, trans))
                            {
                                using (cCommand comm = new cCommand("DROP TABLE FensterEinstellungen_FiBu", conn, trans))
                                {
                                    comm.ExecuteNonQuery();
                                }
                            }


                            if (cHelper.TableExist("FensterPosition_FiBu", conn, trans))
                            {
                                using (cCommand comm = new cCommand("DROP TABLE FensterPosition_FiBu", conn, trans))
                                {
                                    comm.ExecuteNonQuery();
                                }
                            }


                            if (cHelper.TableExist("GridEinstellungen_FiBu", conn, trans))
                            {
                                using (cCommand comm = new cCommand("DROP TABLE GridEinstellungen_FiBu", conn, trans))
                                {
                                    comm.ExecuteNonQuery();
                                }
                            }


                            // Tables without the _FiBu suffix are removed in this step as well;
                            // every drop uses the same existence check.
                            if (cHelper.TableExist("JGrid_Settings", conn, trans))
                            {
                                using (cCommand comm = new cCommand("DROP TABLE JGrid_Settings", conn, trans))
                                {
                                    comm.ExecuteNonQuery();
                                }
                            }


                            if (cHelper.TableExist("JGrid_Spalten", conn, trans))
                            {
                                using (cCommand comm = new cCommand("DROP TABLE JGrid_Spalten", conn, trans))
                                {
                                    comm.ExecuteNonQuery();
                                }
                            }

                            if (cHelper.TableExist("Symbolleisten", conn, trans))
                            {
                                using (cCommand comm = new cCommand("DROP TABLE Symbolleisten", conn, trans))
                                {
                                    comm.ExecuteNonQuery();
                                }
                            }


                            if (cHelper.TableExist("SymbolleistenTools", conn, trans))
                            {
                                using (cCommand comm = new cCommand("DROP TABLE SymbolleistenTools", conn, trans))
                                {
                                    comm.ExecuteNonQuery();
                                }
                            }


                            if (cHelper.TableExist("SettingsFilter", conn, trans))
                            {
                                using (cCommand comm = new cCommand("DROP TABLE SettingsFilter", conn, trans))
                                {
                                    comm.ExecuteNonQuery();
                                }
                            }


                            if (cHelper.TableExist("SettingsSortierung", conn, trans))
                            {
                                using (cCommand comm = new cCommand("DROP TABLE SettingsSortierung", conn, trans))
                                {
                                    comm.ExecuteNonQuery();
                                }
                            }


                            if (cHelper.TableExist("Systembenutzer_Mandanten_Einstellungen", conn, trans))
                            {
                                using (cCommand comm = new cCommand("DROP TABLE Systembenutzer_Mandanten_Einstellungen", conn, trans))
                                {
                                    comm.ExecuteNonQuery();
                                }
                            }

                            // Dropped only after its constraint was removed in the loop above.
                            if (cHelper.TableExist("sonstigeAusdrucke_FiBu", conn, trans))
                            {
                                using (cCommand comm = new cCommand("DROP TABLE sonstigeAusdrucke_FiBu", conn, trans))
                                {
                                    comm.ExecuteNonQuery();
                                }
                            }

                            if (cHelper.TableExist("sonstigeAusdruckseinstellungen_FiBu", conn, trans))
                            {
                                using (cCommand comm = new cCommand("DROP TABLE sonstigeAusdruckseinstellungen_FiBu", conn, trans))
                                {
                                    comm.ExecuteNonQuery();
                                }
                            }

                            // Written inside the same transaction as the drops, so the number and
                            // the dropped tables are committed together.
                            mandantendatenbankVersionSetzen(101, conn, trans);

                            trans.Commit();
                            Version = 101;
                        }
                        catch (Exception ex)
                        {
                            trans.Rollback();
                            throw new Exception(ex.Message, ex);
                        }
                    }
                }

                //Update von 101 auf 102
                if (Version < 102)
                {
                    // Same pattern as the step to 100, with 102 as the target number.
                    using (DbTransaction trans = conn.BeginTransaction())
                    {

                        try
                        {
                            cMandant mandant = new cMandant(connectionstring, provider);
                            mandant.UpdateDatabaseObject(conn, trans, 102);

                            mandantendatenbankVersionSetzen(102, conn, trans);

                            trans.Commit();
                            Version = 102;
                        }
                        catch (Exception ex)
                        {
                            trans.Rollback();
                            throw new Exception(ex.Message, ex);
                        }
                    }

                }

                //Update von 102 auf 103
                if (Version < 103)
                {
                    using (DbTransaction trans = conn.BeginTransaction())
                    {

                        try
                        {
                            // This step changes the object behind cSystembenutzer_FiBu rather than
                            // cMandant, again inside one transaction with the number 103.
                            cSystembenutzer_FiBu systembenutzer = new cSystembenutzer_FiBu(connectionstring, provider);
                            systembenutzer.UpdateDatabaseObject(conn, trans, 103);

                            mandantendatenbankVersionSetzen(103, conn, trans);

                            trans.Commit();
                            Version = 103;
                        }
                        catch (Exception ex)
                        {
                            trans.Rollback();
                            throw new Exception(ex.Message, ex);
                        }
                    }

                }

                // Step to 104: the table is created on conn outside any transaction, and only the
                // number is written inside one.
                if (Version < 104)
                {
                    try
                    {
                        cFarbe_Belegkreis Farb_Belegkreis = new cFarbe_Belegkreis(connectionstring, provider);

                        // Runs before the transaction begins, so the new table stays even if
                        // writing the number fails; no rollback is done in this step's catch.
                        Farb_Belegkreis.DatenbanktabelleErstellen(conn);

                        using (DbTransaction trans = conn.BeginTransaction())
                        {
                            mandantendatenbankVersionSetzen(104, conn, trans);

                            trans.Commit();
                            // Reached only after the commit, so a failure keeps the following
                            // steps from running.
                            Version = 104;
                        }

                    }
                    catch (Exception ex)
                    {
                        throw new Exception(ex.Message, ex);
                    }
                }



                //Update von 104 auf 105
                if (Version < 105)
                {
                    // Same transactional pattern for the cFinanzamt object with 105 as the target
                    // number.
                    using (DbTransaction trans = conn.BeginTransaction())
                    {

                        try
                        {
                            cFinanzamt finanzamt = new cFinanzamt(connectionstring, provider);
                            finanzamt.UpdateDatabaseObject(conn, trans, 105);

                            mandantendatenbankVersionSetzen(105, conn, trans);

                            trans.Commit();
                            Version = 105;
                        }
                        catch (Exception ex)
                        {
                            trans.Rollback();
                            throw new Exception(ex.Message, ex);
                        }
                    }

                }

                //Update von 105 auf 106
                if (Version < 106)
                {
                    // Step to 106 follows the same split as 104: table creation without a
                    // transaction, then the number in its own transaction.
                    try
                    {
                        cAzureVerzeichnisueberwachung verzeichnisueberwachung = new cAzureVerzeichnisueberwachung(connectionstring, provider);

                        verzeichnisueberwachung.DatenbanktabelleErstellen(conn);

                        using (DbTransaction trans = conn.BeginTransaction())
                        {
                            mandantendatenbankVersionSetzen(106, conn, trans);

                            trans.Commit();
                            Version = 106;
                        }

                    }
                    catch (Exception ex)
                    {
                        // Wraps the failure the same way as the other steps; as this is the last
                        // step, nothing after it is skipped.
                        throw new Exception(ex.Message, ex);
                    }
                }

            }

        }

        /// <summary>
        /// The UPDATE has no WHERE clause, so it sets Nr in every row of Version_FiBu; with the
        /// single row from creation this is the stored number.
        /// </summary>
        private void mandantendatenbankVersionSetzen(int version, cConnection conn, DbTransaction trans)
        {
            // Runs on the caller's transaction, so the number is committed or rolled back together
            // with that step's changes.
            using (cCommand comm = new cCommand("UPDATE Version_FiBu SET Nr=@Nr", conn, trans))
            {
                comm.Parameters.Add(new cParameter("@Nr", version));

                comm.ExecuteNonQuery();
            }
        }

        /// <summary>
        /// For providers other than Access nothing happens. For Access the file path is taken from
        /// a connection object built on the given string, then a separate exclusive OleDb
        /// connection changes the password.
        /// </summary>
        private void mandantendatenbankPasswortSetzen(string connectionstring, RalvaFen.cConnection.enProvider provider)
        {
            if (provider == cConnection.enProvider.Access)
            {
                // The cConnection is only used to read DataSource, the file path, from the given
                // connection string.
                string strPfad = new cConnection(provider, connectionstring).Connection.DataSource;

                // Mode=Share Exclusive opens the file exclusively, which Jet requires for changing
                // the database password; every other connection to the file must be closed
                // beforehand.
                connectionstring = "Provider=Microsoft.Jet.OLEDB.4.0;Data Source=" + strPfad + ";Jet OLEDB:Database Password='';Mode=Share Exclusive";
                using (System.Data.OleDb.OleDbConnection conn = new System.Data.OleDb.OleDbConnection(connectionstring))
                {

                    conn.Open();
                    // ALTER DATABASE PASSWORD takes the new password first and the old one second;
                    // NULL as the old value matches a database that has no password yet.
                    using (System.Data.OleDb.OleDbCommand comm = new System.Data.OleDb.OleDbCommand("ALTER DATABASE PASSWORD DB_PASSWORD_PLACEHOLDER NULL", conn))
                    {
                        comm.ExecuteNonQuery();
                    }
                }
            }
        }

        /// <summary>
        /// Every data object is built from the connection string and the provider of the open
        /// connection, and creates its table on that connection.
        /// </summary>
        private void mandantdatenbankTabellenAusDatenbankobjektenErstellen(string connectionstring, cConnection conn)
        {
            cMandant mandant = new cMandant(connectionstring, conn.Provider);
            mandant.DatenbanktabelleErstellen(conn);

            cMandantSteuerStammdaten mandantsteuerstammdaten = new cMandantSteuerStammdaten(connectionstring, conn.Provider);
            mandantsteuerstammdaten.DatenbanktabelleErstellen(conn);

            cSystembenutzer systembenutzer = new cSystembenutzer(connectionstring, conn.Provider);
            systembenutzer.DatenbanktabelleErstellen(conn);

            cSystembenutzer_FiBu systembenutzerFiBu = new cSystembenutzer_FiBu(connectionstring, conn.Provider);
            systembenutzerFiBu.DatenbanktabelleErstellen(conn);

            cFinanzamt finanzamt = new cFinanzamt(connectionstring, conn.Provider);
            // Creates the tax-office table that standardfinanzaemterHinterlegen fills later in
            // creation.
            finanzamt.DatenbanktabelleErstellen(conn);
        }

        /// <summary>
        /// Creates the tables that no data-object class owns, all in one transaction, so a failure
        /// rolls back every CREATE TABLE in this method.
        /// </summary>
        private void mandantdatenbankTabellenErstellen(cConnection conn)
        {
            DbTransaction trans = conn.BeginTransaction();
            try
            {
                // Of the tables created here, only FOBescheide declares a primary key; the other
                // tables get an IDENTITY column without one.
                using (cCommand comm = new cCommand("CREATE TABLE [FOBescheide] ([Nr] Long NOT NULL IDENTITY(1,1) PRIMARY KEY, [BescheidNr] VarChar(255), [Bescheidtyp] VarChar(255), [Dateiname] VarChar(255), [Mandant] VarChar(50), [MandantNr] Long)", conn, trans))
                {
                    comm.ExecuteNonQuery();
                }

                using (cCommand comm = new cCommand("CREATE TABLE [FOBumi] ([Nr] Long NOT NULL IDENTITY(1,1), [Steuernummer] VarChar(100), [BumiNr] VarChar(20), [ASaldo] Double, [ESaldo] Double, [AusgesetzterBetrag] Double, [Buchungsdatum] DateTime, [Buchungstext] VarChar(255), [Buchungsbetrag] Double, [Mandant] VarChar(255), [MandantNr] Long)", conn, trans))
                {
                    comm.ExecuteNonQuery();
                }

                using (cCommand comm = new cCommand("CREATE TABLE [FODatabox] ([Nr] Long NOT NULL IDENTITY(1,1), [Art_Identifikationsbegriff] VarChar(100), [Identifikationsbegriff] VarChar(100), [Paket_Nr] VarChar(100), [Datum_Erstellung] DateTime, [Uhrzeit_Erstellung] VarChar(10), [Anzahl_Erklaerungen] Long, [Inhalt_Meldung] LongText, [Datum_Abruf] DateTime, [Mandant] VarChar(255), [Dateipfad] VarChar(255), [MandantNr] Long, [Protokolldatei] VarChar(255))", conn, trans))
                {
                    comm.ExecuteNonQuery();
                }

                using (cCommand comm = new cCommand("CREATE TABLE [Settings] ([Nr] Long NOT NULL IDENTITY(1,1), [Abschnitt] VarChar(250), [Schluessel] VarChar(250), [Wert] VarChar(250), [Benutzer] Long, [Mandant] Long, [Version] Long, [FeldTyp] Long, [Gueltigkeit] Long )", conn, trans))
                {
                    comm.ExecuteNonQuery();
                }

                // Version_FiBu is created empty; NeueMandantdatenbankErstellen inserts its single
                // row later, after the password step.
                using (cCommand comm = new cCommand("CREATE TABLE [Version_FiBu] ([Nr] Short, [Bezeichnung] VarChar(50))", conn, trans))
                {
                    comm.ExecuteNonQuery();
                }

                trans.Commit();
            }
            catch (Exception ex)
            {
                // Rollback undoes every table created in this method, then the error is rethrown
                // with the original as inner exception.
                trans.Rollback();
                throw new Exception(ex.Message, ex);
            }
        }


        /// <summary>
        /// Each call gets a relationship name, two table names, two column names and two flags; the
        /// tables must already exist, so this runs after both table-creation methods.
        /// </summary>
        private void mandantdatenbankBeziehungenErstellen(cConnection conn)
        {

            // The two flags are false for this relationship, unlike the three below.
            cHelper.BeziehungErstellen("FK_Mandanten_Finanzamt", "Mandanten", "Finanzaemter", "Finanzamt", "Nr", false, false, conn);
            cHelper.BeziehungErstellen("FK_Systembenutzer_Mandanten", "Systembenutzer_Mandanten", "Mandanten", "Mandant", "Nr", true, true, conn);
            cHelper.BeziehungErstellen("FK_Systembenutzer_FiBu", "Systembenutzer_FiBu", "Systembenutzer", "Nr", "Nr", true, true, conn);
            cHelper.BeziehungErstellen("FK_Mandant_FiBu", "Mandanten_FiBu", "Mandanten", "Nr", "Nr", true, true, conn);


        }

        /// <summary>
        /// Reads Finanzaemter.txt from Programmverzeichnis and imports it through the tax-office
        /// data object; Programmverzeichnis must therefore be set before a database is created.
        /// </summary>
        private void standardfinanzaemterHinterlegen(string connectionstring, RalvaFen.cConnection.enProvider provider)
        {
            cFinanzamt finanzamt = new cFinanzamt(connectionstring, provider);
            finanzamt.Importieren(Path.Combine(Programmverzeichnis, "Finanzaemter.txt"));
        }
    }
}
