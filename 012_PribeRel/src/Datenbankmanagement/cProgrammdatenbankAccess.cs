/*
 * Creates and upgrades a client's program database. For Access it is built from an embedded
 * template file; for other providers it is reached through a connection string the caller
 * supplies. NeueProgrammdatenbankErstellen runs a fixed chain of steps: tables defined by
 * data-object classes, tables written as SQL text, foreign keys, chart of accounts, settings,
 * password, the Version row, and finally UpdateProgrammdatenbank. UpdateProgrammdatenbank reads
 * the stored version number once. It then applies every numbered step above that number in
 * ascending order on one shared connection. Each step writes its own number into the Version row,
 * so a failure stops the chain at the last step already committed.
 */
using QuavoLix;
using Newtonsoft.Json.Linq;
using RalvaFen;
using PribeRel.AFA;
using PribeRel.Dokumentenverwaltung;
using PribeRel.StatistikAustria;
using PribeRel.UVA;
using PribeRel.VAT;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Data.OleDb;
using System.IO;

namespace PribeRel.Datenbankmanagement
{
    /// <summary>
    /// The class holds no instance state apart from the constant below. The creating and updating
    /// methods each open their own cConnection from the connection string they receive. Only the
    /// two version setters are handed an already open connection. A fresh instance can therefore be
    /// used for every call.
    /// </summary>
    public class cProgrammdatenbankAccess
    {
        /// <summary>
        /// This version number is written into the Version row of a newly created database. Because
        /// it is below 2001, the UpdateProgrammdatenbank call that follows treats a new database
        /// like the oldest stored version. It runs the VB6 updater and then every .NET step from
        /// 2001 up to 2049. If this value were raised to 2030, a new database would skip every step
        /// up to 2030, so the tables created here would have to match what those skipped steps
        /// produce.
        /// </summary>
        const int letzteProgrammdatenbankVersionsnummerVB6Fibu = 1129;
        /// <summary>
        /// datenbank is a file path when the client's provider is Access and a complete connection
        /// string for any other provider. wjVon and wjBis go only to
        /// ProgrammdatenbankEinstellungen, and nettomethode defaults to true. No transaction spans
        /// the whole method. An exception in any step leaves the tables, rows and file created by
        /// the earlier steps in place and skips everything after it.
        /// </summary>
        public void NeueProgrammdatenbankErstellen(cMandant mandant, string datenbank, DateTime wjVon, DateTime wjBis, cKontenrahmen.enKontenrahmen kontenrahmenAuswahl, string kontenrahmenDatenbank, bool nurPflichtkonten, bool personenkontenUebernehmen, string systembenutzerBezeichnung, bool nettomethode = true)
        {
            //zuerst die Programmdatenbank erstellen
            if (mandant.Provider == RalvaFen.cConnection.enProvider.Access)
            {
                // File.WriteAllBytes replaces any file already at datenbank with the embedded
                // template bytes, so the path must not point at a database that is still needed.
                // For other providers nothing is written here, and the target database has to
                // exist before the table steps connect to it.
                File.WriteAllBytes(datenbank, PribeRel.Properties.Resources.Programmdatenbank);
            }

            // Connectionstring erstellen
            string connstring = string.Empty;
            if (mandant.Provider == RalvaFen.cConnection.enProvider.Access)
            {
                // cHelper turns the file path into the connection string. Every later step,
                // including the password step, receives this string rather than the bare path.
                connstring = cHelper.BuildConnectionString(datenbank);
            }
            else
            {
                // For non-Access providers the argument is passed on unchanged, so the caller must
                // hand over a complete, usable connection string.
                connstring = datenbank;
            }

            //Die Tabellen, deren Struktur durch Datenbankobjekte erstellt wird, danach erstellen
            programmdatenbankTabellenAusDatenbankobjektenErstellen(connstring, mandant.Provider);

            //Die Tabellen erstellen
            programmdatenbankTabellenErstellen(connstring, mandant.Provider);

            //RelationShips (Fremdschlüssel) erstellen
            programmdatenbankBeziehungenErstellen(connstring, mandant.Provider);

            //Kontenrahmen übernehmen
            cKontenrahmen cKr = new cKontenrahmen();
            // Both cKontenrahmen calls reuse connstring and provider and are given everything they
            // need as arguments. The settings call takes Istversteuerung, EAMandant and Nr from
            // mandant together with the fiscal-year bounds and nettomethode, and its two null
            // arguments are passed as they stand.
            cKr.KontenrahmenUebernehmen(connstring, mandant.Provider, kontenrahmenAuswahl, kontenrahmenDatenbank, mandant, nurPflichtkonten, personenkontenUebernehmen, systembenutzerBezeichnung);

            //Programmdatenbankeinstellungen Tab Allg. durchführen
            cKr.ProgrammdatenbankEinstellungen(connstring, mandant.Provider, wjVon, wjBis, kontenrahmenAuswahl, kontenrahmenDatenbank, mandant.Istversteuerung, mandant.EAMandant, mandant.Nr, null, null, nettomethode);

            //Passwort setzen
            programmdatenbankPasswortSetzen(connstring, mandant.Provider);

            //Version Nr setzen
            using (var conn = new cConnection(mandant.Provider, connstring))
            {
                // This is a new connection, opened only after the password step has closed its
                // exclusive one. For Access it uses the connstring built at the start, not the Jet
                // string that the password step builds.
                conn.Open();

                // programmdatenbankTabellenErstellen creates the Version table empty, and this
                // INSERT adds its only row. programmdatenbankVersionSetzen later runs an UPDATE
                // with no WHERE clause, and UpdateProgrammdatenbank reads the version with
                // ExecuteScalar. Both therefore depend on exactly one row being present from here
                // on.
                using (var cmd = new cCommand("INSERT INTO Version (Nr) VALUES (@Nr)", conn))
                {
                    // The Version column Nr is declared Short, which Access stores as a 16-bit
                    // integer ranging from -32768 to 32767. Both 1129 and every step number up to
                    // 2049 fit in that range.
                    cmd.Parameters.Add(new cParameter("@Nr", letzteProgrammdatenbankVersionsnummerVB6Fibu));
                    cmd.ExecuteNonQuery();
                }
            }

            //In den Programmdatenbanken noch alle bis zum letzten Release nötigen Datenbankanpassungen durchführen
            UpdateProgrammdatenbank(connstring, mandant, mandant.Provider);

            // This runs only for clients flagged EAMandant and only after all update steps, so it
            // works on the schema at its newest version. For other clients the E1a codes in Konten
            // stay as the chart of accounts and the update steps left them.
            if (mandant.EAMandant)
            {
                //Es sind alle KZ 930er raus
                e1aKennziffernAnpassenEAMandant(connstring, mandant.Provider);
            }
        }
        /// <summary>
        /// Clears the GKZ_E1a code on every Konten row whose code equals one of the twelve listed
        /// values and leaves all other rows untouched. Each value is a separate UPDATE on one
        /// connection with no transaction, so a failure part way through leaves the codes handled
        /// so far already cleared.
        /// </summary>
        private void e1aKennziffernAnpassenEAMandant(string connectionstring, cConnection.enProvider provider)
        {
            using (var conn = new cConnection(provider, connectionstring))
            {
                conn.Open();

                // The codes are bound as text parameters and matched with "=", one statement per
                // entry. Listing a value twice would only repeat an UPDATE that finds nothing left
                // to change.
                string[] alleKz930er = new string[] { "9070", "9080", "9140", "9300", "9310", "9320", "9330", "9340", "9350", "9360", "9363", "9370" };
                var konten930 = new List<string>(alleKz930er);
                foreach (var item in konten930)
                {
                    // A new command is built for each code. @E1aLeer is bound to DBNull.Value, so
                    // matching rows receive SQL NULL, not an empty string.
                    using (var cmd = new cCommand("UPDATE Konten SET GKZ_E1a=@E1aLeer WHERE GKZ_E1a=@GKZ_E1a", conn))
                    {
                        cmd.Parameters.Add(new cParameter("@E1aLeer", DBNull.Value));
                        cmd.Parameters.Add(new cParameter("@GKZ_E1a", item));
                        cmd.ExecuteNonQuery();
                    }
                }
            }
        }
        /// <summary>
        /// This overload is used inside the transactional update steps. The version write belongs
        /// to the same transaction as the schema change, so a rollback restores the previous number
        /// together with the previous schema. The UPDATE has no WHERE clause and therefore sets Nr
        /// on every row of Version.
        /// </summary>
        private void programmdatenbankVersionSetzen(int version, cConnection conn, DbTransaction trans)
        {
            using (cCommand cmd = new cCommand("UPDATE Version SET Nr=@Nr", conn, trans))
            {
                cmd.Parameters.Add(new cParameter("@Nr", version));
                cmd.ExecuteNonQuery();
            }
        }
        /// <summary>
        /// This overload is for steps that create tables through DatenbanktabelleErstellen on the
        /// plain connection. Its UPDATE commits on its own, after the table work has already taken
        /// place.
        /// </summary>
        private void programmdatenbankVersionSetzen(int version, cConnection conn)
        {
            using (cCommand cmd = new cCommand("UPDATE Version SET Nr=@Nr", conn))
            {
                cmd.Parameters.Add(new cParameter("@Nr", version));
                cmd.ExecuteNonQuery();
            }
        }

        /// <summary>
        /// Führt alle noch durch den letzten Release nötigen Änderungen an der Programmdatenbank durch 
        /// </summary>
        public void UpdateProgrammdatenbank(string connectionstring, cMandant mandant, cConnection.enProvider provider)
        {
            // versionnr is read once below and never re-read. Every if statement compares against
            // the starting version, not against the number the previous step has just written. For
            // example, a database at 2030 skips every block up to 2030 and runs 2031 through 2049.
            // A new database at 1129 runs the VB6 updater and then every block.
            int versionnr = 0;
            using (var conn = new cConnection(provider, connectionstring))
            {
                // One connection serves every step. Each transactional step begins and ends its
                // own transaction on it, so at most one transaction is open at any time.
                conn.Open();

                // ExecuteScalar returns Nr from the first row of Version. The rest of the class
                // keeps that row as the only one.
                using (var cmd = new cCommand("SELECT Nr FROM Version", conn))
                {
                    versionnr = cHelper.VarToInt(cmd.ExecuteScalar());
                }


                //Die alten Änderungen aus der VB6-Version durchführen
                if (versionnr < 2001)
                {
                    // The updater receives the connection that is already open. Whatever it
                    // changes happens before the 2001 block below, and that block runs whenever
                    // the starting version was below 2001, whatever this updater itself writes to
                    // Version.
                    var VerUp = new cDatenbankUpdateVB6Access();
                    VerUp.UpdateProgrammdatenbank(conn, mandant, provider);
                }
                //*******************************
                // Neue Updates in .Net
                //*******************************
                if (versionnr < 2001)
                {
                    // Most steps follow this layout. They begin a transaction, apply the change
                    // (here through UpdateDatabaseObject with the step number), write the step
                    // number as the version, and commit. If any statement throws, the catch rolls
                    // back both the change and the version write and then rethrows. The exception
                    // leaves the method, so no later step runs and the next call resumes at this
                    // step.
                    using (DbTransaction trans = conn.BeginTransaction())
                    {
                        try
                        {

                            cUVABeilagen beilage = new cUVABeilagen(connectionstring, provider);
                            // The step number tells cUVABeilagen which of its changes to apply.
                            // The same class is called again further down with 2026 and 2035, each
                            // time with that step's number.
                            beilage.UpdateDatabaseObject(conn, trans, 2001);

                            // Versionsnummer setzen
                            programmdatenbankVersionSetzen(2001, conn, trans);

                            // Commit
                            trans.Commit();
                        }
                        catch (Exception ex)
                        {
                            trans.Rollback();
                            // The error is rethrown as a plain Exception that keeps the same
                            // message and carries the original as InnerException. Callers catching
                            // provider-specific exception types have to inspect InnerException.
                            throw new Exception(ex.Message, ex);
                        }
                    }
                }

                if (versionnr < 2002)
                {
                    using (DbTransaction trans = conn.BeginTransaction())
                    {
                        try
                        {
                            // Neue Spalten in den Einstellungen
                            using (var cmd = new cCommand("ALTER TABLE Einstellungen ADD COLUMN NegativenKassensaldoZulassen BIT, BuchungssperreStreng BIT, BuchungssperreErweiternFragen BIT, ZeitraumauswahlUVAAusArbeitsdatum BIT, ElsterDatenlieferantSteuerlicheVertretung BIT, PfadZurElsterinstallation VarChar(255)", conn, trans))
                            {
                                // All six columns are added in a single Access DDL statement. None
                                // of them appears in the Einstellungen definition used for new
                                // databases, so the statement works on new and old databases
                                // alike. It fails on a database that already has any one of these
                                // columns, and the step then rolls back.
                                cmd.ExecuteNonQuery();
                            }

                            // Versionsnummer setzen
                            programmdatenbankVersionSetzen(2002, conn, trans);

                            // Commit
                            trans.Commit();
                        }
                        catch (Exception ex)
                        {
                            trans.Rollback();
                            throw new Exception(ex.Message, ex);
                        }
                    }
                }

                //neue Option im Buchen-Dialog für Anzeige der Anzahlungsoptionausgeben
                if (versionnr < 2003)
                {
                    using (DbTransaction trans = conn.BeginTransaction())
                    {
                        try
                        {
                            // This step has no existence check. ALTER TABLE fails if the column is
                            // already present, in which case the version stays below 2003.
                            using (var cmd = new cCommand("ALTER TABLE Einstellungen ADD COLUMN AnzahlungsoptionImBuchendialogAnzeigen BIT", conn, trans))
                            {
                                cmd.ExecuteNonQuery();
                            }

                            // Versionsnummer setzen
                            programmdatenbankVersionSetzen(2003, conn, trans);

                            // Commit
                            trans.Commit();
                        }
                        catch (Exception ex)
                        {
                            trans.Rollback();
                            throw new Exception(ex.Message, ex);
                        }
                    }
                }

                //BLZ und Kontonummer neu für Zahlungsempfänger und Zahlungspflichtiger
                if (versionnr < 2004)
                {
                    using (DbTransaction trans = conn.BeginTransaction())
                    {
                        try
                        {
                            // Debitoren_OP and Kreditoren_OP are both brought to step 2004 inside
                            // the same transaction, so either both tables change or neither does.
                            new cDebitoren_OP(connectionstring, provider).UpdateDatabaseObject(conn, trans, 2004);
                            new cKreditoren_OP(connectionstring, provider).UpdateDatabaseObject(conn, trans, 2004);

                            // Versionsnummer setzen
                            programmdatenbankVersionSetzen(2004, conn, trans);

                            // Commit
                            trans.Commit();
                        }
                        catch (Exception ex)
                        {
                            trans.Rollback();
                            throw new Exception(ex.Message, ex);
                        }
                    }
                }

                //Neue Tabelle für Stichworte des Kontoauszuges anlegen
                if (versionnr < 2005)
                {
                        // This step runs without a transaction. The table is created through
                        // DatenbanktabelleErstellen on the plain connection, and only when
                        // TableExist reports it missing. If the version write below fails, the
                        // next call finds the table and goes straight to the version write.
                        if (cHelper.TableExist("CAMT053Stichwoerter", conn) == false)
                        {
                            var stichwort = new cCAMT053Stichwort(connectionstring, provider);
                            stichwort.DatenbanktabelleErstellen(conn);
                        }

                        // The version write commits by itself once the table exists.
                        programmdatenbankVersionSetzen(2005, conn);
                }

                //neue Eigenschaft einfuegen: Pflichtkonto_Gewinnausschuettung
                if (versionnr < 2006)
                {
                    using (DbTransaction trans = conn.BeginTransaction())
                    {
                        try
                        {
                            // The column add is guarded by ColumnExist. On a database that already
                            // has the column, only the version number changes.
                            if (!cHelper.ColumnExist("Einstellungen", "Pflichtkonto_Gewinnausschuettung", conn, trans))
                            {
                                using (var cmd = new cCommand("ALTER TABLE Einstellungen ADD COLUMN Pflichtkonto_Gewinnausschuettung LONG", conn, trans))
                                {
                                    cmd.ExecuteNonQuery();
                                }
                            }
                            // Versionsnummer setzen
                            programmdatenbankVersionSetzen(2006, conn, trans);

                            // Commit
                            trans.Commit();
                        }
                        catch (Exception ex)
                        {
                            trans.Rollback();
                            throw new Exception(ex.Message, ex);
                        }
                    }
                }

                //Dokumentenverwaltung: Statt des Dokumentenpfads in der Programmdatenbank wird eine GUID in der Mandantendatenbank verwendet.
                //Bei alten Mandanten ohne GUID wird ein bereits gesetzter Dokumentenpfad übernommen, sonst wird eine neue GUID gebildet.
                //Danach wird die Spalte Dokumentenpfad aus den Einstellungen der Programmdatenbank gelöscht.
                if (versionnr < 2007)
                {
                    // Besides the program database, this step changes the in-memory mandant, the
                    // file system and the client database. Only the SELECT, the DROP COLUMN and
                    // the version write are enlisted in trans.
                    using (DbTransaction trans = conn.BeginTransaction())
                    {
                        try
                        {
                            string alterPfad = string.Empty;
                            // Den aktuellen Pfad lesen
                            using (var cmd = new cCommand("SELECT Dokumentenpfad FROM Einstellungen", conn, trans))
                            {
                                // The first Einstellungen row supplies the path. Whether that
                                // string is empty decides below whether an existing path is
                                // carried over or a new GUID is generated.
                                alterPfad = cHelper.VarToString(cmd.ExecuteScalar());
                            }
                            // A client whose DokumentenpfadGUID is already set skips this whole
                            // block. The file system and the client database are then left
                            // untouched, but the column is still dropped below.
                            if (string.IsNullOrEmpty(mandant.DokumentenpfadGUID))
                            {
                                //In diesem Fall ist es ein alter Mandant, der GUID ist noch leer, wenn ein alter Pfad vorhanden ist,
                                //dann wird dieser Pfad verwendet
                                if (!string.IsNullOrEmpty(alterPfad))
                                {
                                    // The old path string itself becomes the value of
                                    // DokumentenpfadGUID. DokumentenverzeichnisFuerMandant derives
                                    // the document directory from that value, and the directory is
                                    // created if it does not exist.
                                    mandant.DokumentenpfadGUID = alterPfad;
                                    var neuerPfad = mandant.DokumentenverzeichnisFuerMandant();
                                    if (!Directory.Exists(neuerPfad))
                                    {
                                        Directory.CreateDirectory(neuerPfad);
                                    }
                                }
                                else
                                {
                                    //der GUID muss eingefügt werden
                                    mandant.DokumentenpfadGUID = Guid.NewGuid().ToString();
                                    // A freshly generated GUID string replaces the empty value,
                                    // and the directory derived from it is created if missing.
                                    var pfad = mandant.DokumentenverzeichnisFuerMandant();
                                    if (!Directory.Exists(pfad))
                                    {
                                        Directory.CreateDirectory(pfad);
                                    }
                                    // alterPfad is reused as the value to store. Both branches
                                    // therefore write into the client database exactly the value
                                    // DokumentenpfadGUID now holds.
                                    alterPfad = mandant.DokumentenpfadGUID;
                                }

                                //jetzt in die Mandantendatenbank schreiben, weil der neue Pfad ja übernommen wird in die Mandantendatenbank
                                using (var connMandant = new cConnection(cConnection.enProvider.Access, mandant.ConnectionString))
                                {
                                    // This connection always uses the Access provider with
                                    // mandant.ConnectionString, whatever provider the program
                                    // database uses, and it is not part of trans. A rollback of
                                    // this step leaves the Mandanten row and the created directory
                                    // as they are.
                                    connMandant.Open();
                                    // Only the client row selected by mandant.Nr is updated.
                                    using (cCommand cmd = new cCommand("UPDATE Mandanten SET DokumentenpfadGUID=@Dokumentenpfad WHERE Nr=@Nr", connMandant))
                                    {
                                        cmd.Parameters.Add(new cParameter("@Dokumentenpfad", alterPfad));
                                        cmd.Parameters.Add(new cParameter("@Nr", mandant.Nr));
                                        cmd.ExecuteNonQuery();
                                    }
                                }
                            }

                            //In der Programmdatenbank die Spalte Dokumentenpfad löschen
                            using (var cmd = new cCommand("ALTER TABLE Einstellungen DROP COLUMN Dokumentenpfad", conn, trans))
                            {
                                // This drop has no existence check. Dokumentenpfad is still part
                                // of the Einstellungen definition for new databases, so the drop
                                // finds it there. On a database without the column the step fails
                                // and rolls back.
                                cmd.ExecuteNonQuery();
                            }

                            // Versionsnummer setzen
                            programmdatenbankVersionSetzen(2007, conn, trans);

                            // Commit
                            trans.Commit();
                        }
                        catch (Exception ex)
                        {
                            trans.Rollback();
                            throw new Exception(ex.Message, ex);
                        }
                    }
                }

                //neue Tabelle Offenzulegender Anhang inkl. Spiegelstrich
                if (versionnr < 2008)
                {
                    using (DbTransaction trans = conn.BeginTransaction())
                    {
                        try
                        {
                            // cJAB_OffenzulegenderAnhang also creates its table for new databases
                            // in programmdatenbankTabellenAusDatenbankobjektenErstellen. Here the
                            // existing table receives step 2008 within the transaction.
                            var oza = new cJAB_OffenzulegenderAnhang(connectionstring, provider);
                            oza.UpdateDatabaseObject(conn, trans, 2008);
                            // Versionsnummer setzen
                            programmdatenbankVersionSetzen(2008, conn, trans);

                            // Commit
                            trans.Commit();
                        }
                        catch (Exception ex)
                        {
                            trans.Rollback();
                            throw new Exception(ex.Message, ex);
                        }
                    }

                }

                //neue Tabelle JAB_Bilanzdaten
                if (versionnr < 2009)
                {
                    using (DbTransaction trans = conn.BeginTransaction())
                    {
                        try
                        {
                            // The table for cJAB_Bilanzdaten is likewise created for new databases
                            // in programmdatenbankTabellenAusDatenbankobjektenErstellen, and this
                            // step applies change 2009 to it.
                            var jabBilDaten = new cJAB_Bilanzdaten(connectionstring, provider);
                            jabBilDaten.UpdateDatabaseObject(conn, trans, 2009);
                            // Versionsnummer setzen
                            programmdatenbankVersionSetzen(2009, conn, trans);

                            // Commit
                            trans.Commit();
                        }
                        catch (Exception ex)
                        {
                            trans.Rollback();
                            throw new Exception(ex.Message, ex);
                        }
                    }
                }

                //neue Eigenschaften bei Konten
                if (versionnr < 2010)
                {
                    using (DbTransaction trans = conn.BeginTransaction())
                    {
                        try
                        {
                            //Kontenzusatzfelder
                            cKonten_Zusatzfelder kontenZusatzfelder = new cKonten_Zusatzfelder(connectionstring, provider);
                            // Account extra fields, VAT master data and Sachkonto all move to 2010
                            // in one transaction. A failure in any of the three rolls back all of
                            // them and the version.
                            kontenZusatzfelder.UpdateDatabaseObject(conn, trans, 2010);

                            //Warendetail
                            cVAT_Stammdaten VAT = new cVAT_Stammdaten(connectionstring, provider);
                            VAT.UpdateDatabaseObject(conn, trans, 2010);

                            //Spalte DontUse bei Sachkonten
                            cSachkonto sk = new cSachkonto(connectionstring, provider);
                            sk.UpdateDatabaseObject(conn, trans, 2010);

                            // Versionsnummer setzen
                            programmdatenbankVersionSetzen(2010, conn, trans);

                            // Commit
                            trans.Commit();
                        }
                        catch (Exception ex)
                        {
                            trans.Rollback();
                            throw new Exception(ex.Message, ex);
                        }
                    }
                }

                //Spalte Vorsteuerrueckerstattung in der Tabelle Einstellungen löschen
                if (versionnr < 2011)
                {
                    using (DbTransaction trans = conn.BeginTransaction())
                    {
                        try
                        {
                            // Vorsteuerrueckerstattung is still declared in the Einstellungen
                            // definition for new databases, so this unguarded drop finds the
                            // column there.
                            using (var cmd = new cCommand("ALTER TABLE Einstellungen DROP COLUMN Vorsteuerrueckerstattung", conn, trans))
                            {
                                cmd.ExecuteNonQuery();
                            }

                            // Versionsnummer setzen
                            programmdatenbankVersionSetzen(2011, conn, trans);

                            // Commit
                            trans.Commit();
                        }
                        catch (Exception ex)
                        {
                            trans.Rollback();
                            throw new Exception(ex.Message, ex);
                        }
                    }
                }

                //Tabellenspalte Dokument_vorhanden in Stapel_Buchungen
                if (versionnr < 2012)
                {
                    using (DbTransaction trans = conn.BeginTransaction())
                    {
                        try
                        {
                            // Stapel_Buchungen is created with Dokument_vorhanden in
                            // programmdatenbankTabellenErstellen. On a new database this check
                            // finds the column, so only the version is set.
                            if (!cHelper.ColumnExist("Stapel_Buchungen", "Dokument_Vorhanden", conn, trans))
                            {
                                using (var cmd = new cCommand("ALTER TABLE Stapel_Buchungen ADD COLUMN Dokument_Vorhanden BIT", conn, trans))
                                {
                                    cmd.ExecuteNonQuery();
                                }
                            }

                            // Versionsnummer setzen
                            programmdatenbankVersionSetzen(2012, conn, trans);

                            // Commit
                            trans.Commit();
                        }
                        catch (Exception ex)
                        {
                            trans.Rollback();
                            throw new Exception(ex.Message, ex);
                        }
                    }
                }

                //Belegdatum in Dokumente von Date in DateTime umändern
                if (versionnr < 2013)
                {
                    using (DbTransaction trans = conn.BeginTransaction())
                    {
                        try
                        {
                            // This step sets the Dokument_vorhanden flag to true on the matching
                            // Buchungen or Stapel_Buchungen row for every Dokumente row dated
                            // within the Von to Bis range stored in Einstellungen. Rows outside
                            // that range, and bookings without a document, keep their current
                            // flag.
                            DateTime? von = null;
                            DateTime? bis = null;
                            DataTable dt = new DataTable();
                            //Geschäftsjahres holen
                            using (var cmd = new cCommand("SELECT Von, Bis FROM Einstellungen", conn, trans))
                            {
                                // Only the first Einstellungen row is read. If the table has no
                                // rows, von and bis remain null.
                                DbDataReader dr = cmd.ExecuteReader();
                                if (dr.HasRows)
                                {
                                    dr.Read();
                                    von = cHelper.VarToDate(dr["Von"]);
                                    bis = cHelper.VarToDate(dr["Bis"]);
                                }
                                dr.Close();
                            }

                            //Dokumente einlesen, auf den Status für vorhanden setzen, ob es Stapel oder nicht ist
                            using (var cmd = new cCommand("SELECT Belegdatum, Buchungsnr, Stapel FROM Dokumente WHERE Belegdatum>=@Startdatum AND Belegdatum<=@Enddatum", conn, trans))
                            {
                                // Both bounds are inclusive, so a document dated exactly on Von or
                                // on Bis is included.
                                cmd.Parameters.Add(new cParameter("@Startdatum", von.Value));
                                cmd.Parameters.Add(new cParameter("@Enddatum", bis.Value));
                                DbDataReader dr = cmd.ExecuteReader();
                                // All matching rows are loaded into dt and the reader is closed
                                // before any UPDATE runs. The loop therefore issues commands on
                                // the connection with no reader left open.
                                dt.Load(dr);
                                dr.Close();
                            }

                            foreach (DataRow row in dt.Rows)
                            {
                                string sql = string.Empty;
                                //bei der Buchung- oder Stapelbuchungtabelle den Status Dokument_Vorhanden auf true setzen
                                if (cHelper.VarToBool(row["Stapel"]))
                                {
                                    // A row whose Stapel value converts to true updates
                                    // Stapel_Buchungen; every other row updates Buchungen. Both
                                    // tables are created with a Dokument_vorhanden column.
                                    sql = "UPDATE Stapel_Buchungen SET Dokument_vorhanden=@Vorhanden WHERE Belegdatum=@Belegdatum AND Nr=@Buchungsnr";
                                }
                                else
                                {
                                    sql = "UPDATE Buchungen SET Dokument_vorhanden=@Vorhanden WHERE Belegdatum=@Belegdatum AND Nr=@Buchungsnr";
                                }

                                using (var cmd = new cCommand(sql, conn, trans))
                                {
                                    // Rows are matched by Belegdatum and Nr only, without Splitnr,
                                    // so every split line of that booking gets the flag. For
                                    // example, a document for booking Nr 17 on a given date marks
                                    // the lines (date, 17, 1), (date, 17, 2) and so on.
                                    cmd.Parameters.Add(new cParameter("@Vorhanden", true));
                                    //mit cHelper.VarToDate ist es auch aufgefangen
                                    cmd.Parameters.Add(new cParameter("@Belegdatum", cHelper.VarToDate(row["Belegdatum"])));
                                    cmd.Parameters.Add(new cParameter("@Buchungsnr", cHelper.VarToInt(row["Buchungsnr"])));
                                    cmd.ExecuteNonQuery();
                                }
                            }

                            // Versionsnummer setzen
                            programmdatenbankVersionSetzen(2013, conn, trans);

                            // Commit
                            trans.Commit();
                        }
                        catch (Exception ex)
                        {
                            trans.Rollback();
                            throw new Exception(ex.Message, ex);
                        }
                    }
                }

                // Tabelle AFA erstellen, die bis dato in der CMS.dll erstellt wurde.
                if (versionnr < 2014)
                {
                    // Here table creation runs outside any transaction and is guarded by
                    // TableExist. Only the version write is wrapped in a transaction, which begins
                    // after the table exists.
                    try
                    {
                        if (cHelper.TableExist("AFA", conn) == false)
                        {
                            var afa = new cAFA(connectionstring, provider);
                            afa.DatenbanktabelleErstellen(conn);
                        }

                        // Versionsnummer setzen
                        DbTransaction trans = conn.BeginTransaction();
                        programmdatenbankVersionSetzen(2014, conn, trans);

                        // Commit
                        trans.Commit();
                    }
                    catch (Exception ex)
                    {
                        throw new Exception(ex.Message, ex);
                    }
                }

                //Farbe_Belegkreis löschen, die Tabelle wird nicht in Verwendung gewesen sein
                if (versionnr < 2015)
                {
                    using (DbTransaction trans = conn.BeginTransaction())
                    {
                        try
                        {
                            // For new databases, cFarbe_Belegkreis creates this table in
                            // programmdatenbankTabellenAusDatenbankobjektenErstellen, so on those
                            // databases it is dropped here again. The TableExist check lets the
                            // step succeed when the table is absent.
                            if (cHelper.TableExist("Farbe_Belegkreis", conn, trans))
                            {
                                // Tabellen löschen
                                using (var cmd = new cCommand("DROP TABLE Farbe_Belegkreis", conn, trans))
                                {
                                    cmd.ExecuteNonQuery();
                                }
                            }

                            // Versionsnummer setzen
                            programmdatenbankVersionSetzen(2015, conn, trans);

                            // Commit
                            trans.Commit();
                        }
                        catch (Exception ex)
                        {
                            trans.Rollback();
                            throw new Exception(ex.Message, ex);
                        }
                    }
                }

                if (versionnr < 2016)
                {
                    // Tabelle BetrieblicheKZZusatz erstellen, die bis dato in der CMS.dll erstellt wurde.
                    try
                    {
                        // This step has the same layout as 2014: a guarded table creation on the
                        // plain connection, then a transaction around the version write alone.
                        if (cHelper.TableExist("BetrieblicheKZZusatz", conn) == false)
                        {
                            var betrieblicheKZZusatz = new cBetrieblicheKZZusatz(connectionstring, provider);
                            betrieblicheKZZusatz.DatenbanktabelleErstellen(conn);
                        }

                        // Versionsnummer setzen
                        DbTransaction trans = conn.BeginTransaction();
                        programmdatenbankVersionSetzen(2016, conn, trans);

                        // Commit
                        trans.Commit();
                    }
                    catch (Exception ex)
                    {
                        throw new Exception(ex.Message, ex);
                    }
                }

                if (versionnr < 2017)
                {
                    using (DbTransaction trans = conn.BeginTransaction())
                    {
                        try
                        {
                            // Neue Spalten, Muss im EA-Formular, das EA-Mandanten als Kleinunternehmer erkennt diese Bit-Spalte vorhanden sein.
                            if (!cHelper.ColumnExist("Einstellungen", "Kleinunternehmer", conn, trans))
                            {
                                // The column add is guarded, so a database that already has
                                // Kleinunternehmer only gets the new version number.
                                using (var cmd = new cCommand("ALTER TABLE Einstellungen ADD [Kleinunternehmer] Bit", conn, trans))
                                {
                                    cmd.ExecuteNonQuery();
                                }
                            }

                            // Versionsnummer setzen
                            programmdatenbankVersionSetzen(2017, conn, trans);

                            // Commit
                            trans.Commit();
                        }
                        catch (Exception ex)
                        {
                            trans.Rollback();
                            throw new Exception(ex.Message, ex);
                        }
                    }
                }

                if (versionnr < 2018)
                {
                    using (DbTransaction trans = conn.BeginTransaction())
                    {
                        try
                        {
                            // Neue Spalten, Muss im Mandantenformular, für die Anzeige, ob Kundendaten übernommen werden dürfen diese Bit-Spalte vorhanden sein.
                            if (!cHelper.ColumnExist("Einstellungen", "SEPA_KundendatenUebernehmen", conn, trans))
                            {
                                // Same guarded add as step 2017, this time for
                                // SEPA_KundendatenUebernehmen.
                                using (var cmd = new cCommand("ALTER TABLE Einstellungen ADD [SEPA_KundendatenUebernehmen] Bit", conn, trans))
                                {
                                    cmd.ExecuteNonQuery();
                                }
                            }

                            // Versionsnummer setzen
                            programmdatenbankVersionSetzen(2018, conn, trans);

                            // Commit
                            trans.Commit();
                        }
                        catch (Exception ex)
                        {
                            trans.Rollback();
                            throw new Exception(ex.Message, ex);
                        }
                    }
                }



                //Neue Tabelle Bankeinstellungen anlegen
                if (versionnr < 2019)
                {
                    using (DbTransaction trans = conn.BeginTransaction())
                    {
                        try
                        {
                            var bank = new cBank(connectionstring, provider);
                            // cBank also creates its table for new databases in
                            // programmdatenbankTabellenAusDatenbankobjektenErstellen. This step
                            // applies change 2019 to that table.
                            bank.UpdateDatabaseObject(conn, trans, 2019);

                            // Versionsnummer setzen
                            programmdatenbankVersionSetzen(2019, conn, trans);

                            // Commit
                            trans.Commit();
                        }
                        catch (Exception ex)
                        {
                            trans.Rollback();
                            throw new Exception(ex.Message, ex);
                        }
                    }
                }
                //Spalten löschen, die nicht verwendet werden müssen
                if (versionnr < 2020)
                {
                    using (DbTransaction trans = conn.BeginTransaction())
                    {
                        try
                        {
                            // Spalte löschen Wurden_Kontrollsalden_Uebernommen in Einstellungen, Nichtverwendung ab 3.0
                            if (cHelper.ColumnExist("Einstellungen", "Wurden_Kontrollsalden_Uebernommen", conn, trans))
                            {
                                using (var cmd = new cCommand("ALTER TABLE Einstellungen DROP COLUMN Wurden_Kontrollsalden_Uebernommen", conn, trans))
                                {
                                    cmd.ExecuteNonQuery();
                                }
                            }

                            // Spalte löschen Wurden_Salden_Geaendert in Einstellungen, Nichtverwendung im EA
                            if (cHelper.ColumnExist("Einstellungen", "Wurden_Salden_Geaendert", conn, trans))
                            {
                                using (var cmd = new cCommand("ALTER TABLE Einstellungen DROP COLUMN Wurden_Salden_Geaendert", conn, trans))
                                {
                                    cmd.ExecuteNonQuery();
                                }
                            }

                            // Spalte löschen Kontrollsalden_Kasse_Bank in Einstellungen, Nichtverwendung im EA
                            if (cHelper.ColumnExist("Einstellungen", "Kontrollsalden_Kasse_Bank", conn, trans))
                            {
                                using (var cmd = new cCommand("ALTER TABLE Einstellungen DROP COLUMN Kontrollsalden_Kasse_Bank", conn, trans))
                                {
                                    cmd.ExecuteNonQuery();
                                }
                            }

                            // Spalte löschen EDIFACT_Import_alle in Einstellungen, Nichtverwendung im EA
                            if (cHelper.ColumnExist("Einstellungen", "EDIFACT_Import_alle", conn, trans))
                            {
                                using (var cmd = new cCommand("ALTER TABLE Einstellungen DROP COLUMN EDIFACT_Import_alle", conn, trans))
                                {
                                    cmd.ExecuteNonQuery();
                                }
                            }


                            // Versionsnummer setzen
                            programmdatenbankVersionSetzen(2020, conn, trans);

                            // Commit
                            trans.Commit();
                        }
                        catch (Exception ex)
                        {
                            trans.Rollback();
                            throw new Exception(ex.Message, ex);
                        }
                    }
                }

                //Konten-Zusatz aktualisieren
                if (versionnr < 2021)
                {
                    using (DbTransaction trans = conn.BeginTransaction())
                    {
                        try
                        {
                            cKonten_Zusatz kontenZusatz = new cKonten_Zusatz(connectionstring, provider);
                            // cKonten_Zusatz receives step 2021 inside the transaction, and its
                            // own code decides what that step alters.
                            kontenZusatz.UpdateDatabaseObject(conn, trans, 2021);

                            // Versionsnummer setzen
                            programmdatenbankVersionSetzen(2021, conn, trans);

                            // Commit
                            trans.Commit();
                        }
                        catch (Exception ex)
                        {
                            trans.Rollback();
                            throw new Exception(ex.Message, ex);
                        }
                    }
                }

                //Mahnungen aktualisieren und PLZ VarChar(8) in Debi_Kredi_Historie
                if (versionnr < 2022)
                {
                    using (DbTransaction trans = conn.BeginTransaction())
                    {
                        try
                        {
                            cMahnung Mahnungen = new cMahnung(connectionstring, provider);
                            Mahnungen.UpdateDatabaseObject(conn, trans, 2022);

                            // The PLZ column type is changed in the same transaction as the
                            // Mahnung update. There is no existence check, so Debi_Kredi_Historie
                            // and its PLZ column must already exist or both changes roll back.
                            using (var cmd = new cCommand("ALTER TABLE Debi_Kredi_Historie ALTER COLUMN PLZ VarChar(8)", conn, trans))
                            {
                                cmd.ExecuteNonQuery();
                            }

                            // Versionsnummer setzen
                            programmdatenbankVersionSetzen(2022, conn, trans);

                            // Commit
                            trans.Commit();
                        }
                        catch (Exception ex)
                        {
                            trans.Rollback();
                            throw new Exception(ex.Message, ex);
                        }
                    }
                }

                //in Jahresabschluss_Aufbau Tabellenspalte für Bemerkung anlegen
                if (versionnr < 2023)
                {
                    using (DbTransaction trans = conn.BeginTransaction())
                    {
                        try
                        {
                            cJahresabschluss_Aufbau afa = new cJahresabschluss_Aufbau(connectionstring, provider);
                            // The variable name aside, this updates Jahresabschluss_Aufbau to step
                            // 2023, not anything AFA-related.
                            afa.UpdateDatabaseObject(conn, trans, 2023);

                            // Versionsnummer setzen
                            programmdatenbankVersionSetzen(2023, conn, trans);

                            // Commit
                            trans.Commit();
                        }
                        catch (Exception ex)
                        {
                            trans.Rollback();
                            throw new Exception(ex.Message, ex);
                        }
                    }
                }

                //neue Tabelle für AFA-Änderungen
                if (versionnr < 2024)
                {
                    // This step has no transaction. The AFAAenderung table is created only when
                    // missing, and the version write commits separately.
                    if (cHelper.TableExist("AFAAenderung", conn) == false)
                    {
                        var afa = new cAFAAenderung(connectionstring, provider);
                        afa.DatenbanktabelleErstellen(conn);
                    }

                    //Versionsnummer setzen
                    programmdatenbankVersionSetzen(2024, conn);
                }

                //in Buchungsschabone Spalte EAKennzahl_KZ anlegen
                if (versionnr < 2025)
                {
                    using (DbTransaction trans = conn.BeginTransaction())
                    {
                        try
                        {
                            cBuchungsschablone bsablone = new cBuchungsschablone(connectionstring, provider);
                            // cBuchungsschablone receives step 2025. Its table is created for new
                            // databases in programmdatenbankTabellenAusDatenbankobjektenErstellen.
                            bsablone.UpdateDatabaseObject(conn, trans, 2025);

                            // Versionsnummer setzen
                            programmdatenbankVersionSetzen(2025, conn, trans);

                            // Commit
                            trans.Commit();
                        }
                        catch (Exception ex)
                        {
                            trans.Rollback();
                            throw new Exception(ex.Message, ex);
                        }
                    }
                }

                //neue Spalten UVABescheid_konto, Bemerkung für UVABeilagen
                if (versionnr < 2026)
                {
                    using (DbTransaction trans = conn.BeginTransaction())
                    {
                        try
                        {
                            var beilage = new cUVABeilagen(connectionstring, provider);
                            // This is the second time cUVABeilagen is updated in this method; it
                            // is called for 2001, 2026 and 2035, each with its own step number.
                            beilage.UpdateDatabaseObject(conn, trans, 2026);

                            // Versionsnummer setzen
                            programmdatenbankVersionSetzen(2026, conn, trans);

                            // Commit
                            trans.Commit();
                        }
                        catch (Exception ex)
                        {
                            trans.Rollback();
                            throw new Exception(ex.Message, ex);
                        }
                    }
                }
                if (versionnr < 2027)
                {
                    using (DbTransaction trans = conn.BeginTransaction())
                    {
                        try
                        {
                            cKonten_Zusatzfelder kontenzusatzfelder = new cKonten_Zusatzfelder(connectionstring, provider);
                            kontenzusatzfelder.UpdateDatabaseObject(conn, trans, 2027);

                            // Versionsnummer setzen
                            programmdatenbankVersionSetzen(2027, conn, trans);

                            // Commit
                            trans.Commit();
                        }
                        catch (Exception ex)
                        {
                            trans.Rollback();
                            throw new Exception(ex.Message, ex);
                        }
                    }
                }

                //StatAustria-Zusatzdaten
                if (versionnr < 2028)
                {
                    // Like 2024, this step creates the table only when TableExist reports it
                    // missing, on the plain connection, and then writes the version without a
                    // transaction.
                    if (cHelper.TableExist("StatAustriaZusatz", conn) == false)
                    {
                        var statAT = new cStatAustriaZusatz(connectionstring, provider);
                        statAT.DatenbanktabelleErstellen(conn);
                    }
                    //Versionsnummer setzen
                    programmdatenbankVersionSetzen(2028, conn);
                }

                //StatAustria-Zusatzdaten Arbeitsstätten
                if (versionnr < 2029)
                {
                    // This step follows the same guarded, non-transactional pattern for the
                    // StatAustriaArbeitsstaette table, which step 2043 later updates.
                    if (cHelper.TableExist("StatAustriaArbeitsstaette", conn) == false)
                    {
                        var statAT = new cStatAustriaArbeitsstaette(connectionstring, provider);
                        statAT.DatenbanktabelleErstellen(conn);
                    }

                    //Versionsnummer setzen
                    programmdatenbankVersionSetzen(2029, conn);
                }

                //Stichworte des Kontoauszuges aktualisieren
                if (versionnr < 2030)
                {
                    using (DbTransaction trans = conn.BeginTransaction())
                    {
                        try
                        {
                            var stichwort = new cCAMT053Stichwort(connectionstring, provider);
                            // The CAMT053Stichwoerter table created in step 2005 receives change
                            // 2030 here. For a database starting below 2005, both steps run in
                            // this same call.
                            stichwort.UpdateDatabaseObject(conn, trans, 2030);

                            programmdatenbankVersionSetzen(2030, conn, trans);

                            // Commit
                            trans.Commit();
                        }
                        catch (Exception ex)
                        {
                            trans.Rollback();
                            throw new Exception(ex.Message, ex);
                        }
                    }
                }

                //neue Tabelle FormRecognition
                if (versionnr < 2031)
                {
                    using (DbTransaction trans = conn.BeginTransaction())
                    {
                        try
                        {
                            if (cHelper.TableExist("FormRecognition", conn, trans) == false)
                            {
                                // Nr is a plain Long primary key without IDENTITY, so whoever
                                // inserts a row must supply its number. Three of the tables below
                                // get IDENTITY(1,1) numbers instead.
                                using (var cmd = new cCommand("CREATE TABLE [FormRecognition] ([Nr] Long NOT NULL PRIMARY KEY, [Documentpath] VarChar(255), [DokumentenstapelNr] LONG NOT NULL)", conn, trans))
                                {
                                    cmd.ExecuteNonQuery();
                                }
                            }

                            if (cHelper.TableExist("FormRecognitionKeyValue", conn, trans) == false)
                            {
                                // This table has no primary key and no declared foreign key. Rows
                                // are tied to a FormRecognition entry only through the value in
                                // their FormRecognition column.
                                using (var cmd = new cCommand("CREATE TABLE [FormRecognitionKeyValue] ([FormRecognition] LONG NOT NULL, [Schluessel] LongText, [Wert] LongText)", conn, trans))
                                {
                                    cmd.ExecuteNonQuery();
                                }
                            }

                            if (cHelper.TableExist("FormRecognitionKeyValueZuweisungen", conn, trans) == false)
                            {
                                // Nr is numbered automatically by IDENTITY(1,1). Inserts leave Nr
                                // out, and Access assigns the next value.
                                using (var cmd = new cCommand("CREATE TABLE [FormRecognitionKeyValueZuweisungen] ([Nr] LONG NOT NULL IDENTITY(1,1) PRIMARY KEY, [Schluessel] VarChar(255), [Wert] VarChar(255), Dokumentenstapel LONG)", conn, trans))
                                {
                                    cmd.ExecuteNonQuery();
                                }
                            }

                            if (cHelper.TableExist("FormRecognitionValue", conn, trans) == false)
                            {
                                // The read value is stored in three typed columns side by side
                                // (ValueString, ValueDouble and ValueDate), next to ValueType and
                                // the X1/Y1/X2/Y2 and Page columns. As declared, each of these
                                // columns may be left empty.
                                using (var cmd = new cCommand("CREATE TABLE [FormRecognitionValue] ([FormRecognition] LONG NOT NULL, [InvoiceField] VarChar(255), [ValueString] LongText, [ValueDouble] Double, [ValueDate] DateTime, [X1] Double, [Y1] Double, [X2] Double, [Y2] Double, [Page] Double, [ValueType] Double)", conn, trans))
                                {
                                    cmd.ExecuteNonQuery();
                                }
                            }

                            if (cHelper.TableExist("FormRecognitionDokumentenstapel", conn, trans) == false)
                            {
                                // Every column except Nr may be null as declared.
                                // Rechnungspositionen is not yet here; step 2048 adds it.
                                using (var cmd = new cCommand("CREATE TABLE [FormRecognitionDokumentenstapel] ([Nr] Long NOT NULL IDENTITY(1,1) PRIMARY KEY, [Belegkreis] VarChar(10), [Verzeichnis] VarChar(255), [Stapel] Long, [Bezeichnung] VarChar(50), [AufsteigendeBelegnummer] Bit, [MeldetraFirmennameInBuchungstext] Bit, [Buchungstextautomatik] LongText, [Rechnungstyp] Long, [FixesGegenkonto] Long, [UIDUebernehmen] Bit, [FirmennameUebernehmen] Bit, [Aktion] int, [AktionVerschiebenNachVerzeichnis] VarChar(255), [Sprache] Long, [Markierungsfarbe] Long)", conn, trans))
                                {
                                    cmd.ExecuteNonQuery();
                                }
                            }

                            // Versionsnummer setzen
                            programmdatenbankVersionSetzen(2031, conn, trans);

                            // Commit
                            trans.Commit();
                        }
                        catch (Exception ex)
                        {
                            trans.Rollback();
                            throw new Exception(ex.Message, ex);
                        }
                    }
                }

                //neue Tabelle AfaDetail
                if (versionnr < 2032)
                {
                    try
                    {
                        // Steps 2032, 2033, 2037 and 2038 call DatenbanktabelleErstellen without a
                        // TableExist check, so whether a repeated run succeeds depends on that
                        // class. Table creation and the version write each commit on their own.
                        cAFABuchung afaBuchung = new cAFABuchung(connectionstring, provider);
                        afaBuchung.DatenbanktabelleErstellen(conn);
                        programmdatenbankVersionSetzen(2032, conn);
                    }
                    catch (Exception ex)
                    {
                        throw new Exception(ex.Message, ex);
                    }
                }
                //neue Tabelle Buchungstextvorlage
                if (versionnr < 2033)
                {
                    try
                    {
                        cBuchungstextvorlage buchungstextvorlage = new cBuchungstextvorlage(connectionstring, provider);
                        buchungstextvorlage.DatenbanktabelleErstellen(conn);
                        programmdatenbankVersionSetzen(2033, conn);
                    }
                    catch (Exception ex)
                    {
                        throw new Exception(ex.Message, ex);
                    }
                }

                //neue Tabelle Dokument und FK_DocumentComments
                if (versionnr < 2034)
                {
                    using (DbTransaction trans = conn.BeginTransaction())
                    {
                        try
                        {
                            cDokument dokument = new cDokument(connectionstring, provider);
                            // cDokument also creates its table for new databases in
                            // programmdatenbankTabellenAusDatenbankobjektenErstellen. Here it
                            // receives change 2034 inside the transaction.
                            dokument.UpdateDatabaseObject(conn, trans, 2034);

                            programmdatenbankVersionSetzen(2034, conn, trans);

                            // Commit
                            trans.Commit();
                        }
                        catch (Exception ex)
                        {
                            trans.Rollback();
                            throw new Exception(ex.Message, ex);
                        }
                    }
                }

                //neue Eigenschaften für UVA-Beilagen, im EA benötigt
                if (versionnr < 2035)
                {
                    using (DbTransaction trans = conn.BeginTransaction())
                    {
                        try
                        {
                            cUVABeilagen beilage = new cUVABeilagen(connectionstring, provider);
                            // This is the third cUVABeilagen update, and it runs after 2001 and
                            // 2026 even for a new database.
                            beilage.UpdateDatabaseObject(conn, trans, 2035);

                            programmdatenbankVersionSetzen(2035, conn, trans);

                            // Commit
                            trans.Commit();
                        }
                        catch (Exception ex)
                        {
                            trans.Rollback();
                            throw new Exception(ex.Message, ex);
                        }
                    }
                }

                //neues Kontozusatzfeld, in UVA-Beilagen keine IAF
                if (versionnr < 2036)
                {
                    using (var trans = conn.BeginTransaction())
                    {
                        try
                        {
                            var kontenzusatzfelder = new cKonten_Zusatzfelder(connectionstring, provider);
                            kontenzusatzfelder.UpdateDatabaseObject(conn, trans, 2036);

                            programmdatenbankVersionSetzen(2036, conn, trans);

                            trans.Commit();
                        }
                        catch (Exception ex)
                        {
                            trans.Rollback();
                            throw new Exception(ex.Message, ex);
                        }
                    }
                }

                //neue Tabelle für StatAutria
                if (versionnr < 2037)
                {
                    try
                    {
                        // Same unguarded pattern as steps 2032 and 2033: create the table on the
                        // plain connection, then write the version without a transaction.
                        cStatAustriaKontenzuweisung statKonten = new cStatAustriaKontenzuweisung(connectionstring, provider);
                        statKonten.DatenbanktabelleErstellen(conn);
                        programmdatenbankVersionSetzen(2037, conn);
                    }
                    catch (Exception ex)
                    {
                        throw new Exception(ex.Message, ex);
                    }
                }
                //neue Tabelle für StatAutria
                if (versionnr < 2038)
                {
                    try
                    {
                        cStatAustriaManuelleDatenerfassung manuelleTabelle = new cStatAustriaManuelleDatenerfassung(connectionstring, provider);
                        manuelleTabelle.DatenbanktabelleErstellen(conn);
                        programmdatenbankVersionSetzen(2038, conn);
                    }
                    catch (Exception ex)
                    {
                        throw new Exception(ex.Message, ex);
                    }
                }

                //neue Spalte AbweichendesBetriebsvermoegen
                if (versionnr < 2039)
                {
                    using (DbTransaction trans = conn.BeginTransaction())
                    {
                        try
                        {
                            // cAFA is updated step by step with 2039, 2041, 2044 and 2045, each in
                            // its own transaction. A database starting below 2039 runs all four in
                            // that order within one call.
                            cAFA anlagengegenstand = new cAFA(connectionstring, provider);
                            anlagengegenstand.UpdateDatabaseObject(conn, trans, 2039);
                            programmdatenbankVersionSetzen(2039, conn, trans);
                            trans.Commit();
                        }
                        catch (Exception ex)
                        {
                            trans.Rollback();
                            throw new Exception(ex.Message, ex);
                        }
                    }
                }

                //neue Tabelle andere AFA für den Detailteil einer AFA nach Monate manuelle AFA
                if (versionnr < 2040)
                {
                    // The table is created only when missing, on the plain connection, followed by
                    // a version write outside any transaction.
                    if (cHelper.TableExist("AFA_DetailManuell", conn) == false)
                    {
                        cAFA_DetailManuell detailmanuell = new cAFA_DetailManuell(connectionstring, provider);
                        detailmanuell.DatenbanktabelleErstellen(conn);
                    }
                    programmdatenbankVersionSetzen(2040, conn);
                }

                //neue Spalte Personalanteil für AFA manuell
                if (versionnr < 2041)
                {
                    using (DbTransaction trans = conn.BeginTransaction())
                    {
                        try
                        {
                            cAFA anlagengegenstand = new cAFA(connectionstring, provider);
                            anlagengegenstand.UpdateDatabaseObject(conn, trans, 2041);
                            programmdatenbankVersionSetzen(2041, conn, trans);
                            trans.Commit();
                        }
                        catch (Exception ex)
                        {
                            trans.Rollback();
                            throw new Exception(ex.Message, ex);
                        }
                    }
                }

                //neue Spalte Bewirtschaftung bei StatAzext
                if (versionnr < 2042)
                {
                    using (DbTransaction trans = conn.BeginTransaction())
                    {
                        try
                        {
                            cStatAustriaZusatz statat = new cStatAustriaZusatz(connectionstring, provider);
                            // The StatAustriaZusatz table created in step 2028 receives change
                            // 2042. For older databases both steps run in the same call, in
                            // ascending order.
                            statat.UpdateDatabaseObject(conn, trans, 2042);
                            programmdatenbankVersionSetzen(2042, conn, trans);
                            trans.Commit();
                        }
                        catch (Exception ex)
                        {
                            trans.Rollback();
                            throw new Exception(ex.Message, ex);
                        }
                    }
                }

                //neue Spalte Warendetail in StatAz Ausfuhr
                if (versionnr < 2043)
                {
                    using (DbTransaction trans = conn.BeginTransaction())
                    {
                        try
                        {
                            cStatAustriaArbeitsstaette statat = new cStatAustriaArbeitsstaette(connectionstring, provider);
                            // The StatAustriaArbeitsstaette table created in step 2029 receives
                            // change 2043 here.
                            statat.UpdateDatabaseObject(conn, trans, 2043);
                            programmdatenbankVersionSetzen(2043, conn, trans);
                            trans.Commit();
                        }
                        catch (Exception ex)
                        {
                            trans.Rollback();
                            throw new Exception(ex.Message, ex);
                        }
                    }
                }
                //neue Spalte Sonderabschreibung Bewertung bei Anlagengegenstand
                if (versionnr < 2044)
                {
                    using (DbTransaction trans = conn.BeginTransaction())
                    {
                        try
                        {
                            cAFA anlagengegenstand = new cAFA(connectionstring, provider);
                            anlagengegenstand.UpdateDatabaseObject(conn, trans, 2044);
                            programmdatenbankVersionSetzen(2044, conn, trans);
                            trans.Commit();
                        }
                        catch (Exception ex)
                        {
                            trans.Rollback();
                            throw new Exception(ex.Message, ex);
                        }
                    }
                }
                //weitere neue Spalten Anlagengegenstand
                if (versionnr < 2045)
                {
                    using (DbTransaction trans = conn.BeginTransaction())
                    {
                        try
                        {
                            cAFA anlagengegenstand = new cAFA(connectionstring, provider);
                            anlagengegenstand.UpdateDatabaseObject(conn, trans, 2045);
                            programmdatenbankVersionSetzen(2045, conn, trans);
                            trans.Commit();
                        }
                        catch (Exception ex)
                        {
                            trans.Rollback();
                            throw new Exception(ex.Message, ex);
                        }
                    }
                }
                //in den Einstellungen die Spalte SEPA_Absenderkennung löschen, Dieses gibt es nun im Benutzer des RZL
                if (versionnr < 2046)
                {
                    using (DbTransaction trans = conn.BeginTransaction())
                    {
                        try
                        {
                            //Spalte löschen
                            using (var cmd = new cCommand("ALTER TABLE [Einstellungen] DROP COLUMN SEPA_Absenderkennung", conn, trans))
                            {
                                // SEPA_Absenderkennung is still in the Einstellungen definition
                                // for new databases, so this unguarded drop finds the column
                                // there.
                                cmd.ExecuteNonQuery();
                            }
                            programmdatenbankVersionSetzen(2046, conn, trans);
                            trans.Commit();
                        }
                        catch (Exception ex)
                        {
                            trans.Rollback();
                            throw new Exception(ex.Message, ex);
                        }
                    }
                }
                //neue Spalten für die Tabelle Stapel
                if (versionnr < 2047)
                {
                    using (DbTransaction trans = conn.BeginTransaction())
                    {
                        try
                        {
                            cStapel stapel = new cStapel(connectionstring, provider);
                            // cStapel creates its table for new databases in
                            // programmdatenbankTabellenAusDatenbankobjektenErstellen, and this
                            // step applies change 2047 to it.
                            stapel.UpdateDatabaseObject(conn, trans, 2047);
                            programmdatenbankVersionSetzen(2047, conn, trans);
                            trans.Commit();
                        }
                        catch (Exception ex)
                        {
                            trans.Rollback();
                            throw new Exception(ex.Message, ex);
                        }
                    }
                }
                //neue Tabelle FormRecognitionInvoiceItem
                if (versionnr < 2048)
                {
                    using (DbTransaction trans = conn.BeginTransaction())
                    {
                        try
                        {
                            //Tabelle erstellen
                            if (cHelper.TableExist("FormRecognitionInvoiceItem", conn, trans) == false)
                            {
                                // The new table is created only when TableExist reports it
                                // missing. It has no primary key, and its rows are linked to
                                // FormRecognition through their FormRecognition column.
                                using (var cmd = new cCommand("CREATE TABLE [FormRecognitionInvoiceItem] ([FormRecognition] LONG NOT NULL, [Rechnungsposition] LONG, [Spaltenposition] LONG, [Feldname] varchar(255), [ValueString] LongText, [ValueDate] DateTime, [ValueDouble] Double, [ValueType] LONG)", conn, trans))
                                {
                                    cmd.ExecuteNonQuery();
                                }
                            }
                            // Unlike the table creation above, this column add has no existence
                            // check. If FormRecognitionDokumentenstapel already has
                            // Rechnungspositionen, the step rolls back and the version stays below
                            // 2048. The table itself comes from step 2031, which runs earlier in
                            // the same call for any database starting below 2031.
                            using (var cmd = new cCommand("ALTER TABLE [FormRecognitionDokumentenstapel] ADD COLUMN [Rechnungspositionen] bit", conn, trans))
                            {
                                cmd.ExecuteNonQuery();
                            }

                            programmdatenbankVersionSetzen(2048, conn, trans);
                            trans.Commit();
                        }
                        catch (Exception ex)
                        {
                            trans.Rollback();
                            throw new Exception(ex.Message, ex);
                        }
                    }
                }
                // This is the newest step, so a database that finishes this call stores 2049. A
                // further step goes after this block with the next number, is guarded by its own
                // if statement against the starting versionnr, and writes its number inside the
                // same transaction as its change.
                if (versionnr < 2049)
                {
                    using (DbTransaction trans = conn.BeginTransaction())
                    {
                        try
                        {
                            //Einstellungen.OPNummerBeiAenderungStapelbuchungUnveraendert
                            if (!cHelper.ColumnExist("Einstellungen", "OPNummerBeiAenderungStapelbuchungUnveraendert", conn, trans))
                            {
                                using (var cmd = new cCommand("ALTER TABLE [Einstellungen] ADD COLUMN [OPNummerBeiAenderungStapelbuchungUnveraendert] BIT", conn, trans))
                                {
                                    cmd.ExecuteNonQuery();
                                }
                            }
                            programmdatenbankVersionSetzen(2049, conn, trans);
                            trans.Commit();
                        }
                        catch (Exception ex)
                        {
                            trans.Rollback();
                            throw new Exception(ex.Message, ex);
                        }
                    }
                }
            }

        }
        /// <summary>
        /// This method acts only for Access and does nothing for any other provider. It issues
        /// Jet's ALTER DATABASE PASSWORD statement, whose first argument is the new password and
        /// whose second, here NULL, is the current one.
        /// </summary>
        private void programmdatenbankPasswortSetzen(string connectionstring, cConnection.enProvider provider)
        {
            if (provider == cConnection.enProvider.Access)
            {
                // Only the file path is taken from the given connection string, through the
                // DataSource of a cConnection built on it. Every other option is replaced by the
                // string built on the next line.
                string datenbankpfad = new cConnection(provider, connectionstring).Connection.DataSource;
                // The string uses the Jet 4.0 OLE DB provider with Mode=Share Exclusive, because
                // Jet changes a database password only over an exclusive connection.
                connectionstring = "Provider=Microsoft.Jet.OLEDB.4.0;Data Source=" + datenbankpfad + ";Jet OLEDB:Database Password='';Mode=Share Exclusive";

                using (OleDbConnection accessConnection = new OleDbConnection(connectionstring))
                {
                    // Opening in exclusive mode fails while any other connection still holds the
                    // file. Every earlier step must therefore have closed its connection, which
                    // the using blocks in the creating methods do.
                    accessConnection.Open();
                    using (OleDbCommand cmd = new OleDbCommand("ALTER DATABASE PASSWORD DB_PASSWORD_PLACEHOLDER NULL", accessConnection))
                    {
                        cmd.ExecuteNonQuery();
                    }
                }
            }
        }
        /// <summary>
        /// Creates the tables that are written directly as SQL text, all in one transaction.
        /// Afterwards either every table and index below exists, or, after a failure, none of them
        /// does and the error is rethrown. The SQL does not vary with provider.
        /// </summary>
        private void programmdatenbankTabellenErstellen(string connectionstring, cConnection.enProvider provider)
        {
            using (var conn = new cConnection(provider, connectionstring))
            {
                conn.Open();

                //Transaktion
                DbTransaction trans = conn.BeginTransaction();

                try
                {
                    // One command object is reused throughout; only CommandText changes between
                    // statements, and the command stays bound to conn and trans.
                    var comm = new cCommand("", conn, trans);

                    //Programmdatenbank: Tabelle Buchungen
                    comm.CommandText = "CREATE TABLE [Buchungen] ([Belegdatum] DateTime, [Nr] Long, [Splitnr] Long, [Belegkreis] VarChar(5), [Zeilentyp] Short, [Storniert] Bit NOT NULL, [Gebucht] Bit NOT NULL, [Belegnummer] VarChar(20), [Buchungstext] VarChar(255), [Habenbuchung] Bit NOT NULL, [Sollkonto] Long, [Sollbetrag] Double, [Sollbetrag_2] Double, [Sollbetrag_In_Zweitwaehrung] Bit NOT NULL, [Sollkonto_Typ] Short, [Sollkonto_Sachkontoart] Short, [SollUSt_Typ] Short, [SollVSt_verbuchen_auf_Konto] Long, [SollUSt_verbuchen_auf_Konto] Long, [Habenkonto] Long, [Habenbetrag] Double, [Habenbetrag_2] Double, [Habenbetrag_In_Zweitwaehrung] Bit NOT NULL, [Habenkonto_Typ] Short, [Habenkonto_Sachkontoart] Short, [HabenUSt_Typ] Short, [HabenVSt_verbuchen_auf_Konto] Long, [HabenUSt_verbuchen_auf_Konto] Long, [Umsatzsteuersatz] Double, [Vorsteuer] Double, [Vorsteuer_2] Double, [Umsatzsteuer] Double, [Umsatzsteuer_2] Double, [UmsatzsteuerlandSoll] Bit NOT NULL, [UID] VarChar(14), [OPNummer] VarChar(20), [Fremdwaehrungskurs] Double, [FremdwaehrungsNr] Short, [Dreiecksgeschaeft] Bit NOT NULL, [auf_ZM_beruecksichtigen] Bit NOT NULL, [EBBuchung] Bit NOT NULL, [Buchungsnummer] Long, [Stapelbuchung] Bit NOT NULL, [geaendert_am] DateTime, [geaendert_von] VarChar(35), [Anzahlung] Bit NOT NULL, [AnzahlungSteuersatz] Long, [AnzahlungFertig] Bit NOT NULL, [Dokument_vorhanden] Bit NOT NULL, [Valutadatum] DateTime, [Zahlungszielnr] Long, [Tage1] Long, [Skonto1] Double, [Tage2] Long, [Skonto2] Double, [TageNetto] Long, [ZZ_Gesetzt] Bit NOT NULL, [AfaNr] Long, [SBBuchung] Bit NOT NULL, [SoLei] Bit NOT NULL)";
                    comm.ExecuteNonQuery();

                    // WITH DISALLOW NULL makes Access reject a Buchungen row whose Belegnummer is
                    // NULL. Because the index is not UNIQUE, duplicate document numbers are still
                    // allowed.
                    comm.CommandText = "CREATE INDEX Belegnummer ON Buchungen (Belegnummer)  WITH DISALLOW NULL";
                    comm.ExecuteNonQuery();

                    // This is a composite primary key. A booking is identified by Belegdatum and
                    // Nr, and its lines by Splitnr. For example, (date, 5, 1) and (date, 5, 2) are
                    // two lines of one booking, while a second (date, 5, 1) is rejected.
                    comm.CommandText = "CREATE UNIQUE INDEX PrimaryKey ON Buchungen (Belegdatum,Nr,Splitnr)  WITH PRIMARY";
                    comm.ExecuteNonQuery();

                    //Programmdatenbank: Tabelle CAMTKontierung
                    comm.CommandText = "CREATE TABLE [CAMTKontierung] ([Nr] Long NOT NULL IDENTITY(1,1) PRIMARY KEY, [IBAN] VarChar(35), [Kontonummer] VarChar(8), [Aufteilung] VarChar(255), [AufteilungBetrag] Double, [Buchungstext] VarChar(255))";
                    // Nr is an IDENTITY(1,1) autonumber, so rows are inserted without it.
                    comm.ExecuteNonQuery();

                    // Programmdatenbank: Tabelle Einstellungen
                    comm.CommandText = "CREATE TABLE [Einstellungen] ([Waehrung] Short, [Von] DateTime, [Bis] DateTime, [Nettomethode] Bit NOT NULL, [Eroeffnungsbuchungen_anzeigen] Bit NOT NULL, [Meldung_falls_Belegnummer_vorhanden] Bit NOT NULL, [Kontenrahmen] Short, [Erinnerungswert] Double, [Rundungsdifferenzen_verbuchen_auf_Konto] Long, [Abgabetermin_Umsatzsteuervoranmeldung] Short, [Steuerliche_Vertretung_Firmenname] VarChar(50), [Steuerliche_Vertretung_Zusatz] VarChar(50), [Steuerliche_Vertretung_Strasse] VarChar(50), [Steuerliche_Vertretung_Land] VarChar(2), [Steuerliche_Vertretung_Plz] VarChar(6), [Steuerliche_Vertretung_Ort] VarChar(50), [FO_Steuernummer_Uebermittler] VarChar(25), [Hinweis_atypisches_Konto] Bit NOT NULL, [EDIFACT_Modul_verwenden] Bit NOT NULL, [EDIFACT_Buchen_Fragen] Bit NOT NULL, [Splitkonten_zusammenfassen] Bit NOT NULL, [Pflichtkonto_1] Long, [Pflichtkonto_2] Long, [Pflichtkonto_3] Long, [Pflichtkonto_4] Long, [Pflichtkonto_5] Long, [Pflichtkonto_6] Long, [Pflichtkonto_7] Long, [Pflichtkonto_8] Long, [Pflichtkonto_9] Long, [Pflichtkonto_10] Long, [Pflichtkonto_11] Long, [Pflichtkonto_12] Long, [Pflichtkonto_13] Long, [Mahngebuehren_Mahnstufe_1] Double, [Mahngebuehren_Mahnstufe_2] Double, [Mahngebuehren_Mahnstufe_3] Double, [Mahngebuehren_Mahnstufe_4] Double, [Mahngebuehren_Mahnstufe_5] Double, [Mahngebuehren_Mahnstufe_6] Double, [Mahngebuehren_Mahnstufe_7] Double, [Mahngebuehren_Mahnstufe_8] Double, [Mahngebuehren_Mahnstufe_9] Double, [2teMahnung_nach] Long, [weitereMahnung_nach] Long, [MaxMahnstufe] Long, [Verzugszinsen] Double, [OPHistorie] Bit NOT NULL, [Strenge_OPVerwaltung] Bit NOT NULL, [OPVerwaltung] Bit NOT NULL, [RestSkonto] Double, [USt_VA_erfolgte_bis] DateTime, [Buchungssperre] Bit NOT NULL, [Debitorenkontonr_automat] Bit NOT NULL, [Kreditorenkontonr_automat] Bit NOT NULL, [OP_Abgleich_moeglich] Bit NOT NULL, [EDIFACT_Kontonummer_Kundendaten] Bit NOT NULL,  [EDIFACT_Kontonummer_VON] Short, [EDIFACT_Kontonummer_BIS] Short, [EDIFACT_Belegnummer_Kundendaten] Bit NOT NULL, [EDIFACT_Belegnummer_VON] Short, [EDIFACT_Belegnummer_BIS] Short, [Datum_Mahnlauf] DateTime, [Mahnstufe_drucken_mit_Sonstige] VarChar(255), [Mahnstufe_drucken_mit_1] VarChar(255), [Mahnstufe_drucken_mit_2] VarChar(255), [Mahnstufe_drucken_mit_3] VarChar(255), [Hinweis_wiederkehrend_Tage] Long, [Umbuchen_auf_Zahllastkonto] VarChar(255), [Einstellungen] LongText, [Stapelbuchungen_Mahnstufe] Short, [KER_Pruefung_Aktiva_Passiva] Bit NOT NULL, [1teMahnung_nach] Long, [EDIFACT_Buchen_Fragen_Einzug] Bit NOT NULL, [Firmenname_als_Buchungstext] Bit NOT NULL, [Hinweis_ZahlungsOP] Bit NOT NULL, [Auto_Privatanteil] Bit NOT NULL, [Hinweis_UIDNummer] Bit NOT NULL, [KoReAktiv] Bit NOT NULL, [SteuerGUID] VarChar(70), [AfaSchnittstelle] Bit NOT NULL, [AfaDatenbank] LongText, [Pflichtkonto_USt_nicht_faellig] Long, [Belegkreis_Abschlussbuchung] VarChar(20), [MahnlaufLoeschen_Monate] Long, [WJ_Gesperrt] Bit NOT NULL, [BuchungHalten] Bit NOT NULL, [EdifactUeberweisungstyp] Long, [Einstellung_BruttoNetto_Betragbeibehalten] Bit NOT NULL, [SEPA_Absenderkennung] VarChar(50), [Vorsteuerrueckerstattung] Bit NOT NULL, [EMail_Standardtext] LongText, [OPNummerInBuchungstextUebernehmen] Bit NOT NULL, [OPNummerInBuchungstextUebernehmenText] VarChar(50), [NETMahnungMitZahlschein] Bit NOT NULL, [Pflichtkonto_VST_Nicht_faellig] Long, [SEPA_CreditorID] VarChar(100), [OPVerwaltungAusgleichDialogErstenMarkieren] Bit NOT NULL, [Meldung_falls_OPNummer_vorhanden] Bit NOT NULL, [Dokumentenpfad] VarChar(250))";
                    // This definition still contains Dokumentenpfad, Vorsteuerrueckerstattung and
                    // SEPA_Absenderkennung. Update steps 2007, 2011 and 2046 drop those columns
                    // without checking that they exist, so removing them here would make those
                    // steps fail on new databases.
                    comm.ExecuteNonQuery();

                    //Programmdatenbank: Tabelle Istversteuerung_BuchungenOhneSteuer
                    comm.CommandText = "CREATE TABLE [Istversteuerung_BuchungenOhneSteuer] ([Nr] Long NOT NULL IDENTITY(1,1) PRIMARY KEY, [Buchungsdatum] DateTime, [Buchungsnr] Long)";
                    comm.ExecuteNonQuery();

                    //Programmdatenbank: Tabelle Konsilager
                    comm.CommandText = "CREATE TABLE [Konsilager] ([GUIDID] VarChar(255) PRIMARY KEY, [UIDEmpfaenger] VarChar(14), [UIDLager] VarChar(14), [Bemessungsgrundlage] Double, [Belegdatum] DateTime, [Klag] Long, [UIDKlag] VarChar(14), [Anmerkungen] VarChar(255))";
                    comm.ExecuteNonQuery();

                    //Programmdatenbank: Tabelle Kontoauszug_Textzuweisung
                    comm.CommandText = "CREATE TABLE [Kontoauszug_Textzuweisung] ([Nr] Long NOT NULL IDENTITY(1,1) PRIMARY KEY, [Stichwort] VarChar(255), [Konto] Long, [Buchungstext] VarChar(255))";
                    comm.ExecuteNonQuery();

                    //Programmdatenbank. Tabelle Kontoueberwachung
                    comm.CommandText = "CREATE TABLE [Kontoueberwachung] ([Nr] Long NOT NULL IDENTITY(1,1) PRIMARY KEY, [Typ] Long, [KontoNr] Long, [Systembenutzer] VarChar(100))";
                    comm.ExecuteNonQuery();

                    //Programmdatanbank. Tabelle MehrWenigerRechnung
                    comm.CommandText = "CREATE TABLE [MehrWenigerRechnung] ([Nr] Long NOT NULL IDENTITY(1,1) PRIMARY KEY, [Betrag] Double, [Bezeichnung] VarChar(255), [Kennziffer] VarChar(4), [Typ] Long, [KZBezeichnung] VarChar(255))";
                    comm.ExecuteNonQuery();

                    //Programmdatenbank: Tabelle Stapel_Buchungen
                    comm.CommandText = "CREATE TABLE [Stapel_Buchungen] ([Belegdatum] DateTime, [Nr] Long, [Splitnr] Long, [Belegkreis] VarChar(5), [Zeilentyp] Short, [Storniert] Bit NOT NULL, [Gebucht] Bit NOT NULL, [Belegnummer] VarChar(20), [Buchungstext] VarChar(255), [Habenbuchung] Bit NOT NULL, [Sollkonto] Long, [Sollbetrag] Double, [Sollbetrag_2] Double, [Sollbetrag_In_Zweitwaehrung] Bit NOT NULL, [Sollkonto_Typ] Short, [Sollkonto_Sachkontoart] Short, [SollUSt_Typ] Short, [SollVSt_verbuchen_auf_Konto] Long, [SollUSt_verbuchen_auf_Konto] Long, [Habenkonto] Long, [Habenbetrag] Double, [Habenbetrag_2] Double, [Habenbetrag_In_Zweitwaehrung] Bit NOT NULL, [Habenkonto_Typ] Short, [Habenkonto_Sachkontoart] Short, [HabenUSt_Typ] Short, [HabenVSt_verbuchen_auf_Konto] Long, [HabenUSt_verbuchen_auf_Konto] Long, [Umsatzsteuersatz] Double, [Vorsteuer] Double, [Vorsteuer_2] Double, [Umsatzsteuer] Double, [Umsatzsteuer_2] Double, [UmsatzsteuerlandSoll] Bit NOT NULL, [UID] VarChar(14), [OPNummer] VarChar(20), [Fremdwaehrungskurs] Double, [FremdwaehrungsNr] Short, [Stapelnr] Long, [Dreiecksgeschaeft] Bit NOT NULL, [auf_ZM_beruecksichtigen] Bit NOT NULL, [EBBuchung] Bit NOT NULL, [wiederkehrend_bis] DateTime, [geaendert_am] DateTime, [geaendert_von] VarChar(35), [Anzahlung] Bit NOT NULL, [AnzahlungSteuersatz] Long, [AnzahlungFertig] Bit NOT NULL, [Valutadatum] DateTime, [Zahlungszielnr] Long, [Tage1] Long, [Skonto1] Double, [Tage2] Long, [Skonto2] Double, [TageNetto] Long, [ZZ_Gesetzt] Bit NOT NULL, [Buchungssperre] Bit NOT NULL, [AfaNr] Long, [SBBuchung] Bit NOT NULL, [SoLei] Bit NOT NULL, [Dokument_vorhanden] Bit NOT NULL)";
                    // This mirrors Buchungen, but has Stapelnr, wiederkehrend_bis and
                    // Buchungssperre in place of Buchungsnummer and Stapelbuchung.
                    // Dokument_vorhanden is already included, which is why step 2012's guard skips
                    // the add on new databases.
                    comm.ExecuteNonQuery();

                    comm.CommandText = "CREATE INDEX Belegnummer ON Stapel_Buchungen (Belegnummer) WITH DISALLOW NULL";
                    comm.ExecuteNonQuery();

                    // This is the same (Belegdatum, Nr, Splitnr) primary key as on Buchungen,
                    // applied to the Stapel_Buchungen table.
                    comm.CommandText = "CREATE UNIQUE INDEX PrimaryKey ON Stapel_Buchungen (Belegdatum,Nr,Splitnr) WITH PRIMARY";
                    comm.ExecuteNonQuery();

                    //Programmdatenbank: Tabelle Umbuchungen_Zahllastkonto
                    comm.CommandText = "CREATE TABLE [Umbuchungen_Zahllastkonto] ([Belegdatum] DateTime, [Nr] Long, [Belegkreis] VarChar(5), [Belegnummer] VarChar(10), [Umbuchung_von] DateTime, [Umbuchung_bis] DateTime, [Stapelbuchung] Bit NOT NULL, [MOSS] Bit NOT NULL)";
                    comm.ExecuteNonQuery();

                    //Programmdatenbank: Tabelle Warenbezeichnungen
                    comm.CommandText = "CREATE TABLE [Warenbezeichnungen] ([Nr] Long PRIMARY KEY, [Warenbezeichnung] VarChar(255))";
                    comm.ExecuteNonQuery();

                    //Programmdatenbank: Tabelle Zabil
                    comm.CommandText = "CREATE TABLE [Zabil] ([Nr] Long NOT NULL IDENTITY(1,1) PRIMARY KEY, [KontoNr] Long, [LandISOCode] VarChar(10), [Dienstleistungscode] VarChar(10))";
                    comm.ExecuteNonQuery();

                    //Programmdatenbank: Tabelle Version
                    comm.CommandText = "CREATE TABLE [Version] ([Nr] Short)";
                    // The table is created empty. NeueProgrammdatenbankErstellen inserts its only
                    // row after the password step.
                    comm.ExecuteNonQuery();

                    // The commit covers every CREATE TABLE and CREATE INDEX above together.
                    trans.Commit();
                }
                catch (Exception ex)
                {
                    // The rollback removes whatever this method created before the failure; the
                    // catch then rethrows with the original exception as InnerException.
                    trans.Rollback();
                    throw new Exception(ex.Message, ex);
                }
            }
        }
        /// <summary>
        /// Creates the tables whose structure is defined by data-object classes. Each class is
        /// built with connectionstring and the open connection's provider, and creates its own
        /// table on conn. There is no transaction, so a failure leaves the tables created so far in
        /// place. This runs before the foreign-key step, which links tables such as Stapel,
        /// Debitoren_OP and Kreditoren_OP created here.
        /// </summary>
        private void programmdatenbankTabellenAusDatenbankobjektenErstellen(string connectionstring, cConnection.enProvider provider)
        {
            using (var conn = new cConnection(provider, connectionstring))
            {
                conn.Open();

                // The tables are created in the order listed. Relationships between them are added
                // afterwards by the separate method programmdatenbankBeziehungenErstellen.
                var bank = new cBank(connectionstring, conn.Provider);
                bank.DatenbanktabelleErstellen(conn);

                var kreis = new cBelegkreis(connectionstring, conn.Provider);
                kreis.DatenbanktabelleErstellen(conn);

                var bs = new cBuchungsschablone(connectionstring, conn.Provider);
                bs.DatenbanktabelleErstellen(conn);

                var bta = new cBuchungstextautomatik(connectionstring, conn.Provider);
                bta.DatenbanktabelleErstellen(conn);

                var op = new cDebitoren_OP(connectionstring, conn.Provider);
                op.DatenbanktabelleErstellen(conn);

                var farbeKreis = new cFarbe_Belegkreis(connectionstring, conn.Provider);
                // This table is created here for every new database and then removed by update
                // step 2015 during the same NeueProgrammdatenbankErstellen call.
                farbeKreis.DatenbanktabelleErstellen(conn);

                var gliederung = new cGliederungskennzahlBilanz(connectionstring, conn.Provider);
                gliederung.DatenbanktabelleErstellen(conn);

                var aufbau = new cJahresabschluss_Aufbau(connectionstring, conn.Provider);
                aufbau.DatenbanktabelleErstellen(conn);

                var kontenzusatz = new cKonten_Zusatz(connectionstring, conn.Provider);
                kontenzusatz.DatenbanktabelleErstellen(conn);

                var kontenzusatzfelder = new cKonten_Zusatzfelder(connectionstring, conn.Provider);
                kontenzusatzfelder.DatenbanktabelleErstellen(conn);

                var kredi = new cKreditoren_OP(connectionstring, conn.Provider);
                kredi.DatenbanktabelleErstellen(conn);

                var land = new cLand(connectionstring, conn.Provider);
                land.DatenbanktabelleErstellen(conn);

                var lieferant = new cLieferant(connectionstring, conn.Provider);
                lieferant.DatenbanktabelleErstellen(conn);

                var mahnlauf = new cMahnlauf(connectionstring, conn.Provider);
                mahnlauf.DatenbanktabelleErstellen(conn);

                var mahnung = new cMahnung(connectionstring, conn.Provider);
                mahnung.DatenbanktabelleErstellen(conn);

                var mahnungPos = new cMahnungPosition(connectionstring, conn.Provider);
                mahnungPos.DatenbanktabelleErstellen(conn);

                var sakonto = new cSachkonto(connectionstring, conn.Provider);
                sakonto.DatenbanktabelleErstellen(conn);

                var sakontoPlanwert = new cSachkontoPlanwerte(connectionstring, conn.Provider);
                sakontoPlanwert.DatenbanktabelleErstellen(conn);

                // The SEPA classes are written with their full PribeRel.SEPA names, because that
                // namespace is not among the using directives.
                var sepa = new PribeRel.SEPA.cSEPAUeberweisung(connectionstring, conn.Provider);
                sepa.DatenbanktabelleErstellen(conn);

                var sepaPos = new PribeRel.SEPA.cSEPAUeberweisungPosition(connectionstring, conn.Provider);
                sepaPos.DatenbanktabelleErstellen(conn);

                var stapel = new cStapel(connectionstring, conn.Provider);
                stapel.DatenbanktabelleErstellen(conn);

                var ust = new cUSt(connectionstring, conn.Provider);
                ust.DatenbanktabelleErstellen(conn);

                var waehrung = new cWaehrung(connectionstring, conn.Provider);
                waehrung.DatenbanktabelleErstellen(conn);

                var waehrungKurs = new cWaehrungKurs(connectionstring, conn.Provider);
                waehrungKurs.DatenbanktabelleErstellen(conn);

                var wareneingang = new cWareneingang(connectionstring, conn.Provider);
                wareneingang.DatenbanktabelleErstellen(conn);

                var zahlungsziel = new cZahlungsziel(connectionstring, conn.Provider);
                zahlungsziel.DatenbanktabelleErstellen(conn);

                var zessionsvermerk = new cZessionsvermerk(connectionstring, conn.Provider);
                zessionsvermerk.DatenbanktabelleErstellen(conn);

                var fon = new PribeRel.UVA.cFONProtokoll(connectionstring, conn.Provider);
                fon.DatenbanktabelleErstellen(conn);

                var jabBilanzdaten = new cJAB_Bilanzdaten(connectionstring, conn.Provider);
                jabBilanzdaten.DatenbanktabelleErstellen(conn);

                var jabOffenzulanhang = new cJAB_OffenzulegenderAnhang(connectionstring, conn.Provider);
                jabOffenzulanhang.DatenbanktabelleErstellen(conn);

                var jabSpiegelDaten = new cJAB_Spiegeldaten(connectionstring, conn.Provider);
                jabSpiegelDaten.DatenbanktabelleErstellen(conn);

                var vatStammdaten = new PribeRel.VAT.cVAT_Stammdaten(connectionstring, conn.Provider);
                vatStammdaten.DatenbanktabelleErstellen(conn);

                var vatGegenstand = new PribeRel.VAT.cVAT_Gegenstand(connectionstring, conn.Provider);
                vatGegenstand.DatenbanktabelleErstellen(conn);

                var camt054 = new cCAMT054(connectionstring, conn.Provider);
                camt054.DatenbanktabelleErstellen(conn);

                var debiKurse = new cDebitoren_Kurse_Bewertung(connectionstring, conn.Provider);
                debiKurse.DatenbanktabelleErstellen(conn);

                var krediKurse = new cKreditoren_Kurse_Bewertung(connectionstring, conn.Provider);
                krediKurse.DatenbanktabelleErstellen(conn);

                var manuelleKonten = new cManuelle_Konten(connectionstring, conn.Provider);
                manuelleKonten.DatenbanktabelleErstellen(conn);

                var anzahlungsart = new cAnzahlungsart(connectionstring, conn.Provider);
                anzahlungsart.DatenbanktabelleErstellen(conn);

                var anzahlungskonto = new cAnzahlungskonto(connectionstring, conn.Provider);
                anzahlungskonto.DatenbanktabelleErstellen(conn);

                var stichwort = new cCAMT053Stichwort(connectionstring, conn.Provider);
                stichwort.DatenbanktabelleErstellen(conn);

                var buchungstext = new cBuchungstext(connectionstring, conn.Provider);
                buchungstext.DatenbanktabelleErstellen(conn);

                var paBuchung = new cPA_Buchung(connectionstring, conn.Provider);
                paBuchung.DatenbanktabelleErstellen(conn);

                var buchungstextKonto = new cBuchungstext_Konto(connectionstring, conn.Provider);
                buchungstextKonto.DatenbanktabelleErstellen(conn);

                //Dokumentenverwaltung 
                var dokument = new PribeRel.Dokumentenverwaltung.cDokument(connectionstring, conn.Provider);
                // The document table is the last one created here. Update step 2034 later applies
                // its changes to it through the same cDokument class.
                dokument.DatenbanktabelleErstellen(conn);
            }
        }

        /// <summary>
        /// Adds the foreign keys once all tables exist, since each one links a column of one table
        /// to the Nr column of another and both must be present. The arguments are: relation name,
        /// table holding the reference, referenced table, referencing column, referenced column,
        /// two flags, connection. For example, FK_Buchungen_Sollkonto ties Buchungen.Sollkonto to
        /// Konten.Nr.
        /// </summary>
        private void programmdatenbankBeziehungenErstellen(string connectionstring, cConnection.enProvider provider)
        {
            using (var conn = new cConnection(provider, connectionstring))
            {
                // The two flags are true only for detail tables under a header:
                // Jahresabschluss_Aufbau_Positionen, Mahnungen_Positionen,
                // EDIFACT_Ueberweisung_Positionen, Waehrungen_Kurse, and the Steuersaetze and
                // Historie tables of both OP tables. Every reference to master data passes false
                // for both.
                conn.Open();

                //Beziehung: Stapelbuchungen-Stapel
                cHelper.BeziehungErstellen("FK_StapelBuchungen_Stapel", "Stapel_Buchungen", "Stapel", "StapelNr", "Nr", false, false, conn);

                //Beziehung: Debitoren_OP-Stapel
                cHelper.BeziehungErstellen("FK_DebitorenOP_Stapel", "Debitoren_OP", "Stapel", "Z_StapelNr", "Nr", false, false, conn);

                //Beziehung: Kreditoren_OP-Stapel
                cHelper.BeziehungErstellen("FK_KreditorenOP_Stapel", "Kreditoren_OP", "Stapel", "Z_StapelNr", "Nr", false, false, conn);

                //Beziehung: Konten-USt
                cHelper.BeziehungErstellen("FK_USt_Konten", "Konten", "USt", "USt", "Nr", false, false, conn);

                //Beziehung: Buchungen-Konten_Sollkonto
                cHelper.BeziehungErstellen("FK_Buchungen_Sollkonto", "Buchungen", "Konten", "Sollkonto", "Nr", false, false, conn);

                //Beziehung: Buchungen-Konten_Habenkonto
                cHelper.BeziehungErstellen("FK_Buchungen_Habenkonto", "Buchungen", "Konten", "Habenkonto", "Nr", false, false, conn);

                //Beziehung: Stapel_Buchungen-Konten_Sollkonto
                cHelper.BeziehungErstellen("FK_Stapelbuchungen_Sollkonto", "Stapel_Buchungen", "Konten", "Sollkonto", "Nr", false, false, conn);

                //Beziehung: Stapel_Buchungen-Konten_Habenkonto
                cHelper.BeziehungErstellen("FK_Stapelbuchungen_Habenkonto", "Stapel_Buchungen", "Konten", "Habenkonto", "Nr", false, false, conn);

                //Beziehung: Buchungschablone_Konten_Sollkonto
                cHelper.BeziehungErstellen("FK_Buchungsschablonen_Sollkonto", "Buchungsschablonen", "Konten", "Sollkonto", "Nr", false, false, conn);

                //Beziehung: Buchungschablone_Konten_Habenkonto
                cHelper.BeziehungErstellen("FK_Buchungsschablonen_Habenkonto", "Buchungsschablonen", "Konten", "Habenkonto", "Nr", false, false, conn);

                //Beziehung: Konten_verbuchen_auf_Konto-Konten
                cHelper.BeziehungErstellen("FK_Konten_VStVerbuchenAufKonto", "Konten", "Konten", "VSt_verbuchen_auf_Konto", "Nr", false, false, conn);

                //Beziehung: Konten_USt_verbuchen_auf_Konto-Konten
                cHelper.BeziehungErstellen("FK_Konten_UStVerbuchenAufKonto", "Konten", "Konten", "USt_verbuchen_auf_Konto", "Nr", false, false, conn);

                //Beziehung: Mahnungen-Konten
                cHelper.BeziehungErstellen("FK_Mahnungen_Konto", "Mahnungen", "Konten", "Konto", "Nr", false, false, conn);

                //Beziehung: Debitoren_OP-Konten
                cHelper.BeziehungErstellen("FK_DebitorenOP_Konto", "Debitoren_OP", "Konten", "Kontonummer", "Nr", false, false, conn);

                //Beziehung: Kebitoren_OP-Konten
                cHelper.BeziehungErstellen("FK_KebitorenOP_Konto", "Kreditoren_OP", "Konten", "Kontonummer", "Nr", false, false, conn);

                //Beziehung: USt-USt_erhalteneSkonti_Konten
                cHelper.BeziehungErstellen("FK_UStErhalteneSkonti", "USt", "Konten", "ErhalteneSkonti", "Nr", false, false, conn);

                //Beziehung: USt-USt_gewaehrteSkonti_Konten
                cHelper.BeziehungErstellen("FK_UStGewaehrteSkonti", "USt", "Konten", "GewaehrteSkonti", "Nr", false, false, conn);

                //Beziehung Konten_Planwerte und Konten
                cHelper.BeziehungErstellen("FK_KontenPlanwerte", "Konten_Planwerte", "Konten", "Konto", "Nr", false, false, conn);

                //Beziehung Jahresabschluss_Aufbau_Positionen-GKZ
                cHelper.BeziehungErstellen("FK_JahresabschlussAufbauPositionen_GKZ", "Jahresabschluss_Aufbau_Positionen", "Gliederungskennzahlen", "GKZNr", "Nr", false, false, conn);

                //Beziehung Jahresabschluss_Aufbau_Positionen-Jahresabschluss_Aufbau
                cHelper.BeziehungErstellen("FK_JahresabschlussAufbauPositionen_Aufbau", "Jahresabschluss_Aufbau_Positionen", "Jahresabschluss_Aufbau", "Aufbaunr", "Nr", true, true, conn);

                //Beziehung: Zahlungsziel - Konten
                cHelper.BeziehungErstellen("FK_Zahlungsziel_Konten", "Konten", "Zahlungsziele", "Zahlungszielnr", "Nr", false, false, conn);

                //Beziehung: Zahlungsziel - Debitoren_OP
                cHelper.BeziehungErstellen("FK_Zahlungsziel_DebitorenOP", "Debitoren_OP", "Zahlungsziele", "Zahlungszielnr", "Nr", false, false, conn);

                //Beziehung: Zahlungsziel - Kreditoren_OP
                cHelper.BeziehungErstellen("FK_Zahlungsziel_KreditorenOP", "Kreditoren_OP", "Zahlungsziele", "Zahlungszielnr", "Nr", false, false, conn);

                //Beziehung: Konten-Laender
                cHelper.BeziehungErstellen("FK_Laender_Konten_Umsatzsteuerland", "Konten", "Laender", "Umsatzsteuerland", "Nr", false, false, conn);

                //Beziehung: Mahnungen:Mahnungensposition
                cHelper.BeziehungErstellen("FK_Mahnung_Mahnungsposition", "Mahnungen_Positionen", "Mahnungen", "Mahnungennr", "Nr", true, true, conn);

                //Beziehung: EDIFACT_Ueberweisung:(EDIFACT_Ueberweisung_Positionen)
                cHelper.BeziehungErstellen("FK_EdifactUeberweisung_EdifactPosition", "EDIFACT_Ueberweisung_Positionen", "EDIFACT_Ueberweisung", "Ueberweisungnr", "Nr", true, true, conn);

                //Beziehung: Waehrungen-Waehrungsnummer Kurse
                cHelper.BeziehungErstellen("FK_Waehrungen_Kurse", "Waehrungen_Kurse", "Waehrungen", "Waehrungennr", "Nr", true, true, conn);

                //Beziehungen zu Waehrungen
                cHelper.BeziehungErstellen("FK_Waehrungen_Mahnung", "Mahnungen", "Waehrungen", "Waehrungennr", "Nr", false, false, conn);
                // Each of these links a currency-number column to Waehrungen.Nr. The column name
                // differs by table: Waehrungennr in most, Waehrung in Einstellungen, and
                // Fremdwaehrungsnr in both booking tables.
                cHelper.BeziehungErstellen("FK_Waehrungen_DebitorenOP", "Debitoren_OP", "Waehrungen", "Waehrungennr", "Nr", false, false, conn);
                cHelper.BeziehungErstellen("FK_Waehrungen_KreditorenOP", "Kreditoren_OP", "Waehrungen", "Waehrungennr", "Nr", false, false, conn);
                cHelper.BeziehungErstellen("FK_Waehrungen_Einstellungen", "Einstellungen", "Waehrungen", "Waehrung", "Nr", false, false, conn);
                cHelper.BeziehungErstellen("FK_Waehrungen_Konten", "Konten", "Waehrungen", "Waehrungennr", "Nr", false, false, conn);
                // The column is written Fremdwaehrungsnr here and FremdwaehrungsNr in the CREATE
                // TABLE text. Access matches identifiers without regard to case, so both refer to
                // the same column.
                cHelper.BeziehungErstellen("FK_Waehrungen_Buchungen", "Buchungen", "Waehrungen", "Fremdwaehrungsnr", "Nr", false, false, conn);
                cHelper.BeziehungErstellen("FK_Waehrungen_Stapelbuchungen", "Stapel_Buchungen", "Waehrungen", "Fremdwaehrungsnr", "Nr", false, false, conn);
                cHelper.BeziehungErstellen("FK_Waehrungen_EDIFACTUeberweisung", "EDIFACT_Ueberweisung", "Waehrungen", "Waehrungennr", "Nr", false, false, conn);

                //Beziehungen zu Debitoren_OP und Kreditoren_OP
                cHelper.BeziehungErstellen("FK_Steuersaetze_DebitorenOP", "Debitoren_OP_Steuersaetze", "Debitoren_OP", "OPNummer", "Nr", true, true, conn);
                // The history table refers to its open item through OPNr, while the tax-rate table
                // above uses OPNummer. Both point at Debitoren_OP.Nr with true flags.
                cHelper.BeziehungErstellen("FK_Historie_DebitorenOP", "Debitoren_OP_Historie", "Debitoren_OP", "OPNr", "Nr", true, true, conn);
                // Dunning positions and dunning runs refer to Debitoren_OP through Debitoren_OPNr
                // with both flags false. The Kreditoren_OP side below has no such links.
                cHelper.BeziehungErstellen("FK_MahnungenPositionen_DebitorenOP", "Mahnungen_Positionen", "Debitoren_OP", "Debitoren_OPNr", "Nr", false, false, conn);
                cHelper.BeziehungErstellen("FK_Mahnlauf_DebitorenOP", "Mahnlauf", "Debitoren_OP", "Debitoren_OPNr", "Nr", false, false, conn);

                // This mirrors the two Debitoren_OP detail links for Kreditoren_OP, using the same
                // column names and true flags.
                cHelper.BeziehungErstellen("FK_Steuersaetze_KreditorenOP", "Kreditoren_OP_Steuersaetze", "Kreditoren_OP", "OPNummer", "Nr", true, true, conn);
                cHelper.BeziehungErstellen("FK_Historie_KreditorenOP", "Kreditoren_OP_Historie", "Kreditoren_OP", "OPNr", "Nr", true, true, conn);

                // ZessionsvermerkNummer in Konten FK
                cHelper.BeziehungErstellen("FK_Zessionsvermerke_Konten", "Konten", "Zessionsvermerke", "ZessionsvermerkNr", "Nr", false, false, conn);
            }
        }
    }
}
