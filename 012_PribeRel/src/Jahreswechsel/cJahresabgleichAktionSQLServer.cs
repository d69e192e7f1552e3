/*
 * Carries a ledger's balances from the prior fiscal year into the current one and posts
 * opening-balance (EB) corrections. Jahresabgleich runs every step in a fixed order. It finds the
 * prior year and stops if batch postings remain there. It copies prior-year totals into the
 * current year's Kontensalden rows, income and expense accounts first and then all other accounts,
 * and aligns the GuV account with the summed result. It then posts correction entries for the
 * chosen account kinds and can optionally copy cost-accounting balances and plan values. The
 * prior-year number and the accumulated vorjahresGuV live in fields that later steps read.
 * Progress goes out through ReportProgress, and results and errors collect in Protokolltext and
 * FehlerAufgetreten.
 */
using QuavoLix;
using RalvaFen;
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Data;
using System.Data.Common;
using System.Linq;
using System.Text;
using PribeRel.Buchen;
using PribeRel.KoRe;

namespace PribeRel.Jahreswechsel
{
    /// <summary>
    /// A caller sets the connection, provider, current Wirtschaftsjahr, Mandant, the Pflichtkonto
    /// numbers and the option flags, optionally subscribes to ReportProgress, and then calls
    /// Jahresabgleich once. All database work opens its own connections from Connectionstring and
    /// Provider.
    /// </summary>
    public sealed class cJahresabgleichAktionSQLServer
    {
        /// <summary>
        /// Nr of the prior fiscal year, set by vorjahrErmitteln. Every query that reads prior-year
        /// data filters by it, so it must be set before any of them run.
        /// </summary>
        private int wirtschaftsjahrVorjahr;
        /// <summary>
        /// Current-year saldo row of the GuV account. Jahresabgleich loads it, or fills in its keys
        /// when no row exists, and adjusts its Vorjahr columns to match vorjahresGuV.
        /// </summary>
        private cKontensaldo guvKontoSaldo;

        /// <summary>
        /// Sum of (Anfangshaben + Haben − Anfangssoll − Soll) over all prior-year income and
        /// expense accounts. It is built up by vorjahresWerteErtragsAufwandskontenAktualisieren,
        /// and read both for the GuV deviation and for the target balance of the Ergebnisvortrag
        /// account.
        /// </summary>
        private double vorjahresGuV;

        public delegate void ReportProgressDelegate(string text);
        /// <summary>
        /// Raised with a short text before each major step. Every call uses the null-conditional
        /// operator, so running without a subscriber is allowed.
        /// </summary>
        public event ReportProgressDelegate ReportProgress;

        /// <summary>
        /// These four flags choose which account kinds kontenFuerAbgleichErmitteln selects for EB
        /// corrections. If all four are false, ebBuchungenErstellen posts nothing.
        /// </summary>
        public bool BestandskontenAbgleichen { get; set; }
        public bool NurZahlungsmittelkontenAbgleichen { get; set; }
        public bool DebitorenAbgleichen { get; set; }
        public bool KreditorenAbgleichen { get; set; }

        /// <summary>
        /// When true, Jahresabgleich hands plan values to cJahreswechselHelper as its last step.
        /// </summary>
        public bool PlanwerteUebernehmen { get; set; }

        /// <summary>
        /// Systembenutzer and OesterreichischeVersion are copied unchanged onto every correction
        /// booking.
        /// </summary>
        public string Systembenutzer { get; set; }
        public bool OesterreichischeVersion { get; set; }

        public string Connectionstring { get; set; }
        public cConnection.enProvider Provider { get; set; }
        public cWirtschaftsjahr Wirtschaftsjahr { get; set; }
        /// <summary>
        /// The Pflichtkonto values are internal account numbers (Konten.Nr / KontoNr), not the
        /// printed Kontonummer. The three Saldovortrag accounts are used as counter accounts in
        /// correction postings, so they are themselves skipped when corrections are computed.
        /// </summary>
        public int PflichtkontoGuV { get; set; }
        public int PflichtkontoErgebnisvortrag { get; set; }
        public int PflichtkontoSaldovortragBestandskonto { get; set; }
        public int PflichtkontoSaldovortragKreditoren { get; set; }
        public int PflichtkontoSaldovortragDebitoren { get; set; }
        public bool KoreAktiv { get; set; }
        public cMandant Mandant { get; set; }
        /// <summary>
        /// Used as the document date of every correction booking. One year earlier, it is also the
        /// reference date passed on for plan values.
        /// </summary>
        public DateTime EinstellungVon { get; set; }

        /// <summary>
        /// Within this class this is only ever set to true: on batch postings, on a failed posting,
        /// or on an exception caught in Jahresabgleich. Nothing here resets it to false.
        /// </summary>
        public bool FehlerAufgetreten { get; set; }

        /// <summary>
        /// Replaced with a new builder at the start of every Jahresabgleich run, so it holds only
        /// the log of the latest run.
        /// </summary>
        public StringBuilder Protokolltext { get; set; }

        /// <summary>
        /// Chooses only the booking text of a correction. Eroeffnen is used when the account has no
        /// opening values and no EB posting yet; Abgleichen is used otherwise.
        /// </summary>
        private enum enEBTyp
        {
            Abgleichen = 0,
            Eroeffnen
        }

        /// <summary>
        /// A step that returns false has already written its reason to Protokolltext and ends the
        /// run. Only the batch-posting case and exceptions caught here set FehlerAufgetreten. Steps
        /// that ran before the failure stay written, because nothing is rolled back.
        /// </summary>
        public void Jahresabgleich()
        {
            Protokolltext = new StringBuilder();

            try
            {
                // Throws when no prior year exists; the catch below records that message and sets
                // the error flag.
                vorjahrErmitteln();

                // Batch postings still waiting in the prior year would change its totals, so the
                // run stops before anything is written.
                if (!stapelbuchungPruefen())
                {
                    Protokolltext.Append("Der Jahresabgleich kann nicht durchgeführt werden, da im Vorjahr noch Stapelbuchungen vorhanden sind!");
                    FehlerAufgetreten = true;
                    return;
                }

                double guvSaldo = 0;

                // Loads the GuV account's row for the current year. When none was loaded, the key
                // fields are filled in so that the later save targets this account and year.
                guvKontoSaldo = new cKontensaldo(Connectionstring, Provider);
                ListDictionary tos = new ListDictionary();
                tos.Add("KontoNr", PflichtkontoGuV);
                tos.Add("Wirtschaftsjahr", this.Wirtschaftsjahr.Nr);
                guvKontoSaldo.LoadFromDB(null, tos);
                if (!guvKontoSaldo.Geladen)
                {
                    guvKontoSaldo.KontoNr = PflichtkontoGuV;
                    guvKontoSaldo.Wirtschaftsjahr = this.Wirtschaftsjahr.Nr;
                }
                // The prior-year GuV result currently stored on the GuV account, as Haben minus
                // Soll rounded to cents.
                guvSaldo = cHelper.Round(guvKontoSaldo.Vorjahreshaben - guvKontoSaldo.Vorjahressoll, 2);

                ReportProgress?.Invoke("Vorjahreswerte für GuV Konten aktualisieren");
                // The field is passed by ref, and the method adds each account's result to
                // whatever value it already holds.
                if (!vorjahresWerteErtragsAufwandskontenAktualisieren(ref vorjahresGuV))
                {
                    return;
                }

                ReportProgress?.Invoke("Ergebnisvortragkonto aktualisieren");
                // Aligns the stored GuV result with the freshly summed one. For example, with
                // vorjahresGuV 1500.00 and guvSaldo 1200.00, the deviation is 300.00 and goes onto
                // Vorjahreshaben. With −200.00 instead, 200.00 goes onto Vorjahressoll. Afterwards
                // Haben minus Soll equals vorjahresGuV, and the row is saved only when a deviation
                // existed.
                double abweichung = cHelper.Round(vorjahresGuV - guvSaldo, 2);
                if (abweichung != 0)
                {
                    if (abweichung > 0)
                    {
                        // The main and the _2 columns both receive the same amount; no separate
                        // conversion is applied for the second set.
                        guvKontoSaldo.Vorjahreshaben = cHelper.Round(guvKontoSaldo.Vorjahreshaben + abweichung, 2);
                        guvKontoSaldo.Vorjahreshaben_2 = cHelper.Round(guvKontoSaldo.Vorjahreshaben_2 + abweichung, 2);
                    }
                    else
                    {
                        guvKontoSaldo.Vorjahressoll = cHelper.Round(guvKontoSaldo.Vorjahressoll + Math.Abs(abweichung), 2);
                        guvKontoSaldo.Vorjahressoll_2 = cHelper.Round(guvKontoSaldo.Vorjahressoll_2 + Math.Abs(abweichung), 2);
                    }
                    guvKontoSaldo.SaveToDB(null, null, null);
                }

                ReportProgress?.Invoke("Bestandskonten aktualisieren");
                // This step runs after the GuV adjustment above, and its query excludes
                // PflichtkontoGuV, so the adjusted GuV row is not overwritten with plain totals.
                if (!vorjahresWerteBestandskontenAktualisieren())
                {
                    return;
                }

                // In the shown code this returns true on both of its exits. Its exceptions reach
                // the catch below, and per-account posting failures are logged inside it.
                if (!ebBuchungenErstellen())
                {
                    return;
                }

                // Exceptions from this step carry a "KoRe" prefix and are caught below like the
                // others.
                if (KoreAktiv)
                {
                    koreSaldenAktualisieren();
                }

                if (PlanwerteUebernehmen)
                {
                    // The helper's own progress texts are forwarded to this class's ReportProgress
                    // subscribers. The helper also appends to the same Protokolltext.
                    cJahreswechselHelper jh = new cJahreswechselHelper();
                    jh.ReportProgress += new cJahreswechselHelper.ReportProgressDelegate(helper_ReportProgress);
                    jh.PlanwerteUebernehmenSQLServer(Connectionstring, EinstellungVon.AddYears(-1), wirtschaftsjahrVorjahr, Wirtschaftsjahr.Nr, Mandant.Nr, Protokolltext);
                }
            }
            catch (Exception ex)
            {
                // Any exception ends the run at once. Only its message is appended, with no line
                // break after it.
                Protokolltext.Append(ex.Message);
                FehlerAufgetreten = true;
            }
        }

        /// <summary>
        /// Relays progress texts from cJahreswechselHelper unchanged.
        /// </summary>
        private void helper_ReportProgress(string text)
        {
            ReportProgress?.Invoke(text);
        }

        /// <summary>
        /// Looks up the fiscal year of the same Mandant whose Von and Bis are each exactly one
        /// calendar year earlier than the current year's. A prior year with other boundaries will
        /// not be found, and the run then fails with the exception below.
        /// </summary>
        private void vorjahrErmitteln()
        {
            cWirtschaftsjahr vorjahr = new cWirtschaftsjahr(Connectionstring, Provider);
            ListDictionary tos = new ListDictionary();
            tos.Add("Von", Wirtschaftsjahr.Von.AddYears(-1));
            tos.Add("Bis", Wirtschaftsjahr.Bis.AddYears(-1));
            tos.Add("Mandant", Mandant.Nr);
            vorjahr.LoadFromDB(null, tos);
            if (!vorjahr.Geladen)
            {
                throw new Exception("Es konnte kein Vorjahr gefunden werden");
            }
            wirtschaftsjahrVorjahr = vorjahr.Nr;
        }

        /// <summary>
        /// Copies prior-year totals of every account that is not an income (3) or expense (4)
        /// account and not the GuV account into the current year's Vorjahr columns. Each column
        /// gets period amount plus opening amount; for example, Soll 800.00 and Anfangssoll 200.00
        /// give Vorjahressoll 1000.00. The same is done for the _2 columns. Every account is
        /// written on its own, so an exception part way through leaves earlier accounts updated and
        /// returns false.
        /// </summary>
        private bool vorjahresWerteBestandskontenAktualisieren()
        {
            try
            {
                cSachkonto sk = new cSachkonto(Connectionstring, Provider);
                var strSQL = "SELECT Konten.Nr AS myKontonr, Soll, Anfangssoll, Soll_2, Anfangssoll_2, Haben, Haben_2, Anfangshaben, Anfangshaben_2 FROM Konten INNER JOIN Kontensalden ON Konten.Nr=Kontensalden.KontoNr WHERE Sachkontoart NOT IN (@Ertragskonto, @Aufwandskonto) AND Konten.Nr<>@PflichtkontoGuV AND Wirtschaftsjahr=@Wirtschaftsjahr AND Mandant=@Mandant";
                // The read goes through cSachkonto; the writes below use a separate connection
                // that stays open for the whole loop.
                using (DataTable dtKontensalden = sk.ErmittleTabellenWerte(strSQL, new cParameter("@Ertragskonto", 3), new cParameter("@Aufwandskonto", 4), new cParameter("@PflichtkontoGuV", PflichtkontoGuV), new cParameter("@Wirtschaftsjahr", wirtschaftsjahrVorjahr), new cParameter("@Mandant", Mandant.Nr)))
                {
                    using (cConnection conn = new cConnection(Provider, Connectionstring))
                    {
                        conn.Open();

                        for (int i = 0; i <= dtKontensalden.Rows.Count - 1; i++)
                        {
                            int anzahlZeilen = 0;

                            // 1. Versuch Sachkontensalden zu aktualisieren
                            using (var cmd = new cCommand("UPDATE Kontensalden SET Vorjahressoll=@Vorjahressoll, Vorjahressoll_2=@Vorjahressoll_2, Vorjahreshaben=@Vorjahreshaben, Vorjahreshaben_2=@Vorjahreshaben_2 WHERE KontoNr=@KontoNr AND Wirtschaftsjahr=@Wirtschaftsjahr", conn))
                            {
                                cmd.Parameters.Add(new cParameter("@Vorjahressoll", cHelper.Round(cHelper.VarToDbl(dtKontensalden.Rows[i]["Soll"]) + cHelper.VarToDbl(dtKontensalden.Rows[i]["Anfangssoll"]), 2)));
                                cmd.Parameters.Add(new cParameter("@Vorjahressoll_2", cHelper.Round(cHelper.VarToDbl(dtKontensalden.Rows[i]["Soll_2"]) + cHelper.VarToDbl(dtKontensalden.Rows[i]["Anfangssoll_2"]), 2)));
                                cmd.Parameters.Add(new cParameter("@Vorjahreshaben", cHelper.Round(cHelper.VarToDbl(dtKontensalden.Rows[i]["Haben"]) + cHelper.VarToDbl(dtKontensalden.Rows[i]["Anfangshaben"]), 2)));
                                cmd.Parameters.Add(new cParameter("@Vorjahreshaben_2", cHelper.Round(cHelper.VarToDbl(dtKontensalden.Rows[i]["Haben_2"]) + cHelper.VarToDbl(dtKontensalden.Rows[i]["Anfangshaben_2"]), 2)));
                                cmd.Parameters.Add(new cParameter("@KontoNr", cHelper.VarToInt(dtKontensalden.Rows[i]["myKontoNr"])));
                                cmd.Parameters.Add(new cParameter("@Wirtschaftsjahr", Wirtschaftsjahr.Nr));
                                // The row count tells whether a current-year Kontensalden row for
                                // this account already existed.
                                anzahlZeilen = cmd.ExecuteNonQuery();
                            }
                            // 2. Versuch Sachkontensalden zu aktualisieren
                            if (anzahlZeilen == 0)
                            {
                                // With no existing row, a new one is created holding only the four
                                // Vorjahr columns and the two keys. Its other columns are left to
                                // the table's defaults.
                                using (var cmd2 = new cCommand("INSERT INTO Kontensalden (Vorjahressoll, Vorjahressoll_2, Vorjahreshaben, Vorjahreshaben_2, KontoNr, Wirtschaftsjahr) VALUES (@Vorjahressoll, @Vorjahressoll_2, @Vorjahreshaben, @Vorjahreshaben_2, @KontoNr, @Wirtschaftsjahr)", conn))
                                {
                                    cmd2.Parameters.Add(new cParameter("@Vorjahressoll", cHelper.Round(cHelper.VarToDbl(dtKontensalden.Rows[i]["Soll"]) + cHelper.VarToDbl(dtKontensalden.Rows[i]["Anfangssoll"]), 2)));
                                    cmd2.Parameters.Add(new cParameter("@Vorjahressoll_2", cHelper.Round(cHelper.VarToDbl(dtKontensalden.Rows[i]["Soll_2"]) + cHelper.VarToDbl(dtKontensalden.Rows[i]["Anfangssoll_2"]), 2)));
                                    cmd2.Parameters.Add(new cParameter("@Vorjahreshaben", cHelper.Round(cHelper.VarToDbl(dtKontensalden.Rows[i]["Haben"]) + cHelper.VarToDbl(dtKontensalden.Rows[i]["Anfangshaben"]), 2)));
                                    cmd2.Parameters.Add(new cParameter("@Vorjahreshaben_2", cHelper.Round(cHelper.VarToDbl(dtKontensalden.Rows[i]["Haben_2"]) + cHelper.VarToDbl(dtKontensalden.Rows[i]["Anfangshaben_2"]), 2)));
                                    cmd2.Parameters.Add(new cParameter("@KontoNr", cHelper.VarToInt(dtKontensalden.Rows[i]["myKontoNr"])));
                                    cmd2.Parameters.Add(new cParameter("@Wirtschaftsjahr", Wirtschaftsjahr.Nr));
                                    cmd2.ExecuteNonQuery();
                                }
                            }
                        }
                    }
                }
                return true;
            }
            catch (Exception ex)
            {
                Protokolltext.Append("Fehler beim Aktualisieren der Vorjahressalden der Bestandskonten, " + ex.Message);
                Protokolltext.Append(Environment.NewLine);
                return false;
            }
        }

        /// <summary>
        /// Does the same update-or-insert as vorjahresWerteBestandskontenAktualisieren, but only
        /// for prior-year accounts of kind 4 (expense) or 3 (income). For each account it also adds
        /// its full balance to vorjahresGuV. On an exception it logs the message and returns false;
        /// any sum built up to that point stays in the ref variable.
        /// </summary>
        private bool vorjahresWerteErtragsAufwandskontenAktualisieren(ref double vorjahresGuV)
        {
            try
            {
                cSachkonto sk = new cSachkonto(Connectionstring, Provider);
                var strSQL = "SELECT Konten.Nr AS myKontoNr, Soll, Anfangssoll, Soll_2, Anfangssoll_2, Haben, Haben_2, Anfangshaben, Anfangshaben_2 FROM Konten INNER JOIN Kontensalden ON Konten.Nr=Kontensalden.Kontonr WHERE (Sachkontoart=@Aufwandskonto OR Sachkontoart=@Ertragskonto) AND Wirtschaftsjahr=@Wirtschaftsjahr AND Mandant=@Mandant";
                using (DataTable dtGuVKonten = sk.ErmittleTabellenWerte(strSQL, new cParameter("@Aufwandskonto", 4), new cParameter("@Ertragskonto", 3), new cParameter("@Wirtschaftsjahr", wirtschaftsjahrVorjahr), new cParameter("@Mandant", Mandant.Nr)))
                {
                    using (cConnection conn = new cConnection(Provider, Connectionstring))
                    {
                        conn.Open();

                        for (int i = 0; i <= dtGuVKonten.Rows.Count - 1; i++)
                        {
                            int anzahlZeilen = 0;

                            // Each row adds Anfangshaben + Haben − Anfangssoll − Soll, rounded to
                            // cents. For example, an income account with Haben 5000.00 and an
                            // expense account with Soll 3200.00 add 5000.00 and −3200.00, giving
                            // 1800.00.
                            vorjahresGuV = cHelper.Round(vorjahresGuV + cHelper.VarToDbl(dtGuVKonten.Rows[i]["Anfangshaben"]) + cHelper.VarToDbl(dtGuVKonten.Rows[i]["Haben"]) - cHelper.VarToDbl(dtGuVKonten.Rows[i]["Anfangssoll"]) - cHelper.VarToDbl(dtGuVKonten.Rows[i]["Soll"]), 2);

                            // 1. Versuch Sachkontensalden zu aktualisieren
                            using (var cmd = new cCommand("UPDATE Kontensalden SET Vorjahressoll=@Vorjahressoll, Vorjahressoll_2=@Vorjahressoll_2, Vorjahreshaben=@Vorjahreshaben, Vorjahreshaben_2=@Vorjahreshaben_2 WHERE KontoNr=@KontoNr AND Wirtschaftsjahr=@Wirtschaftsjahr", conn))
                            {
                                cmd.Parameters.Add(new cParameter("@Vorjahressoll", cHelper.Round(cHelper.VarToDbl(dtGuVKonten.Rows[i]["Soll"]) + cHelper.VarToDbl(dtGuVKonten.Rows[i]["Anfangssoll"]), 2)));
                                cmd.Parameters.Add(new cParameter("@Vorjahressoll_2", cHelper.Round(cHelper.VarToDbl(dtGuVKonten.Rows[i]["Soll_2"]) + cHelper.VarToDbl(dtGuVKonten.Rows[i]["Anfangssoll_2"]), 2)));
                                cmd.Parameters.Add(new cParameter("@Vorjahreshaben", cHelper.Round(cHelper.VarToDbl(dtGuVKonten.Rows[i]["Haben"]) + cHelper.VarToDbl(dtGuVKonten.Rows[i]["Anfangshaben"]), 2)));
                                cmd.Parameters.Add(new cParameter("@Vorjahreshaben_2", cHelper.Round(cHelper.VarToDbl(dtGuVKonten.Rows[i]["Haben_2"]) + cHelper.VarToDbl(dtGuVKonten.Rows[i]["Anfangshaben_2"]), 2)));
                                cmd.Parameters.Add(new cParameter("@KontoNr", cHelper.VarToInt(dtGuVKonten.Rows[i]["myKontoNr"])));
                                cmd.Parameters.Add(new cParameter("@Wirtschaftsjahr", Wirtschaftsjahr.Nr));
                                anzahlZeilen = cmd.ExecuteNonQuery();
                            }
                            // 2. Versuch Sachkontensalden zu aktualisieren
                            if (anzahlZeilen == 0)
                            {
                                using (var cmd2 = new cCommand("INSERT INTO Kontensalden (Vorjahressoll, Vorjahressoll_2, Vorjahreshaben, Vorjahreshaben_2, KontoNr, Wirtschaftsjahr) VALUES (@Vorjahressoll, @Vorjahressoll_2, @Vorjahreshaben, @Vorjahreshaben_2, @KontoNr, @Wirtschaftsjahr)", conn))
                                {
                                    cmd2.Parameters.Add(new cParameter("@Vorjahressoll", cHelper.Round(cHelper.VarToDbl(dtGuVKonten.Rows[i]["Soll"]) + cHelper.VarToDbl(dtGuVKonten.Rows[i]["Anfangssoll"]), 2)));
                                    cmd2.Parameters.Add(new cParameter("@Vorjahressoll_2", cHelper.Round(cHelper.VarToDbl(dtGuVKonten.Rows[i]["Soll_2"]) + cHelper.VarToDbl(dtGuVKonten.Rows[i]["Anfangssoll_2"]), 2)));
                                    cmd2.Parameters.Add(new cParameter("@Vorjahreshaben", cHelper.Round(cHelper.VarToDbl(dtGuVKonten.Rows[i]["Haben"]) + cHelper.VarToDbl(dtGuVKonten.Rows[i]["Anfangshaben"]), 2)));
                                    cmd2.Parameters.Add(new cParameter("@Vorjahreshaben_2", cHelper.Round(cHelper.VarToDbl(dtGuVKonten.Rows[i]["Haben_2"]) + cHelper.VarToDbl(dtGuVKonten.Rows[i]["Anfangshaben_2"]), 2)));
                                    cmd2.Parameters.Add(new cParameter("@KontoNr", cHelper.VarToInt(dtGuVKonten.Rows[i]["myKontoNr"])));
                                    cmd2.Parameters.Add(new cParameter("@Wirtschaftsjahr", Wirtschaftsjahr.Nr));
                                    cmd2.ExecuteNonQuery();
                                }
                            }
                        }
                    }
                }
                return true;
            }
            catch (Exception ex)
            {
                Protokolltext.Append("Fehler beim Aktualisieren der Vorjahressalden der GuV-Konten, " + ex.Message);
                Protokolltext.Append(Environment.NewLine);
                return false;
            }
        }

        /// <summary>
        /// For each selected prior-year account, compares its closing balance with the current
        /// year's opening balance and posts one correction booking for a nonzero difference.
        /// Accounts with a manually corrected opening balance are skipped.
        /// </summary>
        private bool ebBuchungenErstellen()
        {
            if (!BestandskontenAbgleichen && !NurZahlungsmittelkontenAbgleichen && !DebitorenAbgleichen && !KreditorenAbgleichen)
            {
                return true;
            }

            ReportProgress?.Invoke("EB-Buchungen erstellen");

            // alle abzugleichenden Konten holen
            DataTable dtAbzugleichendeKontensalden = kontenFuerAbgleichErmitteln();

            // One connection serves all loads and counts in the loop. Each posting opens its own
            // connection inside saldokorrekturBuchungErstellen.
            using (cConnection conn = new cConnection(Provider, Connectionstring))
            {
                conn.Open();

                foreach (DataRow row in dtAbzugleichendeKontensalden.Rows)
                {
                    // The Saldovortrag accounts take the counter side of every correction, so
                    // correcting them as well would post against themselves.
                    if (cHelper.VarToInt(row["KontoNr"]) != PflichtkontoSaldovortragBestandskonto &&
                        cHelper.VarToInt(row["KontoNr"]) != PflichtkontoSaldovortragDebitoren &&
                        cHelper.VarToInt(row["KontoNr"]) != PflichtkontoSaldovortragKreditoren)
                    {
                        enEBTyp EbTyp = enEBTyp.Abgleichen;

                        // das aktuelle Konto wird geladen
                        cKontensaldo kontensaldo = new cKontensaldo(Connectionstring, Provider);
                        ListDictionary tos = new ListDictionary();
                        tos.Add("KontoNr", cHelper.VarToInt(row["KontoNr"]));
                        tos.Add("Wirtschaftsjahr", Wirtschaftsjahr.Nr);
                        // Current-year row, whose Anfangssoll and Anfangshaben are the opening
                        // balance as it stands now.
                        kontensaldo.LoadFromDB(conn, tos);

                        // die Differenz der abzugleichenden Konten (Konto, Debitorenkonto und Kreditorenkonto) wird berechnet
                        double saldodifferenz = 0;

                        // The Ergebnisvortrag account's target opening balance is its prior-year
                        // closing balance plus the prior-year GuV result. For example, a closing
                        // balance (Haben − Soll) of 10000.00 plus vorjahresGuV 1800.00 gives a
                        // target of 11800.00. Against a current opening of 11000.00, the
                        // difference is 800.00.
                        if (cHelper.VarToInt(row["KontoNr"]) == PflichtkontoErgebnisvortrag)
                        {
                            saldodifferenz = cHelper.Round(cHelper.Round(cHelper.VarToDbl(row["Anfangshaben"]) + cHelper.VarToDbl(row["Haben"]) -
                                                                                cHelper.VarToDbl(row["Anfangssoll"]) - cHelper.VarToDbl(row["Soll"]) + vorjahresGuV, 2) -
                                                                                (kontensaldo.Anfangshaben - kontensaldo.Anfangssoll), 2);
                        }
                        else
                        {
                            // Difference is prior-year closing balance minus current opening
                            // balance, both as Haben − Soll. For example, Anfangssoll 100.00, Soll
                            // 1400.00 and Haben 500.00 close at −1000.00. Against a current
                            // opening of −700.00, the difference is −300.00.
                            double vortragAusAnzahlung = cHelper.Round(kontensaldo.Anfangshaben - kontensaldo.Anfangssoll, 2);
                            saldodifferenz = cHelper.Round(cHelper.Round(cHelper.VarToDbl(row["Anfangshaben"]) + cHelper.VarToDbl(row["Haben"]) -
                                                                                cHelper.VarToDbl(row["Anfangssoll"]) - cHelper.VarToDbl(row["Soll"]), 2) - vortragAusAnzahlung, 2);
                        }

                        // Only a nonzero difference leads to a posting, which also keeps
                        // saldodifferenz from ever being zero inside
                        // saldokorrekturBuchungErstellen.
                        if (saldodifferenz != 0)
                        {

                            // The same closing-minus-opening difference for the _2 columns.
                            // saldokorrekturBuchungErstellen uses it to derive the exchange rate.
                            double saldodifferenzFW = cHelper.Round(kontensaldo.Anfangshaben_2 - kontensaldo.Anfangssoll_2, 2);
                            double saldodifferenzFreiwaehrung = cHelper.Round(cHelper.Round(cHelper.VarToDbl(row["Anfangshaben_2"]) + cHelper.VarToDbl(row["Haben_2"]) -
                                                                                                            cHelper.VarToDbl(row["Anfangssoll_2"]) - cHelper.VarToDbl(row["Soll_2"]), 2) - saldodifferenzFW, 2);

                            // wenn keine Anfangswerte vorhanden sind, und das Konto verbucht ist, muss das Konto als Erstes eröffnet werden
                            if (kontensaldo.Anfangssoll == 0 && kontensaldo.Anfangshaben == 0)
                            {
                                // With no opening values, the account counts as not yet opened
                                // when no EB posting has it on either side. In that case the
                                // correction is labelled as the opening booking.
                                using (var cmd = new cCommand("SELECT COUNT(Nr) FROM Buchungen WHERE (Sollkonto=@Sollkonto OR Habenkonto=@Habenkonto) AND EBBuchung=@EBBuchung", conn))
                                {
                                    cmd.Parameters.Add(new cParameter("@Sollkonto", kontensaldo.KontoNr));
                                    cmd.Parameters.Add(new cParameter("@Habenkonto", kontensaldo.KontoNr));
                                    cmd.Parameters.Add(new cParameter("@EBBuchung", true));
                                    if (cHelper.VarToInt(cmd.ExecuteScalar()) == 0)
                                    {
                                        EbTyp = enEBTyp.Eroeffnen;
                                    }
                                    else
                                    {
                                        EbTyp = enEBTyp.Abgleichen;
                                    }
                                }
                            }

                            // manuelle Saldo-Korrigierte Aktionen nicht ändern
                            bool manKorr = false;
                            // Matches on the printed Kontonummer, not the internal Nr, within the
                            // current Mandant and year.
                            using (var cmd = new cCommand("SELECT COUNT(Nr) AS myCounter FROM manuelle_Konten WHERE Kontonummer=@Kontonummer AND Mandant=@Mandant AND Wirtschaftsjahr=@Wirtschaftsjahr", conn))
                            {
                                cmd.Parameters.Add(new cParameter("@Kontonummer", cHelper.VarToString(row["Kontonummer"])));
                                cmd.Parameters.Add(new cParameter("@Mandant", Mandant.Nr));
                                cmd.Parameters.Add(new cParameter("@Wirtschaftsjahr", Wirtschaftsjahr.Nr));

                                manKorr = cHelper.VarToInt(cmd.ExecuteScalar()) > 0;
                            }

                            if (manKorr)
                            {
                                // The account is logged and skipped, so an existing manual
                                // correction is never overwritten.
                                Protokolltext.Append("Konto " + cHelper.VarToString(row["Kontonummer"]) + " Der Eröffnungssaldo des Kontos wurde bereits im aktuellen Wirtschaftsjahr manuell korrigiert");
                                Protokolltext.Append(Environment.NewLine);
                                continue;
                            }

                            saldokorrekturBuchungErstellen(cHelper.VarToInt(row["KontoNr"]), EbTyp, saldodifferenz, saldodifferenzFreiwaehrung);
                        }
                    }
                }
            }

            return true;
        }

        /// <summary>
        /// Posts one single-line EB booking that moves the absolute difference between the account
        /// and its Saldovortrag counter account. A positive difference credits the account and a
        /// negative one debits it. The counter account depends on the account kind, and a failed
        /// posting is logged and flagged without stopping the other accounts.
        /// </summary>
        private void saldokorrekturBuchungErstellen(int konto, enEBTyp ebTyp, double saldodifferenz, double saldodifferenzFW)
        {
            using (SMSDatenbank datenbank = new SMSDatenbank())
            {
                // Every call opens a new connection for the posting, separate from the caller's
                // loop connection.
                datenbank.Conn = new cConnection(Provider, Connectionstring);
                datenbank.Conn.Open();
                datenbank.Mandant = Mandant.Nr;
                datenbank.Wirtschaftsjahr = Wirtschaftsjahr.Nr;

                DataTable dtKonto = new DataTable();
                using (cCommand cmd = new cCommand("SELECT Waehrungennr, Sachkontoart, Kontonummer FROM Konten WHERE Nr=@Nr", datenbank.Conn))
                {
                    cmd.Parameters.Add(new cParameter("@Nr", konto));
                    DbDataReader dr = cmd.ExecuteReader();
                    dtKonto.Load(dr);
                    dr.Close();
                }
                // Expects the account row to exist; an empty result throws here and ends the whole
                // run through Jahresabgleich's catch.
                DataRow row = dtKonto.Rows[0];

                cBuchung buchung = new cBuchung(datenbank);
                buchung.Systembenutzer = Systembenutzer;
                buchung.Belegdatum = EinstellungVon;
                buchung.Buchungszeilen = new System.Collections.Generic.List<cBuchungszeile>();
                buchung.Systembenutzer = Systembenutzer;
                buchung.Oesterreich = OesterreichischeVersion;
                // The booking is marked to run without OP management.
                buchung.KeineOPVerwaltung = true;

                cBuchungszeile buchungszeile = new cBuchungszeile();
                buchungszeile.datenbank = datenbank;
                buchungszeile.EBBuchung = true;
                buchungszeile.Belegdatum = EinstellungVon;
                buchungszeile.Belegkreis = "EB";
                // The number is padded to at least four digits: 7 becomes "0007", while 12345
                // stays "12345".
                buchungszeile.Belegnummer = string.Format("{0:000#}", neueEBBelegnummer(datenbank.Conn));
                if (ebTyp == enEBTyp.Eroeffnen)
                {
                    buchungszeile.Buchungstext = "EB-Buchung";
                }
                else
                {
                    buchungszeile.Buchungstext = "Korrektur Saldovortrag";
                }

                // Only accounts with a currency get a rate: |FW difference| / |difference|, kept
                // to 15 decimals. For example, 1100.00 against 1000.00 gives 1.1. A zero FW
                // difference leaves the rate at 1.
                if (cHelper.VarToInt(row["Waehrungennr"]) != 0)
                {
                    double kurs = 1;

                    if (saldodifferenzFW != 0)
                    {
                        kurs = cHelper.Round(Math.Abs(saldodifferenzFW) / Math.Abs(saldodifferenz), 15);
                    }

                    buchungszeile.Kurs = kurs;
                }

                buchungszeile.Buchungsbetrag = Math.Abs(saldodifferenz);

                // A positive difference means the current opening is too low on the Haben side, so
                // the account is credited. Kinds 11 and 12 use their own Saldovortrag accounts,
                // and every other kind uses the Bestandskonto one.
                if (saldodifferenz > 0)
                {
                    switch (cHelper.VarToInt(row["Sachkontoart"]))
                    {
                        case 11: // Debitor
                            buchungszeile.Sollkonto_Nr = PflichtkontoSaldovortragDebitoren;
                            break;
                        case 12: // Kreditor
                            buchungszeile.Sollkonto_Nr = PflichtkontoSaldovortragKreditoren;
                            break;
                        default: // Normalkonto
                            buchungszeile.Sollkonto_Nr = PflichtkontoSaldovortragBestandskonto;
                            break;
                    }
                    buchungszeile.Habenkonto_Nr = konto;
                }
                else
                {
                    // Mirror case for a negative difference: the account is debited and the
                    // matching Saldovortrag account credited.
                    buchungszeile.Sollkonto_Nr = konto;
                    switch (cHelper.VarToInt(row["Sachkontoart"]))
                    {
                        case 11: // Debitor
                            buchungszeile.Habenkonto_Nr = PflichtkontoSaldovortragDebitoren;
                            break;
                        case 12: // Kreditor
                            buchungszeile.Habenkonto_Nr = PflichtkontoSaldovortragKreditoren;
                            break;
                        default: // Normalkonto
                            buchungszeile.Habenkonto_Nr = PflichtkontoSaldovortragBestandskonto;
                            break;
                    }
                }

                buchung.Buchungszeilen.Add(buchungszeile);
                string errMsg = string.Empty;
                // A failure is logged with the printed account number and sets FehlerAufgetreten,
                // but no exception is thrown, so the caller's loop goes on.
                if (!buchung.Verbuchen(true, false, ref errMsg))
                {
                    Protokolltext.Append("Konto: " + cHelper.VarToString(row["Kontonummer"]) + ", Fehler: " + errMsg);
                    FehlerAufgetreten = true;
                }
                else
                {
                    // Logs the absolute amount with two decimals in the current culture's format,
                    // with "S" for a positive difference and "H" for a negative one.
                    Protokolltext.Append("Konto: " + cHelper.VarToString(row["Kontonummer"]) + " mit einem Wert von " + string.Format("{0:n2}", Math.Abs(saldodifferenz)) + (saldodifferenz < 0 ? " H" : " S") + " korrigiert");
                }
                Protokolltext.Append(Environment.NewLine);
            }
        }

        /// <summary>
        /// Next EB document number: the number of EB postings with SplitNr 1 in the current Mandant
        /// and year, plus one. For example, four such postings give 5, formatted as "0005".
        /// </summary>
        private int neueEBBelegnummer(cConnection conn)
        {
            using (cCommand cmd = new cCommand("SELECT COUNT(Nr) AS myCounter FROM Buchungen WHERE EBBuchung=@EBBuchung AND SplitNr=@SplitNr AND Mandant=@Mandant AND Wirtschaftsjahr=@Wirtschaftsjahr", conn))
            {
                cmd.Parameters.Add(new cParameter("@EBBuchung", true));
                cmd.Parameters.Add(new cParameter("@SplitNr", 1));
                cmd.Parameters.Add(new cParameter("@Mandant", Mandant.Nr));
                cmd.Parameters.Add(new cParameter("@Wirtschaftsjahr", Wirtschaftsjahr.Nr));

                return cHelper.VarToInt(cmd.ExecuteScalar()) + 1;
            }
        }

        /// <summary>
        /// Builds an OR filter over Sachkontoart from the four flags and reads prior-year balances
        /// of the matching accounts. It then makes sure the Ergebnisvortrag account is in the
        /// result, because ebBuchungenErstellen adds vorjahresGuV to that account's balance.
        /// </summary>
        private DataTable kontenFuerAbgleichErmitteln()
        {
            // die abzugleichenden Konten 
            StringBuilder tmpSql = new StringBuilder();
            List<cParameter> tmpParameters = new List<cParameter>();

            if (BestandskontenAbgleichen)
            {
                // Full set of balance-sheet kinds: 2, 1, 0, 6, 7, 8, 9, 15, 16 and 10, joined by
                // OR.
                tmpSql.Append("Konten.Sachkontoart=@Bestandskonto OR ");
                tmpSql.Append("Konten.Sachkontoart=@Bankkonto OR ");
                tmpSql.Append("Konten.Sachkontoart=@Kassakonto OR ");
                tmpSql.Append("Konten.Sachkontoart=@Vorsteuerkonto OR ");
                tmpSql.Append("Konten.Sachkontoart=@Umsatzsteuerkonto OR ");
                tmpSql.Append("Konten.Sachkontoart=@VorsteuerkontoEU OR ");
                tmpSql.Append("Konten.Sachkontoart=@UmsatzsteuerkontoEU OR ");
                tmpSql.Append("Konten.Sachkontoart=@VorsteuerkontoBauleistungen OR ");
                tmpSql.Append("Konten.Sachkontoart=@UmsatzsteuerkontoBauleistungen OR ");
                tmpSql.Append("Konten.Sachkontoart=@Einfuhrumsatzsteuerkonto");
                tmpParameters.Add(new cParameter("@Bestandskonto", 2));
                tmpParameters.Add(new cParameter("@Bankkonto", 1));
                tmpParameters.Add(new cParameter("@Kassakonto", 0));
                tmpParameters.Add(new cParameter("@Vorsteuerkonto", 6));
                tmpParameters.Add(new cParameter("@Umsatzsteuerkonto", 7));
                tmpParameters.Add(new cParameter("@VorsteuerkontoEU", 8));
                tmpParameters.Add(new cParameter("@UmsatzsteuerkontoEU", 9));
                tmpParameters.Add(new cParameter("@VorsteuerkontoBauleistungen", 15));
                tmpParameters.Add(new cParameter("@UmsatzsteuerkontoBauleistungen", 16));
                tmpParameters.Add(new cParameter("@Einfuhrumsatzsteuerkonto", 10));
            }

            if (NurZahlungsmittelkontenAbgleichen)
            {
                // Only bank (1) and cash (0) accounts.
                tmpSql.Append("Konten.Sachkontoart=@Bankkonto OR ");
                tmpSql.Append("Konten.Sachkontoart=@Kassakonto");
                tmpParameters.Add(new cParameter("@Bankkonto", 1));
                tmpParameters.Add(new cParameter("@Kassakonto", 0));
            }

            if (DebitorenAbgleichen)
            {
                // The separator is added only when a clause came before it, so the filter never
                // starts with OR.
                if (BestandskontenAbgleichen || NurZahlungsmittelkontenAbgleichen)
                {
                    tmpSql.Append(" OR ");
                }

                tmpSql.Append("Konten.Sachkontoart=@Debitorenkonto");
                tmpParameters.Add(new cParameter("@Debitorenkonto", 11));
            }

            if (KreditorenAbgleichen)
            {
                if (BestandskontenAbgleichen || NurZahlungsmittelkontenAbgleichen || DebitorenAbgleichen)
                {
                    tmpSql.Append(" OR ");
                }

                tmpSql.Append("Konten.Sachkontoart=@Kreditorenkonto");
                tmpParameters.Add(new cParameter("@Kreditorenkonto", 12));
            }

            // Balances come from the prior year, while the Mandant filter ties the result to the
            // current client.
            tmpParameters.Add(new cParameter("@Mandant", Mandant.Nr));
            tmpParameters.Add(new cParameter("@Wirtschaftsjahr", wirtschaftsjahrVorjahr));

            var strSQL = "SELECT KontoNr, Konten.Kontonummer, Soll, Soll_2, Anfangssoll, Anfangssoll_2, Haben, Haben_2, Anfangshaben, Anfangshaben_2 FROM Kontensalden INNER JOIN Konten ON Kontensalden.KontoNr = Konten.Nr WHERE (" + tmpSql + ") AND Mandant=@Mandant AND Wirtschaftsjahr=@Wirtschaftsjahr";
            using (cConnection conn = new cConnection(Provider, Connectionstring))
            {
                conn.Open();

                using (cCommand tmpCmd = new cCommand(strSQL, conn))
                {
                    tmpCmd.Parameters.AddRange(tmpParameters);
                    var r = tmpCmd.ExecuteReader();

                    DataTable tmpTable = new DataTable();
                    tmpTable.Load(r);

                    r.Close();

                    // DataTable.Select is used with a filter built from the integer account
                    // number.
                    if (tmpTable.Select("KontoNr=" + PflichtkontoErgebnisvortrag.ToString()).Count() == 0)
                    {
                        // Das Ergebnisvortragkonto exitiert nicht. Wird hinzugefügt.
                        cSachkonto sk = new cSachkonto(Connectionstring, Provider);
                        ListDictionary td = new ListDictionary();
                        td.Add("Nr", PflichtkontoErgebnisvortrag);
                        td.Add("Mandant", Mandant.Nr);
                        // Looks up the printed number of the Ergebnisvortrag account; an empty
                        // result throws.
                        var kontonummer = cHelper.VarToString(sk.ErmittleTabellenWerte(td, new string[] { "Kontonummer" }).Rows[0]["Kontonummer"]);

                        // An all-zero prior-year row makes that account's target opening balance
                        // equal to vorjahresGuV alone.
                        DataRow newRow = tmpTable.NewRow();
                        newRow["KontoNr"] = PflichtkontoErgebnisvortrag;
                        newRow["Kontonummer"] = kontonummer;
                        newRow["Soll"] = 0;
                        newRow["Soll_2"] = 0;
                        newRow["Anfangssoll"] = 0;
                        newRow["Anfangssoll_2"] = 0;
                        newRow["Haben"] = 0;
                        newRow["Haben_2"] = 0;
                        newRow["Anfangshaben"] = 0;
                        newRow["Anfangshaben_2"] = 0;

                        tmpTable.Rows.Add(newRow);
                    }

                    return tmpTable;
                }
            }
        }

        /// <summary>
        /// Returns true only when the prior year has no rows in Stapel_Buchungen for this Mandant.
        /// </summary>
        private bool stapelbuchungPruefen()
        {
            using (var conn = new cConnection(Provider, Connectionstring))
            {
                conn.Open();

                using (var cmd = new cCommand("SELECT COUNT(Nr) AS myCounter FROM Stapel_Buchungen WHERE Mandant=@Mandant AND Wirtschaftsjahr=@Wirtschaftsjahr", conn))
                {
                    cmd.Parameters.Add(new cParameter("@Mandant", Mandant.Nr));
                    cmd.Parameters.Add(new cParameter("@Wirtschaftsjahr", wirtschaftsjahrVorjahr));

                    if (cHelper.VarToInt(cmd.ExecuteScalar()) == 0)
                    {
                        return true;
                    }

                    return false;
                }
            }
        }

        /// <summary>
        /// Two passes, 0 for cost centres and 1 for cost units, over the prior-year balances of
        /// objects flagged Saldo_beibehalten. Each object's current-year row gets Vorjahressoll and
        /// Vorjahreshaben as opening plus period amounts. Any exception is rethrown with a "KoRe"
        /// prefix and the original as inner exception.
        /// </summary>
        private void koreSaldenAktualisieren()
        {
            try
            {
                using (cConnection conn = new cConnection(Provider, Connectionstring))
                {
                    conn.Open();

                    for (int aktion = 0; aktion <= 1; aktion++)
                    {
                        string strSQL = string.Empty;

                        // Kostenstellen
                        if (aktion == 0)
                        {
                            strSQL = "SELECT * FROM Kostenstellensalden INNER JOIN Kostenstellen ON Kostenstellensalden.KostenstelleNr=Kostenstellen.Nr WHERE Kostenstellensalden.Wirtschaftsjahr=@Wirtschaftsjahr AND Kostenstellen.Mandant=@Mandant AND Kostenstellen.Saldo_beibehalten=@SaldoBeibehalten";
                        }
                        // Kostentraeger
                        else
                        {
                            strSQL = "SELECT * FROM Kostentraegersalden INNER JOIN Kostentraeger ON Kostentraegersalden.KostentraegerNr=Kostentraeger.Nr WHERE Kostentraegersalden.Wirtschaftsjahr=@Wirtschaftsjahr AND Kostentraeger.Mandant=@Mandant AND Kostentraeger.Saldo_beibehalten=@SaldoBeibehalten";
                        }

                        DataTable dtKoReObjekte = new DataTable();
                        using (cCommand cmd = new cCommand(strSQL, conn))
                        {
                            cmd.Parameters.Add(new cParameter("@Wirtschaftsjahr", wirtschaftsjahrVorjahr));
                            cmd.Parameters.Add(new cParameter("@Mandant", Mandant.Nr));
                            cmd.Parameters.Add(new cParameter("@SaldoBeibehalten", true));

                            DbDataReader dr = cmd.ExecuteReader();
                            dtKoReObjekte.Load(dr);
                            dr.Close();
                        }

                        foreach (DataRow row in dtKoReObjekte.Rows)
                        {
                            if (aktion == 0)
                            {
                                cKostenstelleSaldo kss = new cKostenstelleSaldo(Connectionstring, Provider);
                                ListDictionary tos = new ListDictionary();
                                tos.Add("KostenstelleNr", cHelper.VarToInt(row["Nr"]));
                                tos.Add("Wirtschaftsjahr", Wirtschaftsjahr.Nr);
                                kss.LoadFromDB(conn, tos);

                                // For example, Anfangssoll 50.00 and Soll 450.00 give
                                // Vorjahressoll 500.00; the _2 columns are not touched here.
                                kss.Vorjahressoll = cHelper.Round(cHelper.VarToDbl(row["Anfangssoll"]) + cHelper.VarToDbl(row["Soll"]), 2);
                                kss.Vorjahreshaben = cHelper.Round(cHelper.VarToDbl(row["Anfangshaben"]) + cHelper.VarToDbl(row["Haben"]), 2);
                                // The keys are set after loading, so the save targets the current
                                // year's row for this object whether or not one was loaded.
                                kss.Wirtschaftsjahr = Wirtschaftsjahr.Nr;
                                kss.KostenstelleNr = cHelper.VarToInt(row["Nr"]);
                                kss.SaveToDB(conn, null, null);
                            }
                            else
                            {
                                // Same handling as the cost-centre branch, keyed by
                                // KostentraegerNr.
                                cKostentraegerSaldo kts = new cKostentraegerSaldo(Connectionstring, Provider);
                                ListDictionary tos = new ListDictionary();
                                tos.Add("KostentraegerNr", cHelper.VarToInt(row["Nr"]));
                                tos.Add("Wirtschaftsjahr", Wirtschaftsjahr.Nr);
                                kts.LoadFromDB(conn, tos);

                                kts.Vorjahressoll = cHelper.Round(cHelper.VarToDbl(row["Anfangssoll"]) + cHelper.VarToDbl(row["Soll"]), 2);
                                kts.Vorjahreshaben = cHelper.Round(cHelper.VarToDbl(row["Anfangshaben"]) + cHelper.VarToDbl(row["Haben"]), 2);
                                kts.Wirtschaftsjahr = Wirtschaftsjahr.Nr;
                                kts.KostentraegerNr = cHelper.VarToInt(row["Nr"]);
                                kts.SaveToDB(conn, null, null);
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // The inner exception keeps the original stack, and the new message tells
                // Jahresabgleich's log which step failed.
                throw new Exception("Fehler beim Abgleichen der KoRe Salden - " + ex.Message, ex);
            }
        }
    }
}
