/*
 * Imports and exports accounting bookings as a semicolon-separated text file made of bracketed
 * section headers and data lines. Eigenexport writes a version header, column definitions and a
 * [Daten] block, then one block per booking: its first line, any split lines, and any
 * cost-accounting positions. EigenimportAsync reads such a file on a BackgroundWorker and picks
 * one of three line layouts (Fibu, EA or KB) from the first line. It then collects each booking's
 * lines and hands the finished booking to verbucheImportBuchung. A log text and an error flag are
 * built up in shared fields along the way and are passed back through the completion event.
 */
using QuavoLix;
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Data;
using System.Data.Common;
using System.Text;
using System.ComponentModel;
using System.IO;
using RalvaFen;
using PribeRel.Buchen;
using PribeRel.KoRe;
using static PribeRel.SMST_Win1AFiBu;

namespace PribeRel.ImportExport
{
    /// <summary>
    /// One instance handles one import run at a time, because the log, the counters and the worker
    /// live in instance fields that DoWork resets at its start. All connection, client and year
    /// settings must be set through the properties before Eigenexport or EigenimportAsync is
    /// called.
    /// </summary>
    public sealed class cEigenImportExportBuchungenAktion
    {
        #region Delegaten

        /// <summary>
        /// Receives the full log text and whether any line or booking failed during the import.
        /// </summary>
        public delegate void EigenimportBuchungenAbgeschlossenDelegate(string protokolltext, bool fehleraufgetreten);
        /// <summary>
        /// Receives a short status text such as the document being read or posted; no percentage is
        /// passed on.
        /// </summary>
        public delegate void EigenimportBuchungenProgressDelegate(string progress);

        #endregion

        #region Konstanten

        /// <summary>
        /// First-line markers of the general ledger layout; Eigenexport writes one of these two,
        /// chosen by whether the bookings are batch bookings.
        /// </summary>
        private const string HeaderVersionBuchungen = "[MANAGER-SOFTWARE-FiBu-Buchungen-Version-002]";
        private const string HeaderVersionStapelbuchungen = "[MANAGER-SOFTWARE-FiBu-Stapelbuchungen-Version-002]";
        
        /// <summary>
        /// Markers for the EA and KB layouts are only recognised on import, where they select
        /// importBuchungszeileEA or importBuchungszeileKB. The padded spacing is part of the value,
        /// because the first line is compared with Equals.
        /// </summary>
        private const string HeaderVersionBuchungenEA = "[MANAGER-SOFTWARE - EARechnung - Buchungen,                  Version 002]";
        private const string HeaderVersionStapelbuchungenEA = "[MANAGER-SOFTWARE - EARechnung - Stapelbuchungen,            Version 002]";

        private const string HeaderVersionBuchungenKB = "[MANAGER-SOFTWARE - Kassenbuch - Buchungen,                  Version 003]";
        private const string HeaderVersionStapelbuchungenKB = "[MANAGER-SOFTWARE - Kassenbuch - Stapelbuchungen,              Version 002]";

        /// <summary>
        /// Definition lines are written for readers of the file only; on import they start with "["
        /// but do not equal any section header, so DoWork ignores them.
        /// </summary>
        private const string HeaderDefinition = "[Definition]";
        /// <summary>
        /// Column order of a main booking line. Position 16 (.Splitbuchungen) holds the number of
        /// split lines and position 25 the number of cost-accounting bookings; importBuchungszeile
        /// reads fields by these positions. The batch variant adds the batch name as column 29.
        /// </summary>
        private const string HeaderBuchungenDefinition = "[Buchungen]:Buchungen.Belegkreis;Buchungen.Belegdatum;Buchungen.Belegnummer;Buchungen.OPNummer;Buchungen.Buchungstext;Buchungen.SplitNr;.Sollkonto;.Habenkonto;.Betrag;Buchungen.Umsatzsteuersatz;Buchungen.FremdwaehrungsNr;Buchungen.UID;Buchungen.Fremdwaehrungskurs;.ISOCode;Buchungen.Dreiecksgeschaeft;Buchungen.auf_ZM_beruecksichtigen;.Splitbuchungen;Buchungen.Valutadatum;Buchungen.Zahlungszielnr;Buchungen.Tage1;Buchungen.Skonto1;Buchungen.Tage2;Buchungen.Skonto2;Buchungen.TageNetto;Buchungen.ZZ_Gesetzt;.AnzahlKoReBuchungen;.Betrag_in_Zweitwaehrung;Buchungen.SoLei;Buchungen.SBBuchung;";
        private const string HeaderStapelbuchungenDefinition = "[Buchungen]:Buchungen.Belegkreis;Buchungen.Belegdatum;Buchungen.Belegnummer;Buchungen.OPNummer;Buchungen.Buchungstext;Buchungen.SplitNr;.Sollkonto;.Habenkonto;.Betrag;Buchungen.Umsatzsteuersatz;Buchungen.FremdwaehrungsNr;Buchungen.UID;Buchungen.Fremdwaehrungskurs;.ISOCode;Buchungen.Dreiecksgeschaeft;Buchungen.auf_ZM_beruecksichtigen;.Splitbuchungen;Buchungen.Valutadatum;Buchungen.Zahlungszielnr;Buchungen.Tage1;Buchungen.Skonto1;Buchungen.Tage2;Buchungen.Skonto2;Buchungen.TageNetto;Buchungen.ZZ_Gesetzt;.AnzahlKoReBuchungen;.Betrag_in_Zweitwaehrung;Buchungen.SoLei;Buchungen.SBBuchung;.Stapel";

        /// <summary>
        /// Split lines have no .Splitbuchungen and no .AnzahlKoReBuchungen column, so from
        /// Valutadatum on their positions are lower than on a main line; importBuchungszeile shifts
        /// its indexes when splitzeile is true.
        /// </summary>
        private const string HeaderSplitbuchungenDefinition = "[Splitbuchungen]:Buchungen.Belegkreis;Buchungen.Belegdatum;Buchungen.Belegnummer;Buchungen.OPNummer;Buchungen.Buchungstext;Buchungen.SplitNr;.Sollkonto;.Habenkonto;.Betrag;Buchungen.Umsatzsteuersatz;Buchungen.FremdwaehrungsNr;Buchungen.UID;Buchungen.Fremdwaehrungskurs;.ISOCode;Buchungen.Dreiecksgeschaeft;Buchungen.auf_ZM_beruecksichtigen;Buchungen.Valutadatum;Buchungen.Zahlungszielnr;Buchungen.Tage1;Buchungen.Skonto1;Buchungen.Tage2;Buchungen.Skonto2;Buchungen.TageNetto;Buchungen.ZZ_Gesetzt;.Betrag_in_Zweitwaehrung;Buchungen.SoLei;Buchungen.SBBuchung;";
        private const string HeaderSplitStapelbuchungenDefinition = "[Splitbuchungen]:Buchungen.Belegkreis;Buchungen.Belegdatum;Buchungen.Belegnummer;Buchungen.OPNummer;Buchungen.Buchungstext;Buchungen.SplitNr;.Sollkonto;.Habenkonto;.Betrag;Buchungen.Umsatzsteuersatz;Buchungen.FremdwaehrungsNr;Buchungen.UID;Buchungen.Fremdwaehrungskurs;.ISOCode;Buchungen.Dreiecksgeschaeft;Buchungen.auf_ZM_beruecksichtigen;Buchungen.Valutadatum;Buchungen.Zahlungszielnr;Buchungen.Tage1;Buchungen.Skonto1;Buchungen.Tage2;Buchungen.Skonto2;Buchungen.TageNetto;Buchungen.ZZ_Gesetzt;.Betrag_in_Zweitwaehrung;Buchungen.SoLei;Buchungen.SBBuchung;.Stapel";

        /// <summary>
        /// Column order of a cost-accounting position line as written by kostenbuchungDatenToString
        /// and read by importKostenbuchung: split number, amount, fixed flag, remark, cost centre
        /// name, cost unit name.
        /// </summary>
        private const string HeaderKoreBuchungenDefinition = "[KoRe_Buchungen]:Kosten_Buchungen.SplitNr;Kosten_Buchungen_Positionen.Betrag;Kosten_Buchungen_Positionen.Fix;Kosten_Buchungen_Positionen.Anmerkung;Kostenstellen.Bezeichnung;Kostentraeger.Bezeichnung;";

        /// <summary>
        /// Section markers compared exactly with a whole line during import; [Buchungen] and
        /// [Stapelbuchungen] both start a new booking.
        /// </summary>
        private const string HeaderDaten = "[Daten]";
        private const string HeaderBuchungen = "[Buchungen]";
        private const string HeaderStapelbuchungen = "[Stapelbuchungen]";
        private const string HeaderSplitbuchungen = "[Splitbuchungen]";
        private const string HeaderKoreBuchungen = "[KoRe_Buchungen]";

        #endregion

        #region Variablen

        /// <summary>
        /// Log of the current import, created fresh in DoWork and read in the completion handler.
        /// </summary>
        private StringBuilder protokoll;
        /// <summary>
        /// Set by any parser, validation or posting failure; read when the completion event is
        /// raised.
        /// </summary>
        private bool fehlerAufgetreten;
        private string _eigenimportDateiname = string.Empty;
        /// <summary>
        /// A new worker is created on each EigenimportAsync call, and the parsing helpers call
        /// ReportProgress on it.
        /// </summary>
        private BackgroundWorker workerEigenimport;
        /// <summary>
        /// Counters for the summary at the end of the log; verbucheImportBuchung increments one of
        /// them for each booking it handles, except when a posted booking's cost-accounting part
        /// fails, which only sets the error flag.
        /// </summary>
        private int anzahlImportiert;
        private int anzahlFehler;

        /// <summary>
        /// Set from the first line of the file and used for every later data line to choose the
        /// matching parser.
        /// </summary>
        private enEigenimportProgrammtyp importProgrammtyp;

        #endregion

        #region Events

        public event EigenimportBuchungenProgressDelegate EigenimportBuchungenProgress;
        public event EigenimportBuchungenAbgeschlossenDelegate EigenimportBuchungenAbgeschlossen;

        #endregion

        #region Eigenschaften

        /// <summary>
        /// Connection string of the accounting database, used for cConnection, cSachkonto and
        /// cStapel.
        /// </summary>
        public string Connectionstring { get; set; }

        /// <summary>
        /// Connection string of the cost-accounting database, used for cKostenBuchung objects and
        /// Kostenstellen/Kostentraeger lookups.
        /// </summary>
        public string KoReConnectionstring { get; set; }

        public cConnection.enProvider Provider { get; set; }

        /// <summary>
        /// Passed to each imported line as KeineSteuerberechnung.
        /// </summary>
        public bool Kleinunternehmer { get; set; }

        /// <summary>
        /// When set, importBuchungszeile accepts only lines whose two accounts are both debtor or
        /// revenue accounts.
        /// </summary>
        public bool Istversteuerung { get; set; }

        /// <summary>
        /// Compared with each line's currency ISO code on export; the exchange rate column is only
        /// filled when they differ.
        /// </summary>
        public string GrundwaehrungISOCode { get; set; }

        /// <summary>
        /// Switches the cost-accounting sections on for both export and import.
        /// </summary>
        public bool KoreAktiv { get; set; }

        public string SystembenutzerBezeichnung { get; set; }

        /// <summary>
        /// Passed to cBuchungszeile.Validate for each imported line before posting.
        /// </summary>
        public bool NegativenKassensaldoErlauben { get; set; }

        public bool UIDNummerEingabeBetragZehntausend { get; set; }

        /// <summary>
        /// Used as the Belegkreis of every EA and KB line, since those layouts carry no Belegkreis
        /// column of their own.
        /// </summary>
        public string BelegkreisFremdprogramm { get; set; }

        /// <summary>
        /// Internal account Nr that the KB parser uses as the cash side of each line, as debit for
        /// income and as credit for expenses.
        /// </summary>
        public int KassakontoKBImport { get; set; }

        /// <summary>
        /// Added as a query filter and as the batch and cost-booking owner only when the provider
        /// is SQLServer; Access queries omit it.
        /// </summary>
        public int? Mandant { get; set; }

        public int? Wirtschaftsjahr { get; set; }

        #endregion

        #region Methoden

        #region Export

        /// <summary>
        /// Writes the given bookings to dateiname, overwriting an existing file, in the system's
        /// default encoding. The list must hold at least one booking, because buchungen[0] decides
        /// the header for the whole file. Both connections stay open for the whole write, since
        /// every line needs account number, cost centre, cost unit and batch name lookups.
        /// </summary>
        public void Eigenexport(string dateiname, List<cBuchung> buchungen)
        {
            using (cConnection conn = new cConnection(this.Provider, this.Connectionstring))
            {
                conn.Open();
                using(cConnection connKore = new cConnection(this.Provider, this.KoReConnectionstring))
                {
                    connKore.Open();
                    using (StreamWriter swBuchungen = new StreamWriter(dateiname, false, Encoding.Default))
                    {
                        // The first booking decides between the batch and the plain layout for the
                        // whole file; later bookings are written in that layout, but the batch
                        // name column still depends on each booking's own Stapelbuchung flag.
                        bool stapelbuchung = buchungen[0].Stapelbuchung;

                        if (stapelbuchung)
                        {
                            swBuchungen.WriteLine(HeaderVersionStapelbuchungen);
                        }
                        else
                        {
                            swBuchungen.WriteLine(HeaderVersionBuchungen);
                        }

                        // The definition block is followed by the two main/split definitions that
                        // match the layout, then the cost-accounting definition.
                        swBuchungen.WriteLine(HeaderDefinition);
                        if (!stapelbuchung)
                        {
                            swBuchungen.WriteLine(HeaderBuchungenDefinition);
                            swBuchungen.WriteLine(HeaderSplitbuchungenDefinition);
                        }
                        else
                        {
                            swBuchungen.WriteLine(HeaderStapelbuchungenDefinition);
                            swBuchungen.WriteLine(HeaderSplitStapelbuchungenDefinition);
                        }

                        swBuchungen.WriteLine(HeaderKoreBuchungenDefinition);

                        // Everything after [Daten] is booking data; import treats each section
                        // marker as a state switch.
                        swBuchungen.WriteLine(HeaderDaten);

                        foreach (cBuchung buchung in buchungen)
                        {
                            // Bookings whose first line is an opening-balance (EB) booking are
                            // left out of the file entirely.
                            if (!buchung.Buchungszeilen[0].EBBuchung)
                            {
                                if (stapelbuchung)
                                {
                                    swBuchungen.WriteLine(HeaderStapelbuchungen);
                                }
                                else
                                {
                                    swBuchungen.WriteLine(HeaderBuchungen);
                                }

                                cBuchungszeile buchungszeile = buchung.Buchungszeilen[0];
                                swBuchungen.WriteLine(this.buchungszeilenDatenToString(buchung, buchungszeile, conn, connKore, false));

                                // Lines after the first are written under [Splitbuchungen]; for a
                                // booking with 3 lines, indexes 1 and 2 are written here and the
                                // main line states 2 split lines.
                                if (buchung.Buchungszeilen.Count > 1)
                                {
                                    swBuchungen.WriteLine(HeaderSplitbuchungen);

                                    for (int i = 1; i <= buchung.Buchungszeilen.Count - 1; i++)
                                    {
                                        swBuchungen.WriteLine(this.buchungszeilenDatenToString(buchung, buchung.Buchungszeilen[i], conn, connKore, true));
                                    }
                                }

                                // The count only checks the first line's Nr and Belegdatum, so a
                                // booking with cost entries on any of its lines passes; every line
                                // is then checked on its own with ZuBuchungVorhanden.
                                if (this.KoreAktiv && this.ermittleAnzahlKoreBuchungen(buchung.Buchungszeilen[0], connKore, buchung.Stapelbuchung) > 0)
                                {
                                    swBuchungen.WriteLine(HeaderKoreBuchungen);

                                    foreach (cBuchungszeile zeile in buchung.Buchungszeilen)
                                    {
                                        // A new cKostenBuchung per line, so positions loaded for
                                        // one line cannot mix with those of the next line.
                                        cKostenBuchung koReBuchung = new cKostenBuchung(this.KoReConnectionstring, this.Provider);

                                        if (koReBuchung.ZuBuchungVorhanden(zeile.Nr, zeile.Belegdatum, zeile.SplitNr, stapelbuchung, connKore))
                                        {
                                            ListDictionary parameters = new ListDictionary();
                                            parameters.Add("BuchungNr", zeile.Nr);
                                            parameters.Add("SplitNr", zeile.SplitNr);
                                            parameters.Add("Belegdatum", zeile.Belegdatum);
                                            parameters.Add("Stapel", stapelbuchung);
                                            koReBuchung.LoadFromDB(connKore, parameters);

                                            foreach (cKostenBuchungPosition koReBuchungPosition in koReBuchung.Positionen)
                                            {
                                                swBuchungen.WriteLine(this.kostenbuchungDatenToString(koReBuchung, koReBuchungPosition, connKore));
                                            }
                                        }
                                    }
                                }
                            }
                        }

                    }
                }
            }
        }

        /// <summary>
        /// Returns the Nr of the batch named "Import", creating it when no such batch exists.
        /// DoWork uses it for files in the plain layout, whose bookings are still posted as batch
        /// bookings.
        /// </summary>
        private int importStapelFuerBuchungen(cConnection conn)
        {
            int stapelNr = 0;

            string strSQL = string.Empty;

            // Only Access leaves out the Mandant filter; the @Mandant parameter is only added for
            // SQLServer.
            if(this.Provider == cConnection.enProvider.Access)
            {
                strSQL = "SELECT Nr FROM Stapel WHERE Bezeichnung=@Bezeichnung";
            }
            else
            {
                strSQL = "SELECT Nr FROM Stapel WHERE Bezeichnung=@Bezeichnung AND Mandant=@Mandant";
            }

            using (cCommand cmd = new cCommand(strSQL, conn))
            {
                cmd.Parameters.Add(new cParameter("@Bezeichnung", "Import"));

                if(this.Provider == cConnection.enProvider.SQLServer)
                {
                    cmd.Parameters.Add(new cParameter("@Mandant", this.Mandant));
                }

                stapelNr = cHelper.VarToInt(cmd.ExecuteScalar());
            }

            // A result of 0 is treated as no matching batch; the new batch is saved over the same
            // connection and its Nr read back after SaveToDB.
            if(stapelNr == 0)
            {
                cStapel stapel = new cStapel(this.Connectionstring, this.Provider);
                stapel.Bezeichnung = "Import";
                stapel.Geaendert_von = this.SystembenutzerBezeichnung;
                stapel.Geaendert_am = DateTime.Now;
                stapel.Mandant = this.Mandant;
                stapel.SaveToDB(conn, null, null);
                stapelNr = stapel.Nr;
            }

            return stapelNr;
        }

        #endregion

        #region Import

        /// <summary>
        /// Stores the file name and starts the import on a new BackgroundWorker, then returns at
        /// once. Progress and the final result reach the caller only through the two events.
        /// ProgressChanged and RunWorkerCompleted are raised through the synchronisation context
        /// captured at RunWorkerAsync, so on a UI thread the handlers run there.
        /// </summary>
        public void EigenimportAsync(string dateiname)
        {
            this._eigenimportDateiname = dateiname;

            this.workerEigenimport = new BackgroundWorker();
            // Must be true before DoWork calls ReportProgress, otherwise BackgroundWorker throws
            // InvalidOperationException.
            this.workerEigenimport.WorkerReportsProgress = true;

            this.workerEigenimport.DoWork += new DoWorkEventHandler(workerEigenimport_DoWork);
            this.workerEigenimport.ProgressChanged += new ProgressChangedEventHandler(workerEigenimport_ProgressChanged);
            this.workerEigenimport.RunWorkerCompleted += new RunWorkerCompletedEventHandler(workerEigenimport_RunWorkerCompleted);

            this.workerEigenimport.RunWorkerAsync();
        }

        /// <summary>
        /// Passes on the log and error flag filled by DoWork; without a subscriber the result is
        /// dropped.
        /// </summary>
        void workerEigenimport_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            if (this.EigenimportBuchungenAbgeschlossen != null)
            {
                this.EigenimportBuchungenAbgeschlossen(this.protokoll.ToString(), this.fehlerAufgetreten);
            }
        }

        /// <summary>
        /// DoWork always reports a string in UserState and 0 as the percentage, so only the text is
        /// passed on.
        /// </summary>
        void workerEigenimport_ProgressChanged(object sender, ProgressChangedEventArgs e)
        {
            if (this.EigenimportBuchungenProgress != null)
            {
                this.EigenimportBuchungenProgress(e.UserState.ToString());
            }
        }

        /// <summary>
        /// Reads the file line by line as a small state machine. The first line sets the layout and
        /// the program type. Section markers set which kind of data the following lines hold. Each
        /// data line under a booking marker starts a new cBuchung, split lines are added to it, and
        /// cost lines are collected for it. A booking is posted when the next booking starts, or
        /// after the last line. Any exception, for example from DateTime.Parse on an empty date or
        /// from a missing cost column, ends the whole import with one log entry and skips the
        /// summary.
        /// </summary>
        void workerEigenimport_DoWork(object sender, DoWorkEventArgs e)
        {
            this.anzahlFehler = 0;
            this.anzahlImportiert = 0;

            this.protokoll = new StringBuilder();
            this.protokoll.Append("Import aus Datei " + this._eigenimportDateiname);
            this.protokoll.Append(Environment.NewLine);

            // Parser state. The three header flags are exclusive; buchungFehler marks that the
            // current booking has a line that could not be built, which keeps it from being posted
            // at the next marker; stapelnr caches the "Import" batch for the run.
            bool stapelbuchung = false;
            bool headerBuchung = false;
            bool headerSplitbuchung = false;
            bool headerKoreBuchungen = false;
            int counter = 1;
            int stapelnr = 0;
            bool buchungFehler = false;
            cBuchung buchung = null;
            List<cImportKostenbuchungPosition> kostenBuchungPositionen = null;

            // Opens one database context for the whole file. Its Conn and KoreConn are used by
            // every parser and by posting, and it is disposed once the import ends or fails.
            using (SMSDatenbank db = SMSDatenbank.AktuelleDBVorbereiten(this.Connectionstring, this.KoReConnectionstring, this.Provider, this.Mandant, this.Wirtschaftsjahr, true))
            {
                try
                {
                    this.workerEigenimport.ReportProgress(0, "Lese Datei ...");
                    //Datei lesen
                    using (StreamReader reader = new StreamReader(this._eigenimportDateiname, Encoding.Default))
                    {
                        // Peek returning -1 means end of stream, so blank lines inside the file
                        // are still read and passed on as empty strings.
                        while (reader.Peek() != -1)
                        {
                            string zeile = reader.ReadLine();

                            // Only the first line is checked as the version marker; if it matches
                            // none of the six markers, the import stops here through the catch
                            // block.
                            if (counter == 1)
                            {
                                //Hier Überprüfen ob dies eine gültige Importdatei ist
                                if (zeile.Equals(HeaderVersionBuchungen) || zeile.Equals(HeaderVersionBuchungenEA) || zeile.Equals(HeaderVersionBuchungenKB))
                                {
                                    stapelbuchung = false;
                                }
                                else if (zeile.Equals(HeaderVersionStapelbuchungen) || zeile.Equals(HeaderVersionStapelbuchungenEA) || zeile.Equals(HeaderVersionStapelbuchungenKB))
                                {
                                    stapelbuchung = true;
                                }
                                else
                                {
                                    throw new Exception("Die ausgewählte Datei ist keine gültige Importdatei für Buchungen!");
                                }

                                // A KB or EA marker picks its parser; the two Fibu markers fall
                                // through to the general ledger layout.
                                if (zeile.Equals(HeaderVersionBuchungenEA) || zeile.Equals(HeaderVersionStapelbuchungenEA))
                                {
                                    this.importProgrammtyp = enEigenimportProgrammtyp.EA;
                                }
                                else if (zeile.Equals(HeaderVersionBuchungenKB) || zeile.Equals(HeaderVersionStapelbuchungenKB))
                                {
                                    this.importProgrammtyp = enEigenimportProgrammtyp.KB;
                                }
                                else
                                {
                                    this.importProgrammtyp = enEigenimportProgrammtyp.Fibu;
                                }
                            }
                            else
                            {
                                // Lines starting with "[" are markers. Besides the four section
                                // markers, this also covers [Definition], [Daten] and the
                                // definition lines, which change no state.
                                if (zeile.StartsWith("["))
                                {
                                    if (zeile.Equals(HeaderStapelbuchungen) || zeile.Equals(HeaderBuchungen))
                                    {
                                        // A new booking marker closes the previous booking. It is
                                        // only posted if none of its lines failed, and the cost
                                        // list is cleared so positions cannot move to the next
                                        // booking.
                                        if (buchung != null && !buchungFehler)
                                        {
                                            this.verbucheImportBuchung(buchung, kostenBuchungPositionen);
                                            buchung = null;
                                        }
                                        buchungFehler = false;
                                        kostenBuchungPositionen = null;
                                        headerBuchung = true;
                                        headerSplitbuchung = false;
                                        headerKoreBuchungen = false;
                                    }
                                    else if (zeile.Equals(HeaderSplitbuchungen))
                                    {
                                        // Split lines belong to the booking built from the last
                                        // main line.
                                        headerBuchung = false;
                                        headerSplitbuchung = true;
                                        headerKoreBuchungen = false;
                                    }
                                    else if (zeile.Equals(HeaderKoreBuchungen))
                                    {
                                        // A fresh list per cost section; verbucheImportBuchung
                                        // later matches its entries to lines by SplitNr.
                                        kostenBuchungPositionen = new List<cImportKostenbuchungPosition>();
                                        headerBuchung = false;
                                        headerSplitbuchung = false;
                                        headerKoreBuchungen = true;
                                    }
                                }
                                else
                                {
                                    // Passed by ref so the parsers can return the batch Nr
                                    // resolved from the line's batch column.
                                    int stapelindex = 0;

                                    // Every data line under a booking marker starts its own
                                    // booking. A booking already in progress is posted first, so
                                    // several main lines under one marker become separate
                                    // bookings.
                                    if (headerBuchung)
                                    {
                                        if (buchung != null)
                                        {
                                            this.verbucheImportBuchung(buchung, kostenBuchungPositionen);
                                        }

                                        buchung = new cBuchung(db);
                                        buchung.Istversteuerung = this.Istversteuerung;
                                        buchung.Systembenutzer = this.SystembenutzerBezeichnung;
                                        buchung.Buchungszeilen = new List<cBuchungszeile>();

                                        cBuchungszeile buchungszeile = null;
                                        switch(this.importProgrammtyp)
                                        {
                                            case enEigenimportProgrammtyp.Fibu:
                                                buchungszeile = this.importBuchungszeile(zeile, db, false, stapelbuchung, ref stapelindex);
                                                break;
                                            case enEigenimportProgrammtyp.EA:
                                                buchungszeile = this.importBuchungszeileEA(zeile, db, false, stapelbuchung, ref stapelindex);
                                                break;
                                            case enEigenimportProgrammtyp.KB:
                                                buchungszeile = this.importBuchungszeileKB(zeile, db, false, stapelbuchung, ref stapelindex);
                                                break;
                                            default:
                                                break;
                                        }

                                        if (buchungszeile != null)
                                        {
                                            buchung.Buchungszeilen.Add(buchungszeile);

                                            buchung.Belegdatum = buchung.Buchungszeilen[0].Belegdatum;
                                            // Imported bookings are always posted as batch
                                            // bookings; only the choice of batch differs between
                                            // the two layouts.
                                            buchung.Stapelbuchung = true;

                                            // Batch-layout files take the batch named on the line,
                                            // or the default batch as resolved by
                                            // stapelNrErmitteln; plain files all go into the
                                            // "Import" batch.
                                            if (stapelbuchung)
                                            {
                                                buchung.Stapelnummer = stapelindex;
                                            }
                                            else
                                            {
                                                //Standardstapel für Import ermitteln. Falls nicht vorhanden wird er angelegt
                                                if (stapelnr == 0)
                                                {
                                                    // Looked up or created at most once per run; later
                                                    // bookings reuse the cached Nr.
                                                    stapelnr = this.importStapelFuerBuchungen(db.Conn);
                                                }

                                                buchung.Stapelnummer = stapelnr;
                                            }

                                            // The status text is Belegkreis and Belegnummer joined
                                            // without a separator, e.g. "AR" and "1005" give
                                            // "AR1005".
                                            this.workerEigenimport.ReportProgress(0, buchung.Buchungszeilen[0].Belegkreis + buchung.Buchungszeilen[0].Belegnummer + " aus Datei ermittelt");
                                        }
                                        else
                                        {
                                            // The parser returned null and has already logged why.
                                            // The booking object remains without lines, and the
                                            // flag keeps the next marker from posting it.
                                            buchungFehler = true;
                                        }
                                    }
                                    else if (headerSplitbuchung)
                                    {
                                        // Once a line of the booking has failed, its further split
                                        // lines are not parsed. Otherwise they are read with
                                        // splitzeile true, so the Fibu parser uses the shifted
                                        // column positions.
                                        if (!buchungFehler)
                                        {
                                            cBuchungszeile buchungszeile = null;
                                            switch(this.importProgrammtyp)
                                            {
                                                case enEigenimportProgrammtyp.Fibu:
                                                    buchungszeile = this.importBuchungszeile(zeile, db, true, stapelbuchung, ref stapelindex);
                                                    break;
                                                case enEigenimportProgrammtyp.EA:
                                                    buchungszeile = this.importBuchungszeileEA(zeile, db, true, stapelbuchung, ref stapelindex);
                                                    break;
                                            }

                                            if (buchungszeile != null)
                                            {
                                                buchung.Buchungszeilen.Add(buchungszeile);
                                            }
                                            else
                                            {
                                                buchungFehler = true;
                                            }
                                        }
                                    }
                                    else if (headerKoreBuchungen)
                                    {
                                        // Cost lines are parsed against the cost-accounting
                                        // connection even when KoreAktiv is off; whether they are
                                        // saved is decided later in verbucheImportBuchung.
                                        cImportKostenbuchungPosition koreBuchungsposition = this.importKostenbuchung(zeile, db.KoreConn);
                                        kostenBuchungPositionen.Add(koreBuchungsposition);
                                    }
                                }
                            }

                            counter++;
                        }
                    }

                    // The last booking has no following marker, so it is posted here after the
                    // file has been read.
                    if (buchung != null && !buchungFehler)
                    {
                        this.verbucheImportBuchung(buchung, kostenBuchungPositionen);
                    }

                    // The summary is only reached when the whole file was read without an
                    // exception.
                    this.protokoll.Append(Environment.NewLine);
                    this.protokoll.Append("Anzahl Importiert:     " + this.anzahlImportiert.ToString());
                    this.protokoll.Append(Environment.NewLine);
                    this.protokoll.Append("Anzahl Fehlgeschlagen: " + this.anzahlFehler.ToString());

                }
                catch (Exception ex)
                {
                    // The exception text is logged; bookings posted before the failure stay
                    // posted, since each one was posted on its own.
                    this.protokoll.Append("Fehler beim Einlesen der Importdatei - " + ex.Message);
                    this.protokoll.Append(Environment.NewLine);
                    this.fehlerAufgetreten = true;
                    return;
                }
            }
        }

        /// <summary>
        /// Checks and posts one collected booking and then stores its cost positions. Each outcome
        /// goes to the log and to one of the two counters. Every line must pass Validate before
        /// Verbuchen is called, so one invalid split line blocks the whole booking. Exceptions are
        /// caught here, so one bad booking does not stop the rest of the file.
        /// </summary>
        private void verbucheImportBuchung(cBuchung buchung, List<cImportKostenbuchungPosition> kostenbuchungPositionen)
        {
            try
            {
                // A booking without lines counts as failed but writes no log entry.
                if (buchung.Buchungszeilen.Count == 0)
                {
                    this.anzahlFehler++;
                    return;
                }

                this.workerEigenimport.ReportProgress(0, "Verbuche " + buchung.Buchungszeilen[0].Belegkreis + buchung.Buchungszeilen[0].Belegnummer);
                

                string meldung = string.Empty;
                // The first line that fails validation ends the check; its message is logged and
                // nothing of the booking is posted.
                foreach (cBuchungszeile bz in buchung.Buchungszeilen)
                {
                    if (bz.Validate(ref meldung, this.NegativenKassensaldoErlauben) != cBuchungszeile.enBuchungszeileFehlermeldungen.OK)
                    {
                        this.fehlerAufgetreten = true;
                        this.anzahlFehler++;
                        this.protokoll.Append(bz.Belegkreis + bz.Belegnummer + " Fehler beim Prüfen der Buchung: " + meldung);
                        this.protokoll.Append(Environment.NewLine);
                        return;
                    }
                }

                // The two flags and the returned message are passed as they are to
                // cBuchung.Verbuchen; false counts the booking as failed.
                if (!buchung.Verbuchen(true, false, ref meldung))
                {
                    this.anzahlFehler++;
                    this.protokoll.Append("Fehler beim Verbuchen von " + buchung.Buchungszeilen[0].Belegkreis + buchung.Buchungszeilen[0].Belegnummer + ": " + meldung);
                }
                else
                {
                    this.anzahlImportiert++;
                    this.protokoll.Append(buchung.Buchungszeilen[0].Belegkreis + buchung.Buchungszeilen[0].Belegnummer + " erfolgreich verbucht");

                    // Cost positions are only saved after a successful posting, because they refer
                    // to the line numbers that posting gives to each line.
                    if (this.KoreAktiv && kostenbuchungPositionen != null && kostenbuchungPositionen.Count > 0)
                    {
                        // Only lines with Zeilentyp 0 get cost bookings; each one takes the
                        // positions whose SplitNr equals its own.
                        foreach (cBuchungszeile koreBz in buchung.Buchungszeilen.FindAll(x => x.Zeilentyp == 0))
                        {
                            try
                            {
                                // A cost-saving error is logged and the loop moves on; the booking
                                // itself stays posted and is still counted as imported.
                                if (kostenbuchungPositionen.FindAll(x => x.SplitNr == koreBz.SplitNr).Count > 0)
                                {
                                    string kontonummer = string.Empty;
                                    string kontobezeichnung = string.Empty;
                                    EnumKONTO_SAKO_ART sakoArt = EnumKONTO_SAKO_ART.KONTO_SAKO_ART_Bestandskonto;

                                    cKostenBuchung kostenbuchung = new cKostenBuchung(this.KoReConnectionstring, this.Provider);

                                    kostenbuchung.BuchungNr = koreBz.Nr;
                                    kostenbuchung.SplitNr = koreBz.SplitNr;
                                    kostenbuchung.Belegdatum = koreBz.Belegdatum;
                                    // Matches the posting as a batch booking in DoWork, so the
                                    // cost booking refers to the same batch line.
                                    kostenbuchung.Stapel = true;
                                    kostenbuchung.Belegkreis = koreBz.Belegkreis;
                                    kostenbuchung.Belegnummer = koreBz.Belegnummer;
                                    kostenbuchung.Buchungstext = koreBz.Buchungstext;

                                    kostenbuchung.SollkontoNr = koreBz.Sollkonto_Nr;
                                    // The same ref variables are reused for the credit account;
                                    // koreKontenInformation clears them first, so nothing from the
                                    // debit lookup carries over.
                                    this.koreKontenInformation(koreBz.Sollkonto_Nr.Value, ref kontonummer, ref kontobezeichnung, ref sakoArt, buchung.Datenbank.Conn);
                                    kostenbuchung.Sollkontonummer = kontonummer;
                                    kostenbuchung.Sollkontobezeichnung = kontobezeichnung;
                                    kostenbuchung.SollkontoSachkontoart = (int)sakoArt;

                                    kostenbuchung.HabenkontoNr = koreBz.Habenkonto_Nr;
                                    this.koreKontenInformation(koreBz.Habenkonto_Nr.Value, ref kontonummer, ref kontobezeichnung, ref sakoArt, buchung.Datenbank.Conn);
                                    kostenbuchung.Habenkontonummer = kontonummer;
                                    kostenbuchung.Habenkontobezeichnung = kontobezeichnung;
                                    kostenbuchung.HabenkontoSachkontoart = (int)sakoArt;

                                    // The amount follows the profit-and-loss side: if the debit
                                    // account is an expense or revenue account its debit amount is
                                    // used, otherwise the credit amount. For example, expense
                                    // account debit 100 and bank credit 100 gives 100 from
                                    // Sollbetrag.
                                    if (koreBz.Sollkonto_Sachkontoart == EnumKONTO_SAKO_ART.KONTO_SAKO_ART_Aufwandskonto || koreBz.Sollkonto_Sachkontoart == EnumKONTO_SAKO_ART.KONTO_SAKO_ART_Ertragskonto)
                                    {
                                        kostenbuchung.Betrag = koreBz.Sollbetrag;
                                    }
                                    else
                                    {
                                        kostenbuchung.Betrag = koreBz.Habenbetrag;
                                    }

                                    kostenbuchung.Geaendert_am = DateTime.Now;
                                    kostenbuchung.Geaendert_von = this.SystembenutzerBezeichnung;

                                    // Client and year are only filled for SQLServer, matching the
                                    // filters used elsewhere for that provider.
                                    if (this.Provider == cConnection.enProvider.SQLServer)
                                    {
                                        kostenbuchung.Mandant = this.Mandant;
                                        kostenbuchung.Wirtschaftsjahr = this.Wirtschaftsjahr;
                                    }

                                    foreach (cImportKostenbuchungPosition koreBzImport in kostenbuchungPositionen.FindAll(x => x.SplitNr == koreBz.SplitNr))
                                    {
                                        kostenbuchung.Positionen.Add(koreBzImport.Kostenposition);
                                    }

                                    // Saved over the import's cost-accounting connection, so it
                                    // runs within the same database context as the posting.
                                    kostenbuchung.SaveToDB(buchung.Datenbank.KoreConn, null, null);
                                }
                            }
                            catch(Exception ex)
                            {
                                this.protokoll.Append("Fehler beim Importieren der Kostenbuchung: " + ex.Message);
                                this.fehlerAufgetreten = true;
                            }
                        }
                    }
                }
            }
            catch(Exception ex)
            {
                this.protokoll.Append("Fehler: " + ex.Message);
                this.fehlerAufgetreten = true;
            }
            this.protokoll.Append(Environment.NewLine);
        }

        /// <summary>
        /// Returns account number, name and kind of an internal account Nr through the ref
        /// parameters. If the account is not found, they stay empty and the kind stays
        /// Bestandskonto.
        /// </summary>
        private void koreKontenInformation(int kontonr, ref string kontonummer, ref string kontobezeichnung, ref EnumKONTO_SAKO_ART sakoArt, cConnection conn)
        {
            // Resetting first keeps values from an earlier call out of the result when no row is
            // found.
            kontonummer = string.Empty;
            kontobezeichnung = string.Empty;
            sakoArt = EnumKONTO_SAKO_ART.KONTO_SAKO_ART_Bestandskonto;

            cSachkonto sachkonto = new cSachkonto(this.Connectionstring, this.Provider);
            ListDictionary parameter = new ListDictionary();
            parameter.Add("Nr", kontonr);
            DataTable dt = sachkonto.ErmittleTabellenWerte(parameter, new string[] { "Kontonummer", "Bezeichnung", "Sachkontoart"});

            if (dt.Rows.Count > 0)
            {
                DataRow row = dt.Rows[0];

                kontonummer = cHelper.VarToString(row["Kontonummer"]);
                kontobezeichnung = cHelper.VarToString(row["Bezeichnung"]);
                sakoArt = (EnumKONTO_SAKO_ART)cHelper.VarToInt(row["Sachkontoart"]);
            }
        }

        /// <summary>
        /// Turns one line of the [KoRe_Buchungen] section into a position with its split number.
        /// Cost centre and cost unit are matched by name in the cost-accounting database. A line
        /// with fewer than six fields, or a split number that is not an integer, throws and so ends
        /// the whole import in DoWork.
        /// </summary>
        private cImportKostenbuchungPosition importKostenbuchung(string datenzeile, cConnection connKore)
        {
            cImportKostenbuchungPosition importKostenbuchung = new cImportKostenbuchungPosition();

            string[] split = datenzeile.Split(';');

            // Int32.Parse throws on an empty or non-numeric value, unlike the tolerant splitWert
            // access used for booking lines.
            importKostenbuchung.SplitNr = Int32.Parse(split[0]);

            cKostenBuchungPosition kostenbuchungPosition = new cKostenBuchungPosition(this.KoReConnectionstring, this.Provider);

            kostenbuchungPosition.Betrag = this.stringToDouble(split[1]);

            // Only the exact text "0" means not fixed; "1", an empty field or any other text makes
            // the position fixed.
            if (split[2] == "0")
            {
                kostenbuchungPosition.Fix = false;
            }
            else
            {
                kostenbuchungPosition.Fix = true;
            }

            kostenbuchungPosition.Anmerkung = split[3];

            string kostenstelle = split[4];
            string kostentraeger = split[5];

            // An empty name leaves the number unset. A name is looked up by its exact Bezeichnung,
            // and the scalar result goes through VartoIntNull.
            if (!string.IsNullOrEmpty(kostenstelle))
            {
                using (cCommand cmd = new cCommand("SELECT Nr FROM Kostenstellen WHERE Bezeichnung=@Bezeichnung", connKore))
                {
                    cmd.Parameters.Add(new cParameter("@Bezeichnung", kostenstelle));
                    kostenbuchungPosition.KostenstelleNr = cHelper.VartoIntNull(cmd.ExecuteScalar());
                }
            }

            if (!string.IsNullOrEmpty(kostentraeger))
            {
                using (cCommand cmd = new cCommand("SELECT Nr FROM Kostentraeger WHERE Bezeichnung=@Bezeichnung", connKore))
                {
                    cmd.Parameters.Add(new cParameter("@Bezeichnung", kostentraeger));
                    kostenbuchungPosition.KostentraegerNr = cHelper.VartoIntNull(cmd.ExecuteScalar());
                }
            }

            importKostenbuchung.Kostenposition = kostenbuchungPosition;

            return importKostenbuchung;
        }

        /// <summary>
        /// Parses a cash book line, which has a single account column and separate income and
        /// expense columns instead of debit and credit accounts. The cash side always comes from
        /// KassakontoKBImport, and Belegkreis from BelegkreisFremdprogramm. An unknown account is
        /// logged and gives null. The splitzeile argument is not read here.
        /// </summary>
        private cBuchungszeile importBuchungszeileKB(string datenzeile, SMSDatenbank db, bool splitzeile, bool stapelbuchung, ref int stapelnr)
        {
            int _iBelegdatum = 0;
            int _iBelegnummer = 1;
            int _iBuchungstext = 2;
            int _iKontonummer = 3; //Soll bzw. Haben Konto
            int _iEinnahme = 9;
            int _iUmsatzsteuerSatz = 10;
            int _iAusgabe = 14;
            int _iStapel = 22;

            string[] split = datenzeile.Split(';');

            // The account number from the file is trimmed and mapped to the internal account Nr; 0
            // means not found.
            int kontonr = this.ermittleKontoNr(this.splitWert(split, _iKontonummer).Trim(), db.Conn);

            if (kontonr == 0)
            {
                this.protokoll.Append(this.BelegkreisFremdprogramm + this.splitWert(split, _iBelegnummer) + ", das Konto " + this.splitWert(split, _iKontonummer) + " ist nicht vorhanden!");
                this.protokoll.Append(Environment.NewLine);
                this.fehlerAufgetreten = true;
            }


            if (kontonr != 0)
            {
                double einnahme = this.stringToDouble(this.splitWert(split, _iEinnahme));
                double ausgabe = this.stringToDouble(this.splitWert(split, _iAusgabe));

                int sollkontonr;
                int habenkontonr;
                double buchungsbetrag = 0;

                // The larger side, after rounding to cents, sets the direction. Income 120 and
                // expense 0 gives debit cash, credit the file account, amount 120. Income 0 and
                // expense 50 gives debit the file account, credit cash, amount 50. A difference of
                // 0 also takes the expense branch.
                if (cHelper.Round(einnahme - ausgabe, 2) > 0)
                {
                    sollkontonr = this.KassakontoKBImport;
                    habenkontonr = kontonr;
                    buchungsbetrag = einnahme;
                }
                else
                {
                    sollkontonr = kontonr;
                    habenkontonr = this.KassakontoKBImport;
                    buchungsbetrag = ausgabe;
                }

                cBuchungszeile bz = new cBuchungszeile();
                bz.datenbank = db;
                bz.KeineSteuerberechnung = this.Kleinunternehmer;
                bz.UIDNummerEingabeBetragZehntausend = this.UIDNummerEingabeBetragZehntausend;
                // Document number, date and text come from the file; the OP number and UID are
                // always empty for cash book lines, and the flags are false.
                bz.Belegkreis = this.BelegkreisFremdprogramm;
                bz.Belegdatum = DateTime.Parse(this.splitWert(split, _iBelegdatum));
                bz.Belegnummer = this.splitWert(split, _iBelegnummer); 
                bz.OPNummer = string.Empty;
                bz.Buchungstext = this.splitWert(split, _iBuchungstext);
                bz.Sollkonto_Nr = sollkontonr;
                bz.Habenkonto_Nr = habenkontonr;
                bz.Buchungsbetrag = buchungsbetrag;
                bz.Umsatzsteuersatz = this.stringToDouble(this.splitWert(split, _iUmsatzsteuerSatz));
                bz.UID = string.Empty;
                bz.Dreiecksgeschaeft = false;
                bz.Auf_ZM_beruecksichtigen = false;
                bz.SoLei = false;

                // The batch name is in column 22; the ref result is only changed for batch-layout
                // files.
                if (stapelbuchung)
                {
                    stapelnr = this.stapelNrErmitteln(this.splitWert(split, _iStapel));
                }

                return bz;
            }

            return null;
        }

        /// <summary>
        /// Parses a line of the EA layout, which has debit and credit accounts but no Belegkreis,
        /// OP number or payment terms. Both accounts are checked and each missing one gets its own
        /// log entry before null is returned. The splitzeile argument is not read here.
        /// </summary>
        private cBuchungszeile importBuchungszeileEA(string datenzeile, SMSDatenbank db, bool splitzeile, bool stapelbuchung, ref int stapelnr)
        {
            int _iBelegdatum = 0;
            int _iBelegnummer = 1;
            int _iBuchungstext = 2;
            int _iSollKonto = 4;
            int _iHabenKonto = 5;
            int _iBetrag = 6;
            int _iUmsatzsteuerSatz = 7;

            int _iUID = 8;
            int _iDreiecksgeschäft = 10;
            int _iBerücksichtigen = 11;
            int _iSoLeiBuchung = 12;
            int _iStapel = 16;

            string[] split = datenzeile.Split(';');

            //Kontonummern ermitteln
            int sollkontonr = this.ermittleKontoNr(this.splitWert(split, _iSollKonto).Trim(), db.Conn);
            int habenkontonr = this.ermittleKontoNr(this.splitWert(split, _iHabenKonto).Trim(), db.Conn);

            // Both checks run before returning, so a line with two unknown accounts logs two
            // entries.
            if (sollkontonr == 0)
            {
                this.protokoll.Append(this.BelegkreisFremdprogramm + this.splitWert(split, _iBelegnummer) + ", das Sollkonto " + this.splitWert(split, _iSollKonto) + " ist nicht vorhanden!");
                this.protokoll.Append(Environment.NewLine);
                this.fehlerAufgetreten = true;
            }

            if (habenkontonr == 0)
            {
                this.protokoll.Append(this.BelegkreisFremdprogramm + this.splitWert(split, _iBelegnummer) + ", das Habenkonto " + this.splitWert(split, _iHabenKonto) + " ist nicht vorhanden!");
                this.protokoll.Append(Environment.NewLine);
                this.fehlerAufgetreten = true;
            }

            // Flag columns are true only for the exact text "1"; anything else, including a
            // missing column, gives false.
            if (sollkontonr != 0 && habenkontonr != 0)
            {
                cBuchungszeile bz = new cBuchungszeile()
                {
                    datenbank = db,
                    KeineSteuerberechnung = this.Kleinunternehmer,
                    UIDNummerEingabeBetragZehntausend = this.UIDNummerEingabeBetragZehntausend,
                    Belegkreis = this.BelegkreisFremdprogramm,
                    Belegdatum = DateTime.Parse(this.splitWert(split, _iBelegdatum)),
                    Belegnummer = this.splitWert(split, _iBelegnummer),
                    OPNummer = string.Empty,
                    Buchungstext = this.splitWert(split, _iBuchungstext),
                    Sollkonto_Nr = sollkontonr,
                    Habenkonto_Nr = habenkontonr,
                    Buchungsbetrag = this.stringToDouble(this.splitWert(split, _iBetrag)),
                    Umsatzsteuersatz = this.stringToDouble(this.splitWert(split, _iUmsatzsteuerSatz)),
                    UID = this.splitWert(split, _iUID),
                    Dreiecksgeschaeft = (this.splitWert(split, _iDreiecksgeschäft) == "1" ? true : false),
                    Auf_ZM_beruecksichtigen = (this.splitWert(split, _iBerücksichtigen) == "1" ? true : false),
                    SoLei = (this.splitWert(split, _iSoLeiBuchung) == "1" ? true : false)
                };

                // Batch name from column 16, resolved to a batch Nr by stapelNrErmitteln.
                if (stapelbuchung)
                {
                    stapelnr = this.stapelNrErmitteln(this.splitWert(split, _iStapel));
                }

                return bz;
            }

            return null;
        }

        /// <summary>
        /// Parses a line of the general ledger layout, main or split, into a booking line. Both
        /// accounts must exist, and under Istversteuerung both must be debtor or revenue accounts;
        /// otherwise the reason is logged and null returned. It fills amount, tax, currency,
        /// payment terms and flags from fixed columns. Short lines give empty fields through
        /// splitWert, but an empty document date makes DateTime.Parse throw.
        /// </summary>
        private cBuchungszeile importBuchungszeile(string datenzeile, SMSDatenbank db, bool splitzeile, bool stapelbuchung, ref int stapelnr)
        {
            int _iBelegkreis = 0;
            int _iBelegdatum = 1;
            int _iBelegnummer = 2;
            int _iOPNummer = 3;
            int _iBuchungstext = 4;
            int _iSollKonto = 6;
            int _iHabenKonto = 7;
            int _iBetrag = 8;
            int _iUmsatzsteuerSatz = 9;
            int _iKurs = 12;
            int _iUID = 11;
            int _iDreiecksgeschäft = 14;
            int _iBerücksichtigen = 15;
            int _iValutadatum = 17;
            int _iZahlungszielnr = 18;
            int _iTage1 = 19;
            int _iSkonto1 = 20;
            int _iTage2 = 21;
            int _iSkonto2 = 22;
            int _iTageNetto = 23;
            int _iZZGesetzt = 24;
            int _iSoLeiBuchung = 27;
            int _iSBBuchung = 28;
            int _iStapel = 29;

            // Split lines lack the split count and the cost count columns, so Valutadatum through
            // ZZ_Gesetzt sit one place lower and SoLei, SBBuchung and batch two places lower.
            // Valutadatum moves from 17 to 16 and SoLei from 27 to 25.
            if (splitzeile)
            {
                _iValutadatum = 16;
                _iZahlungszielnr = 17;
                _iTage1 = 18;
                _iSkonto1 = 19;
                _iTage2 = 20;
                _iSkonto2 = 21;
                _iTageNetto = 22;
                _iZZGesetzt = 23;
                _iSoLeiBuchung = 25;
                _iSBBuchung = 26;
                _iStapel = 27;
            }

            string[] split = datenzeile.Split(';');

            //Kontonummern ermitteln
            int sollkontonr = this.ermittleKontoNr(this.splitWert(split, _iSollKonto).Trim(), db.Conn);
            int habenkontonr = this.ermittleKontoNr(this.splitWert(split, _iHabenKonto).Trim(), db.Conn);

            // Unlike the EA parser, this one returns at the first unknown account, so at most one
            // account error is logged per line.
            if (sollkontonr == 0)
            {
                this.protokoll.Append(this.splitWert(split, _iBelegkreis) + this.splitWert(split, _iBelegnummer) + ", das Sollkonto " + this.splitWert(split, _iSollKonto) + " ist nicht vorhanden!");
                this.protokoll.Append(Environment.NewLine);
                this.fehlerAufgetreten = true;
                return null;
            }

            if (habenkontonr == 0)
            {
                this.protokoll.Append(this.splitWert(split, _iBelegkreis) + this.splitWert(split, _iBelegnummer) + ", das Habenkonto " + this.splitWert(split, _iHabenKonto) + " ist nicht vorhanden!");
                this.protokoll.Append(Environment.NewLine);
                this.fehlerAufgetreten = true;
                return null;
            }

            // The account kind is read for both accounts; an account without a row keeps the
            // Bestandskonto default and so fails the check below.
            if (this.Istversteuerung)
            {
                EnumKONTO_SAKO_ART sakoartkDebitkonto = EnumKONTO_SAKO_ART.KONTO_SAKO_ART_Bestandskonto;
                EnumKONTO_SAKO_ART sakoartkKreditkonto = EnumKONTO_SAKO_ART.KONTO_SAKO_ART_Bestandskonto;

                cSachkonto fetchsachkontoSoll = new cSachkonto(this.Connectionstring, this.Provider);
                ListDictionary paradeb = new ListDictionary();
                paradeb.Add("Nr", sollkontonr);

                using (DataTable dt = fetchsachkontoSoll.ErmittleTabellenWerte(paradeb, new string[] { "Sachkontoart" }))
                {
                    if (dt.Rows.Count > 0)
                    {
                        sakoartkDebitkonto = (EnumKONTO_SAKO_ART)cHelper.VarToInt(dt.Rows[0]["Sachkontoart"]);
                    }
                }

                cSachkonto fetchsachkontoHaben = new cSachkonto(this.Connectionstring, this.Provider);
                ListDictionary parakred = new ListDictionary();
                parakred.Add("Nr", habenkontonr);
                using (DataTable dt = fetchsachkontoHaben.ErmittleTabellenWerte(parakred, new string[] { "Sachkontoart" }))
                {
                    if (dt.Rows.Count > 0)
                    {
                        sakoartkKreditkonto = (EnumKONTO_SAKO_ART)cHelper.VarToInt(dt.Rows[0]["Sachkontoart"]);
                    }
                }

                // The line passes only if each account is a debtor or a revenue account. Debtor
                // debit and revenue credit passes; expense debit and creditor credit is rejected.
                if ((sakoartkDebitkonto != EnumKONTO_SAKO_ART.KONTO_SAKO_ART_Debitorenkonto && sakoartkDebitkonto != EnumKONTO_SAKO_ART.KONTO_SAKO_ART_Ertragskonto) ||
                    (sakoartkKreditkonto != EnumKONTO_SAKO_ART.KONTO_SAKO_ART_Debitorenkonto && sakoartkKreditkonto != EnumKONTO_SAKO_ART.KONTO_SAKO_ART_Ertragskonto))
                {
                    this.protokoll.Append(this.splitWert(split, _iBelegkreis) + this.splitWert(split, _iBelegnummer) + ", bei einem Mandanten welcher in Istversteuerung geführt wird ist nur der Import von Ausgangsrechnungen möglich!");
                    this.protokoll.Append(Environment.NewLine);
                    this.fehlerAufgetreten = true;
                    return null;
                }
            }

            if (sollkontonr != 0 && habenkontonr != 0)
            {
                cBuchungszeile bz = new cBuchungszeile();
                bz.datenbank = db;
                bz.Istversteuerung = this.Istversteuerung;
                bz.KeineSteuerberechnung = this.Kleinunternehmer;
                bz.UIDNummerEingabeBetragZehntausend = this.UIDNummerEingabeBetragZehntausend;
                bz.Belegkreis = this.splitWert(split, _iBelegkreis);
                bz.Belegdatum = DateTime.Parse(this.splitWert(split, _iBelegdatum));
                bz.Belegnummer = this.splitWert(split, _iBelegnummer);
                bz.OPNummer = this.splitWert(split, _iOPNummer);
                bz.Buchungstext = this.splitWert(split, _iBuchungstext);
                bz.Sollkonto_Nr = sollkontonr;
                bz.Habenkonto_Nr = habenkontonr;

                // An empty rate column leaves Kurs at the value the new line starts with.
                if (this.splitWert(split, _iKurs).Length > 0)
                {
                    bz.Kurs = this.stringToDouble(this.splitWert(split, _iKurs));
                }

                // If either account is held in a foreign currency, the file amount is taken as the
                // foreign currency amount; otherwise it is the amount in the base currency.
                if (this.fremdwaehrungsbuchung(bz.Sollkonto_Nr, bz.Habenkonto_Nr))
                {
                    bz.FWBuchungsbetrag = this.stringToDouble(this.splitWert(split, _iBetrag));
                }
                else
                {
                    bz.Buchungsbetrag = this.stringToDouble(this.splitWert(split, _iBetrag));
                }

                bz.Umsatzsteuersatz = this.stringToDouble(this.splitWert(split, _iUmsatzsteuerSatz));
                bz.UID = this.splitWert(split, _iUID);
                bz.Dreiecksgeschaeft = (this.splitWert(split, _iDreiecksgeschäft) == "1" ? true : false);
                bz.Auf_ZM_beruecksichtigen = (this.splitWert(split, _iBerücksichtigen) == "1" ? true : false);
                bz.SoLei = (this.splitWert(split, _iSoLeiBuchung) == "1" ? true : false);
                bz.SBBuchung = (this.splitWert(split, _iSBBuchung) == "1" ? true : false);

                if (this.splitWert(split, _iValutadatum).Length > 0)
                {
                    bz.Valutadatum = DateTime.Parse(this.splitWert(split, _iValutadatum));
                }

                // A payment terms number takes precedence; the single terms are only read when no
                // number is given and ZZ_Gesetzt is "1". Each term is set only if its column is
                // not empty.
                if (this.splitWert(split, _iZahlungszielnr).Length > 0)
                {
                    bz.Zahlungszielnr = cHelper.VarToInt(this.splitWert(split, _iZahlungszielnr));
                }
                else
                {
                    bz.ZZ_gesetzt = (this.splitWert(split, _iZZGesetzt) == "1" ? true : false);

                    if (bz.ZZ_gesetzt)
                    {
                        if (this.splitWert(split, _iTage1).Length > 0)
                        {
                            bz.Tage1 = cHelper.VarToInt(this.splitWert(split, _iTage1));
                        }

                        if (this.splitWert(split, _iSkonto1).Length > 0)
                        {
                            bz.Skonto1 = this.stringToDouble(this.splitWert(split, _iSkonto1));
                        }

                        if (this.splitWert(split, _iTage2).Length > 0)
                        {
                            bz.Tage2 = cHelper.VarToInt(this.splitWert(split, _iTage2));
                        }

                        if (this.splitWert(split, _iSkonto2).Length > 0)
                        {
                            bz.Skonto2 = this.stringToDouble(this.splitWert(split, _iSkonto2));
                        }

                        if (this.splitWert(split, _iTageNetto).Length > 0)
                        {
                            bz.TageNetto = cHelper.VarToInt(this.splitWert(split, _iTageNetto));
                        }
                    }
                }

                // The batch column moves with the split layout, from 29 to 27.
                if (stapelbuchung)
                {
                    stapelnr = this.stapelNrErmitteln(this.splitWert(split, _iStapel));
                }

                return bz;
            }

            return null;
        }

        /// <summary>
        /// Returns true as soon as the debit or the credit account has a non-zero currency number,
        /// checking debit first. A null account or a missing row counts as base currency.
        /// </summary>
        private bool fremdwaehrungsbuchung(int? sollkonto, int? habenkonto)
        {
            cSachkonto sachkonten = new cSachkonto(this.Connectionstring, this.Provider);

            if (sollkonto.HasValue)
            {
                ListDictionary paraSoll = new ListDictionary();
                paraSoll.Add("Nr", sollkonto.Value);

                using (DataTable dt = sachkonten.ErmittleTabellenWerte(paraSoll, new string[] { "Waehrungennr" }))
                {
                    if (dt.Rows.Count > 0 && cHelper.VarToInt(dt.Rows[0]["Waehrungennr"]) != 0)
                    {
                        return true;
                    }
                }
            }

            if (habenkonto.HasValue)
            {
                ListDictionary paraHaben = new ListDictionary();
                paraHaben.Add("Nr", habenkonto.Value);

                using (DataTable dt = sachkonten.ErmittleTabellenWerte(paraHaben, new string[] { "Waehrungennr" }))
                {
                    if (dt.Rows.Count > 0 && cHelper.VarToInt(dt.Rows[0]["Waehrungennr"]) != 0)
                    {
                        return true;
                    }
                }
            }

            return false;
        }

        /// <summary>
        /// Gives an empty string for a column past the end of the line, so short lines read as
        /// empty fields. Any other exception raised here is caught the same way.
        /// </summary>
        private string splitWert(string[] split, int spalte)
        {
            try
            {
                return split[spalte];
            }
            catch
            {
                return string.Empty;
            }
        }

        /// <summary>
        /// Maps a batch name from the file to its Nr. An empty name, or a name with no matching
        /// batch, falls back to the result of StandardstapelErmitteln. For SQLServer the search is
        /// limited to the current client.
        /// </summary>
        private int stapelNrErmitteln(string stapelbezeichnung)
        {
            int retval = 0;

            cStapel stapel = new cStapel(this.Connectionstring, this.Provider);

            if (string.IsNullOrEmpty(stapelbezeichnung))
            {
                retval = stapel.StandardstapelErmitteln();
            }
            else
            {
                ListDictionary para = new ListDictionary();
                para.Add("Bezeichnung", stapelbezeichnung);

                if (this.Provider == cConnection.enProvider.SQLServer)
                {
                    para.Add("Mandant", this.Mandant);
                }

                DataTable dt = stapel.ErmittleTabellenWerte(para, new string[] { "Nr" });

                if (dt.Rows.Count == 0)
                {
                    retval = stapel.StandardstapelErmitteln();
                }
                else
                {
                    retval = cHelper.VarToInt(dt.Rows[0]["Nr"]);
                }
            }

            return retval;
        }

        #endregion

        #region Hilfsmethoden

        /// <summary>
        /// Builds one [KoRe_Buchungen] line. The remark has semicolons removed so it cannot split
        /// the line. Cost centre and cost unit are written as names, looked up in the
        /// cost-accounting database, so import can match them by name in another database. A
        /// missing or zero number leaves the field empty.
        /// </summary>
        private string kostenbuchungDatenToString(cKostenBuchung kostenbuchung, cKostenBuchungPosition kostenposition, cConnection connKore)
        {
            StringBuilder daten = new StringBuilder();

            daten.Append(kostenbuchung.SplitNr.ToString());
            daten.Append(";");

            // The amount is formatted with the current culture; on import stringToDouble turns
            // dots into commas before conversion.
            daten.Append(kostenposition.Betrag.ToString());
            daten.Append(";");

            daten.Append(kostenposition.Fix ? "1" : "0");
            daten.Append(";");

            daten.Append(cHelper.VarToString(kostenposition.Anmerkung).Replace(";", ""));
            daten.Append(";");

            if (cHelper.VarToInt(kostenposition.KostenstelleNr) > 0)
            {
                using (cCommand cmd = new cCommand("SELECT Bezeichnung FROM Kostenstellen WHERE Nr=@Nr", connKore))
                {
                    cmd.Parameters.Add(new cParameter("@Nr", kostenposition.KostenstelleNr));
                    daten.Append(cHelper.VarToString(cmd.ExecuteScalar()));
                }
            }
            daten.Append(";");

            if (cHelper.VarToInt(kostenposition.KostentraegerNr) > 0)
            {
                using (cCommand cmd = new cCommand("SELECT Bezeichnung FROM Kostentraeger WHERE Nr=@Nr", connKore))
                {
                    cmd.Parameters.Add(new cParameter("@Nr", kostenposition.KostentraegerNr));
                    daten.Append(cHelper.VarToString(cmd.ExecuteScalar()));
                }
            }

            return daten.ToString();
        }

        /// <summary>
        /// Builds one booking line in the order of the definition line for main or split lines.
        /// Accounts are written as account numbers, not internal Nrs, so the file can be read into
        /// another database. Optional values leave their field empty. The batch name is appended
        /// only for batch bookings.
        /// </summary>
        private string buchungszeilenDatenToString(cBuchung buchung, cBuchungszeile bz, cConnection conn, cConnection connKore, bool splitbuchung)
        {
            StringBuilder daten = new StringBuilder();

            daten.Append(bz.Belegkreis);
            daten.Append(";");

            // Dates use the current culture's short date format, which DateTime.Parse reads back
            // on import.
            daten.Append(bz.Belegdatum.ToShortDateString());
            daten.Append(";");

            daten.Append(bz.Belegnummer);
            daten.Append(";");

            daten.Append(cHelper.VarToString(bz.OPNummer));
            daten.Append(";");

            // Semicolons are removed from the booking text, because the text is written as one
            // field of a semicolon-separated line.
            daten.Append(cHelper.VarToString(bz.Buchungstext).Replace(";", ""));
            daten.Append(";");

            daten.Append(bz.SplitNr.ToString());
            daten.Append(";");

            daten.Append(this.ermittleKontonummer(cHelper.VarToInt(bz.Sollkonto_Nr), conn));
            daten.Append(";");

            daten.Append(this.ermittleKontonummer(cHelper.VarToInt(bz.Habenkonto_Nr), conn));
            daten.Append(";");

            daten.Append(bz.Buchungsbetrag.ToString());
            daten.Append(";");

            daten.Append(bz.Umsatzsteuersatz.ToString());
            daten.Append(";");

            daten.Append(";");  //FWNr - Fremdwährungsnummer bleibt leer

            daten.Append(cHelper.VarToString(bz.UID));
            daten.Append(";");

            //Fremdwährungskurs - nur Wert ausgeben wenn nicht Grundwährung
            if (!bz.WaehrungISOCode.Equals(this.GrundwaehrungISOCode))
            {
                // The rate is written only for foreign currency lines; a line in the base currency
                // leaves this field empty.
                daten.Append(bz.Kurs.ToString());
            }
            daten.Append(";");

            daten.Append(bz.WaehrungISOCode);
            daten.Append(";");

            daten.Append(bz.Dreiecksgeschaeft ? "1" : "0");
            daten.Append(";");

            daten.Append(bz.Auf_ZM_beruecksichtigen ? "1" : "0");
            daten.Append(";");

            // Only the main line states how many split lines follow, e.g. 2 for a booking with 3
            // lines.
            if(!splitbuchung)
            {
                daten.Append((buchung.Buchungszeilen.Count - 1).ToString());
                daten.Append(";");
            }

            if (bz.Valutadatum != null)
            {
                daten.Append(bz.Valutadatum.Value.ToShortDateString());
            }
            daten.Append(";");

            if (bz.Zahlungszielnr != null)
            {
                daten.Append(bz.Zahlungszielnr.ToString());
            }
            daten.Append(";");

            if (bz.Tage1 != null)
            {
                daten.Append(bz.Tage1.Value.ToString());
            }
            daten.Append(";");

            if (bz.Skonto1 != null)
            {
                daten.Append(bz.Skonto1.Value.ToString());
            }
            daten.Append(";");

            if (bz.Tage2 != null)
            {
                daten.Append(bz.Tage2.Value.ToString());
            }
            daten.Append(";");

            if (bz.Skonto2 != null)
            {
                daten.Append(bz.Skonto2.Value.ToString());
            }
            daten.Append(";");

            if (bz.TageNetto != null)
            {
                daten.Append(bz.TageNetto.Value.ToString());
            }
            daten.Append(";");

            daten.Append(bz.ZZ_gesetzt ? "1" : "0");
            daten.Append(";");

            // Main lines carry the cost-accounting count, or "0" when KoreAktiv is off; split
            // lines write an empty field here instead.
            if (!splitbuchung)
            {
                if (this.KoreAktiv)
                {
                    daten.Append(this.ermittleAnzahlKoreBuchungen(bz, connKore, buchung.Stapelbuchung).ToString());
                }
                else
                {
                    daten.Append("0");
                }
                daten.Append(";");
            }
            else
            {
                daten.Append(";");
            }
            daten.Append(";");  //Betrag in Zweitwährung

            daten.Append(bz.SoLei ? "1" : "0");
            daten.Append(";");

            daten.Append(bz.SBBuchung ? "1" : "0");

            // The batch name, not its Nr, is written so import can find it by name; an unknown
            // batch Nr leaves the field empty.
            if (buchung.Stapelbuchung)
            {
                daten.Append(";");

                cStapel stapel = new cStapel(this.Connectionstring, this.Provider);
                ListDictionary parameter = new ListDictionary();

                parameter.Add("Nr", buchung.Stapelnummer);
                DataTable dt = stapel.ErmittleTabellenWerte(parameter, new string[] { "Bezeichnung" });

                if (dt.Rows.Count > 0)
                {
                    daten.Append(cHelper.VarToString(dt.Rows[0]["Bezeichnung"]));
                }
            }

            return daten.ToString();
        }

        /// <summary>
        /// Maps an account number as shown to users to the internal account Nr; the parsers treat a
        /// result of 0 as an unknown account. Outside Access the lookup is limited to the current
        /// client.
        /// </summary>
        private int ermittleKontoNr(string kontonummer, cConnection conn)
        {
            string sql = string.Empty;

            if (this.Provider == cConnection.enProvider.Access)
            {
                sql = "SELECT Nr FROM Konten WHERE Kontonummer=@Kontonummer";
            }
            else
            {
                sql = "SELECT Nr FROM Konten WHERE Kontonummer=@Kontonummer AND Mandant=@Mandant";
            }

            using (cCommand cmd = new cCommand(sql, conn))
            {
                cmd.Parameters.Add(new cParameter("@Kontonummer", kontonummer));

                if (this.Provider == cConnection.enProvider.SQLServer)
                {
                    cmd.Parameters.Add(new cParameter("@Mandant", this.Mandant));
                }

                return cHelper.VarToInt(cmd.ExecuteScalar());
            }
        }

        /// <summary>
        /// The reverse of ermittleKontoNr, used on export: internal Nr to account number, without a
        /// client filter, since the Nr alone identifies the account.
        /// </summary>
        private string ermittleKontonummer(int kontonr, cConnection conn)
        {
            using (cCommand cmd = new cCommand("SELECT Kontonummer FROM Konten WHERE Nr=@Nr", conn))
            {
                cmd.Parameters.Add(new cParameter("@Nr", kontonr));
                return cHelper.VarToString(cmd.ExecuteScalar());
            }
        }

        /// <summary>
        /// Counts cost bookings for a line's Nr, date and batch flag; SplitNr is not part of the
        /// filter.
        /// </summary>
        private int ermittleAnzahlKoreBuchungen(cBuchungszeile bz, cConnection connKore, bool stapelbuchung)
        {
            using (cCommand cmd = new cCommand("SELECT COUNT(Nr) FROM Kosten_Buchungen WHERE Belegdatum=@Belegdatum AND BuchungNr=@BuchungNr AND Stapel=@Stapel", connKore))
            {
                cmd.Parameters.Add(new cParameter("@Belegdatum", bz.Belegdatum));
                cmd.Parameters.Add(new cParameter("@BuchungNr", bz.Nr));
                cmd.Parameters.Add(new cParameter("@Stapel", stapelbuchung));

                return cHelper.VarToInt(cmd.ExecuteScalar());
            }
        }

        /// <summary>
        /// The value is trimmed and dots become commas before cHelper.VarToDbl, so " 12.50 " is
        /// passed on as "12,50".
        /// </summary>
        private double stringToDouble(string value)
        {
            value = value.Trim().Replace(".", ",");

            return cHelper.VarToDbl(value);
        }

        #endregion

        #endregion

        #region Enumerationen

        /// <summary>
        /// Selected by the first line of the import file and used to pick the line parser: Fibu for
        /// the general ledger layout, EA and KB for the other two.
        /// </summary>
        private enum enEigenimportProgrammtyp
        {
            Fibu,
            EA,
            KB
        }

        #endregion
    }
}
