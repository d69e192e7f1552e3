/*
 * Brings three Access-style databases (program, client, settings) up to the current schema
 * version. Each public method reads that database's stored version number and throws if it is
 * below a fixed minimum. It then runs a chain of numbered steps, each in its own transaction, that
 * change the schema and record the new number through a private setter. The program and client
 * methods compare every step with the number read at the start. The settings method updates its
 * local copy after each commit, so one call walks the whole chain step by step.
 */
namespace PribeRel.Datenbankmanagement
{

    using QuavoLix;

    using System;
    //BEGIN cDatenbankUpdateVB6Access
    using System.Data.Common;

    using RalvaFen;

    /// <summary>
    /// Holds no instance state: every method works only on the connection and transaction passed
    /// in, so one instance can update any number of databases in turn.
    /// </summary>
    public sealed class cDatenbankUpdateVB6Access
    {
        /// <summary>
        /// Lowest program database version that can still be upgraded; UpdateProgrammdatenbank
        /// rejects anything below it and its first step targets 1110.
        /// </summary>
        private const int programmdatenbankVersionFiBu15 = 1109;
        /// <summary>
        /// Lowest client database version that can be upgraded; it is also the base for that
        /// method's first step, which writes this value plus one (62).
        /// </summary>
        private const int mandantendatenbankVersionFiBu15 = 61;
        /// <summary>
        /// Lowest settings database version that can be upgraded; the settings chain starts at
        /// exactly this value and steps it to 53.
        /// </summary>
        private const int einstellungendatenbankVersionFiBu15 = 52;
        /// <summary>
        /// Each block below runs when the version read at the start is lower than its target, and
        /// the local variable is never changed afterwards. Every later block therefore also runs,
        /// in order. Example: read 1124, so the steps for 1125 through 1129 all run and the table
        /// ends at 1129. A database already at 1129 or higher passes the guard and changes nothing.
        /// </summary>
        public void UpdateProgrammdatenbank(cConnection conn, cMandant mandant, cConnection.enProvider provider)
        {
            int ProgrammdatenbankVersion = 0;
            // Reads the single version number from the Version table before any transaction is
            // opened; the result is cast to int and drives every step below.
            using (cCommand objCMD_Version = new cCommand("SELECT Nr FROM Version", conn))
            {
                ProgrammdatenbankVersion = (int)cHelper.VarToInt(objCMD_Version.ExecuteScalar());
            }

            #region Prüfung Programdatenbankversion

            // Below the minimum no step can bring the database up to date, so the method refuses
            // before touching anything.
            if (ProgrammdatenbankVersion < programmdatenbankVersionFiBu15)
            {
                throw new Exception("Die angegebene Programmdatenbank kann aufgrund fehlender Datenbankupdates nicht geöffnet werden!\n\n Setzen Sie sich mit Ihrem Softwarehersteller in Verbindung!");
            }

            #endregion



            #region FiBu14

            // Adds the Einmalkonto flag to Konten unless it already exists, then records 1110. The
            // check lets the step run again on a database that got the column without the version
            // number.
            if (ProgrammdatenbankVersion < 1110)
            {
                // Each step has its own transaction, so a failure rolls back only that step.
                // Earlier steps stay committed, and the next call resumes from the last version
                // written.
                using (DbTransaction trans = conn.BeginTransaction())
                {
                    try
                    {
                        if (!cHelper.ColumnExist("Konten", "Einmalkonto", conn, trans))
                        {
                            using (cCommand objAddColumn = new cCommand("ALTER TABLE Konten ADD COLUMN Einmalkonto BIT", conn, trans))
                            {
                                objAddColumn.ExecuteNonQuery();
                            }
                        }

                        // The version is written inside the same transaction as the schema change,
                        // so the number and the schema are committed together.
                        programmdatenbankVersionSetzen(1110, conn, trans);
                        trans.Commit();
                    }
                    catch (Exception ex)
                    {
                        // Rollback undoes this step's work. The rethrow keeps the original message
                        // and passes the original exception as inner, so the caller sees what
                        // failed and no later step runs.
                        trans.Rollback();
                        throw new Exception(ex.Message, ex);
                    }
                }
            }

            // Carries no schema work and only records 1111; unlike the other steps it has no
            // catch, so a failure propagates without an explicit rollback call.
            if (ProgrammdatenbankVersion < 1111)
            {
                using (DbTransaction trans = conn.BeginTransaction())
                {
                    programmdatenbankVersionSetzen(1111, conn, trans);
                    trans.Commit();
                }
            }

            // Adds a 255-character Anmerkung text column to Belegkreise, then records 1112.
            if (ProgrammdatenbankVersion < 1112)
            {
                using (DbTransaction trans = conn.BeginTransaction())
                {
                    try
                    {
                        if (!cHelper.ColumnExist("Belegkreise", "Anmerkung", conn, trans))
                        {
                            using (cCommand objAddColumn = new cCommand("ALTER TABLE Belegkreise ADD COLUMN Anmerkung TEXT(255)", conn, trans))
                            {
                                objAddColumn.ExecuteNonQuery();
                            }
                        }

                        programmdatenbankVersionSetzen(1112, conn, trans);
                        trans.Commit();
                    }
                    catch (Exception ex)
                    {
                        trans.Rollback();
                        throw new Exception(ex.Message, ex);
                    }
                }
            }

            // Changes the Referenznummer column of EDIFACT_Ueberweisung to TEXT(140); the ALTER
            // COLUMN runs only inside the branch where ColumnExist returned false.
            if (ProgrammdatenbankVersion < 1113)
            {
                using (DbTransaction trans = conn.BeginTransaction())
                {
                    try
                    {
                        if (!cHelper.ColumnExist("EDIFACT_Ueberweisung", "Referenznummer", conn, trans))
                        {
                            using (cCommand objAddColumn = new cCommand("ALTER TABLE EDIFACT_Ueberweisung ALTER COLUMN Referenznummer TEXT(140)", conn, trans))
                            {
                                objAddColumn.ExecuteNonQuery();
                            }
                        }

                        programmdatenbankVersionSetzen(1113, conn, trans);
                        trans.Commit();
                    }
                    catch (Exception ex)
                    {
                        trans.Rollback();
                        throw new Exception(ex.Message, ex);
                    }
                }
            }

            // Adds the Stapel flag to Dokumente, then records 1114.
            if (ProgrammdatenbankVersion < 1114)
            {
                using (DbTransaction trans = conn.BeginTransaction())
                {
                    try
                    {
                        if (!cHelper.ColumnExist("Dokumente", "Stapel", conn, trans))
                        {
                            using (cCommand objAddColumn = new cCommand("ALTER TABLE Dokumente ADD COLUMN Stapel BIT", conn, trans))
                            {
                                objAddColumn.ExecuteNonQuery();
                            }
                        }

                        programmdatenbankVersionSetzen(1114, conn, trans);
                        trans.Commit();
                    }
                    catch (Exception ex)
                    {
                        trans.Rollback();
                        throw new Exception(ex.Message, ex);
                    }
                }
            }

            // Adds the Belegkreis, Belegnummer and Buchungstext columns to Dokumente in one
            // statement, then records 1115.
            if (ProgrammdatenbankVersion < 1115)
            {
                using (DbTransaction trans = conn.BeginTransaction())
                {
                    try
                    {
                        // The existence check looks at Belegkreis alone, so the whole three-column
                        // ALTER is skipped when that one column is already present.
                        if (!cHelper.ColumnExist("Dokumente", "Belegkreis", conn, trans))
                        {
                            using (cCommand objAddColumn = new cCommand("ALTER TABLE Dokumente ADD COLUMN Belegkreis TEXT(5), Belegnummer TEXT(20), Buchungstext TEXT(255)", conn, trans))
                            {
                                objAddColumn.ExecuteNonQuery();
                            }
                        }

                        programmdatenbankVersionSetzen(1115, conn, trans);
                        trans.Commit();
                    }
                    catch (Exception ex)
                    {
                        trans.Rollback();
                        throw new Exception(ex.Message, ex);
                    }
                }
            }

            // Adds Aufteilung (text) and AufteilungBetrag (double) to CAMTKontierung, guarded only
            // by a check on Aufteilung, then records 1116.
            if (ProgrammdatenbankVersion < 1116)
            {
                using (DbTransaction trans = conn.BeginTransaction())
                {
                    try
                    {
                        if (!cHelper.ColumnExist("CAMTKontierung", "Aufteilung", conn, trans))
                        {
                            using (cCommand objAddColumn = new cCommand("ALTER TABLE CAMTKontierung ADD COLUMN Aufteilung TEXT(255), AufteilungBetrag DOUBLE", conn, trans))
                            {
                                objAddColumn.ExecuteNonQuery();
                            }
                        }

                        programmdatenbankVersionSetzen(1116, conn, trans);
                        trans.Commit();
                    }
                    catch (Exception ex)
                    {
                        trans.Rollback();
                        throw new Exception(ex.Message, ex);
                    }
                }
            }


            // Adds the KUVStAnlagevermoegen flag to Konten_Zusatzfelder, then records 1117.
            if (ProgrammdatenbankVersion < 1117)
            {
                using (DbTransaction trans = conn.BeginTransaction())
                {
                    try
                    {
                        if (!cHelper.ColumnExist("Konten_Zusatzfelder", "KUVStAnlagevermoegen", conn, trans))
                        {
                            using (cCommand objAddColumn = new cCommand("ALTER TABLE Konten_Zusatzfelder ADD COLUMN KUVStAnlagevermoegen BIT", conn, trans))
                            {
                                objAddColumn.ExecuteNonQuery();
                            }
                        }

                        programmdatenbankVersionSetzen(1117, conn, trans);
                        trans.Commit();
                    }
                    catch (Exception ex)
                    {
                        trans.Rollback();
                        throw new Exception(ex.Message, ex);
                    }
                }
            }

            // Adds a Titel text column to Dokumente, then records 1118.
            if (ProgrammdatenbankVersion < 1118)
            {
                using (DbTransaction trans = conn.BeginTransaction())
                {
                    try
                    {
                        if (!cHelper.ColumnExist("Dokumente", "Titel", conn, trans))
                        {
                            using (cCommand objAddColumn = new cCommand("ALTER TABLE Dokumente ADD COLUMN Titel TEXT(255)", conn, trans))
                            {
                                objAddColumn.ExecuteNonQuery();
                            }
                        }

                        programmdatenbankVersionSetzen(1118, conn, trans);
                        trans.Commit();
                    }
                    catch (Exception ex)
                    {
                        trans.Rollback();
                        throw new Exception(ex.Message, ex);
                    }
                }
            }

            // Adds Sollkonto and Habenkonto text columns to Dokumente, guarded by a check on
            // Sollkonto only, then records 1119.
            if (ProgrammdatenbankVersion < 1119)
            {
                using (DbTransaction trans = conn.BeginTransaction())
                {
                    try
                    {
                        if (!cHelper.ColumnExist("Dokumente", "Sollkonto", conn, trans))
                        {
                            using (cCommand objAddColumn = new cCommand("ALTER TABLE Dokumente ADD COLUMN Sollkonto TEXT(255), Habenkonto TEXT(255)", conn, trans))
                            {
                                objAddColumn.ExecuteNonQuery();
                            }
                        }

                        programmdatenbankVersionSetzen(1119, conn, trans);
                        trans.Commit();
                    }
                    catch (Exception ex)
                    {
                        trans.Rollback();
                        throw new Exception(ex.Message, ex);
                    }
                }
            }

            // The one step that depends on the passed client: it also changes data, not just
            // schema. All three changes and the version number 1120 commit or roll back together.
            if (ProgrammdatenbankVersion < 1120)
            {
                using (DbTransaction trans = conn.BeginTransaction())
                {
                    try
                    {
                        // For a client whose EAMandant flag is set, OPVerwaltung is switched off
                        // in every row of Einstellungen, since the UPDATE has no WHERE clause.
                        if (mandant.EAMandant)
                        {
                            using (cCommand objUpdate = new cCommand("UPDATE Einstellungen SET OPVerwaltung=@OPVerwaltung", conn, trans))
                            {
                                objUpdate.Parameters.Add(new cParameter("@OPVerwaltung", false));
                                objUpdate.ExecuteNonQuery();
                            }
                        }

                        // Adds a LONG EARSachkonto column to Debitoren_OP and then to
                        // Kreditoren_OP, each checked separately, so a database with only one of
                        // them gets just the other.
                        if (!cHelper.ColumnExist("Debitoren_OP", "EARSachkonto", conn, trans))
                        {
                            using (cCommand objAddColumn = new cCommand("ALTER TABLE Debitoren_OP ADD COLUMN EARSachkonto LONG", conn, trans))
                            {
                                objAddColumn.ExecuteNonQuery();
                            }
                        }

                        if (!cHelper.ColumnExist("Kreditoren_OP", "EARSachkonto", conn, trans))
                        {
                            using (cCommand objAddColumn = new cCommand("ALTER TABLE Kreditoren_OP ADD COLUMN EARSachkonto LONG", conn, trans))
                            {
                                objAddColumn.ExecuteNonQuery();
                            }
                        }

                        programmdatenbankVersionSetzen(1120, conn, trans);
                        trans.Commit();
                    }
                    catch (Exception ex)
                    {
                        trans.Rollback();
                        throw new Exception(ex.Message, ex);
                    }
                }
            }

            // Adds a Buchungstext column to CAMTKontierung, then records 1121.
            if (ProgrammdatenbankVersion < 1121)
            {
                using (DbTransaction trans = conn.BeginTransaction())
                {
                    try
                    {
                        if (!cHelper.ColumnExist("CAMTKontierung", "Buchungstext", conn, trans))
                        {
                            using (cCommand objAddColumn = new cCommand("ALTER TABLE CAMTKontierung ADD COLUMN Buchungstext TEXT(255)", conn, trans))
                            {
                                objAddColumn.ExecuteNonQuery();
                            }
                        }

                        programmdatenbankVersionSetzen(1121, conn, trans);
                        trans.Commit();
                    }
                    catch (Exception ex)
                    {
                        trans.Rollback();
                        throw new Exception(ex.Message, ex);
                    }
                }
            }

            // Adds MOSS_Land (2 characters) and MOSS_UID (14 characters) to Konten_Zusatzfelder,
            // guarded by a check on MOSS_Land only, then records 1122.
            if (ProgrammdatenbankVersion < 1122)
            {
                using (DbTransaction trans = conn.BeginTransaction())
                {
                    try
                    {
                        if (!cHelper.ColumnExist("Konten_Zusatzfelder", "MOSS_Land", conn, trans))
                        {
                            using (cCommand objAddColumn = new cCommand("ALTER TABLE Konten_Zusatzfelder ADD COLUMN MOSS_Land TEXT(2), MOSS_UID TEXT(14)", conn, trans))
                            {
                                objAddColumn.ExecuteNonQuery();
                            }
                        }

                        programmdatenbankVersionSetzen(1122, conn, trans);
                        trans.Commit();
                    }
                    catch (Exception ex)
                    {
                        trans.Rollback();
                        throw new Exception(ex.Message, ex);
                    }
                }
            }

            // Adds a Buchungstext column to Kontoauszug_Textzuweisung, then records 1123.
            if (ProgrammdatenbankVersion < 1123)
            {
                using (DbTransaction trans = conn.BeginTransaction())
                {
                    try
                    {
                        if (!cHelper.ColumnExist("Kontoauszug_Textzuweisung", "Buchungstext", conn, trans))
                        {
                            using (cCommand objAddColumn = new cCommand("ALTER TABLE Kontoauszug_Textzuweisung ADD COLUMN Buchungstext TEXT(255)", conn, trans))
                            {
                                objAddColumn.ExecuteNonQuery();
                            }
                        }

                        programmdatenbankVersionSetzen(1123, conn, trans);
                        trans.Commit();
                    }
                    catch (Exception ex)
                    {
                        trans.Rollback();
                        throw new Exception(ex.Message, ex);
                    }
                }
            }

            // Adds the MOSS flag to Umbuchungen_Zahllastkonto, then records 1124.
            if (ProgrammdatenbankVersion < 1124)
            {
                using (DbTransaction trans = conn.BeginTransaction())
                {
                    try
                    {
                        if (!cHelper.ColumnExist("Umbuchungen_Zahllastkonto", "MOSS", conn, trans))
                        {
                            using (cCommand objAddColumn = new cCommand("ALTER TABLE Umbuchungen_Zahllastkonto ADD COLUMN MOSS BIT", conn, trans))
                            {
                                objAddColumn.ExecuteNonQuery();
                            }
                        }

                        programmdatenbankVersionSetzen(1124, conn, trans);
                        trans.Commit();
                    }
                    catch (Exception ex)
                    {
                        trans.Rollback();
                        throw new Exception(ex.Message, ex);
                    }
                }
            }

            // Data-only step: no schema change, just a bulk update followed by recording 1125.
            if (ProgrammdatenbankVersion < 1125)
            {
                using (DbTransaction trans = conn.BeginTransaction())
                {
                    try
                    {
                        // Copies Bezeichnung into Firmenname for rows whose Sachkontoart equals
                        // the parameter value 12 and whose KrediSachkonto flag is true. Other rows
                        // keep their Firmenname.
                        using (cCommand objUpdate = new cCommand("UPDATE Konten SET Firmenname=Bezeichnung WHERE Sachkontoart=@Kreditorenkonto AND KrediSachkonto=@KrediSachkonto", conn, trans))
                        {
                            objUpdate.Parameters.Add(new cParameter("@Kreditorenkonto", 12));
                            objUpdate.Parameters.Add(new cParameter("@KrediSachkonto", true));
                            objUpdate.ExecuteNonQuery();
                        }

                        programmdatenbankVersionSetzen(1125, conn, trans);
                        trans.Commit();
                    }
                    catch (Exception ex)
                    {
                        trans.Rollback();
                        throw new Exception(ex.Message, ex);
                    }
                }
            }

            // Removes TempID from Buchungen and then from Stapel_Buchungen, with no existence
            // check. If either DROP fails, the catch rolls back both and the version stays below
            // 1126.
            if (ProgrammdatenbankVersion < 1126)
            {
                using (DbTransaction trans = conn.BeginTransaction())
                {
                    try
                    {
                        using (cCommand objCMD = new cCommand("ALTER TABLE Buchungen DROP COLUMN TempID", conn, trans))
                        {
                            objCMD.ExecuteNonQuery();
                        }

                        using (cCommand objCMD = new cCommand("ALTER TABLE Stapel_Buchungen DROP COLUMN TempID", conn, trans))
                        {
                            objCMD.ExecuteNonQuery();
                        }

                        programmdatenbankVersionSetzen(1126, conn, trans);
                        trans.Commit();
                    }
                    catch (Exception ex)
                    {
                        trans.Rollback();
                        throw new Exception(ex.Message, ex);
                    }
                }
            }


            // Adds a MEMO column Erlaeuterung to Konten_Zusatz, then records 1127.
            if (ProgrammdatenbankVersion < 1127)
            {
                using (DbTransaction trans = conn.BeginTransaction())
                {
                    try
                    {
                        if (!cHelper.ColumnExist("Konten_Zusatz", "Erlaeuterung", conn, trans))
                        {
                            using (cCommand objAddColumn = new cCommand("ALTER TABLE Konten_Zusatz ADD COLUMN Erlaeuterung MEMO", conn, trans))
                            {
                                objAddColumn.ExecuteNonQuery();
                            }
                        }

                        programmdatenbankVersionSetzen(1127, conn, trans);
                        trans.Commit();
                    }
                    catch (Exception ex)
                    {
                        trans.Rollback();
                        throw new Exception(ex.Message, ex);
                    }
                }
            }


            // Creates the Konsilager table only if it is missing, then records 1128 in either
            // case.
            if (ProgrammdatenbankVersion < 1128)
            {
                using (DbTransaction trans = conn.BeginTransaction())
                {
                    try
                    {
                        if (!cHelper.TableExist("Konsilager", conn, trans))
                        {
                            // GUIDID is stored as text and becomes the key in the next statement;
                            // the remaining columns hold UIDs, a base amount, a document date, a
                            // LONG and a remark.
                            using (cCommand objCMD = new cCommand("CREATE TABLE Konsilager (GUIDID TEXT(255), UIDEmpfaenger TEXT(14), UIDLager TEXT(14), Bemessungsgrundlage DOUBLE, Belegdatum DATETIME, Klag LONG, UIDKlag TEXT(14), Anmerkungen TEXT(255))", conn, trans))
                            {
                                objCMD.ExecuteNonQuery();
                            }

                            // In Access SQL, WITH PRIMARY makes this unique index on GUIDID the
                            // table's primary key; it runs only together with the CREATE TABLE
                            // above.
                            using (cCommand objCMD = new cCommand("CREATE UNIQUE INDEX PrimaryKey ON Konsilager(GUIDID) WITH PRIMARY", conn, trans))
                            {
                                objCMD.ExecuteNonQuery();
                            }
                        }

                        programmdatenbankVersionSetzen(1128, conn, trans);
                        trans.Commit();
                    }
                    catch (Exception ex)
                    {
                        trans.Rollback();
                        throw new Exception(ex.Message, ex);
                    }
                }
            }

            // Like the 1111 step, it only records 1129, with no try/catch; 1129 is the highest
            // program version this method writes.
            if (ProgrammdatenbankVersion < 1129)
            {
                using (DbTransaction trans = conn.BeginTransaction())
                {
                    programmdatenbankVersionSetzen(1129, conn, trans);
                    trans.Commit();
                }
            }

            #endregion

        }



        /// <summary>
        /// Upgrades the client database, whose number lives in Version_FiBu. The checks use "less
        /// than or equal", so the number read is at least 61 and each block fires when that number
        /// is at most one below its target. Example: read 61, so all three steps run and the table
        /// ends at 64. Read 63, so only the last step runs. Read 64 or more, so nothing changes.
        /// </summary>
        public void UpdateMandantendatenbank(cConnection conn, cConnection.enProvider provider)
        {
            int MandantendatenbankVersion = 0;
            // Reads the client database version before any transaction starts; it is never updated
            // during the method.
            using (cCommand objCommand = new cCommand("SELECT Nr FROM Version_FiBu", conn))
            {
                MandantendatenbankVersion = (int)cHelper.VarToInt(objCommand.ExecuteScalar());
            }

            #region Prüfung Mandantendatenbankversion

            // Below 61 the method throws and leaves the database untouched.
            if (MandantendatenbankVersion < mandantendatenbankVersionFiBu15)
            {
                throw new Exception("Die angegebene Mandantendatenbank kann aufgrund fehlender Datenbankupdates nicht geöffnet werden!\n\n Setzen Sie sich mit Ihrem Softwarehersteller in Verbindung!");
            }

            #endregion

            #region FiBu14Add05

            // After the guard, only a database at exactly 61 gets here; it receives the address
            // and partner columns in SteuerStammdaten and moves to 62.
            if (MandantendatenbankVersion <= mandantendatenbankVersionFiBu15)
            {
                using (DbTransaction trans = conn.BeginTransaction())
                {
                    try
                    {
                        // Adds fourteen columns in one statement with no existence check. If any
                        // of them already exists, the statement fails, the transaction is rolled
                        // back and the version stays at 61.
                        using (cCommand objAddColumn = new cCommand("ALTER TABLE SteuerStammdaten ADD COLUMN WohnanschriftE1Verwenden BIT, StrasseWohnanschriftE1 TEXT(255), HausnummerWohnanschriftE1 TEXT(5), StiegeWohnanschriftE1 TEXT(5), TuernummerWohnanschriftE1 TEXT(5), LandWohnanschriftE1 TEXT(5), OrtWohnanschriftE1 TEXT(255), PLZWohnanschriftE1 TEXT(5), TelefonnummerWohnanschriftE1 TEXT(20), PartnerFamiliennameE1 TEXT(255), PartnerVornameE1 TEXT(255), PartnerAkadTitelE1 TEXT(30), PartnerGeburtsdatumE1 DATETIME, PartnerSozialversicherungsnummerE1 TEXT(4)", conn, trans))
                        {
                            objAddColumn.ExecuteNonQuery();
                        }

                        // Writes 62, one above the minimum, so that the next block (at most 62)
                        // continues from here on a fresh run.
                        mandantendatenbankVersionSetzen(mandantendatenbankVersionFiBu15 + 1, conn, trans);
                        trans.Commit();
                    }
                    catch (Exception ex)
                    {
                        trans.Rollback();
                        throw new Exception(ex.Message, ex);
                    }
                }
            }

            // Creates FOWebserviceDaten (autonumber Nr as primary key, plus client number and
            // three 50-character text fields) if it is missing, then records 63.
            if (MandantendatenbankVersion <= 62)
            {
                using (DbTransaction trans = conn.BeginTransaction())
                {
                    try
                    {
                        // TableExist makes the step repeatable: an existing table is left as it is
                        // and only the version is advanced.
                        if (!cHelper.TableExist("FOWebserviceDaten", conn, trans))
                        {
                            using (cCommand objCMD = new cCommand("CREATE TABLE FOWebserviceDaten (Nr COUNTER, MandantNr LONG, TeilnehmerID TEXT(50), BenutzerIdentifikation TEXT(50), Pin TEXT(50))", conn, trans))
                            {
                                objCMD.ExecuteNonQuery();
                            }

                            using (cCommand objCMD = new cCommand("CREATE UNIQUE INDEX PrimaryKey ON FOWebserviceDaten(Nr) WITH PRIMARY", conn, trans))
                            {
                                objCMD.ExecuteNonQuery();
                            }
                        }

                        mandantendatenbankVersionSetzen(63, conn, trans);
                        trans.Commit();
                    }
                    catch (Exception ex)
                    {
                        trans.Rollback();
                        throw new Exception(ex.Message, ex);
                    }
                }
            }

            // Creates FOBescheide with an autonumber primary key if it is missing, then records
            // 64, the highest client version this method writes.
            if (MandantendatenbankVersion <= 63)
            {
                using (DbTransaction trans = conn.BeginTransaction())
                {
                    try
                    {
                        if (!cHelper.TableExist("FOBescheide", conn, trans))
                        {
                            using (cCommand objCMD = new cCommand("CREATE TABLE FOBescheide (Nr COUNTER, BescheidNr TEXT(255), Bescheidtyp TEXT(255), Dateiname TEXT(255), Mandant TEXT(50), MandantNr LONG)", conn, trans))
                            {
                                objCMD.ExecuteNonQuery();
                            }

                            using (cCommand objCMD = new cCommand("CREATE UNIQUE INDEX PrimaryKey ON FOBescheide(Nr) WITH PRIMARY", conn, trans))
                            {
                                objCMD.ExecuteNonQuery();
                            }
                        }

                        mandantendatenbankVersionSetzen(64, conn, trans);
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

        }



        /// <summary>
        /// Upgrades the settings database, whose number lives in VersionTable. Each block requires
        /// an exact match and, after committing, sets the local variable to the new number. That
        /// makes the next block fire in the same call. Example: read 55, so the steps for 56
        /// through 61 run in sequence. A value above 60 matches no block and nothing changes.
        /// </summary>
        public void UpdateEinstellungendatenbank(cConnection conn, cConnection.enProvider provider)
        {
            int EinstellungendatenbankVersion = 0;
            // Reads the settings database version; unlike the other two methods, this local value
            // is advanced after each successful step.
            using (cCommand objCMD_Version = new cCommand("SELECT Version FROM VersionTable", conn))
            {
                EinstellungendatenbankVersion = (int)cHelper.VarToInt(objCMD_Version.ExecuteScalar());
            }

            #region Prüfung Einstellungendatenbankversion

            // Below 52 the method throws before changing anything.
            if (EinstellungendatenbankVersion < einstellungendatenbankVersionFiBu15)
            {
                throw new Exception("Die angegebene Einstellungendatenbank kann aufgrund fehlender Datenbankupdates nicht geöffnet werden!\n\n Setzen Sie sich mit Ihrem Softwarehersteller in Verbindung!");
            }

            #endregion

            #region FiBu14

            // Starting step for a database at exactly 52: creates EinstellungenVerprobung with an
            // autonumber primary key if it is missing, then moves to 53.
            if (EinstellungendatenbankVersion == einstellungendatenbankVersionFiBu15)
            {
                using (DbTransaction trans = conn.BeginTransaction())
                {
                    try
                    {
                        if (!cHelper.TableExist("EinstellungenVerprobung", conn, trans))
                        {
                            using (cCommand objCMD = new cCommand("CREATE TABLE EinstellungenVerprobung (Nr COUNTER, Stapelbuchungen BIT, Nullwerte BIT, Summenzeilen BIT, BezeichnungGKZ BIT, Systembenutzer LONG, Drucktyp LONG, AuswertungenID LONG)", conn, trans))
                            {
                                objCMD.ExecuteNonQuery();
                            }

                            using (cCommand objCMD = new cCommand("CREATE UNIQUE INDEX PrimaryKey ON EinstellungenVerprobung (Nr) WITH PRIMARY", conn, trans))
                            {
                                objCMD.ExecuteNonQuery();
                            }
                        }

                        einstellungendatenbankVersionSetzen(53, conn, trans);
                        trans.Commit();
                        // The local number is updated only after Commit succeeds, so a failed step
                        // stops the chain through the rethrow and never advances it.
                        EinstellungendatenbankVersion = 53;
                    }
                    catch (Exception ex)
                    {
                        trans.Rollback();
                        throw new Exception(ex.Message, ex);
                    }
                }
            }

            // Adds three hierarchy flags and a LONG display setting to EinstellungenBilanzKERGuV
            // with no existence check, then moves to 54.
            if (EinstellungendatenbankVersion == 53)
            {
                using (DbTransaction trans = conn.BeginTransaction())
                {
                    try
                    {
                        using (cCommand objCMD = new cCommand("ALTER TABLE EinstellungenBilanzKERGuV ADD COLUMN KostenhierarchieKostenstellen BIT, KostenhierarchieKostentraeger BIT, KostenhierarchieKonten BIT, DarstellungKostenstellen LONG", conn, trans))
                        {
                            objCMD.ExecuteNonQuery();
                        }

                        einstellungendatenbankVersionSetzen(54, conn, trans);
                        trans.Commit();
                        EinstellungendatenbankVersion = 54;
                    }
                    catch (Exception ex)
                    {
                        trans.Rollback();
                        throw new Exception(ex.Message, ex);
                    }
                }
            }

            // Adds UVPZahlungsinformationen to EinstellungenVerprobung. That table exists from the
            // 53 step or from an earlier run, and the step then moves to 55.
            if (EinstellungendatenbankVersion == 54)
            {
                using (DbTransaction trans = conn.BeginTransaction())
                {
                    try
                    {
                        using (cCommand objCMD = new cCommand("ALTER TABLE EinstellungenVerprobung ADD COLUMN UVPZahlungsinformationen BIT", conn, trans))
                        {
                            objCMD.ExecuteNonQuery();
                        }

                        einstellungendatenbankVersionSetzen(55, conn, trans);
                        trans.Commit();
                        EinstellungendatenbankVersion = 55;
                    }
                    catch (Exception ex)
                    {
                        trans.Rollback();
                        throw new Exception(ex.Message, ex);
                    }
                }
            }

            // Adds KEREBBuchungenNICHTBeruecksichtigen to EinstellungenBilanzKERGuV, then moves to
            // 56.
            if (EinstellungendatenbankVersion == 55)
            {
                using (DbTransaction trans = conn.BeginTransaction())
                {
                    try
                    {
                        using (cCommand objCMD = new cCommand("ALTER TABLE EinstellungenBilanzKERGuV ADD COLUMN KEREBBuchungenNICHTBeruecksichtigen BIT", conn, trans))
                        {
                            objCMD.ExecuteNonQuery();
                        }

                        einstellungendatenbankVersionSetzen(56, conn, trans);
                        trans.Commit();
                        EinstellungendatenbankVersion = 56;
                    }
                    catch (Exception ex)
                    {
                        trans.Rollback();
                        throw new Exception(ex.Message, ex);
                    }
                }
            }

            // Adds AufbauNr to EinstellungenBilanzKerGuVMandant, then moves to 57.
            if (EinstellungendatenbankVersion == 56)
            {
                using (DbTransaction trans = conn.BeginTransaction())
                {
                    try
                    {
                        using (cCommand objCMD = new cCommand("ALTER TABLE EinstellungenBilanzKerGuVMandant ADD COLUMN AufbauNr LONG", conn, trans))
                        {
                            objCMD.ExecuteNonQuery();
                        }

                        einstellungendatenbankVersionSetzen(57, conn, trans);
                        trans.Commit();
                        EinstellungendatenbankVersion = 57;
                    }
                    catch (Exception ex)
                    {
                        trans.Rollback();
                        throw new Exception(ex.Message, ex);
                    }
                }
            }

            // Version-only step from 57 to 58 with no schema work and no catch block.
            if (EinstellungendatenbankVersion == 57)
            {
                using (DbTransaction trans = conn.BeginTransaction())
                {
                    einstellungendatenbankVersionSetzen(58, conn, trans);
                    trans.Commit();
                    EinstellungendatenbankVersion = 58;
                }
            }

            // Adds a two-character Laenderkuerzel to EinstellungenJournale only if it is missing,
            // then moves to 59.
            if (EinstellungendatenbankVersion == 58)
            {
                using (DbTransaction trans = conn.BeginTransaction())
                {
                    try
                    {
                        if (!cHelper.ColumnExist("EinstellungenJournale", "Laenderkuerzel", conn, trans))
                        {
                            using (cCommand objAddColumn = new cCommand("ALTER TABLE EinstellungenJournale ADD COLUMN Laenderkuerzel TEXT(2)", conn, trans))
                            {
                                objAddColumn.ExecuteNonQuery();
                            }
                        }

                        einstellungendatenbankVersionSetzen(59, conn, trans);
                        trans.Commit();
                        EinstellungendatenbankVersion = 59;
                    }
                    catch (Exception ex)
                    {
                        trans.Rollback();
                        throw new Exception(ex.Message, ex);
                    }
                }
            }

            // Adds mail client, server, port, user name, password and sender fields to
            // MahnungPerEMail in one unchecked ALTER, then moves to 60.
            if (EinstellungendatenbankVersion == 59)
            {
                using (DbTransaction trans = conn.BeginTransaction())
                {
                    try
                    {
                        using (cCommand objCMD = new cCommand("ALTER TABLE MahnungPerEMail ADD COLUMN MailClient LONG, Mailserver TEXT(50), Port TEXT(10), Benutzername TEXT(255), Kennwort TEXT(255), Absendeadresse TEXT(255)", conn, trans))
                        {
                            objCMD.ExecuteNonQuery();
                        }

                        einstellungendatenbankVersionSetzen(60, conn, trans);
                        trans.Commit();
                        EinstellungendatenbankVersion = 60;
                    }
                    catch (Exception ex)
                    {
                        trans.Rollback();
                        throw new Exception(ex.Message, ex);
                    }
                }
            }

            // Last step: adds GuVAusVorjahrenInGKZDarstellen to EinstellungenBilanzKerGuVMandant
            // and moves the settings version from 60 to 61.
            if (EinstellungendatenbankVersion == 60)
            {
                using (DbTransaction trans = conn.BeginTransaction())
                {
                    try
                    {
                        using (cCommand objCMD = new cCommand("ALTER TABLE EinstellungenBilanzKerGuVMandant ADD COLUMN GuVAusVorjahrenInGKZDarstellen LONG", conn, trans))
                        {
                            objCMD.ExecuteNonQuery();
                        }

                        // The value written here comes from the client database constant (61),
                        // which is also the settings version that follows 60. The local variable
                        // is set to the same value after the commit.
                        einstellungendatenbankVersionSetzen(mandantendatenbankVersionFiBu15, conn, trans);
                        trans.Commit();
                        EinstellungendatenbankVersion = mandantendatenbankVersionFiBu15;
                    }
                    catch (Exception ex)
                    {
                        trans.Rollback();
                        throw new Exception(ex.Message, ex);
                    }
                }
            }

            #endregion

        }





        /// <summary>
        /// Sets Nr in every row of Version, as the UPDATE has no WHERE clause. It runs on the
        /// caller's transaction, so the number commits or rolls back with that step's schema
        /// change.
        /// </summary>
        private void programmdatenbankVersionSetzen(int version, cConnection conn, DbTransaction trans)
        {
            using (cCommand objUpdateVersion = new cCommand("UPDATE Version SET Nr=@Nr", conn, trans))
            {
                objUpdateVersion.Parameters.Add(new cParameter("@Nr", version));
                objUpdateVersion.ExecuteNonQuery();
            }
        }

        /// <summary>
        /// Same pattern for the client database: overwrites Nr in Version_FiBu inside the step's
        /// transaction.
        /// </summary>
        private void mandantendatenbankVersionSetzen(int version, cConnection conn, DbTransaction trans)
        {
            using (cCommand objUpdateVersion = new cCommand("UPDATE Version_FiBu SET Nr=@Nr", conn, trans))
            {
                objUpdateVersion.Parameters.Add(new cParameter("@Nr", version));
                objUpdateVersion.ExecuteNonQuery();
            }
        }

        /// <summary>
        /// Same pattern for the settings database: overwrites VersionTable.Version inside the
        /// step's transaction.
        /// </summary>
        private void einstellungendatenbankVersionSetzen(int version, cConnection conn, DbTransaction trans)
        {
            // Version is written in brackets in the SQL, so the column name is passed as a plain
            // identifier.
            using (cCommand objUpdateVersion = new cCommand("UPDATE VersionTable SET [Version]=@Version", conn, trans))
            {
                objUpdateVersion.Parameters.Add(new cParameter("@Version", version));
                objUpdateVersion.ExecuteNonQuery();
            }
        }
    }
    //END cDatenbankUpdateVB6Access
}
