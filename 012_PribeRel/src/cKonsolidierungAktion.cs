/*
 * Consolidates the fiscal-year accounting databases (Access .mdb files) of several clients into
 * one consolidation client. The caller sets the properties and then calls the steps in order.
 * KontenrahmenPruefenAsync checks the charts of accounts. Next, either
 * KonsolidierungsmandantErstellenAsync creates a new client from Basismandant, or
 * ProgrammdatenbankBestehenderKonsolidierungsmandantErmitteln locates an existing one.
 * KontenrahmenZusammenfuehrenAsync copies missing accounts into that client, and
 * BuchungenErstellen posts the summed balances as opening entries against the consolidation
 * account. The two private path fields carry state between these steps, and
 * ermittleConnectionstringZuDatenbank finds each client's database for the fiscal year.
 */
using QuavoLix;
using RalvaFen;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Text;
using System.Collections.Specialized;
using System.Data.Common;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using PribeRel.Datenbankmanagement;
using PribeRel.Buchen;

namespace PribeRel
{
    

    /// <summary>
    /// Holds the inputs of one consolidation run as properties. The two fields pass database paths
    /// from one step to the next, so one instance should be used for the whole sequence.
    /// </summary>
    public class cKonsolidierungAktion
    {
        /// <summary>
        /// Set from the base client database's DataSource in KontenrahmenPruefenAsync.
        /// KonsolidierungsmandantErstellenAsync passes it to MandantenErstellen as the source of
        /// the chart of accounts, so the check must run first or an empty string is passed.
        /// </summary>
        private string programmdatenbankBasismandant = string.Empty;
        /// <summary>
        /// Path of the consolidation client's FiBu database. It is set by
        /// KonsolidierungsmandantErstellenAsync or
        /// ProgrammdatenbankBestehenderKonsolidierungsmandantErmitteln and read only by
        /// BuchungenErstellen.
        /// </summary>
        private string programmdatenbankKonsolidierungsmandant = string.Empty;

        #region #################    Properties    ##############
        /// <summary>
        /// Becomes the Kurzbez of a newly created consolidation client.
        /// </summary>
        public string MatchcodeKonsolidierungsmandant { get; set; }
        /// <summary>
        /// Supplies the chart of accounts checked against the other clients and copied into a new
        /// consolidation client; its balances are also summed in BuchungenErstellen.
        /// </summary>
        public cMandant Basismandant { get; set; }
        /// <summary>
        /// Account number that takes the offsetting side of every consolidation posting; it must
        /// not yet exist in any client being consolidated.
        /// </summary>
        public string Konsolidierungskonto { get; set; }
        public string Systembenutzername { get; set; }

        /// <summary>
        /// Each of these clients must have a database for the fiscal year, or every step that
        /// touches them throws.
        /// </summary>
        public List<cMandant> ZuKonsolidierendeMandanten { get; set; }
        /// <summary>
        /// Fiscal year start; the end is always derived as one year later minus one day, and both
        /// must match a database's Einstellungen exactly.
        /// </summary>
        public DateTime WirtschaftsjahrVon { get; set; }
        /// <summary>
        /// Used for both the Belegkreis and the Belegnummer lookup of each posting.
        /// </summary>
        public string Belegkreis { get; set; }
        /// <summary>
        /// When true, KontenrahmenPruefenAsync skips checking the base client for the consolidation
        /// account.
        /// </summary>
        public bool InBestehendenMandantenKonsolidieren { get; set; } = false;
        /// <summary>
        /// Read only by ProgrammdatenbankBestehenderKonsolidierungsmandantErmitteln.
        /// </summary>
        public cMandant BestehenderKonsolidierungsmandant { get; set; }
        #endregion
        #region #################    Methods    ######################
        #region kontenrahmen prüfen
        /// <summary>
        /// Returns the account numbers, one per line, that exist in the base client and in a client
        /// being consolidated but with a different Sachkontoart; an empty string means no
        /// conflicts. An account differing in two clients is listed twice. Throws if the
        /// consolidation account already exists or a client has no database for the fiscal year.
        /// </summary>
        public Task<string> KontenrahmenPruefenAsync(IProgress<string> progress)
        {
            return Task.Run(() =>
            {
                progress.Report("Basiskontorahmen ermitteln");
                DataTable myTable = new DataTable();
                // The base client's database is found via ermittleConnectionstringZuDatenbank,
                // which throws when no fiscal-year file matches.
                using (cConnection conn = new cConnection(cConnection.enProvider.Access,ermittleConnectionstringZuDatenbank(this.Basismandant)))
                {
                    // Recorded before Open so KonsolidierungsmandantErstellenAsync can later take
                    // over this database's chart of accounts.
                    this.programmdatenbankBasismandant = conn.Connection.DataSource;
                    conn.Open();
                    using (cCommand command = new cCommand(@"SELECT Nr, Kontonummer, Sachkontoart FROM Konten ORDER BY Kontonummer", conn))
                    {
                        var reader = command.ExecuteReader();
                        myTable.Load(reader);
                        reader.Close();
                    }
                }

                // Only for a new consolidation client does the consolidation account have to be
                // absent from the base client, whose chart is copied into it.
                if (!this.InBestehendenMandantenKonsolidieren)
                {
                    // DataTable.Select filter expression: single quotes are doubled so a number
                    // containing an apostrophe still forms a valid literal, and a null account
                    // number is compared as empty.
                    if (myTable.Select("Kontonummer='" + (this.Konsolidierungskonto ?? string.Empty).Replace("'", "''") + "'").Length != 0)
                    {
                        throw new Exception("Das Konsolidierungskonto '" + this.Konsolidierungskonto + "' ist bereits im Mandanten " + Basismandant.Kurzbez + " vorhanden");
                    }
                }

                StringBuilder ueberschneidungen = new StringBuilder();

                foreach (cMandant c in this.ZuKonsolidierendeMandanten)
                {
                    string connektionstring = ermittleConnectionstringZuDatenbank(c);
                    // An empty connection string is reported as a missing fiscal year, with the
                    // end date derived the same way as everywhere else.
                    if (string.IsNullOrEmpty(connektionstring))
                    {
                        throw new Exception("Für den Mandanten " + c.Kurzbez + " ist kein Wirtschaftsjahr vom " + this.WirtschaftsjahrVon.ToShortDateString() + " bis " + this.WirtschaftsjahrVon.AddYears(1).AddDays(-1).ToShortDateString() + " vorhanden");
                    }

                    using (cConnection conn = new cConnection(cConnection.enProvider.Access,connektionstring))
                    {
                        conn.Open();

                        // prüfen ob in dieser Datenbank schon das Konsolidierungskonto vorhanden ist
                        using (cCommand command = new cCommand(@"SELECT COUNT(Nr) FROM Konten WHERE Kontonummer=@Kontonummer", conn))
                        {
                            command.Parameters.Add(new cParameter("@Kontonummer", this.Konsolidierungskonto));
                            // Any count above zero stops the whole check for all clients.
                            int i = cHelper.VarToInt(command.ExecuteScalar());
                            if (i > 0)
                            {
                                throw new Exception("Das Konsolidierungskonto '" + this.Konsolidierungskonto + "' ist bereits im Mandanten " + c.Kurzbez + " vorhanden");
                            }
                        }


                        // Only base-client accounts are looked up; accounts that exist only in
                        // this client are not compared.
                        foreach (DataRow row in myTable.Rows)
                        {   
                            // One progress message per account and client, so for N base accounts
                            // and M clients N×M messages are reported.
                            progress.Report("Konto " + cHelper.VarToString(row["Kontonummer"]) + " im Mandanten " + c.Kurzbez + " prüfen");
                            using (cCommand command = new cCommand(@"SELECT Sachkontoart FROM Konten WHERE Kontonummer=@Kontonummer", conn))
                            {
                                command.Parameters.Add(new cParameter("@Kontonummer", cHelper.VarToString(row["Kontonummer"])));
                                // A null result means the account is absent in this client, which
                                // is not treated as a conflict.
                                int? sachkontoart = cHelper.VartoIntNull(command.ExecuteScalar());
                                if (sachkontoart.HasValue)
                                {
                                    // Example: base account with Sachkontoart 1 and the same
                                    // number with Sachkontoart 2 in the client is appended; equal
                                    // values are not.
                                    if (sachkontoart.Value != cHelper.VarToInt(row["Sachkontoart"]))
                                    {
                                        ueberschneidungen.Append(cHelper.VarToString(cHelper.VarToString(row["Kontonummer"])));
                                        ueberschneidungen.Append(Environment.NewLine);
                                    }
                                }
                            }
                        }
                    }
                }

                // Conflicts are only reported; deciding whether to continue is left to the caller.
                return ueberschneidungen.ToString();
            });

        }
        #endregion
        #region Hilfsmethoden
        /// <summary>
        /// Used instead of creating a new client. Loads the existing consolidation client's fiscal
        /// years and stores the database of the first one whose start equals beginnWJ; throws when
        /// none starts on that exact date.
        /// </summary>
        public async void ProgrammdatenbankBestehenderKonsolidierungsmandantErmitteln(DateTime beginnWJ)
        {
            var wirtschaftsjahre = this.BestehenderKonsolidierungsmandant.WirtschaftsjahreErmittelnAsync();
            // Once awaited, the task is complete, so reading Result in the loop below does not
            // block.
            await wirtschaftsjahre.ConfigureAwait(true);

            foreach (cMandant.structWirtschaftsjahr wj in wirtschaftsjahre.Result)
            {
                if(wj.WJVon.Equals(beginnWJ))
                {
                    // Same field that KonsolidierungsmandantErstellenAsync sets, so
                    // BuchungenErstellen works with either path.
                    programmdatenbankKonsolidierungsmandant = wj.Datenbank;
                    return;
                }
            }

            throw new Exception("Im Konsolidierungsmandant konnte kein Wirtschaftsjahr gefunden werden welches mit " + beginnWJ.ToShortDateString() +
                " beginnt!");
        }
        /// <summary>
        /// Builds the new client from a clone of Basismandant with Nr 0, Geladen false, the new
        /// Kurzbez and the consolidation flag. It creates it with the chart taken over from
        /// programmdatenbankBasismandant, then adds the consolidation account as a non-taxable
        /// balance-sheet account. Returns the new client for the later steps.
        /// </summary>
        public Task<cMandant> KonsolidierungsmandantErstellenAsync(IProgress<string> progress, string mandantendatenbankpfad)
        {
            return Task.Run(() =>
            {
                progress.Report("Konsolidierungsmandanten " + this.MatchcodeKonsolidierungsmandant + " erstellen");

                // The clone, not Basismandant itself, receives the changed Nr, Kurzbez and flags.
                cMandant konsolidierungsmandant = (cMandant)this.Basismandant.Clone();
                konsolidierungsmandant.Geladen = false;
                konsolidierungsmandant.Nr = 0;
                konsolidierungsmandant.Kurzbez = this.MatchcodeKonsolidierungsmandant;
                konsolidierungsmandant.Konsolidierungsmandant = true;

                cAccess access = new cAccess();
                // The fiscal year passed here is the same start/end pair that
                // ermittleConnectionstringZuDatenbank later matches against Einstellungen.
                access.MandantenErstellen(mandantendatenbankpfad,
                    konsolidierungsmandant,
                    this.WirtschaftsjahrVon,
                    this.WirtschaftsjahrVon.AddYears(1).AddDays(-1),
                    cKontenrahmen.enKontenrahmen.UebernahmeFremdMandant /* UebernahmeFremdMandant*/,
                    this.programmdatenbankBasismandant, 
                    false,
                    false,
                    this.Systembenutzername,
                    true);

                // neue Datenbank ermitteln
                this.programmdatenbankKonsolidierungsmandant = Path.Combine(konsolidierungsmandant.AccessDatenverzeichnisFuerMandant(), "Firma_00000001", "FiBu","FiBu_1.mdb");
                // The database is expected at the fixed relative path
                // Firma_00000001/FiBu/FiBu_1.mdb; if it is not there, the method stops before
                // creating the consolidation account.
                if(!File.Exists(this.programmdatenbankKonsolidierungsmandant))
                {
                    throw new Exception("Die Programmdatenbank des Konsolidierungsmandanten konnte nicht ermittelt werden!");
                }
                // The account is written through a connection string to the new database, not
                // through the base client.
                cSachkonto konsolidierungsimtkonto = new cSachkonto(cHelper.BuildConnectionString(this.programmdatenbankKonsolidierungsmandant), cConnection.enProvider.Access);
                konsolidierungsimtkonto.Kontonummer = this.Konsolidierungskonto;
                konsolidierungsimtkonto.Bezeichnung = "Konsolidierung";
                // Bestandskonto and nicht steuerbar, so the consolidation account carries no tax
                // settings that would need remapping.
                konsolidierungsimtkonto.Sachkontoart = (int)SMST_Win1AFiBu.EnumKONTO_SAKO_ART.KONTO_SAKO_ART_Bestandskonto;
                konsolidierungsimtkonto.Typ = (int)SMST_Win1AFiBu.EnumKONTO_TYP.KONTO_TYP_nicht_steuerbar;
                konsolidierungsimtkonto.Geaendert_am = DateTime.Now;
                konsolidierungsimtkonto.Geaendert_von = this.Systembenutzername;
                konsolidierungsimtkonto.SaveToDB(null, null, null);

                // The caller passes this object to KontenrahmenZusammenfuehrenAsync and
                // BuchungenErstellen.
                return konsolidierungsmandant;
                });
        }
        /// <summary>
        /// For every client being consolidated, copies each account that is neither a debtor nor a
        /// creditor account and whose Kontonummer does not yet exist in the consolidation client.
        /// Clients are handled in list order, so an account found in several clients is created
        /// from the first one. The base client is not scanned here.
        /// </summary>
        public Task KontenrahmenZusammenfuehrenAsync(IProgress<string> progress, cMandant konsolidierungsmandant)
        {
            return Task.Run(() =>
            {
                // Connectionstring des Konsolidierungsmandanten ermitteln
                string connKonsolidierungsmandant = cHelper.BuildConnectionString( Path.Combine(konsolidierungsmandant.AccessDatenverzeichnisFuerMandant(), "Firma_00000001", "FiBu", "FiBu_1.mdb"));
                                

                // The consolidation database path is rebuilt from the client's data directory
                // rather than taken from programmdatenbankKonsolidierungsmandant.
                using (cConnection connKons = new cConnection(cConnection.enProvider.Access,connKonsolidierungsmandant))
                {
                    connKons.Open();
                    DataTable myTableKons = new DataTable();

                    using (cCommand command = new cCommand(@"SELECT Kontonummer FROM Konten ORDER BY Kontonummer", connKons))
                    {
                        var reader = command.ExecuteReader();
                        myTableKons.Load(reader);
                        reader.Close();
                    }



                    // An exception for one client, such as a missing fiscal year, stops the loop;
                    // accounts already created in earlier clients remain.
                    foreach (cMandant c in ZuKonsolidierendeMandanten)
                    {
                        string connectionstring = ermittleConnectionstringZuDatenbank(c);
                        if (string.IsNullOrEmpty(connectionstring))
                        {
                            throw new Exception("Für den Mandanten " + c.Kurzbez + " ist kein Wirtschaftsjahr vom " + this.WirtschaftsjahrVon.ToShortDateString() + " bis " + this.WirtschaftsjahrVon.AddYears(1).AddDays(-1).ToShortDateString() + " vorhanden");
                        }
                        using (cConnection conn = new cConnection(cConnection.enProvider.Access,connectionstring))
                        {
                            conn.Open();
                            DataTable myTable = new DataTable();
                            // Debtor and creditor accounts are filtered out in the query, so they
                            // are never copied by this method.
                            using (cCommand command = new cCommand(@"SELECT Nr, Kontonummer FROM Konten WHERE Sachkontoart NOT IN (@Debitorenkonto, @Kreditorenkonto) ORDER BY Kontonummer", conn))
                            {
                                command.Parameters.Add(new cParameter("@Debitorenkonto", (int)SMST_Win1AFiBu.EnumKONTO_SAKO_ART.KONTO_SAKO_ART_Debitorenkonto));
                                command.Parameters.Add(new cParameter("@Kreditorenkonto", (int)SMST_Win1AFiBu.EnumKONTO_SAKO_ART.KONTO_SAKO_ART_Kreditorenkonto));
                                var reader = command.ExecuteReader();
                                myTable.Load(reader);
                                reader.Close();
                            }

                            foreach (DataRow row in myTable.Rows)
                            {
                                progress.Report("Konto " + cHelper.VarToString(row["Kontonummer"]) + " im Mandanten " + c.Kurzbez + " prüfen");
                                bool fundKons;
                                // For each row, a fresh connection to the consolidation database
                                // with the same connection string is opened to count the account
                                // number; that count alone decides whether the account is created.
                                using (cConnection connKonss = new cConnection(cConnection.enProvider.Access, connKons.Connection.ConnectionString))
                                {
                                    connKonss.Open();
                                    using (cCommand command = new cCommand(@"SELECT COUNT(Nr) AS myCounter FROM Konten WHERE Kontonummer=@Kontonummer", connKonss))
                                    {
                                        command.Parameters.Add(new cParameter("@Kontonummer", cHelper.VarToString(row["Kontonummer"])));
                                        fundKons =  cHelper.VarToInt(command.ExecuteScalar())>0;
                                        
                                    }
                                }
                                
                                // Existing accounts are left unchanged, so the consolidation
                                // client's own settings for them win over the source client's.
                                if (!fundKons)
                                {
                                    // Konto im Konsolidierungsmandant nicht vorhanden
                                    kontoImKonsolidierungsmandantAnlegen(row, connectionstring, connKonsolidierungsmandant, conn, connKons);
                                }
                            }
                        }
                    }

                }
            });
        }

        /// <summary>
        /// Sums each consolidation-client account's debit and credit across the base client and
        /// every client being consolidated, then posts the net amount as an opening entry against
        /// the consolidation account. Returns a log with one line per posted or failed account.
        /// Per-account errors are collected in the log, while setup errors are thrown.
        /// </summary>
        public Task<string> BuchungenErstellen(IProgress<string> progress, cMandant konsolidierungsmandant)
        {
            return Task.Run<string>(() =>
           {
               StringBuilder hinweis = new StringBuilder();
               DataTable myTable = new DataTable();
               
               // Relies on programmdatenbankKonsolidierungsmandant, so one of the two methods that
               // set it must have run on this instance.
               SMSDatenbank konsolidierungDb = SMSDatenbank.AktuelleDBVorbereiten(cHelper.BuildConnectionString(this.programmdatenbankKonsolidierungsmandant), string.Empty, cConnection.enProvider.Access, null, null, true);
               
               // Only accounts present in the consolidation database get postings; accounts that
               // exist only in source clients are not summed.
               using (cCommand command = new cCommand(@"SELECT Nr, Kontonummer, Bezeichnung FROM Konten ORDER BY Kontonummer", konsolidierungDb.Conn))
               {
                   var reader = command.ExecuteReader();
                   myTable.Load(reader);
                   reader.Close();
               }

               // Nummer des Konsolidierungskontos im Konsolidierungsmandanten ermitteln
               int? kontoNrKonsolidierungsfonto = null; /// Nummer des Kontos im Konsolidierungsmandanten
               using (cCommand command = new cCommand(@"SELECT Nr FROM Konten WHERE Kontonummer=@Kontonummer", konsolidierungDb.Conn))
               {
                   command.Parameters.Add(new cParameter("@Kotnonummer", this.Konsolidierungskonto));
                   kontoNrKonsolidierungsfonto = cHelper.VartoIntNull( command.ExecuteScalar());
               }

               // Checked before any client database is opened, so a missing consolidation account
               // fails without posting anything.
               if (!kontoNrKonsolidierungsfonto.HasValue)
               {
                   throw new Exception("Das Konsolidierungskonto " + this.Konsolidierungskonto + " kann im Konsolidierungsmandanten nicht gefunden werden!");
               }

               List<SMSDatenbank> datenbanken = new List<SMSDatenbank>();

               // datenbank erstellen zum Abrufen der Salden im EBMandant
               SMSDatenbank basismandantDatenbank = SMSDatenbank.AktuelleDBVorbereiten(ermittleConnectionstringZuDatenbank(this.Basismandant), string.Empty, cConnection.enProvider.Access, null, null, true);
               datenbanken.Add(basismandantDatenbank);

               // datenbanken erstellen zum Abrufen der Salden im zu konsolidierenden Mandanten
               foreach (cMandant mandant in this.ZuKonsolidierendeMandanten)
               {
                   // Every client database is resolved before the first posting, so a missing
                   // fiscal year fails before anything is booked.
                   SMSDatenbank c = SMSDatenbank.AktuelleDBVorbereiten(ermittleConnectionstringZuDatenbank(mandant), string.Empty, cConnection.enProvider.Access, null, null, true);
                   datenbanken.Add(c);
               }

               // Salden je Konto ermitteln und Buchungen erstellen
               foreach (DataRow row in myTable.Rows)
               {
                   // Kontonummer is read before the try so the catch block can name the account.
                   string kontonummer = cHelper.VarToString(row["Kontonummer"]);
                   progress.Report("Konsolidierungsbuchung für Konto " + kontonummer + " erstellen");

                   // Each account is handled in its own try, so one failure is logged and the loop
                   // goes on to the next account.
                   try
                   {
                       double salieSoll = 0;
                       double salidoHaben = 0;


                       // A database without this account contributes 0 to both sums, because
                       // ermittleSaldenZuKonto leaves both values at 0.
                       foreach (SMSDatenbank db in datenbanken)
                       {
                           double soll = 0, haben = 0;
                           ermittleSaldenZuKonto(kontonummer, db.Conn, out soll, out haben);
                           // The sums are rounded to two decimals after every addition, not only
                           // at the end.
                           salieSoll = cHelper.Round(salieSoll + soll, 2);
                           salidoHaben = cHelper.Round(salidoHaben + haben, 2);
                       }


                       // UmBuchung ermitteln
                       double saldo = cHelper.Round(salieSoll - salidoHaben, 2);

                       // Accounts whose sums cancel out exactly get no posting and no log line.
                       if (saldo != 0)
                       {
                           // One separate booking with a single line is created for each account.
                           cBuchung eb = new cBuchung(konsolidierungDb);
                           // The opening entry is dated on the first day of the fiscal year.
                           eb.Belegdatum = this.WirtschaftsjahrVon;
                           eb.Oesterreich = konsolidierungsmandant.Oesterreichische_Version;
                           eb.Istversteuerung = konsolidierungsmandant.Istversteuerung;
                           eb.Systembenutzer = this.Systembenutzername;
                        

                           cBuchungszeile buch = new cBuchungszeile();
                           buch.Belegdatum = this.WirtschaftsjahrVon;
                           buch.oesterreich = konsolidierungsmandant.Oesterreichische_Version;
                           buch.Istversteuerung = konsolidierungsmandant.Istversteuerung;
                           // Marks the line as an opening-balance (EB) entry.
                           buch.EBBuchung = true;
                           buch.datenbank = konsolidierungDb;
                           buch.Belegkreis = this.Belegkreis;
                           // A fresh number is requested from the Belegkreis for every posting.
                           buch.Belegnummer = PribeRel.Buchen.cBuchenHelper.BelegnummerErmitteln(this.Belegkreis, konsolidierungDb);
                           buch.Buchungstext = "EB Konsolidierung";
                           // Example: total debit 150.00 and total credit 200.00 give saldo
                           // -50.00, so the amount is 50.00.
                           buch.Buchungsbetrag = Math.Abs(saldo);
                           // A debit surplus is posted to the account's Soll with the
                           // consolidation account on Haben. In the -50.00 example, the
                           // consolidation account is Soll and the account is Haben.
                           buch.Sollkonto_Nr = saldo > 0 ? cHelper.VartoIntNull(row["Nr"]) : kontoNrKonsolidierungsfonto;
                           buch.Habenkonto_Nr = saldo > 0 ? kontoNrKonsolidierungsfonto : cHelper.VartoIntNull(row["Nr"]);
                           

                           eb.Buchungszeilen = new List<cBuchungszeile>();
                           eb.Buchungszeilen.Add(buch);

                           string errorMessage = string.Empty;
                           // Verbuchen reports failure through its return value and errorMessage;
                           // both outcomes end up as a line in the log.
                           if(eb.Verbuchen(true, false, ref errorMessage))
                           {
                               hinweis.Append(kontonummer + " erfolgreich konsolidiert");
                               hinweis.Append(Environment.NewLine);
                           }
                           else
                           {
                               hinweis.Append(kontonummer + " Fehler bei der Konsolidierung, " + errorMessage);
                               hinweis.Append(Environment.NewLine);
                           }
                       }
                   }
                   catch(Exception e)
                   {
                       // Exceptions from summing or posting are logged with the account number
                       // instead of ending the run.
                       hinweis.Append(kontonummer + " Fehler bei der Konsolidierung, " + e.Message);
                       hinweis.Append(Environment.NewLine);
                   }
               }

               // close datenbankes
               konsolidierungDb.Dispose();
               // Reached only if no exception escapes outside the per-account try, for example
               // from the setup steps above.
               foreach (SMSDatenbank db in datenbanken)
                   db.Dispose();

               // The log is returned for the caller to show; it is empty when every account
               // balanced to zero.
               return hinweis.ToString();
           });
        }
        #endregion
        #region Methoden privat
        /// <summary>
        /// Reads the first row for the account number: soll = Anfangssoll + Soll and haben =
        /// Anfangshaben + Haben, each rounded to two decimals. Example: Anfangssoll 100.00 and Soll
        /// 25.50 give soll 125.50. With no row, both stay 0.
        /// </summary>
        private void ermittleSaldenZuKonto(string konto, cConnection conn, out double soll, out double haben)
        {
            soll = 0;
            haben = 0;

            using (cCommand command = new cCommand(@"SELECT Anfangssoll, Soll, Anfangshaben, Haben FROM Konten WHERE Kontonummer=@Kontonummer", conn))
            {
                command.Parameters.Add(new cParameter("@Kontonummer", konto));
                var reader = command.ExecuteReader();
                if (reader.HasRows)
                {
                    reader.Read();
                    soll =cHelper.Round( cHelper.VarToDbl(reader["Anfangssoll"]) + cHelper.VarToDbl(reader["Soll"]),2);
                    haben = cHelper.Round(cHelper.VarToDbl(reader["Anfangshaben"]) + cHelper.VarToDbl(reader["Haben"]),2);
                }
                reader.Close();
            }
        }
        /// <summary>
        /// Loads the source account by Nr through the source client's connection. It remaps each
        /// reference (USt, VSt and USt posting accounts, GKZSoll, GKZHaben) to the consolidation
        /// client's matching record, creating that record there when none is found, and then saves
        /// the account as a new record. Any failure is rethrown with the account number.
        /// </summary>
        private void kontoImKonsolidierungsmandantAnlegen(DataRow row, string connectionstring, string konsolidierungsmandantConnectionstring, cConnection conn, cConnection connKonsolidierungsmandant)
        {
            try
            {
                string strConnBasis = connectionstring;
                cSachkonto konto = new cSachkonto(strConnBasis, cConnection.enProvider.Access);

                ListDictionary where = new ListDictionary();
                where.Add("Nr", cHelper.VarToInt(row["Nr"]));
                // Loaded through conn, the open connection to the source client.
                konto.LoadFromDB(conn, where);

                // USt
                if (konto.USt.HasValue)
                {
                    where = new ListDictionary();
                    where.Add("Nr", konto.USt.Value);
                    // The USt record is loaded from the source client so it can be matched or
                    // copied.
                    cUSt ust = new cUSt(strConnBasis, cConnection.enProvider.Access);
                    ust.LoadFromDB(conn, where);

                    using (cCommand commandKons = new cCommand(@"SELECT Nr FROM USt WHERE Bezeichnung=@Bezeichnung", connKonsolidierungsmandant))
                    {
                        commandKons.Parameters.Add(new cParameter("@Bezeichnung", ust.Bezeichnung));
                        // Matched by Bezeichnung; a result of 0 is treated as no match.
                        int f = cHelper.VarToInt(commandKons.ExecuteScalar());

                        if (f == 0)
                        {
                            // USt im KonsolidierungsMandant
                            ust.Geladen = false;
                            // Nr is reset to 0 and Geladen to false before saving; the value of
                            // ust.Nr after SaveToDB becomes konto.USt.
                            ust.Nr = 0;
                            // Both Skonti values are set to null, so the copy carries none of the
                            // source's values for them.
                            ust.ErhalteneSkonti = null;
                            ust.GewaehrteSkonti = null;

                            // Switching the connection string makes the save go to the
                            // consolidation database instead of the source.
                            ust.ConnectionString = konsolidierungsmandantConnectionstring;
                            ust.Geaendert_am = DateTime.Now;
                            ust.Geaendert_von = this.Systembenutzername;
                            ust.SaveToDB(null, null, null);

                            konto.USt = ust.Nr;
                        }
                        else
                        {
                            // An existing USt with the same Bezeichnung is reused by its Nr in the
                            // consolidation client.
                            konto.USt = f;
                        }
                    }
                }

                // VSt - Konto
                if (konto.VSt_verbuchen_auf_Konto.HasValue)
                {
                    where = new ListDictionary();
                    where.Add("Nr", konto.VSt_verbuchen_auf_Konto.Value);
                    // The VSt posting account is loaded from the source client and matched in the
                    // consolidation client by Kontonummer.
                    cSachkonto vstKonto = new cSachkonto(strConnBasis, cConnection.enProvider.Access);
                    vstKonto.LoadFromDB(conn, where);

                    // Prüfen ob das Konto im Konsolidierungsmandanten vorhanden ist
                    using (cCommand commandKons = new cCommand(@"SELECT Nr FROM Konten WHERE Kontonummer=@Kontonummer", connKonsolidierungsmandant))
                    {
                        commandKons.Parameters.Add(new cParameter("@Kontonummer", vstKonto.Kontonummer));
                        // A result of 0 means the account is not yet present, so a copy is saved
                        // and its new Nr is used.
                        int f = cHelper.VarToInt(commandKons.ExecuteScalar());

                        if (f == 0)
                        {
                            // Konto im KonsolidierungsMandant
                            vstKonto.Geladen = false;
                            vstKonto.Nr = 0;
                            vstKonto.ConnectionString = konsolidierungsmandantConnectionstring;
                            vstKonto.Geaendert_von = this.Systembenutzername;
                            vstKonto.Geaendert_am = DateTime.Now;
                            // Saved before the main account so konto can point to the new record's
                            // Nr.
                            vstKonto.SaveToDB(null, null, null);
                            konto.VSt_verbuchen_auf_Konto = vstKonto.Nr;
                        }
                        else
                        {
                            konto.VSt_verbuchen_auf_Konto = f;
                        }
                    }
                }

                // USt - Konto
                if (konto.USt_verbuchen_auf_Konto.HasValue)
                {
                    where = new ListDictionary();
                    where.Add("Nr", konto.USt_verbuchen_auf_Konto.Value);
                    // Same pattern as for the VSt account, applied to the USt posting account.
                    cSachkonto ustKonto = new cSachkonto(strConnBasis, cConnection.enProvider.Access);
                    ustKonto.LoadFromDB(conn, where);

                    // Prüfen ob das Konto im Konsolidierungsmandanten vorhanden ist
                    using (cCommand commandKons = new cCommand(@"SELECT Nr FROM Konten WHERE Kontonummer=@Kontonummer", connKonsolidierungsmandant))
                    {
                        commandKons.Parameters.Add(new cParameter("@Kontonummer", ustKonto.Kontonummer));
                        // A nonzero result is the existing Nr and is used directly.
                        int f = cHelper.VarToInt(commandKons.ExecuteScalar());

                        if (f == 0)
                        {
                            // Konto im KonsolidierungsMandant
                            ustKonto.Geladen = false;
                            ustKonto.Nr = 0;
                            ustKonto.ConnectionString = konsolidierungsmandantConnectionstring;
                            ustKonto.Geaendert_von = this.Systembenutzername;
                            ustKonto.Geaendert_am = DateTime.Now;
                            ustKonto.SaveToDB(null, null, null);
                            konto.USt_verbuchen_auf_Konto = ustKonto.Nr;
                        }
                        else
                        {
                            konto.USt_verbuchen_auf_Konto = f;
                        }
                    }
                }

                // GKZSoll
                if (konto.GKZSoll.HasValue)
                {
                    where = new ListDictionary();
                    where.Add("Nr", konto.GKZSoll.Value);
                    // Income and expense accounts use the GuV class of Gliederungskennzahl, every
                    // other Sachkontoart uses the Bilanz class. Both are matched in the
                    // Gliederungskennzahlen table by GKZNr.
                    if (konto.Sachkontoart == (int)SMST_Win1AFiBu.EnumKONTO_SAKO_ART.KONTO_SAKO_ART_Ertragskonto || konto.Sachkontoart == (int)SMST_Win1AFiBu.EnumKONTO_SAKO_ART.KONTO_SAKO_ART_Aufwandskonto)
                    {
                        cGliederungskennzahlGuV GKZ_GuV = new cGliederungskennzahlGuV(strConnBasis, cConnection.enProvider.Access);
                        GKZ_GuV.LoadFromDB(conn, where);
                        //  GKZ im KonsolidierungsMandant
                        using (cCommand commandKons = new cCommand(@"SELECT Nr FROM Gliederungskennzahlen WHERE GKZNr=@GKZNr", connKonsolidierungsmandant))
                        {
                            commandKons.Parameters.Add(new cParameter("@GKZNr", GKZ_GuV.GKZNr));
                            // A result of 0 means no key figure with this GKZNr exists yet.
                            int f = cHelper.VarToInt(commandKons.ExecuteScalar());

                            if (f == 0)
                            {
                                GKZ_GuV.Geladen = false;
                                GKZ_GuV.Nr = 0;
                                GKZ_GuV.Geaendert_am = DateTime.Now;
                                GKZ_GuV.Geaendert_von = this.Systembenutzername;
                                GKZ_GuV.ConnectionString = konsolidierungsmandantConnectionstring;
                                GKZ_GuV.SaveToDB(null, null, null);
                                konto.GKZSoll = GKZ_GuV.Nr;
                            }
                            else
                            {
                                konto.GKZSoll = f;
                            }
                        }
                    }
                    else
                    {
                        // Bilanz key figures for balance-sheet and other account types, matched
                        // the same way by GKZNr.
                        cGliederungskennzahlBilanz GKZ_Bilanz = new cGliederungskennzahlBilanz(strConnBasis, cConnection.enProvider.Access);
                        GKZ_Bilanz.LoadFromDB(conn, where);
                        //  GKZ im KonsolidierungsMandant
                        using (cCommand commandKons = new cCommand(@"SELECT Nr FROM Gliederungskennzahlen WHERE GKZNr=@GKZNr", connKonsolidierungsmandant))
                        {
                            commandKons.Parameters.Add(new cParameter("@GKZNr", GKZ_Bilanz.GKZNr));
                            int f = cHelper.VarToInt(commandKons.ExecuteScalar());

                            if (f == 0)
                            {
                                GKZ_Bilanz.Geladen = false;
                                GKZ_Bilanz.Nr = 0;
                                GKZ_Bilanz.Geaendert_am = DateTime.Now;
                                GKZ_Bilanz.Geaendert_von = this.Systembenutzername;
                                GKZ_Bilanz.ConnectionString = konsolidierungsmandantConnectionstring;
                                GKZ_Bilanz.SaveToDB(null, null, null);
                                konto.GKZSoll = GKZ_Bilanz.Nr;
                            }
                            else
                            {
                                konto.GKZSoll = f;
                            }
                        }
                    }
                }

                // Same mapping as for GKZSoll, applied to the credit-side key figure.
                if (konto.GKZHaben.HasValue)
                {
                    where = new ListDictionary();
                    where.Add("Nr", konto.GKZHaben.Value);
                    // The Sachkontoart test is the same as for GKZSoll, so both sides of one
                    // account use the same key figure class.
                    if (konto.Sachkontoart == (int)SMST_Win1AFiBu.EnumKONTO_SAKO_ART.KONTO_SAKO_ART_Ertragskonto || konto.Sachkontoart == (int)SMST_Win1AFiBu.EnumKONTO_SAKO_ART.KONTO_SAKO_ART_Aufwandskonto)
                    {
                        cGliederungskennzahlGuV GKZ_GuV = new cGliederungskennzahlGuV(strConnBasis, cConnection.enProvider.Access);
                        GKZ_GuV.LoadFromDB(conn, where);
                        //  GKZ im KonsolidierungsMandant
                        using (cCommand commandKons = new cCommand(@"SELECT Nr FROM Gliederungskennzahlen WHERE GKZNr=@GKZNr", connKonsolidierungsmandant))
                        {
                            commandKons.Parameters.Add(new cParameter("@GKZNr", GKZ_GuV.GKZNr));
                            int f = cHelper.VarToInt(commandKons.ExecuteScalar());

                            if (f == 0)
                            {
                                GKZ_GuV.Geladen = false;
                                GKZ_GuV.Nr = 0;
                                // The copied key figure is saved through the consolidation
                                // connection string.
                                GKZ_GuV.ConnectionString = konsolidierungsmandantConnectionstring;
                                GKZ_GuV.SaveToDB(null, null, null);
                                konto.GKZHaben = GKZ_GuV.Nr;
                            }
                            else
                            {
                                konto.GKZHaben = f;
                            }
                        }
                    }
                    else
                    {
                        // Bilanz variant for the credit-side key figure.
                        cGliederungskennzahlBilanz GKZ_Bilanz = new cGliederungskennzahlBilanz(strConnBasis, cConnection.enProvider.Access);
                        GKZ_Bilanz.LoadFromDB(conn, where);
                        //  GKZ im KonsolidierungsMandant
                        using (cCommand commandKons = new cCommand(@"SELECT Nr FROM Gliederungskennzahlen WHERE GKZNr=@GKZNr", connKonsolidierungsmandant))
                        {
                            commandKons.Parameters.Add(new cParameter("@GKZNr", GKZ_Bilanz.GKZNr));
                            int f = cHelper.VarToInt(commandKons.ExecuteScalar());

                            if (f == 0)
                            {
                                GKZ_Bilanz.Geladen = false;
                                GKZ_Bilanz.Nr = 0;
                                GKZ_Bilanz.ConnectionString = konsolidierungsmandantConnectionstring;
                                // The Nr after saving becomes konto.GKZHaben.
                                GKZ_Bilanz.SaveToDB(null, null, null);
                                konto.GKZHaben = GKZ_Bilanz.Nr;
                            }
                            else
                            {
                                konto.GKZHaben = f;
                            }
                        }
                    }
                }

                // Konto im Konsolidierungsmandanten anlegen
                konto.Geaendert_am = DateTime.Now;
                // The change fields are set just before saving the account itself.
                konto.Geaendert_von = this.Systembenutzername;
                // The connection string is switched only after all references have been remapped,
                // because the lookups above still load from the source client.
                konto.ConnectionString = konsolidierungsmandantConnectionstring;

                konto.Geladen = false;
                // With Nr 0 and Geladen false, the account loaded from the source is saved into
                // the consolidation database.
                konto.Nr = 0;
                konto.SaveToDB(null, null, null);
            }
            catch (Exception ex)
            {
                // Wraps the error with the account number and keeps the original as the inner
                // exception. It propagates out of KontenrahmenZusammenfuehrenAsync, and records
                // saved before the error remain.
                throw new Exception("Fehler beim Anlegen des Kontos " + cHelper.VarToString(row["Kontonummer"]) + " im Konsolidierungsmandanten, " + ex.Message, ex);
            }
        }
        // sucht nach den extrahierten Datenbanken im Mandantenverzeichniss und prüft ob Werte aus WJ enthalten sind
        private string ermittleConnectionstringZuDatenbank(cMandant mandant)
        {
            // Looks only in Firma_00000001/FiBu below the client's data directory.
            DirectoryInfo mandantenDatenverzeichnis = new DirectoryInfo( Path.Combine( mandant.AccessDatenverzeichnisFuerMandant(), "Firma_00000001", "FiBu"));

            FileInfo[] mandantenDateien = mandantenDatenverzeichnis.GetFiles("*.mdb");
            // Newest files by CreationTime are tried first, so if two files match the fiscal year,
            // the most recently created one wins.
            foreach (FileInfo f in mandantenDateien.OrderByDescending(x => x.CreationTime))
            {
                // The name check ignores case because the name is lower-cased first.
                if (f.Name.ToLower().StartsWith("fibu_"))
                {
                    using (cConnection conn = new cConnection(cConnection.enProvider.Access,cHelper.BuildConnectionString( f.FullName)))
                    {
                        conn.Open();
                        using (  cCommand command = new cCommand(@"SELECT Von, Bis FROM Einstellungen", conn))
                        {
                            var reader = command.ExecuteReader();
                            // A file whose Einstellungen table is empty is skipped.
                            if (reader.HasRows)
                            {
                                reader.Read();
                                DateTime von = cHelper.VarToDate(reader["Von"]);
                                // Exact DateTime equality, so a stored start date with a time part
                                // does not match.
                                if (von.Equals(this.WirtschaftsjahrVon))
                                {
                                    DateTime bis = cHelper.VarToDate(reader["Bis"]);
                                    // The end must equal the start plus one year minus one day,
                                    // exactly as used in the error messages elsewhere.
                                    if (bis.Equals(this.WirtschaftsjahrVon.AddYears(1).AddDays(-1)))
                                    {
                                        reader.Close();
                                        return cHelper.BuildConnectionString(f.FullName);
                                    }
                                }
                            }
                            reader.Close();
                        }
                    }
                }
            }

            // Reached only when no file matches, so the method returns a connection string or
            // throws.
            throw new Exception("Für den Mandanten " + mandant.Kurzbez + " konnte das zu konsolidierende Wirtschaftsjahr nicht gefunden werden!");
        }
        #endregion
        #endregion
    }
}
