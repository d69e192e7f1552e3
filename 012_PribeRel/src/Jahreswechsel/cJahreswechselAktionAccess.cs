/*
 * Runs a year-end changeover for an accounting database and its cost-accounting database, both
 * file-based Access/Jet databases reached through cConnection. The caller sets the public
 * properties and calls Jahreswechsel. It optionally recalculates balances in the current database,
 * then copies that file and strips, resets and reopens the copy for the new fiscal year. It does
 * the same for the cost-accounting file and finally compacts the new program database with an
 * external tool. Old figures are read through Connectionstring and KoreConnectionstring while
 * writes go to the copies, and most errors are collected as text in Protokolltext with
 * FehlerAufgetreten raised instead of being thrown.
 */
using QuavoLix;
using System;
using System.Text;
using System.Data.Common;
using RalvaFen;
using System.Collections.Specialized;
using PribeRel.Buchen;
using System.Data.OleDb;
using PribeRel.Datenbankmanagement;
using System.Data;

namespace PribeRel.Jahreswechsel
{
    /// <summary>
    /// The instance keeps state between steps. The helper field is only created in Jahreswechsel,
    /// and the private steps read the configuration properties and write NeueProgrammdatenbank,
    /// NeueKoReDatenbank and the log. The private methods therefore depend on Jahreswechsel having
    /// started the run.
    /// </summary>
    public class cJahreswechselAktionAccess
    {
        /// <summary>
        /// Receives German progress messages, raised directly by the steps and also forwarded from
        /// the helper.
        /// </summary>
        public delegate void ReportProgressDelegate(string text);
        public event ReportProgressDelegate ReportProgress;
        /// <summary>
        /// Created fresh on each Jahreswechsel call. neueProgrammdatenbankAnlegen also uses it to
        /// transfer plan values, so it must be set before that step runs.
        /// </summary>
        private cJahreswechselHelper helper;

        /// <summary>
        /// Opens balance-sheet accounts, including the tax account types, with opening entries.
        /// When NurZahlungsmittelkontenEroeffnen is true, that flag narrows the account set to bank
        /// and cash. It also suppresses the profit/loss carry-forward posting, which needs this
        /// flag true and the other false.
        /// </summary>
        public bool BestandskontenEroeffnen { get; set; }
        public bool NurZahlungsmittelkontenEroeffnen { get; set; }
        public bool DebitorenEroeffnen { get; set; }
        public bool KreditorenEroeffnen { get; set; }
        /// <summary>
        /// Defaults to true, so the balances of the current database are recalculated for
        /// EinstellungVon..EinstellungBis unless the caller turns it off.
        /// </summary>
        public bool SaldenNeuBerechnen { get; set; } = true;
        public bool PlanwerteEintragen { get; set; }
        public bool NeuesWJKomprimieren { get; set; }
        /// <summary>
        /// When true, the most recent dunning run survives in the new database and only notices
        /// flagged historisch are dropped; when false, both dunning tables are emptied.
        /// </summary>
        public bool LetztenMahnlaufUebernehmen { get; set; }
        /// <summary>
        /// Points at the current program database. Through it the class only reads balances and
        /// bookings; all writes go to the copy.
        /// </summary>
        public string Connectionstring { get; set; }
        public string KoreConnectionstring { get; set; }
        public cConnection.enProvider Provider { get; set; }
        /// <summary>
        /// Range of the closing fiscal year, passed to the balance recalculation and to the
        /// plan-value transfer.
        /// </summary>
        public DateTime EinstellungVon { get; set; }
        public DateTime EinstellungBis { get; set; }
        /// <summary>
        /// The five Pflichtkonto values are account record numbers (the Nr column), not display
        /// account numbers. They are excluded from the opening-entry loop and used there as
        /// counter-accounts.
        /// </summary>
        public int PflichtkontoErgebnisvortrag { get; set; }
        public int PflichtkontoJahresgewinnVerlust { get; set; }
        public int PflichtkontoSaldovortragBestandskonto { get; set; }
        public int PflichtkontoSaldovortragKreditoren { get; set; }
        public int PflichtkontoSaldovortragDebitoren { get; set; }
        public string Systembenutzer { get; set; }
        public bool OesterreichischeVersion { get; set; }
        /// <summary>
        /// Replaced by a new builder at the start of each Jahreswechsel call, so a caller must read
        /// it after the run and not hold an earlier reference.
        /// </summary>
        public StringBuilder Protokolltext { get; set; }
        public cMandant Mandant { get; set; }
        /// <summary>
        /// Only ever set to true in this class; nothing here resets it between runs.
        /// </summary>
        public bool FehlerAufgetreten { get; set; }
        public string NeueProgrammdatenbank { get; set; }
        public string NeueKoReDatenbank { get; set; }
        private string _neueTextdatei = string.Empty;
        /// <summary>
        /// Derived from the new database path by replacing its last four characters. For example,
        /// C:\Daten\Fibu_6.mdb gives C:\Daten\Fibu_6.txt. It stays empty if the copy step failed
        /// before that point.
        /// </summary>
        public string NeueTextdatei => _neueTextdatei;
        /// <summary>
        /// Start and end of the new fiscal year. WJNeuVon is also the document date of every
        /// opening entry.
        /// </summary>
        public DateTime WJNeuVon { get; set; }
        public DateTime WJNeuBis { get; set; }
        /// <summary>
        /// Entry point. Only a failure in the balance recalculation aborts the run. The two
        /// database steps catch and log their own exceptions, so a failed program-database copy
        /// still lets the cost-accounting copy and the compaction attempt run.
        /// </summary>
        public void Jahreswechsel()
        {
            Protokolltext = new StringBuilder();
            //Aktuelle Programmdatenbank verarbeiten
            helper = new cJahreswechselHelper();
            // Subscribing before any helper call lets recalculation progress reach this class's
            // ReportProgress listeners.
            helper.ReportProgress += Helper_ReportProgress;
            try
            {
                // Balances must be current before copying. The new database's previous-year values
                // and all opening entries come from the Soll/Haben columns of the recalculated
                // data.
                if (SaldenNeuBerechnen)
                {
                    helper.KontensaldenBerechnen(Provider, Connectionstring, EinstellungVon, EinstellungBis);
                }
            }
            catch (System.Exception ex)
            {
                Protokolltext.Append("Fehler beim Berechnen der Kontensalden - " + ex.Message);
                FehlerAufgetreten = true;
                // Stops here so no new files are created from stale balances.
                return;
            }
            neueProgrammdatenbankAnlegen();
            neueKoreDatenbankAnlegen();
            // Compaction runs last, after every write to the new program database has finished.
            neueProgrammdatenbankKomprimierenUndReparieren();
        }

        /// <summary>
        /// Compacts the new database into a temporary file and copies it back over the original.
        /// Any exception is swallowed, including the one from a null NeueProgrammdatenbank when the
        /// copy step failed. A failure therefore leaves the uncompacted file and sets no error
        /// flag.
        /// </summary>
        private void neueProgrammdatenbankKomprimierenUndReparieren()
        {
            try
            {
                // Jet keeps a lock file with the .ldb extension next to an open database. The
                // three-letter extension is swapped, so Fibu_6.mdb checks for Fibu_6.ldb.
                // Compaction is skipped while that file exists because the database is still in
                // use.
                if (System.IO.File.Exists(NeueProgrammdatenbank.Substring(0, NeueProgrammdatenbank.Length - 3) + "ldb"))
                {
                    return;
                }
                // A GUID file name in the temp folder gives the compaction tool a destination that
                // does not clash with an existing file.
                string tempFile = System.IO.Path.Combine(System.IO.Path.GetTempPath(), Guid.NewGuid().ToString() + ".mdb");
                komprimierenReparierenAccessDatenbank(NeueProgrammdatenbank, tempFile, "<ACCESS_DB_PASSWORD>");
                // Overwrite is true so the compacted copy replaces the new database in place; the
                // temporary file itself is left behind.
                System.IO.File.Copy(tempFile, NeueProgrammdatenbank, true);
            }
            catch
            {

            }
        }

        /// <summary>
        /// Starts the command-line compaction tool from a shared folder under the common program
        /// files directory and blocks until it exits. Source and destination are quoted so paths
        /// with spaces stay single arguments.
        /// </summary>
        private void komprimierenReparierenAccessDatenbank(string datenbank, string ziel, string kennwort)
        {
            string pathtojetcomp = System.IO.Path.Combine(System.Environment.GetFolderPath(System.Environment.SpecialFolder.CommonProgramFiles), "SMS Shared", "jetcomp.exe");
            string arguments = string.Empty;
            // The -w switch with the password is only appended when one is given; otherwise the
            // tool is started with source and destination alone.
            if(!string.IsNullOrEmpty(kennwort))
            {
                arguments = " -src:\"" + datenbank + "\" -dest:\"" + ziel + "\" -w\"" + kennwort + "\"";
            }
            else
            {
                arguments = " -src:\"" + datenbank + "\" -dest:\"" + ziel + "\"";
            }
            // Process.Start throws if the tool cannot be found; the only caller here catches that.
            System.Diagnostics.Process process = System.Diagnostics.Process.Start(pathtojetcomp, arguments);
            process.WaitForExit();
        }

        /// <summary>
        /// Forwards helper messages unchanged to this class's own subscribers.
        /// </summary>
        private void Helper_ReportProgress(string text)
        {
            ReportProgress?.Invoke(text);
        }

        /// <summary>
        /// Returns true only when the current database holds no rows in Stapel_Buchungen; a count
        /// of, say, 3 pending batch bookings gives false. Jahreswechsel does not call it itself,
        /// and the copy has that table emptied anyway.
        /// </summary>
        public bool StapelbuchungPruefung()
        {
            //in der Datenbank darf keine Stapelbuchung vorhanden sein
            using (cConnection conn = new cConnection(Provider, Connectionstring))
            {
                conn.Open();
                using (cCommand cmd = new cCommand("SELECT COUNT(Nr) AS myCounter FROM Stapel_Buchungen", conn))
                {
                    int anzahl = cHelper.VarToInt(cmd.ExecuteScalar());
                    if (anzahl != 0)
                    {
                        return false;
                    }
                    return true;
                }
            }
        }
        /// <summary>
        /// Builds the new program database in order. It copies the current file, clears the year's
        /// transactional tables and sets the new period. It then moves closing totals into
        /// previous-year columns, zeroes current balances and removes settled single-use accounts.
        /// Last, it posts opening entries and optionally transfers plan values. Any exception is
        /// logged, flags the run and skips only the remaining steps of this method.
        /// </summary>
        private void neueProgrammdatenbankAnlegen()
        {
            try
            {
                //neue Datenbank aus vorhandener Datei erstellen
                string pathProgrammdatenbank = string.Empty;

                // The connection serves only to read the file path from its DataSource; it is
                // never opened.
                using (cConnection conn = new cConnection(Provider, Connectionstring))
                {
                    pathProgrammdatenbank = conn.Connection.DataSource;
                }

                ReportProgress?.Invoke("Kopieren der bestehenden Datenbank");
                string destFile = string.Empty;
                // Auto-naming expects an underscore followed by a number. Fibu_5.mdb splits into
                // Fibu and 5.mdb, the extension is removed, 5 becomes 6, and the copy is
                // Fibu_6.mdb in the same folder. CopyTo without overwrite throws if that file
                // already exists, which ends this step with a logged error.
                if (string.IsNullOrEmpty(NeueProgrammdatenbank))
                {
                    System.IO.FileInfo fi = new System.IO.FileInfo(pathProgrammdatenbank);
                    string[] fParts = fi.Name.Split(new char[] { '_' });
                    int counter = cHelper.VarToInt((fParts[1].ToLower().Replace(fi.Extension, "")));
                    counter++;
                    destFile = System.IO.Path.Combine(fi.Directory.FullName, fParts[0] + "_" + counter.ToString() + fi.Extension);
                    fi.CopyTo(destFile);
                    NeueProgrammdatenbank = destFile;
                }
                else
                {
                    System.IO.FileInfo fi = new System.IO.FileInfo(pathProgrammdatenbank);
                    // A caller-supplied target path is overwritten by the copy.
                    fi.CopyTo(NeueProgrammdatenbank, true);
                    destFile = NeueProgrammdatenbank;
                }

                cAccess textFM = new cAccess();
                // Writes the text file beside the new database with the new period and the
                // client's name and short name. NeueTextdatei records its expected path right
                // after.
                textFM.ProgrammdatenbankTextfile(WJNeuVon, WJNeuBis, destFile, Mandant.Firmenname, Mandant.Kurzbez);
                _neueTextdatei = destFile.Substring(0, destFile.Length - 4) + ".txt";
                // All following changes go through this connection to the copy, so the current
                // database stays untouched.
                using (cConnection conn = new cConnection(Provider, cHelper.BuildConnectionString(destFile)))
                {
                    conn.Open();
                    ReportProgress?.Invoke("Datenbankwerte zurücksetzen");
                    // Deletion comes first so the old year's bookings are gone from the copy
                    // before any balance or open-item work.
                    programmdatenbankTabellenwerteLoeschen(conn);
                    ReportProgress?.Invoke("Neuen Zeitraum setzen");
                    programmdatenbankZeitraumSetzen(conn);
                    // Open items are only prepared for carry-over when customers or suppliers are
                    // opened. For any group not opened, its open-item tables are emptied further
                    // down.
                    if (DebitorenEroeffnen || KreditorenEroeffnen)
                    {
                        ReportProgress?.Invoke("offene Posten aktualisieren");
                        programmdatenbankOffenePostenAktualisieren(conn);
                    }
                    ReportProgress?.Invoke("Salden aktualisieren");
                    // Must run before programmdatenbankSaldenZuruecksetzen. It copies each
                    // account's Soll+Anfangssoll and Haben+Anfangshaben into the previous-year
                    // columns, and the reset then zeroes the source columns.
                    programmdatenbankVorjahresSollHabenAktualisieren(conn);
                    programmdatenbankSaldenZuruecksetzen(conn);
                    ReportProgress?.Invoke("GuV Vortrag");
                    // Runs after the per-account copy, so the profit/loss account's previous-year
                    // value is overwritten with the year result taken from the current database.
                    programmdatenbankGewinnVerlustVortragen(conn);
                    if (!DebitorenEroeffnen)
                    {
                        // Without customer opening, all customer open items are discarded so none
                        // survive without a matching opening balance.
                        programmdatenbankOPSaldenZueruecksetzen(conn, true);
                    }
                    if (!KreditorenEroeffnen)
                    {
                        programmdatenbankOPSaldenZueruecksetzen(conn, false);
                    }
                    // Sets the open-item matching setting to true in every settings row of the new
                    // database.
                    using (cCommand cmdEinst = new cCommand("UPDATE Einstellungen SET OP_Abgleich_moeglich=@OPAbgleich", conn))
                    {
                        cmdEinst.Parameters.Add(new cParameter("@OPAbgleich", true));
                        cmdEinst.ExecuteNonQuery();
                    }
                    ReportProgress?.Invoke("Einmalkonten behandeln");
                    // Runs after Buchungen was emptied in the copy, which is why einmalkonten sums
                    // bookings from the current database.
                    einmalkonten(conn);

                }
                ReportProgress?.Invoke("Eröffnungsbuchungen erstellen");
                // Opening entries are posted after the connection above is closed; each posting
                // opens its own connection to the new file.
                ebBuchungenErstellen(cHelper.BuildConnectionString(destFile));
                //Planwerte übernehmen
                if (PlanwerteEintragen)
                {
                    ReportProgress?.Invoke("Planwerte übernehmen");
                    // Reads plan values from the current database and writes them into the copy,
                    // whose Konten_Planwerte table was emptied earlier. Messages go to
                    // Protokolltext.
                    helper.PlanwerteUebernehmen(Connectionstring, cHelper.BuildConnectionString(destFile), Provider, EinstellungVon, Protokolltext);
                }
            }
            catch (System.Exception ex)
            {
                Protokolltext.Append("Fehler bei Jahreswechsel der bestehenden Programmdatenbank - " + ex.Message);
                FehlerAufgetreten = true;
            }
        }

        /// <summary>
        /// Posts opening entries (EB) into the new database from the current database's balances.
        /// First comes one profit/loss carry-forward entry, then one entry per qualifying account
        /// with a nonzero balance. It returns at once when no account group is selected. Document
        /// numbers start at 1 and only advance after a successful posting, so a failed entry leaves
        /// no gap.
        /// </summary>
        private void ebBuchungenErstellen(string connectionstring)
        {
            if (!BestandskontenEroeffnen && !NurZahlungsmittelkontenEroeffnen && !DebitorenEroeffnen && !KreditorenEroeffnen)
            {
                return;
            }
            // Formatted with {0:000#} into four digits, so 1 becomes 0001 and 12 becomes 0012.
            int currentCounter = 1;
            //Gewinn/Verlust-Vortrag eröffnen
            if (BestandskontenEroeffnen && !NurZahlungsmittelkontenEroeffnen)
            {
                using (SMSDatenbank accDB = new SMSDatenbank())
                {
                    accDB.Conn = new cConnection(Provider, connectionstring);
                    accDB.Conn.Open();
                    ReportProgress?.Invoke("EB-Buchung " + kontonummerErmitteln(PflichtkontoErgebnisvortrag, accDB.Conn));
                    // Year result from the revenue and expense accounts of the current database.
                    double saldoGuV = gewinnVerlustAktuelleProgrammdatenbank();
                    using (cConnection conn2 = new cConnection(Provider, Connectionstring))
                    {
                        conn2.Open();
                        //Vortrag vorhandener EB berücksichtigen
                        double saldoBestandskontoEB = 0;
                        using (cCommand cmd2Vor = new cCommand("SELECT Anfangshaben, Haben, Anfangssoll, Soll FROM Konten WHERE Nr=@Gewinnvortragkonto", conn2))
                        {
                            cmd2Vor.Parameters.Add(new cParameter("@Gewinnvortragkonto", PflichtkontoErgebnisvortrag));
                            DbDataReader reader2Vor = cmd2Vor.ExecuteReader();
                            if (reader2Vor.HasRows)
                            {
                                reader2Vor.Read();
                                // Any balance already on the carry-forward account (credit minus
                                // debit, opening plus current) is added to the year result. For
                                // example, a result of 3000 credit and 2000 already on the account
                                // give an opening of 5000.
                                saldoBestandskontoEB = cHelper.Round(cHelper.VarToDbl(reader2Vor["Anfangshaben"]) + cHelper.VarToDbl(reader2Vor["Haben"]) - cHelper.VarToDbl(reader2Vor["Anfangssoll"]) - cHelper.VarToDbl(reader2Vor["Soll"]), 2);
                            }
                            reader2Vor.Close();
                        }
                        //EbBuchung Gewinn/Verlust Vortragskonto erstellen
                        saldoGuV = cHelper.Round(saldoGuV + saldoBestandskontoEB, 2);
                    }
                    cBuchung ebBuchung = new cBuchung(accDB);
                    ebBuchung.Systembenutzer = Systembenutzer;
                    ebBuchung.Belegdatum = WJNeuVon;
                    ebBuchung.Buchungszeilen = new System.Collections.Generic.List<cBuchungszeile>();
                    ebBuchung.Systembenutzer = Systembenutzer;
                    ebBuchung.Oesterreich = OesterreichischeVersion;
                    ebBuchung.KeineOPVerwaltung = true;
                    cBuchungszeile buchungszeile1 = new cBuchungszeile();
                    buchungszeile1.datenbank = accDB;
                    buchungszeile1.EBBuchung = true;
                    buchungszeile1.Belegdatum = WJNeuVon;
                    buchungszeile1.Belegkreis = "EB";
                    buchungszeile1.Belegnummer = string.Format("{0:000#}", currentCounter);
                    buchungszeile1.Buchungstext = "EB-Buchung";
                    // The amount is always positive; the sign only chooses the sides. For +5000, a
                    // credit surplus, the carry-forward account is credited and the balance-sheet
                    // counter-account debited; for -5000 the sides swap. Unlike the account loop
                    // below, this entry is attempted even when the sum is 0.
                    buchungszeile1.Buchungsbetrag = System.Math.Abs(saldoGuV);
                    if (saldoGuV > 0)
                    {
                        buchungszeile1.Sollkonto_Nr = PflichtkontoSaldovortragBestandskonto;
                        buchungszeile1.Habenkonto_Nr = PflichtkontoErgebnisvortrag;
                    }
                    else
                    {
                        buchungszeile1.Sollkonto_Nr = PflichtkontoErgebnisvortrag;
                        buchungszeile1.Habenkonto_Nr = PflichtkontoSaldovortragBestandskonto;
                    }
                    ebBuchung.Buchungszeilen.Add(buchungszeile1);
                    string errormessage1 = string.Empty;
                    // Verbuchen reports a failure through errormessage1 and its return value. The
                    // failure is logged with the account number and flags the run, and the
                    // document counter does not advance.
                    if (!ebBuchung.Verbuchen(true, false, ref errormessage1))
                    {
                        Protokolltext.Append("Konto: " + kontonummerErmitteln(PflichtkontoErgebnisvortrag, accDB.Conn) + ", Fehler: " + errormessage1);
                        FehlerAufgetreten = true;
                    }
                    else
                    {
                        // The log suffix is S for a negative, debit balance and H otherwise, with
                        // the absolute amount formatted to two decimals.
                        Protokolltext.Append("Konto: " + kontonummerErmitteln(PflichtkontoErgebnisvortrag, accDB.Conn) + " mit einem Saldo von " + string.Format("{0:n2}", Math.Abs(saldoGuV)) + (saldoGuV < 0 ? " S" : " H") + " eröffnet");
                        currentCounter++;
                    }
                    Protokolltext.Append(System.Environment.NewLine);
                    accDB.Conn.Close();
                }
            }

            //Bestandskonten, Zahlungsmittel, Debitoren, Kreditoren
            StringBuilder sbWhere = new StringBuilder();
            sbWhere.Append(" WHERE ");
            sbWhere.Append("(Nr<>@GewinnVerlustvortrag AND Nr<>@PflichtkontoGewinnVerlust AND Nr<>@SaldovortragBestandskonten AND Nr<>@SaldovortragDebitor AND Nr<>@SaldovortragKreditor) AND ");
            if (BestandskontenEroeffnen || NurZahlungsmittelkontenEroeffnen)
            {
                if (!NurZahlungsmittelkontenEroeffnen)
                {
                    sbWhere.Append("(Sachkontoart=@Bestandskonto OR Sachkontoart=@Bank OR Sachkontoart=@Kasse OR Sachkontoart=@Vorsteuer OR Sachkontoart=@Umsatzsteuer OR Sachkontoart=@VorsteuerEU OR ");
                    sbWhere.Append("Sachkontoart=@UmsatzsteuerEU OR Sachkontoart=@VorsteuerBauleistungen OR Sachkontoart=@UmsatzsteuerBauleistungen OR Sachkontoart=@Einfuhrumsatzsteuer");
                }
                else
                {
                    sbWhere.Append("(Sachkontoart=@Bank OR Sachkontoart=@Kasse");
                }
            }
            // OR is prefixed only when an earlier group was added, which keeps the clause well
            // formed when customers are the first group.
            if (DebitorenEroeffnen)
            {
                if (BestandskontenEroeffnen || NurZahlungsmittelkontenEroeffnen)
                {
                    sbWhere.Append(" OR ");
                }
                sbWhere.Append(" Sachkontoart=@Debitorenkonto");
            }
            if (KreditorenEroeffnen)
            {
                if (BestandskontenEroeffnen || NurZahlungsmittelkontenEroeffnen || DebitorenEroeffnen)
                {
                    sbWhere.Append(" OR ");
                }
                sbWhere.Append(" Sachkontoart=@Kreditorenkonto");
            }
            // Closes the group opened in the balance-sheet branch; no parenthesis was opened when
            // only customers or suppliers are selected.
            if (BestandskontenEroeffnen || NurZahlungsmittelkontenEroeffnen)
            {
                sbWhere.Append(")");
            }

            DataTable dtKonten = new DataTable();
            // Balances are read from the current database, since the copy's Soll/Haben values have
            // already been zeroed.
            using (RalvaFen.cConnection connAlt = new cConnection(Provider, Connectionstring))
            {
                connAlt.Open();
                using (cCommand cmd = new cCommand("SELECT Nr, Kontonummer, Sachkontoart, Anfangshaben, Anfangshaben_2, Haben, Haben_2, Anfangssoll, Anfangssoll_2, Soll, Soll_2, Waehrungennr FROM Konten " +
                                                    sbWhere.ToString() + " ORDER BY Kontonummer", connAlt))
                {
                    // Parameters are added in the order their placeholders appear in the text,
                    // inside the same conditions that added the WHERE parts. This keeps them
                    // aligned for position-based providers such as OLE DB.
                    cmd.Parameters.Add(new cParameter("@GewinnVerlustvortrag", PflichtkontoErgebnisvortrag));
                    cmd.Parameters.Add(new cParameter("@PflichtkontoGewinnVerlust", PflichtkontoJahresgewinnVerlust));
                    cmd.Parameters.Add(new cParameter("@SaldovortragBestandskonten", PflichtkontoSaldovortragBestandskonto));
                    cmd.Parameters.Add(new cParameter("@SaldovortragDebitor", PflichtkontoSaldovortragDebitoren));
                    cmd.Parameters.Add(new cParameter("@SaldovortragKreditor", PflichtkontoSaldovortragKreditoren));
                    if (BestandskontenEroeffnen || NurZahlungsmittelkontenEroeffnen)
                    {
                        if (!NurZahlungsmittelkontenEroeffnen)
                        {
                            cmd.Parameters.Add(new cParameter("@Bestandskonto", SMST_Win1AFiBu.EnumKONTO_SAKO_ART.KONTO_SAKO_ART_Bestandskonto));
                            cmd.Parameters.Add(new cParameter("@Bank", SMST_Win1AFiBu.EnumKONTO_SAKO_ART.KONTO_SAKO_ART_Bank));
                            cmd.Parameters.Add(new cParameter("@Kasse", SMST_Win1AFiBu.EnumKONTO_SAKO_ART.KONTO_SAKO_ART_Kasse));
                            cmd.Parameters.Add(new cParameter("@Vorsteuer", SMST_Win1AFiBu.EnumKONTO_SAKO_ART.KONTO_SAKO_ART_VST_Konto));
                            cmd.Parameters.Add(new cParameter("@Umsatzsteuer", SMST_Win1AFiBu.EnumKONTO_SAKO_ART.KONTO_SAKO_ART_UST_Konto));
                            cmd.Parameters.Add(new cParameter("@VorsteuerEU", SMST_Win1AFiBu.EnumKONTO_SAKO_ART.KONTO_SAKO_ART_VST_Konto_EU));
                            cmd.Parameters.Add(new cParameter("@UmsatzsteuerEU", SMST_Win1AFiBu.EnumKONTO_SAKO_ART.KONTO_SAKO_ART_UST_Konto_EU));
                            cmd.Parameters.Add(new cParameter("@VorsteuerBauleistungen", SMST_Win1AFiBu.EnumKONTO_SAKO_ART.KONTO_SAKO_ART_VST_Konto_Bauleistungen));
                            cmd.Parameters.Add(new cParameter("@UmsatzsteuerBauleistungen", SMST_Win1AFiBu.EnumKONTO_SAKO_ART.KONTO_SAKO_ART_UST_Konto_Bauleistungen));
                            cmd.Parameters.Add(new cParameter("@Einfuhrumsatzsteuer", SMST_Win1AFiBu.EnumKONTO_SAKO_ART.KONTO_SAKO_ART_EUST_Konto));
                        }
                        else
                        {
                            cmd.Parameters.Add(new cParameter("@Bank", SMST_Win1AFiBu.EnumKONTO_SAKO_ART.KONTO_SAKO_ART_Bank));
                            cmd.Parameters.Add(new cParameter("@Bank", SMST_Win1AFiBu.EnumKONTO_SAKO_ART.KONTO_SAKO_ART_Kasse));
                        }
                    }
                    if (DebitorenEroeffnen)
                    {
                        cmd.Parameters.Add(new cParameter("@Debitorenkonto", SMST_Win1AFiBu.EnumKONTO_SAKO_ART.KONTO_SAKO_ART_Debitorenkonto));
                    }
                    if (KreditorenEroeffnen)
                    {
                        cmd.Parameters.Add(new cParameter("@Kreditorenkonto", SMST_Win1AFiBu.EnumKONTO_SAKO_ART.KONTO_SAKO_ART_Kreditorenkonto));
                    }
                    DbDataReader readKonten = cmd.ExecuteReader();
                    // The rows are buffered in a DataTable so the connection to the current
                    // database is closed before any posting starts.
                    dtKonten.Load(readKonten);
                    readKonten.Close();
                }
            }
            foreach (DataRow dr in dtKonten.Rows)
            {
                // The balance is credit minus debit including opening values, rounded to two
                // places. Anfangshaben 0 + Haben 1500 - Anfangssoll 200 - Soll 800 gives 500, a
                // credit balance. Accounts whose balance is 0 get no entry and use no document
                // number.
                double saldo = cHelper.Round(cHelper.VarToDbl(dr["Anfangshaben"]) + cHelper.VarToDbl(dr["Haben"]) - cHelper.VarToDbl(dr["Anfangssoll"]) - cHelper.VarToDbl(dr["Soll"]), 2);
                if (saldo != 0)
                {
                    ReportProgress?.Invoke("EB-Buchung " + cHelper.VarToString(dr["Kontonummer"]));
                    // Each account gets its own SMSDatenbank and connection to the new file,
                    // disposed after its posting.
                    using (SMSDatenbank accDB = new SMSDatenbank())
                    {
                        accDB.Conn = new cConnection(Provider, connectionstring);
                        accDB.Conn.Open();
                        cBuchung ebBuchung = new cBuchung(accDB);
                        ebBuchung.Systembenutzer = Systembenutzer;
                        ebBuchung.Belegdatum = WJNeuVon;
                        ebBuchung.Buchungszeilen = new System.Collections.Generic.List<cBuchungszeile>();
                        ebBuchung.Systembenutzer = Systembenutzer;
                        ebBuchung.Oesterreich = OesterreichischeVersion;
                        ebBuchung.KeineOPVerwaltung = true;
                        cBuchungszeile buchungszeile1 = new cBuchungszeile();
                        buchungszeile1.datenbank = accDB;
                        buchungszeile1.EBBuchung = true;
                        buchungszeile1.Belegdatum = WJNeuVon;
                        buchungszeile1.Belegkreis = "EB";
                        buchungszeile1.Belegnummer = string.Format("{0:000#}", currentCounter);
                        buchungszeile1.Buchungstext = "EB-Buchung";
                        // Foreign-currency accounts (nonzero Waehrungennr) get a rate equal to the
                        // ratio of the _2 balance to the main balance, rounded to 15 places. A
                        // main balance of 1000 and a _2 balance of 1100 give 1.1. A zero _2
                        // balance leaves the rate at 1; the main balance cannot be 0 here because
                        // of the check above.
                        if (cHelper.VarToInt(dr["Waehrungennr"]) != 0)
                        {
                            //Fremdwährungskurs ermitteln
                            double kurs = 1;
                            double saldo2 = cHelper.Round(cHelper.VarToDbl(dr["Anfangshaben_2"]) + cHelper.VarToDbl(dr["Haben_2"]) - cHelper.VarToDbl(dr["Anfangssoll_2"]) - cHelper.VarToDbl(dr["Soll_2"]), 2);
                            if (saldo2 != 0)
                            {
                                kurs = cHelper.Round(Math.Abs(saldo2) / Math.Abs(saldo), 15);
                            }
                            buchungszeile1.Kurs = kurs;
                        }
                        buchungszeile1.Buchungsbetrag = Math.Abs(saldo);
                        // For a positive, credit balance the account is credited and the group's
                        // carry-forward account debited; for a debit balance it is the other way
                        // round. Customer and supplier accounts use their own carry-forward
                        // accounts, and every other type uses the balance-sheet one.
                        if (saldo > 0)
                        {
                            switch (cHelper.VarToInt(dr["Sachkontoart"]))
                            {
                                case (int)SMST_Win1AFiBu.EnumKONTO_SAKO_ART.KONTO_SAKO_ART_Debitorenkonto:
                                    buchungszeile1.Sollkonto_Nr = PflichtkontoSaldovortragDebitoren;
                                    break;
                                case (int)SMST_Win1AFiBu.EnumKONTO_SAKO_ART.KONTO_SAKO_ART_Kreditorenkonto:
                                    buchungszeile1.Sollkonto_Nr = PflichtkontoSaldovortragKreditoren;
                                    break;
                                default:
                                    buchungszeile1.Sollkonto_Nr = PflichtkontoSaldovortragBestandskonto;
                                    break;
                            }

                            buchungszeile1.Habenkonto_Nr = (cHelper.VarToInt(dr["Nr"]));
                        }
                        else
                        {
                            buchungszeile1.Sollkonto_Nr = (cHelper.VarToInt(dr["Nr"]));
                            switch (cHelper.VarToInt(dr["Sachkontoart"]))
                            {
                                case (int)SMST_Win1AFiBu.EnumKONTO_SAKO_ART.KONTO_SAKO_ART_Debitorenkonto:
                                    buchungszeile1.Habenkonto_Nr = PflichtkontoSaldovortragDebitoren;
                                    break;
                                case (int)SMST_Win1AFiBu.EnumKONTO_SAKO_ART.KONTO_SAKO_ART_Kreditorenkonto:
                                    buchungszeile1.Habenkonto_Nr = PflichtkontoSaldovortragKreditoren;
                                    break;
                                default:
                                    buchungszeile1.Habenkonto_Nr = PflichtkontoSaldovortragBestandskonto;
                                    break;
                            }


                        }
                        ebBuchung.Buchungszeilen.Add(buchungszeile1);
                        string errormessage1 = string.Empty;
                        if (!ebBuchung.Verbuchen(true, false, ref errormessage1))
                        {
                            Protokolltext.Append("Konto: " + cHelper.VarToString(dr["Kontonummer"]) + ", Fehler: " + errormessage1);
                            FehlerAufgetreten = true;
                        }
                        else
                        {
                            Protokolltext.Append("Konto: " + cHelper.VarToString(dr["Kontonummer"]) + " mit einem Saldo von " + string.Format("{0:n2}", Math.Abs(saldo)) + (saldo < 0 ? " S" : " H") + " eröffnet");
                            currentCounter++;
                        }
                        Protokolltext.Append(System.Environment.NewLine);
                        accDB.Conn.Close();
                    }
                }
            }
        }
        /// <summary>
        /// Translates an account record number into its display account number by querying the
        /// current database through cSachkonto. It returns an empty string when no row matches and
        /// is used only for progress and log text.
        /// </summary>
        private string kontonummerErmitteln(int kontonr, cConnection conn)
        {
            cSachkonto account = new cSachkonto(Connectionstring, Provider);
            ListDictionary qParameters = new ListDictionary();
            qParameters.Add("Nr", kontonr);
            DataTable dt = account.ErmittleTabellenWerte(qParameters, new string[] { "Kontonummer" });
            if (dt.Rows.Count > 0)
            {
                return cHelper.VarToString(dt.Rows[0]["Kontonummer"]);
            }
            return string.Empty;
        }
        /// <summary>
        /// Empties the open-item, history and tax-rate tables chosen by the flag. It is called for
        /// a customer or supplier group that is not being opened.
        /// </summary>
        private void programmdatenbankOPSaldenZueruecksetzen(cConnection connNeu, bool debitoren)
        {
            string tab1 = debitoren ? "Debitoren_OP" : "Kreditoren_OP";
            string tab2 = debitoren ? "Debitoren_OP_Historie" : "Kreditoren_OP_Historie";
            string tab3 = debitoren ? "Debitoren_OP_Steuersaetze" : "Debitoren_OP_Steuersaetze";

            using (cCommand cmdOPDeb = new cCommand("DELETE * FROM " + tab1, connNeu))
            {
                cmdOPDeb.ExecuteNonQuery();
            }
            using (cCommand cmdOPDeb = new cCommand("DELETE * FROM " + tab2, connNeu))
            {
                cmdOPDeb.ExecuteNonQuery();
            }
            using (cCommand cmdOPDeb = new cCommand("DELETE * FROM " + tab3, connNeu))
            {
                cmdOPDeb.ExecuteNonQuery();
            }
        }
        /// <summary>
        /// Sets every current, opening and batch debit/credit column, including the _2 columns, to
        /// 0 on all accounts of the new database.
        /// </summary>
        private void programmdatenbankSaldenZuruecksetzen(cConnection connNeu)
        {
            using (cCommand cmdAB = new cCommand("UPDATE Konten SET Anfangssoll=@Anfangssoll, Soll=@Soll, Anfangssoll_2=@Anfangssoll_2, Soll_2=@Soll_2, Stapelbuchung_Soll=@Stapelbuchung_Soll, Stapelbuchung_Soll_2=@Stapelbuchung_Soll_2, " +
                                    "AnfangsHaben=@AnfangsHaben, Haben=@Haben, AnfangsHaben_2=@Anfangshaben_2, Haben_2=@Haben_2, Stapelbuchung_Haben=@Stapelbuchung_Haben, Stapelbuchung_Haben_2=@Stapelbuchung_Haben_2", connNeu))
            {
                cmdAB.Parameters.Add(new cParameter("@Anfangssoll", 0));
                cmdAB.Parameters.Add(new cParameter("@Soll", 0));
                cmdAB.Parameters.Add(new cParameter("@Anfangssoll_2", 0));
                cmdAB.Parameters.Add(new cParameter("@Soll_2", 0));
                cmdAB.Parameters.Add(new cParameter("@Stapelbuchung_Soll", 0));
                cmdAB.Parameters.Add(new cParameter("@Stapelbuchung_Soll_2", 0));
                cmdAB.Parameters.Add(new cParameter("@Anfangshaben", 0));
                cmdAB.Parameters.Add(new cParameter("@Haben", 0));
                cmdAB.Parameters.Add(new cParameter("@Anfangshaben_2", 0));
                cmdAB.Parameters.Add(new cParameter("@Haben_2", 0));
                cmdAB.Parameters.Add(new cParameter("@Stapelbuchung_Haben", 0));
                cmdAB.Parameters.Add(new cParameter("@Stapelbuchung_Haben_2", 0));
                cmdAB.ExecuteNonQuery();
            }
        }
        /// <summary>
        /// Sums opening plus current credits minus debits over the revenue and expense accounts of
        /// the current database, rounded to two places. Credits of 10000 and debits of 7000 give
        /// 3000, a credit surplus. Because it reads the current database, it returns the old year's
        /// result even while the copy is being processed.
        /// </summary>
        private double gewinnVerlustAktuelleProgrammdatenbank()
        {
            double saldoGuV = 0;
            using (cConnection conn = new cConnection(Provider, Connectionstring))
            {
                conn.Open();
                using (cCommand cmd = new cCommand("SELECT SUM(Anfangshaben) AS sumAnfangshaben, SUM(Haben) AS sumHaben, SUM(Anfangssoll) AS sumAnfangssoll, SUM(Soll) AS sumSoll FROM Konten " +
                                                    "WHERE Sachkontoart=@Ertragskonto OR Sachkontoart=@Aufwandskonto", conn))
                {
                    cmd.Parameters.Add(new cParameter("@Ertragskonto", SMST_Win1AFiBu.EnumKONTO_SAKO_ART.KONTO_SAKO_ART_Ertragskonto));
                    cmd.Parameters.Add(new cParameter("@Aufwandskonto", SMST_Win1AFiBu.EnumKONTO_SAKO_ART.KONTO_SAKO_ART_Aufwandskonto));
                    DbDataReader read = cmd.ExecuteReader();
                    if (read.HasRows)
                    {
                        read.Read();
                        saldoGuV = cHelper.Round(cHelper.VarToDbl(read["sumAnfangshaben"]) + cHelper.VarToDbl(read["sumHaben"]) - (cHelper.VarToDbl(read["sumAnfangssoll"]) + cHelper.VarToDbl(read["sumSoll"])), 2);
                    }
                    read.Close();
                }
            }
            return saldoGuV;
        }
        /// <summary>
        /// A positive result goes into the previous-year credit columns of the profit/loss account.
        /// Zero or a negative result goes into the debit columns as an absolute value, so -1200
        /// writes 1200 to Vorjahressoll. The opposite side keeps what
        /// programmdatenbankVorjahresSollHabenAktualisieren wrote.
        /// </summary>
        private void programmdatenbankGewinnVerlustVortragen(cConnection connNeu)
        {
            double saldoGuV = gewinnVerlustAktuelleProgrammdatenbank();
            if (saldoGuV > 0)
            {
                using (cCommand cmd = new cCommand("UPDATE Konten SET Vorjahreshaben=@Vorjahreshaben, Vorjahreshaben_2=@Vorjahreshaben_2 WHERE Nr=@Nr", connNeu))
                {
                    cmd.Parameters.Add(new cParameter("@Vorjahreshaben", saldoGuV));
                    cmd.Parameters.Add(new cParameter("@Vorjahreshaben_2", saldoGuV));
                    cmd.Parameters.Add(new cParameter("@Nr", PflichtkontoJahresgewinnVerlust));
                    cmd.ExecuteNonQuery();
                }
            }
            else
            {
                using (cCommand cmd = new cCommand("UPDATE Konten SET Vorjahressoll=@Vorjahressoll, Vorjahressoll_2=@Vorjahressoll_2 WHERE Nr=@Nr", connNeu))
                {
                    cmd.Parameters.Add(new cParameter("@Vorjahressoll", Math.Abs(saldoGuV)));
                    cmd.Parameters.Add(new cParameter("@Vorjahressoll_2", Math.Abs(saldoGuV)));
                    cmd.Parameters.Add(new cParameter("@Nr", PflichtkontoJahresgewinnVerlust));
                    cmd.ExecuteNonQuery();
                }
            }
        }
        /// <summary>
        /// Copies each account's year totals into the previous-year columns, opening plus current
        /// per side, rounded to two places. Anfangssoll 200 and Soll 800.25 give Vorjahressoll
        /// 1000.25. One update per account runs while the reader on the same connection is still
        /// open.
        /// </summary>
        private void programmdatenbankVorjahresSollHabenAktualisieren(cConnection connNeu)
        {
            using (cCommand cmd = new cCommand("SELECT Nr, Soll, Anfangssoll, Haben, Anfangshaben, Soll_2, Anfangssoll_2, Haben_2, Anfangshaben_2 FROM Konten ORDER BY Kontonummer", connNeu))
            {
                DbDataReader read = cmd.ExecuteReader();
                while (read.Read())
                {
                    using (cCommand cmdVorj = new cCommand("UPDATE Konten SET Vorjahressoll=@Vorjahressoll, Vorjahreshaben=@Vorjahreshaben, Vorjahressoll_2=@Vorjahressoll_2, Vorjahreshaben_2=@Vorjahreshaben_2 WHERE Nr=@Nr", connNeu))
                    {
                        cmdVorj.Parameters.Add(new cParameter("@Vorjahressoll", cHelper.Round(cHelper.VarToDbl(read["Soll"]) + cHelper.VarToDbl(read["Anfangssoll"]), 2)));
                        cmdVorj.Parameters.Add(new cParameter("@Vorjahreshaben", cHelper.Round(cHelper.VarToDbl(read["Haben"]) + cHelper.VarToDbl(read["Anfangshaben"]), 2)));
                        cmdVorj.Parameters.Add(new cParameter("@Vorjahressoll_2", cHelper.Round(cHelper.VarToDbl(read["Soll_2"]) + cHelper.VarToDbl(read["Anfangssoll_2"]), 2)));
                        cmdVorj.Parameters.Add(new cParameter("@Vorjahreshaben_2", cHelper.Round(cHelper.VarToDbl(read["Haben_2"]) + cHelper.VarToDbl(read["Anfangshaben_2"]), 2)));
                        cmdVorj.Parameters.Add(new cParameter("@Nr", cHelper.VarToInt(read["Nr"])));
                        cmdVorj.ExecuteNonQuery();
                    }
                }
            }
        }
        /// <summary>
        /// Prepares open items for carry-over in both the customer and supplier tables, whichever
        /// group is opened.
        /// </summary>
        private void programmdatenbankOffenePostenAktualisieren(cConnection connNeu)
        {
            // Clears the booking number and date on every history entry, since the bookings they
            // point at were deleted from the new database.
            using (cCommand cmd = new cCommand("UPDATE Debitoren_OP_Historie SET Buchung_Nummer=@Buchungnummer, Buchung_Datum=@BuchungDatum", connNeu))
            {
                cmd.Parameters.Add(new cParameter("@Buchungnummer", DBNull.Value));
                cmd.Parameters.Add(new cParameter("@BuchungDatum", DBNull.Value));
                cmd.ExecuteNonQuery();
            }
            using (cCommand cmd = new cCommand("UPDATE Kreditoren_OP_Historie SET Buchung_Nummer=@Buchungnummer, Buchung_Datum=@BuchungDatum", connNeu))
            {
                cmd.Parameters.Add(new cParameter("@Buchungnummer", DBNull.Value));
                cmd.Parameters.Add(new cParameter("@BuchungDatum", DBNull.Value));
                cmd.ExecuteNonQuery();
            }
            for (int i = 0; i <= 1; i++)
            {
                string tab1 = i == 0 ? "Debitoren_OP" : "Kreditoren_OP";
                string tab2 = i == 0 ? "Debitoren_OP_Historie" : "Kreditoren_OP_Historie";
                // Stores each open item's current Nr in NrVorjahr.
                using (cCommand cmd = new cCommand("UPDATE " + tab1 + " SET NrVorjahr=Nr", connNeu))
                {
                    cmd.ExecuteNonQuery();
                }
                // Clears MaxPosVorjahr on every item first, so items without history end up null.
                using (cCommand cmd = new cCommand("UPDATE " + tab1 + " SET MaxPosVorjahr=@MaxPosVorjahr", connNeu))
                {
                    cmd.Parameters.Add(new cParameter("@MaxPosVorjahr", DBNull.Value));
                    cmd.ExecuteNonQuery();
                }
                // Finds the highest history position per open item. Only maxima above 0 are
                // written, matching the history's OPNr to the item's Nr.
                using (cCommand cmd = new cCommand("SELECT MAX([Position]) AS maxPos, OPNr FROM " + tab2 + " GROUP BY OPNr", connNeu))
                {
                    using (DataTable dtMaxPos = new DataTable())
                    {
                        DbDataReader readMaxPos = cmd.ExecuteReader();
                        dtMaxPos.Load(readMaxPos);
                        readMaxPos.Close();
                        double currentCnt = 0;
                        foreach (System.Data.DataRow drMaxPos in dtMaxPos.Rows)
                        {
                            if (cHelper.VarToInt(drMaxPos["maxPos"]) > 0)
                            {
                                using (cCommand cmdMaxPos = new cCommand("UPDATE " + tab1 + " SET MaxPosVorjahr=@MaxPosVorjahr WHERE Nr=@Nr", connNeu))
                                {
                                    cmdMaxPos.Parameters.Add(new cParameter("@MaxPosVorjahr", cHelper.VarToInt(drMaxPos["maxPos"])));
                                    cmdMaxPos.Parameters.Add(new cParameter("@Nr", cHelper.VarToInt(drMaxPos["OPNr"])));
                                    cmdMaxPos.ExecuteNonQuery();
                                }
                            }

                            currentCnt++;
                            // Percent of processed groups, computed in double arithmetic: 50 of
                            // 200 rows gives 25. The loop body only runs when rows exist, so the
                            // divisor is never 0 here.
                            double percent = currentCnt / dtMaxPos.Rows.Count * 100;
                            ReportProgress?.Invoke(tab1 + " zu " + (string.Format("{0:n2}", percent)) + " % aktualisiert");
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Sets the new fiscal-year range on every Einstellungen row, lifts the posting lock and
        /// clears the date up to which VAT returns were filed.
        /// </summary>
        private void programmdatenbankZeitraumSetzen(cConnection connNeu)
        {
            using (cCommand cmdAB = new cCommand("UPDATE Einstellungen SET Von=@Von, Bis=@Bis, Buchungssperre=@Buchungssperre, USt_VA_erfolgte_bis=@UVABis", connNeu))
            {
                cmdAB.Parameters.Add(new cParameter("@Von", WJNeuVon));
                cmdAB.Parameters.Add(new cParameter("@Bis", WJNeuBis));
                cmdAB.Parameters.Add(new cParameter("@Buchungssperre", false));
                cmdAB.Parameters.Add(new cParameter("@UVABis", DBNull.Value));
                cmdAB.ExecuteNonQuery();
            }
        }
        /// <summary>
        /// Empties the year's transactional tables in the new database, among them bookings, batch
        /// bookings, manual accounts, document-number counters, valuation rates, VAT and
        /// form-recognition data, plan values and depreciation bookings. The Konten table itself is
        /// not touched here. Dunning data is removed fully, or down to the latest run, depending on
        /// LetztenMahnlaufUebernehmen.
        /// </summary>
        private void programmdatenbankTabellenwerteLoeschen(cConnection connNeu)
        {
            using (cCommand cmdAB = new cCommand("DELETE * FROM manuelle_Konten", connNeu))
            {
                cmdAB.ExecuteNonQuery();
            }
            using (cCommand cmdAB = new cCommand("DELETE * FROM Buchungen", connNeu))
            {
                cmdAB.ExecuteNonQuery();
            }
            using (cCommand cmdAB = new cCommand("DELETE * FROM Stapel_Buchungen", connNeu))
            {
                cmdAB.ExecuteNonQuery();
            }
            if (!LetztenMahnlaufUebernehmen)
            {
                using (cCommand cmdAB = new cCommand("DELETE * FROM Mahnungen", connNeu))
                {
                    cmdAB.ExecuteNonQuery();
                }
                using (cCommand cmdAB = new cCommand("DELETE * FROM Mahnlauf", connNeu))
                {
                    cmdAB.ExecuteNonQuery();
                }
            }
            else
            {
                mahnungenLoeschenExklusiveLetztenMahnlauf(connNeu);
            }
            using (cCommand cmdAB = new cCommand("DELETE * FROM Belegkreis_Nummern", connNeu))
            {
                cmdAB.ExecuteNonQuery();
            }
            using (cCommand cmdAB = new cCommand("DELETE * FROM Umbuchungen_Zahllastkonto", connNeu))
            {
                cmdAB.ExecuteNonQuery();
            }
            using (cCommand cmdAB = new cCommand("DELETE * FROM Debitoren_Kurse_Bewertung", connNeu))
            {
                cmdAB.ExecuteNonQuery();
            }
            using (cCommand cmdAB = new cCommand("DELETE * FROM Kreditoren_Kurse_Bewertung", connNeu))
            {
                cmdAB.ExecuteNonQuery();
            }
            using (cCommand cmdAB = new cCommand("DELETE * FROM Istversteuerung_BuchungenOhneSteuer", connNeu))
            {
                cmdAB.ExecuteNonQuery();
            }

            using (cCommand cmdAB = new cCommand("DELETE * FROM VAT_Gegenstaende", connNeu))
            {
                cmdAB.ExecuteNonQuery();
            }
            using (cCommand cmdAB = new cCommand("DELETE * FROM VAT_Stammdaten", connNeu))
            {
                cmdAB.ExecuteNonQuery();
            }
            using (cCommand cmdAB = new cCommand("DELETE * FROM WEB", connNeu))
            {
                cmdAB.ExecuteNonQuery();
            }
            using (cCommand cmdAB = new cCommand("DELETE * FROM Konsilager", connNeu))
            {
                cmdAB.ExecuteNonQuery();
            }
            using (cCommand cmdAB = new cCommand("DELETE * FROM Konten_Planwerte", connNeu))
            {
                cmdAB.ExecuteNonQuery();
            }
            using (cCommand cmdAB = new cCommand("DELETE * FROM MehrWenigerRechnung", connNeu))
            {
                cmdAB.ExecuteNonQuery();
            }
            using (cCommand cmdAB = new cCommand("DELETE * FROM FormRecognitionValue", connNeu))
            {
                cmdAB.ExecuteNonQuery();
            }
            using (cCommand cmdAB = new cCommand("DELETE * FROM FormRecognitionKeyValue", connNeu))
            {
                cmdAB.ExecuteNonQuery();
            }
            using (cCommand cmdAB = new cCommand("DELETE * FROM FormRecognition", connNeu))
            {
                cmdAB.ExecuteNonQuery();
            }
            using (cCommand cmdAB = new cCommand("DELETE * FROM AFABuchungen", connNeu))
            {
                cmdAB.ExecuteNonQuery();
            }
        }
        /// <summary>
        /// Keeps only the latest dunning run by date. Every Mahnlauf row with another date is
        /// deleted, so several runs on that same latest date all stay, and every notice flagged
        /// historisch is removed. With no Mahnlauf rows the date is null and nothing is deleted.
        /// </summary>
        private void mahnungenLoeschenExklusiveLetztenMahnlauf(cConnection conn)
        {
            DateTime? letztenMahnlauf = null;
            using (cCommand myCMD = new cCommand("SELECT TOP 1 Mahnlauf_Datum FROM Mahnlauf ORDER BY Mahnlauf_Datum DESC", conn))
            {
                letztenMahnlauf = cHelper.VarToDateNull(myCMD.ExecuteScalar());
            }
            if (letztenMahnlauf.HasValue)
            {
                using (cCommand cmd = new cCommand("DELETE FROM Mahnlauf WHERE Mahnlauf_Datum<>@Datum", conn))
                {
                    cmd.Parameters.Add(new cParameter("@Datum", letztenMahnlauf.Value));
                    cmd.ExecuteNonQuery();
                }
                using (cCommand cmd = new cCommand("DELETE FROM Mahnungen WHERE historisch=@historisch", conn))
                {
                    cmd.Parameters.Add(new cParameter("@historisch", true));
                    cmd.ExecuteNonQuery();
                }
            }
        }
        /// <summary>
        /// Builds the new cost-accounting database. It copies the current file with the same naming
        /// scheme as the program database, so Kore_3.mdb becomes Kore_4.mdb. It then drops inactive
        /// cost centres and cost units, resets their balances and deletes all cost bookings. Errors
        /// are logged and flag the run.
        /// </summary>
        private void neueKoreDatenbankAnlegen()
        {
            try
            {
                ReportProgress?.Invoke("Neue KORE Datenbank erstellen");
                //Aktuelle Kostenrechnungsdatenbank
                string pathKORE = string.Empty;

                // The connection only serves to read the file path; it is never opened.
                using (cConnection conn = new cConnection(Provider, KoreConnectionstring))
                {
                    pathKORE = conn.Connection.DataSource;
                }
                //bestehende Datenbank kopieren
                string destFile = string.Empty;
                if (string.IsNullOrEmpty(NeueKoReDatenbank))
                {
                    System.IO.FileInfo fi = new System.IO.FileInfo(pathKORE);
                    string[] fParts = fi.Name.Split(new char[] { '_' });
                    int counter = cHelper.VarToInt(fParts[1].ToLower().Replace(fi.Extension, ""));
                    counter++;
                    destFile = System.IO.Path.Combine(fi.Directory.FullName, fParts[0] + "_" + counter.ToString() + fi.Extension);
                    fi.CopyTo(destFile);
                    NeueKoReDatenbank = destFile;
                }
                else
                {
                    System.IO.FileInfo fi = new System.IO.FileInfo(pathKORE);
                    fi.CopyTo(NeueKoReDatenbank, true);
                    destFile = NeueKoReDatenbank;
                }

                using (cConnection connKore = new cConnection(Provider, cHelper.BuildConnectionString(destFile)))
                {
                    connKore.Open();
                    // Iteration 0 handles Kostenstellen and iteration 1 Kostentraeger; the index
                    // also tells koreSaldoErmitteln which query to use.
                    for (int i = 0; i <= 1; i++)
                    {
                        string tabName = string.Empty;
                        if (i == 0)
                        {
                            tabName = "Kostenstellen";
                        }
                        else
                        {
                            tabName = "Kostentraeger";
                        }
                        // Inactive rows are removed before the balance loop so they get no
                        // carry-over.
                        using (cCommand cmd = new cCommand("DELETE FROM " + tabName + " WHERE Inaktiv=@Inaktiv", connKore))
                        {
                            cmd.Parameters.Add(new cParameter("@Inaktiv", true));
                            cmd.ExecuteNonQuery();
                        }
                        using (cCommand cmd = new cCommand("SELECT Nr, Saldo_beibehalten FROM " + tabName, connKore))
                        {
                            DbDataReader read = cmd.ExecuteReader();
                            DataTable dtLook = new DataTable();
                            dtLook.Load(read);
                            read.Close();
                            foreach (DataRow dr in dtLook.Rows)
                            {
                                double vorjahressoll = 0;
                                double vorjahreshaben = 0;
                                // Only rows with Saldo_beibehalten carry their old debit and
                                // credit totals into the previous-year columns; all others get 0.
                                // Current Soll and Haben are reset to 0 for every row.
                                if (cHelper.VarToBool(dr["Saldo_beibehalten"]))
                                {
                                    // Each call opens its own connection to the current
                                    // cost-accounting database, two calls per carried row.
                                    vorjahressoll = koreSaldoErmitteln(cHelper.VarToInt(dr["Nr"]), true, i == 0 ? true : false);
                                    vorjahreshaben = koreSaldoErmitteln(cHelper.VarToInt(dr["Nr"]), false, i == 0 ? true : false);
                                }
                                using (cCommand cmd2 = new cCommand("UPDATE " + tabName + " SET Soll=@Soll, Haben=@Haben, Vorjahressoll=@Vorjahressoll, Vorjahreshaben=@Vorjahreshaben WHERE Nr=@Nr", connKore))
                                {
                                    cmd2.Parameters.Add(new cParameter("@Soll", 0));
                                    cmd2.Parameters.Add(new cParameter("@Haben", 0));
                                    cmd2.Parameters.Add(new cParameter("@Vorjahressoll", vorjahressoll));
                                    cmd2.Parameters.Add(new cParameter("@Vorjahreshaben", vorjahreshaben));
                                    cmd2.Parameters.Add(new cParameter("@Nr", cHelper.VarToInt(dr["Nr"])));
                                    cmd2.ExecuteNonQuery();
                                }
                            }
                        }
                    }
                    // All cost bookings and their positions are removed from the copy.
                    using (cCommand cmdKB = new cCommand("DELETE FROM Kosten_Buchungen", connKore))
                    {
                        cmdKB.ExecuteNonQuery();
                    }
                    using (cCommand cmdKBP = new cCommand("DELETE FROM Kosten_Buchungen_Positionen", connKore))
                    {
                        cmdKBP.ExecuteNonQuery();
                    }
                }
            }
            catch (System.Exception ex)
            {
                Protokolltext.Append("Fehler bei Jahreswechsel der bestehenden Kostenrechnungsdatenbank - " + ex.Message);
                FehlerAufgetreten = true;
            }
        }
        /// <summary>
        /// Sums variable plus fixed debit or credit amounts for one record from a saved query in
        /// the current cost-accounting database. The kostenstelle flag picks the cost-centre or
        /// cost-unit query, and both are filtered on the same myKostenstelleNr column.
        /// </summary>
        private double koreSaldoErmitteln(int nr, bool soll, bool kostenstelle)
        {
            double ergebnis;
            using (cConnection koreConn = new cConnection(Provider, KoreConnectionstring))
            {
                koreConn.Open();
                string qry = kostenstelle ? "qry_bebuchte_Kostenstellen" : "qry_bebuchte_Kostentraeger";
                if (soll)
                {
                    using (cCommand cmdKorSoll = new cCommand("SELECT SUM(mySollVariabel + mySollFix) AS mySumme FROM " + qry + " WHERE myKostenstelleNr=@Nr", koreConn))
                    {
                        cmdKorSoll.Parameters.Add(new cParameter("@Nr", nr));
                        ergebnis = cHelper.VarToDbl(cmdKorSoll.ExecuteScalar());
                    }
                }
                else
                {
                    using (cCommand cmdKorHaben = new cCommand("SELECT SUM(myHabenVariabel + myHabenFix) AS mySumme FROM " + qry + " WHERE myKostenstelleNr=@Nr", koreConn))
                    {
                        cmdKorHaben.Parameters.Add(new cParameter("@Nr", nr));
                        ergebnis = cHelper.VarToDbl(cmdKorHaben.ExecuteScalar());
                    }
                }
            }
            return ergebnis;
        }

        /// <summary>
        /// Removes single-use accounts from the new database when their bookings in the current
        /// database net to zero. Each account has its own try block, so a failure is logged and the
        /// rest continue; these failures do not set FehlerAufgetreten.
        /// </summary>
        private void einmalkonten(cConnection connNeu)
        {
            //Einmalkonten entfernen
            System.Data.DataTable dtEinmalkonten = new System.Data.DataTable();
            // Candidates come from the copy, but their bookings must be summed from the current
            // database because the copy's Buchungen table is already empty.
            using (cCommand cmdEinmalkonto = new cCommand("SELECT Nr, Kontonummer, Sachkontoart FROM Konten WHERE Einmalkonto=@Einmalkonto", connNeu))
            {
                cmdEinmalkonto.Parameters.Add(new cParameter("@Einmalkonto", true));
                DbDataReader dataReader1 = cmdEinmalkonto.ExecuteReader();
                dtEinmalkonten.Load(dataReader1);
                dataReader1.Close();
            }
            foreach (DataRow dr in dtEinmalkonten.Rows)
            {
                try
                {
                    bool nurVortrag = false;
                    double saldoSoll = 0;
                    double saldoHaben = 0;
                    using (cConnection conn = new cConnection(Provider, Connectionstring))
                    {
                        conn.Open();
                        using (cCommand cmdBuchSoll = new cCommand("SELECT SUM(Sollbetrag) AS SumSoll FROM Buchungen WHERE Sollkonto=@Sollkonto", conn))
                        {
                            cmdBuchSoll.Parameters.Add(new cParameter("@Sollkonto", cHelper.VarToInt(dr["Nr"])));
                            saldoSoll = cHelper.VarToDbl(cmdBuchSoll.ExecuteScalar());
                        }
                        using (cCommand cmdBuchHaben = new cCommand("SELECT SUM(Habenbetrag) AS SumHaben FROM Buchungen WHERE Habenkonto=@Habenkonto", conn))
                        {
                            cmdBuchHaben.Parameters.Add(new cParameter("@Habenkonto", cHelper.VarToInt(dr["Nr"])));
                            saldoHaben = cHelper.VarToDbl(cmdBuchHaben.ExecuteScalar());
                        }
                        // Debit total minus credit total, rounded to two places. 1190 against 1190
                        // gives 0 and the account is removed; 1190 against 1000 leaves it in
                        // place.
                        if (cHelper.Round(saldoSoll - saldoHaben, 2) == 0)
                        {
                            nurVortrag = true;
                        }
                        else
                        {
                            nurVortrag = false;
                        }
                    }
                    if (nurVortrag)
                    {
                        // Customer accounts are deleted through cDebitor; any other single-use
                        // account is handled as a supplier and deleted through cKreditor.
                        if (cHelper.VarToInt(dr["Sachkontoart"]) == (int)SMST_Win1AFiBu.EnumKONTO_SAKO_ART.KONTO_SAKO_ART_Debitorenkonto)
                        {
                            // The account's open items are deleted first, matching their
                            // Kontonummer column against the account's Nr.
                            using (cCommand cmdOP = new cCommand("DELETE * FROM Debitoren_OP WHERE Kontonummer=@Nr", connNeu))
                            {
                                cmdOP.Parameters.Add(new cParameter("@Nr", cHelper.VarToInt(dr["Nr"])));
                                cmdOP.ExecuteNonQuery();
                            }
                            cDebitor konto = new cDebitor(connNeu.Connection.ConnectionString, Provider);
                            ListDictionary qParameters = new ListDictionary();
                            qParameters.Add("Nr", cHelper.VarToInt(dr["Nr"]));
                            konto.LoadFromDB(connNeu, qParameters);
                            konto.DeleteFromDB(connNeu, null);
                            Protokolltext.Append("Einmalkonto " + cHelper.VarToString(dr["Kontonummer"]) + " wurde entfernt!");
                            Protokolltext.Append(System.Environment.NewLine);
                        }
                        else
                        {
                            using (cCommand cmdOP = new cCommand("DELETE * FROM Kreditoren_OP WHERE Kontonummer=@Nr", connNeu))
                            {
                                cmdOP.Parameters.Add(new cParameter("@Nr", cHelper.VarToInt(dr["Nr"])));
                                cmdOP.ExecuteNonQuery();
                            }
                            cKreditor konto = new cKreditor(connNeu.Connection.ConnectionString, Provider);
                            ListDictionary qParameters = new ListDictionary();
                            qParameters.Add("Nr", cHelper.VarToInt(dr["Nr"]));
                            konto.LoadFromDB(null, qParameters);
                            konto.DeleteFromDB(connNeu, null);
                            Protokolltext.Append("Einmalkonto " + cHelper.VarToString(dr["Kontonummer"]) + " wurde entfernt!");
                            Protokolltext.Append(System.Environment.NewLine);
                        }
                    }
                }
                catch (System.Exception ex)
                {
                    Protokolltext.Append("Einmalkonto " + cHelper.VarToString(dr["Kontonummer"]) + ", Fehler beim Entfernen aus der Datenbank " + ex.Message);
                    Protokolltext.Append(System.Environment.NewLine);
                }
            }
        }
    }
}
