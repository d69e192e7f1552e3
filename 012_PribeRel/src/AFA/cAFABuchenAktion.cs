/*
 * Builds depreciation booking proposals for fixed assets and posts them to financial accounting,
 * with an optional matching cost accounting booking for each posting. The two proposal methods
 * load the selected assets on one connection and take the current year's depreciation from
 * BerechneAFANeu. They subtract what the AFABuchungen table already records for the asset and
 * return yearly or monthly proposals with consecutive document numbers. AFABuchenAsync posts each
 * marked proposal as a single debit/credit line and adds a cost booking when needed. It then
 * records the amount in AFABuchungen so later proposal runs shrink by it. Results and errors go
 * into a returned text log instead of being thrown.
 */
using QuavoLix;
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Data;
using System.Text;
using RalvaFen;
using QuavoLix.Core;

namespace PribeRel.AFA
{
    /// <summary>
    /// Each instance is one proposed depreciation posting: the proposal methods fill it, the caller
    /// may edit or deselect it, and AFABuchenAsync reads it.
    /// </summary>
    public sealed class cAFABuchenAktion
    {
        /// <summary>
        /// AFABuchenAsync posts only instances with true here; the proposal methods set it to true
        /// for every entry they return.
        /// </summary>
        public bool Verbuchen { get; set; }

        /// <summary>
        /// In monthly proposals this is the month-end date; in yearly proposals it is the caller's
        /// date. It is used as the posting date, the document date and the cost booking date.
        /// </summary>
        public DateTime Belegdatum{get;set;}

        public string Belegkreis{get;set;}

        /// <summary>
        /// Consecutive across returned proposals, starting at the next free number of the document
        /// series.
        /// </summary>
        public string Belegnummer { get; set; }

        public string Buchungstext {get;set;}

        /// <summary>
        /// The remainder after subtracting amounts already recorded in AFABuchungen. It is never
        /// zero in returned proposals, but it can be negative.
        /// </summary>
        public double AFABetrag { get; set; }

        /// <summary>
        /// Internal number of the asset account, posted on the credit (Haben) side.
        /// </summary>
        public int Anlagekontonr { get; set; }

        public string Anlagekontonummer { get; set; }

        /// <summary>
        /// Internal number of the depreciation account, posted on the debit (Soll) side.
        /// </summary>
        public int AFAKonto { get; set; }

        public string AFAKontonummer { get; set; }

        public string Inventarnummer { get; set; }

        /// <summary>
        /// Two-digit month, a slash and the four-digit year, such as '03/' plus the year. Only the
        /// monthly proposal method sets it, and it is appended to the posting text.
        /// </summary>
        public string MonatlicheAfAZR { get; set; }

        /// <summary>
        /// Identifies the asset in AFABuchungen, both to find amounts already posted and to record
        /// new ones.
        /// </summary>
        public Guid AFAGuid { get; set; }

        /// <summary>
        /// Guid text of a cost centre, resolved to its number in the cost accounting database. A
        /// non-empty value here or in Kostentraeger triggers a cost booking.
        /// </summary>
        public string Kostenstelle { get; set; }

        public string Kostentraeger { get; set; }

        #region AFABuchen
        /// <summary>
        /// Funktion zum Verbuchen der AfA inkl. Erstellen der Buchungen einer eventuell erforderlichen Kostenrechnung
        /// </summary>
        /// <param name="buchungsvorschlaege">Übergabe der zu buchenden AfA in Form der cAFABuchenAktion</param>
        /// <param name="stapel">Stapelnummer als Integer</param>
        /// <param name="progress">IProgress zur Anzeige des derzeitigen Stands der Buchung pro AfA</param>
        /// <param name="connectionstring">Connectionstring zur FiBu</param>
        /// <param name="koreConnectionstring">Connectionstring zur KORE da hier eben auf unterschiedliche Datenbanken gebucht wird</param>
        /// <param name="provider">DbProvider der Datenbank</param>
        /// <param name="wjVon">Beginn des laufenden Wirtschaftsjahres</param>
        /// <param name="wjBis">Ende des laufenden Wirtschaftsjahres</param>
        /// <param name="mandant">Mandant</param>
        /// <param name="systembenutzer">Das Windows-Login wird hier übergeben</param>
        /// <param name="kleinunternehmer">Kleinunternehmerregelung im Mandanten ja/nein</param>
        public async System.Threading.Tasks.Task<string> AFABuchenAsync(List<cAFABuchenAktion> buchungsvorschlaege, int stapel, IProgress<string> progress, string connectionstring, string koreConnectionstring, cConnection.enProvider provider, DateTime wjVon, DateTime wjBis, cMandant mandant, string systembenutzer, bool kleinunternehmer,int? wirtschaftsjahr)
        {
            // The whole run, including all database work, executes on a thread-pool thread, and
            // the log text is the task result.
            return await System.Threading.Tasks.Task.Run(() =>
            {
                StringBuilder protokoll = new StringBuilder();

                // One financial accounting connection serves the settings query, every posting and
                // the account lookups for cost bookings, and stays open until all proposals are
                // processed.
                using (cConnection conn = new cConnection(provider, connectionstring))
                {
                    conn.Open();

                    SMSDatenbank datenbank = new SMSDatenbank();
                    datenbank.Connectionstring = connectionstring;
                    datenbank.Conn = conn;
                    // On SQL Server the data is partitioned by client and fiscal year, so
                    // wirtschaftsjahr must have a value there or .Value throws before anything is
                    // posted. With other providers both stay unset.
                    if (provider == cConnection.enProvider.SQLServer)
                    { 
                        datenbank.Mandant = mandant.Nr;
                        datenbank.Wirtschaftsjahr = wirtschaftsjahr.Value;
                    }
                    datenbank.EinstellungVon = wjVon;
                    datenbank.EinstellungBis = wjBis;


                    // The net method setting is read once and stored on the shared database object
                    // for every posting. On SQL Server the settings row is chosen by client and
                    // fiscal year.
                    string einstellungSql = "SELECT Nettomethode FROM Einstellungen";
                    if (provider == cConnection.enProvider.SQLServer)
                    {
                        einstellungSql += " WHERE Mandant=@Mandant AND Wirtschaftsjahr=@Wirtschaftsjahr";
                    }

                    using (cCommand cmdEinstellungen = new cCommand(einstellungSql, conn))
                    {
                        if (provider == cConnection.enProvider.SQLServer)
                        {
                            cmdEinstellungen.Parameters.Add(new cParameter("@Mandant", mandant.Nr));
                            cmdEinstellungen.Parameters.Add(new cParameter("@Wirtschaftsjahr", wirtschaftsjahr));
                        }
                        datenbank.Nettomethode = cHelper.VarToBool(cmdEinstellungen.ExecuteScalar());
                    }

                    // Deselected proposals are skipped. The rest are posted in list order, each on
                    // its own, so one failure does not stop the others.
                    foreach (cAFABuchenAktion ba in buchungsvorschlaege.FindAll(x => x.Verbuchen))
                    {
                        try
                        {
                            // The progress reporter is optional; with null, no messages are sent.
                            if (progress != null) progress.Report("Buche Anlage " + ba.Inventarnummer);

                            #region Buchung
                            // Every proposal becomes its own batch posting under the given batch
                            // number, with exactly one line.
                            PribeRel.Buchen.cBuchung buchung = new PribeRel.Buchen.cBuchung(datenbank);
                            buchung.Belegdatum = ba.Belegdatum;
                            buchung.Oesterreich = mandant.Oesterreichische_Version;
                            buchung.Systembenutzer = systembenutzer;
                            buchung.Stapelbuchung = true;
                            buchung.Stapelnummer = stapel;

                            #region Buchungszeile
                            PribeRel.Buchen.cBuchungszeile bv = new PribeRel.Buchen.cBuchungszeile();
                            bv.datenbank = datenbank;
                            bv.KeineSteuerberechnung = kleinunternehmer;
                            bv.Belegdatum = ba.Belegdatum;
                            bv.Belegkreis = ba.Belegkreis;
                            bv.Belegnummer = ba.Belegnummer;
                            bv.oesterreich = mandant.Oesterreichische_Version;
                            // The debit goes to the depreciation account and the credit to the
                            // asset account, both for the full proposal amount.
                            bv.Sollkonto_Nr = ba.AFAKonto;
                            bv.Habenkonto_Nr = ba.Anlagekontonr;
                            bv.Buchungsbetrag = ba.AFABetrag;
                            bv.Buchungstext = ba.Buchungstext;

                            buchung.Buchungszeilen = new List<PribeRel.Buchen.cBuchungszeile>();
                            buchung.Buchungszeilen.Add(bv);
                            #endregion

                            string hinweis = string.Empty;
                            // Verbuchen reports failure through its return value and the hint
                            // text. After a failure nothing else is written for this proposal: no
                            // cost booking and no AFABuchungen row.
                            if (!buchung.Verbuchen(true, false, ref hinweis))
                            {
                                protokoll.Append("Fehler beim Verbuchen der AFA für Inventarnummer " + ba.Inventarnummer + ", " + hinweis + System.Environment.NewLine);
                                continue;
                            }
                            else
                            {
                                // The amount is formatted with two decimals and the current
                                // culture's group separator, so 1234.5 becomes '1,234.50' under an
                                // English culture.
                                protokoll.Append("AFA in der Höhe von " + string.Format("{0:n2}",ba.AFABetrag) + " für die Inventarnummer " + ba.Inventarnummer + " mit Buchung " + bv.Belegkreis + bv.Belegnummer + " verbucht" + System.Environment.NewLine);

                                // A cost booking is created when either a cost centre or a cost
                                // unit is set. It goes to the separate cost accounting connection
                                // string.
                                if (!string.IsNullOrEmpty(ba.Kostenstelle) || !string.IsNullOrEmpty(ba.Kostentraeger))
                                {
                                    // Kostenrechnungsbuchung in der KORE-Datenbank anlegen:
                                    koreBuchung(provider, koreConnectionstring, ba, buchung, ref protokoll);
                                }

                                // Vermerk in AFABuchungen ablegen
                                cAFABuchung anlage = new cAFABuchung(connectionstring, provider);
                                // This row is what lets later proposal runs subtract the amount.
                                // buchung.Nr is read with .Value, so the successful Verbuchen call
                                // must have set it. The row is written even when the cost booking
                                // failed, because koreBuchung catches its own errors.
                                anlage.BuchungNr = buchung.Nr.Value;
                                anlage.Belegdatum = buchung.Belegdatum.Value;
                                anlage.Stapelbuchung = buchung.Stapelbuchung;
                                anlage.AFAGuid = ba.AFAGuid;
                                anlage.AFABetrag = ba.AFABetrag;
                                anlage.Mandant = mandant.Nr;
                                // For non-SQL-Server providers this stays null, in line with the
                                // table layout that has the column only on SQL Server.
                                anlage.Wirtschaftsjahr = wirtschaftsjahr;
                                anlage.SaveToDB();
                            }
                            #endregion
                        }
                        catch (Exception ex)
                        {
                            // An exception while building or posting the booking or saving the
                            // AFABuchungen row is logged with its message, and the loop moves on
                            // to the next proposal.
                            protokoll.Append("Fehler " + ex.Message);
                            continue;
                        }
                    }
                }

                // Every processed proposal adds text, so an empty string means no proposal was
                // marked for posting.
                return protokoll.ToString();
            });
        }

        /// <summary>
        /// Looks up the number and name of the debit and credit accounts of the first posting line,
        /// through the posting's own financial accounting connection, so the cost booking can store
        /// them as text. Each lookup reads Rows[0], so an account missing there raises an
        /// exception, which koreBuchung catches and logs.
        /// </summary>
        private void sachkontoInformationFuerKoreBuchung(PribeRel.Buchen.cBuchung buchung, out string sollkontonummer, out string sollkontobezeichnung, out string habenkontonummer, out string habenkontobezeichnung)
        {
            cSachkonto konto = new cSachkonto(buchung.Datenbank.Conn.Connection.ConnectionString, buchung.Datenbank.Conn.Provider);
            ListDictionary condition = new ListDictionary();
            condition.Add("Nr", buchung.Buchungszeilen[0].Sollkonto_Nr);

            using (DataTable tat = konto.ErmittleTabellenWerte(condition, new string[] { "Kontonummer", "Bezeichnung" }))
            {
                sollkontonummer = cHelper.VarToString(tat.Rows[0]["Kontonummer"]);
                sollkontobezeichnung = cHelper.VarToString(tat.Rows[0]["Bezeichnung"]);
            }

            // A fresh condition replaces the debit account filter before the same helper object is
            // queried for the credit account.
            condition = new ListDictionary();
            condition.Add("Nr", buchung.Buchungszeilen[0].Habenkonto_Nr);

            using (DataTable tat = konto.ErmittleTabellenWerte(condition, new string[] { "Kontonummer", "Bezeichnung" }))
            {
                habenkontonummer = cHelper.VarToString(tat.Rows[0]["Kontonummer"]);
                habenkontobezeichnung = cHelper.VarToString(tat.Rows[0]["Bezeichnung"]);
            }
        }

        /// <summary>
        /// Creates one cost accounting booking with a single position for an already posted
        /// proposal, linked back by posting number, split number and batch flag. Here
        /// connectionstring is the cost accounting connection, while the account texts come from
        /// the financial accounting side. Every failure is caught and appended to the log, so the
        /// caller carries on and still records the AFABuchungen row.
        /// </summary>
        private void koreBuchung(cConnection.enProvider provider, string connectionstring, cAFABuchenAktion ba, PribeRel.Buchen.cBuchung buchung, ref StringBuilder protokoll)
        {
            try
            {
                #region Kostenrechnungsbuchung anlegen
                PribeRel.KoRe.cKostenBuchung koreBuchung = new PribeRel.KoRe.cKostenBuchung(connectionstring, provider);
                koreBuchung.Belegdatum = ba.Belegdatum;
                koreBuchung.KoReBelegdatum = ba.Belegdatum;
                koreBuchung.Belegkreis = ba.Belegkreis;
                koreBuchung.Belegnummer = ba.Belegnummer;
                koreBuchung.Buchungstext = ba.Buchungstext;
                koreBuchung.Betrag = ba.AFABetrag;

                // These values come from the posted booking, so this only works after a successful
                // Verbuchen.
                koreBuchung.BuchungNr = buchung.Nr;
                koreBuchung.SplitNr = buchung.Buchungszeilen[0].SplitNr;
                koreBuchung.Stapel = buchung.Stapelbuchung;

                koreBuchung.SollkontoNr = buchung.Buchungszeilen[0].Sollkonto_Nr;
                // The Sachkontoart values are read with .Value. If they are not set, the exception
                // ends up in the catch below and no cost booking is saved.
                koreBuchung.SollkontoSachkontoart = (int)buchung.Buchungszeilen[0].Sollkonto_Sachkontoart.Value;
                koreBuchung.HabenkontoNr = buchung.Buchungszeilen[0].Habenkonto_Nr;
                koreBuchung.HabenkontoSachkontoart = (int)buchung.Buchungszeilen[0].Habenkonto_Sachkontoart.Value;

                // Client and fiscal year are copied from the financial accounting context only for
                // SQL Server, as in the posting itself.
                if (provider == cConnection.enProvider.SQLServer)
                {
                    koreBuchung.Mandant = buchung.Datenbank.Mandant;
                    koreBuchung.Wirtschaftsjahr = buchung.Datenbank.Wirtschaftsjahr;
                }

                string sollkontonummer, sollkontobezeichnung, habenkontonummer, habenkontobezeichnung;
                sachkontoInformationFuerKoreBuchung(buchung, out sollkontonummer, out sollkontobezeichnung, out habenkontonummer, out habenkontobezeichnung);
                koreBuchung.Sollkontonummer = sollkontonummer;
                koreBuchung.Sollkontobezeichnung = sollkontobezeichnung;
                koreBuchung.Habenkontonummer = habenkontonummer;
                koreBuchung.Habenkontobezeichnung = habenkontobezeichnung;
                    
                // Stamped with the local time of the run and the Windows login passed to
                // AFABuchenAsync.
                koreBuchung.Geaendert_am = DateTime.Now;
                koreBuchung.Geaendert_von = buchung.Systembenutzer;

                // Kostenrechnungsbuchung Position bereitstellen:
                PribeRel.KoRe.cKostenBuchungPosition koreBuchungPosition = new PribeRel.KoRe.cKostenBuchungPosition(connectionstring, provider);
                koreBuchungPosition.Betrag = ba.AFABetrag;
                // The asset stores the cost centre by Guid, and it is translated into its number
                // here. The lookup needs a matching row, otherwise Rows[0] throws and the cost
                // booking is not saved.
                if (!string.IsNullOrEmpty(ba.Kostenstelle))
                {
                    PribeRel.KoRe.cKostenstelle kst = new PribeRel.KoRe.cKostenstelle(connectionstring, provider);
                    ListDictionary condition = new ListDictionary();
                    condition.Add("KostenstelleGuid", ba.Kostenstelle);

                    using (DataTable tat = kst.ErmittleTabellenWerte(condition, new string[] { "Nr" }))
                    {
                        koreBuchungPosition.KostenstelleNr = cHelper.VartoIntNull(tat.Rows[0]["Nr"]);
                    }
                }
                
                // The cost unit is translated the same way. Either one, or both, may be set on the
                // single position.
                if (!string.IsNullOrEmpty(ba.Kostentraeger))
                {
                    PribeRel.KoRe.cKostentraeger kost = new PribeRel.KoRe.cKostentraeger(connectionstring, provider);
                    ListDictionary condition = new ListDictionary();
                    condition.Add("KostentraegerGuid", ba.Kostentraeger);

                    using (DataTable tat = kost.ErmittleTabellenWerte(condition, new string[] { "Nr" }))
                    {
                        koreBuchungPosition.KostentraegerNr = cHelper.VartoIntNull(tat.Rows[0]["Nr"]);
                    }
                }

                // The single position carries the full amount, so the cost booking total equals
                // the posted depreciation.
                koreBuchung.Positionen.Add(koreBuchungPosition);
                // Saved on its own, after the financial posting is already complete.
                koreBuchung.SaveToDB(null);
                #endregion
            }
            catch (Exception ex)
            {
                // Line breaks around the error text set it apart from the success line already
                // written for this proposal.
                protokoll.Append(Environment.NewLine);
                protokoll.Append("Fehler beim Erstellen der Kostenbuchung für das Anlagegut " + ba.Inventarnummer + ", " + ex.Message);
                protokoll.Append(Environment.NewLine);
            }
        }

        /// <summary>
        /// Funktion zum Ersetzen des Platzhalters für die Buchungstextbefüllung bei AfA-Buchungen
        /// </summary>
        private string buchungstextErstellen(cAFA anlagegut, string buchungstext)
        {
            // Replaces every occurrence of both placeholders, case-sensitively. For example,
            // '%Inventarnummer% %Anlagenbezeichnung%' with inventory number 'A-17' and name
            // 'Printer' gives 'A-17 Printer'. Text without placeholders comes back unchanged.
            string result = buchungstext.Replace("%Inventarnummer%", anlagegut.Inventarnummer)
                .Replace("%Anlagenbezeichnung%", anlagegut.Bezeichnung);

            return result;
        }
        #endregion

        #region Buchungsvorschläge

        /// <summary>
        /// Runs the monthly proposal calculation on a thread-pool thread.
        /// </summary>
        public async System.Threading.Tasks.Task<List<cAFABuchenAktion>> BuchungsvorschlaegeMonatlichErmittelnAsync(List<int> anlagen, string connectionstring, cConnection.enProvider provider, string belegkreis, string buchungstext, DateTime wjVon
            , DateTime wjBis, int mandant, int? wirtschaftsjahr)
        {
            return await System.Threading.Tasks.Task.Run(() =>
            {
                return BuchungsvorschlaegeMonatlichErmitteln(anlagen, connectionstring, provider, belegkreis, buchungstext, wjVon, wjBis, mandant, wirtschaftsjahr);
            });
        }

        /// <summary>
        /// Produces one proposal per asset and depreciation month of the fiscal year, splitting the
        /// annual amount evenly and putting the rounding difference into the last month. The months
        /// start at the fiscal year start, or at the commissioning month for assets commissioned
        /// within the year. They end earlier for assets retired within the year. Each monthly
        /// amount is reduced by what AFABuchungen already holds for that asset and month-end date,
        /// and months left at zero are dropped.
        /// </summary>
        private List<cAFABuchenAktion> BuchungsvorschlaegeMonatlichErmitteln(List<int> anlagen, string connectionstring, cConnection.enProvider provider, string belegkreis, string buchungstext, DateTime wjVon
            , DateTime wjBis, int mandant, int? wirtschaftsjahr)
        {
            List<cAFABuchenAktion> result = new List<cAFABuchenAktion>();

            using (cConnection conn = new cConnection(provider, connectionstring))
            {
                conn.Open();

                // All assets are loaded first, on the open connection. An empty list gives an
                // empty result.
                List<cAFA> anlagegueter = new List<cAFA>();
                foreach (int nr in anlagen)
                {
                    ListDictionary condition = new ListDictionary();
                    condition.Add("Nr", nr);
                    cAFA anlage = new cAFA(connectionstring, provider);
                    anlage.LoadFromDB(conn, condition);
                    anlagegueter.Add(anlage);
                }

                // The next free document number is fetched only once. Later proposals get
                // successive numbers computed locally, without reading the database again.
                string belegnummer = PribeRel.Buchen.cBuchenHelper.BelegnummerErmitteln(belegkreis, conn, mandant, wirtschaftsjahr);
                int counter = 0;

                foreach (cAFA anlagegut in anlagegueter)
                {
                    if (anlagegut.AFAKonto.HasValue) // Nur wenn ein AFAKonto erfasst wurde sind Monatsbuchungen überhaupt zulässig:
                    {
                        // Only the schedule row for the year in which the fiscal year starts is
                        // used, and rows flagged Erinnerungswert are excluded. Without such a row
                        // the asset yields no proposals.
                        cAFA_Detail afaDetailSeit1Folgejahr = anlagegut.BerechneAFANeu(wjVon).Find(x => x.Jahr == wjVon.Year && !x.Erinnerungswert);
                        if (afaDetailSeit1Folgejahr != null)
                        {
                            // The default first booking date is the last day of the fiscal year's
                            // first month; a fiscal year starting on 1 April gives 30 April.
                            DateTime buchungsdatum = new DateTime(wjVon.Year, wjVon.Month, System.DateTime.DaysInMonth(wjVon.Year, wjVon.Month));
                            double betragProMonat = 0;
                            int monate = 0;

                            // Wurde das Anlagegut im laufenden Geschäftsjahr in Betrieb genommen ist hier etwas anderes zu machen als beim "normalen"/fertigen Anlagegut:
                            if (anlagegut.Inbetriebnahme >= wjVon && anlagegut.Inbetriebnahme <= wjBis)
                            {
                                monate = 0;
                                // For an asset commissioned within the fiscal year, booking starts
                                // at the end of its commissioning month, and the loop below counts
                                // month ends up to wjBis.
                                buchungsdatum = new DateTime(anlagegut.Inbetriebnahme.Year, anlagegut.Inbetriebnahme.Month, System.DateTime.DaysInMonth(anlagegut.Inbetriebnahme.Year, anlagegut.Inbetriebnahme.Month));
                                DateTime buchungsdatumIntern = new DateTime(anlagegut.Inbetriebnahme.Year, anlagegut.Inbetriebnahme.Month, System.DateTime.DaysInMonth(anlagegut.Inbetriebnahme.Year, anlagegut.Inbetriebnahme.Month));
                                bool run = true;

                                // Example: a January to December fiscal year and commissioning on
                                // 15 October, not retired. The month ends 31 Oct, 30 Nov and 30
                                // Dec are within wjBis and the next step passes it, so monate is
                                // 3. An annual amount of 300 then becomes 100 per month.
                                while (run)
                                {
                                    if (buchungsdatumIntern <= wjBis)
                                    {
                                        monate = monate + 1;
                                        buchungsdatumIntern = buchungsdatumIntern.AddMonths(1);
                                        
                                        if (anlagegut.Ausgeschieden_am.HasValue) // Wenn das Anlagegut ausgeschieden ist kann früher als bis zum 31.12. AfA erfasst werden:
                                        {
                                            // Example: commissioned 15 October and retired 10
                                            // November. After the first month, monate is 1 and the
                                            // next date is 30 November, which lies after the
                                            // retirement. So monate is raised to 2 and counting
                                            // stops.
                                            if (anlagegut.Ausgeschieden_am.Value < buchungsdatumIntern)
                                            {
                                                monate = monate + 1;
                                                break;
                                            }
                                        }
                                    }
                                    else
                                    {
                                        run = false;
                                    }
                                }

                                // The annual amount is divided by the counted months and rounded
                                // to two decimals.
                                betragProMonat = cHelper.Round(afaDetailSeit1Folgejahr.Abschreibung_lfd_Jahr / monate, 2);
                            }
                            else
                            {
                                // Assets commissioned before this fiscal year get twelve equal
                                // months; 1000 per year gives 83.33 per month.
                                monate = 12;
                                betragProMonat = cHelper.Round(afaDetailSeit1Folgejahr.Abschreibung_lfd_Jahr / 12, 2);

                                if (anlagegut.Ausgeschieden_am.HasValue)
                                {
                                    // Retirement within the fiscal year shortens the range. The
                                    // month count that TimeSpanToDate reports from wjVon to the
                                    // retirement date, plus one for the retirement month, replaces
                                    // twelve, and the amount is spread over those months.
                                    if (anlagegut.Ausgeschieden_am.Value >= wjVon && anlagegut.Ausgeschieden_am.Value <= wjBis)
                                    {
                                        int jahre = 0;
                                        int monate1 = 0;
                                        int tage = 0;
                                        cDateFunctions.TimeSpanToDate(wjVon, anlagegut.Ausgeschieden_am.Value, out jahre, out monate1, out tage);

                                        monate = monate1 + 1;
                                        betragProMonat = cHelper.Round(afaDetailSeit1Folgejahr.Abschreibung_lfd_Jahr / monate, 2);
                                    }
                                }
                            }

                            // summeMonate holds the rounded running total of the regular monthly
                            // amounts, so the last month can take the difference to the annual
                            // figure.
                            double summeMonate = 0;
                            // The month end of the final month: starting at 30 April with monate 3
                            // gives 30 June.
                            DateTime lastDateSummeMonate = buchungsdatum.AddMonths(monate - 1);
                            lastDateSummeMonate = new DateTime(lastDateSummeMonate.Year, lastDateSummeMonate.Month, System.DateTime.DaysInMonth(lastDateSummeMonate.Year, lastDateSummeMonate.Month));
                            DateTime monatlicheAfAZr = new DateTime(buchungsdatum.Year, buchungsdatum.Month, System.DateTime.DaysInMonth(buchungsdatum.Year, buchungsdatum.Month));

                            for (int i = 0; i < monate; i++)
                            {
                                double betragAkt = betragProMonat;
                                summeMonate = cHelper.Round(summeMonate + betragAkt, 2);

                                // Each date is computed from buchungsdatum and then forced to the
                                // month end. So a short month's day 28 or 30 never carries over
                                // into later months.
                                monatlicheAfAZr = buchungsdatum.AddMonths(i);
                                monatlicheAfAZr = new DateTime(monatlicheAfAZr.Year, monatlicheAfAZr.Month, System.DateTime.DaysInMonth(monatlicheAfAZr.Year, monatlicheAfAZr.Month));

                                // Ist es der letzte Durchlauf, dann rechne Differenz zum Jahresbetrag drauf auf:
                                if (monatlicheAfAZr == lastDateSummeMonate)
                                {
                                    // Example: 1000 per year over 12 months gives 83.33 each.
                                    // After the twelfth month summeMonate is 999.96, so the last
                                    // proposal gets 83.33 + 0.04 = 83.37.
                                    if (cHelper.Round(afaDetailSeit1Folgejahr.Abschreibung_lfd_Jahr - summeMonate, 2) != 0)
                                    {
                                        betragAkt = cHelper.Round(betragAkt + (afaDetailSeit1Folgejahr.Abschreibung_lfd_Jahr - summeMonate), 2);
                                    }
                                }

                                cAFABuchenAktion ba = new cAFABuchenAktion();
                                ba.AFAGuid = anlagegut.AFAGuid;
                                ba.Inventarnummer = anlagegut.Inventarnummer;
                                ba.Verbuchen = true;
                                ba.Anlagekontonr = anlagegut.Konto;
                                ba.Anlagekontonummer = anlagegut.Anlagekontonummer;

                                ba.AFAKonto = anlagegut.AFAKonto.Value;
                                ba.AFAKontonummer = anlagegut.AFAKontonummer;
                                ba.Kostenstelle = anlagegut.KostenstelleGuid;
                                ba.Kostentraeger = anlagegut.KostentraegerGuid;

                                // The month always has two digits, so month 3 gives '03', followed
                                // by a slash and the year.
                                ba.MonatlicheAfAZR = string.Format("{0:0#}", monatlicheAfAZr.Month) + "/" + monatlicheAfAZr.Year.ToString();
                                ba.Buchungstext = buchungstextErstellen(anlagegut, buchungstext) + " " + ba.MonatlicheAfAZR;

                                ba.Belegdatum = new DateTime(monatlicheAfAZr.Year, monatlicheAfAZr.Month, System.DateTime.DaysInMonth(monatlicheAfAZr.Year, monatlicheAfAZr.Month));
                                ba.Belegkreis = belegkreis;

                                // The first kept proposal uses the fetched number. After that,
                                // every further candidate advances the number once before it is
                                // assigned.
                                if (counter > 0) 
                                {
                                    // Belegnummer einmalig erhöhen, ab dem 2ten Durchlauf:
                                    belegnummer = PribeRel.Buchen.cBuchenHelper.BelegnummerErhoehenOderVerringern(belegnummer,true);
                                }
                                ba.Belegnummer = belegnummer;


                                // Check, ob für den Monat evtl. schon Buchungen stattgefunden haben
                                ListDictionary condition = new ListDictionary();
                                // AFABuchungen rows for the same asset and the same month-end
                                // document date (and, on SQL Server, the same fiscal year) are
                                // subtracted. Rerunning for months already posted therefore yields
                                // nothing for them: 83.33 planned minus 83.33 recorded gives 0.
                                condition.Add("AFAGuid", anlagegut.AFAGuid);
                                condition.Add("Belegdatum",ba.Belegdatum);

                                if (provider == cConnection.enProvider.SQLServer )
                                {
                                    condition.Add("Wirtschaftsjahr", wirtschaftsjahr.Value);
                                }

                                using (System.Data.DataTable tat = new cAFABuchung(connectionstring, provider).ErmittleTabellenWerte(conn, condition, new string[] { "AFABetrag" }))
                                {
                                    foreach (DataRow dr in tat.Rows)
                                    {
                                        betragAkt = cHelper.Round(betragAkt - cHelper.VarToDbl(dr["AFABetrag"]), 2);
                                    }
                                }
                                ba.AFABetrag = betragAkt;

                                // Only nonzero results are returned and counted. A negative
                                // remainder, from amounts recorded beyond the plan, is still
                                // proposed.
                                if (betragAkt != 0)
                                {
                                    result.Add(ba);
                                    counter = counter + 1;
                                }

                            }

                        }
                    }
                }
            }

            return result;
        }

        /// <summary>
        /// Runs the yearly proposal calculation on a thread-pool thread.
        /// </summary>
        public async System.Threading.Tasks.Task<List<cAFABuchenAktion>> BuchungsvorschlaegeErmittelnAsync(List<int> anlagen, string connectionstring, cConnection.enProvider provider, string belegkreis, string buchungstext, DateTime belegdatum, DateTime wjVon
            , int mandant, int? wirtschaftsjahr)
        {
            return await System.Threading.Tasks.Task.Run(() =>
            {
                return BuchungsvorschlaegeErmitteln(anlagen, connectionstring, provider, belegkreis, buchungstext, belegdatum, wjVon, mandant, wirtschaftsjahr);
            });
        }

        /// <summary>
        /// Produces at most one proposal per asset, dated with the caller's belegdatum. It is the
        /// full depreciation for the year in which wjVon falls, less every amount already recorded
        /// for the asset in AFABuchungen. Unlike the monthly variant, recorded amounts are matched
        /// regardless of their date, so monthly postings already made reduce it. Example: 1200 per
        /// year with three recorded months of 100 proposes 900.
        /// </summary>
        private List<cAFABuchenAktion> BuchungsvorschlaegeErmitteln(List<int> anlagen, string connectionstring, cConnection.enProvider provider, string belegkreis, string buchungstext, DateTime belegdatum, DateTime wjVon
            , int mandant, int? wirtschaftsjahr)
        {
            List<cAFABuchenAktion> result = new List<cAFABuchenAktion>();

            using (cConnection conn = new cConnection(provider, connectionstring))
            {
                conn.Open();

                List<cAFA> anlagegueter = new List<cAFA>();
                foreach (int nr in anlagen)
                {
                    ListDictionary condition = new ListDictionary();
                    condition.Add("Nr", nr);
                    cAFA anlage = new cAFA(connectionstring, provider);
                    anlage.LoadFromDB(conn, condition);
                    anlagegueter.Add(anlage);
                }

                // Fetched once, then advanced locally for successive proposals.
                string belegnummer = PribeRel.Buchen.cBuchenHelper.BelegnummerErmitteln(belegkreis, conn, mandant, wirtschaftsjahr);
                int counter = 0;

                foreach (cAFA anlagegut in anlagegueter)
                {
                    if (anlagegut.AFAKonto.HasValue) // Nur wenn ein AFAKonto erfasst wurde sind Buchungsvorschläge zulässig:
                    {
                        // Uses the same row as the monthly variant: the one for wjVon.Year that is
                        // not flagged Erinnerungswert.
                        cAFA_Detail afaDetailFuerWj = anlagegut.BerechneAFANeu(wjVon).Find(x => x.Jahr == wjVon.Year && !x.Erinnerungswert);
                        if (afaDetailFuerWj != null)
                        {
                            cAFABuchenAktion ba = new cAFABuchenAktion();
                            ba.AFAGuid = anlagegut.AFAGuid;
                            ba.Inventarnummer = anlagegut.Inventarnummer;
                            ba.Verbuchen = true;

                            ba.Anlagekontonr = anlagegut.Konto;
                            ba.Anlagekontonummer = anlagegut.Anlagekontonummer;

                            ba.AFAKonto = anlagegut.AFAKonto.Value;
                            ba.AFAKontonummer = anlagegut.AFAKontonummer;
                            ba.Buchungstext = buchungstextErstellen(anlagegut, buchungstext);
                            ba.Kostenstelle = anlagegut.KostenstelleGuid;
                            ba.Kostentraeger = anlagegut.KostentraegerGuid;

                            double afaBetrag = afaDetailFuerWj.Abschreibung_lfd_Jahr;

                            // Valide Buchungsvorschläge = Noch keine Buchungen vorhanden:
                            ListDictionary condition = new ListDictionary();
                            condition.Add("AFAGuid", anlagegut.AFAGuid);
                            if (provider == cConnection.enProvider.SQLServer)
                            {
                               // wirtschaftsjahr must have a value on SQL Server, or .Value
                               // throws.
                               condition.Add("Wirtschaftsjahr", wirtschaftsjahr.Value);
                            }

                            using (System.Data.DataTable tat = new cAFABuchung(connectionstring, provider).ErmittleTabellenWerte(conn, condition, new string[] { "AFABetrag" }))
                            {
                                foreach (DataRow dr in tat.Rows)
                                {
                                    afaBetrag = cHelper.Round(afaBetrag - cHelper.VarToDbl(dr["AFABetrag"]), 2);
                                }
                            }

                            ba.AFABetrag = afaBetrag;
                            ba.Belegdatum = belegdatum;
                            ba.Belegkreis = belegkreis;

                            // Die Belegnummer wird mit jedem gültigen Datensatz um 1 erhöht!
                            if (counter > 0)
                            {
                                // Hol dir die Belegnummer und erhöhe sie um 1:
                                belegnummer = PribeRel.Buchen.cBuchenHelper.BelegnummerErhoehenOderVerringern(belegnummer, true);
                            }
                            ba.Belegnummer = belegnummer;

                            // Fully posted assets, with a remainder of exactly 0 after rounding,
                            // are left out. Negative remainders are kept.
                            if (afaBetrag != 0)
                            {
                                result.Add(ba);
                                counter = counter + 1;
                            }
                        }
                    }
                }
            }

            return result;
        }
        #endregion
    }
}
