/*
 * Carries a bookkeeping database forward into the next fiscal year. It finds the prior-year
 * database file next to the current one and refuses to run while the prior year still holds batch
 * postings. It then copies prior-year totals, missing accounts, opening-balance postings, open
 * items, documents, assets, cost centres and plan values into the current year. Jahresabgleich is
 * the only public entry point and fixes the order of these steps; most private methods open their
 * own connections, but the EB step shares one SMSDatenbank connection with the account-copy,
 * open-item and posting helpers. Progress goes out through the ReportProgress event, while results
 * and errors collect in Protokolltext, and several steps also set FehlerAufgetreten.
 */
using QuavoLix;
using RalvaFen;
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Data;
using System.Data.Common;
using System.Data.SqlClient;
using System.IO;
using System.Linq;
using System.Text;


namespace PribeRel.Jahreswechsel
{
    /// <summary>
    /// Nimmt den Jahresabgleich vor
    /// </summary>
    public class cJahresabgleichAktionAccess
    {
        #region Felder
        /// <summary>
        /// Holds the GuV account's four Vorjahres columns. Jahresabgleich fills it before any
        /// totals are written, and guvKontoSaldenAktualisieren later adds its difference to these
        /// cached values. It stays null until Jahresabgleich has reached that point, so the update
        /// method depends on being called after it.
        /// </summary>
        DataTable guvKontoInformation;
        /// <summary>
        /// Sammelt Informationen zum Jahresabgleich
        /// </summary>
        public StringBuilder Protokolltext { get; set; }
        /// <summary>
        /// Signature for progress messages; each message is a short German status text such as the
        /// current step name or the account number being reconciled.
        /// </summary>
        public delegate void ReportProgressDelegate(string text);
        /// <summary>
        /// Raised before each major step and once per account in the EB loop. Every call uses the
        /// null-conditional invoke, so no subscriber is required. Messages from
        /// cJahreswechselHelper reach subscribers through helper_ReportProgress.
        /// </summary>
        public event ReportProgressDelegate ReportProgress;
        #endregion

        #region Eigenschaften
        /// <summary>
        /// BestandskontenAbgleichen
        /// </summary>
        public bool BestandskontenAbgleichen { get; set; }
        /// <summary>
        /// NurZahlungsmittelkontenAbgleichen
        /// </summary>
        public bool NurZahlungsmittelkontenAbgleichen { get; set; }
        /// <summary>
        /// DebitorenAbgleichen
        /// </summary>
        public bool DebitorenAbgleichen { get; set; }
        /// <summary>
        /// KreditorenAbgleichen
        /// </summary>
        public bool KreditorenAbgleichen { get; set; }
        /// <summary>
        /// NichtVorhandeneKontenAnlegen
        /// </summary>
        public bool NichtVorhandeneKontenAnlegen { get; set; }
        /// <summary>
        /// Gibt an, ob nicht verwendete vorhandene Grundbuchkonten aus dem Gewinn- und Verlustbereich übernommen werden sollen.
        /// </summary>
        public bool NichtVorhandeneGuVKontenAnlegen { get; set; }
        /// <summary>
        /// PlanwerteUebernehmen
        /// </summary>
        public bool PlanwerteUebernehmen { set; get; }
        /// <summary>
        /// Systembenutzer
        /// </summary>
        public string Systembenutzer { set; get; }
        /// <summary>
        /// Österreichische Version des Programmes?
        /// </summary>
        public bool OesterreichischeVersion { get; set; }
        /// <summary>
        /// Connection-String zum aktuellen Wirtschaftsjahr
        /// </summary>
        public string Connectionstring { get; set; }
        /// <summary>
        /// Connection-String zur aktuellen Kostenrechnung
        /// </summary>
        public string KoreConnectionstring { get; set; }
        /// <summary>
        /// Provider
        /// </summary>
        public cConnection.enProvider Provider { get; set; }
        /// <summary>
        /// EinstellungVon
        /// </summary>
        public DateTime EinstellungVon { set; get; }
        /// <summary>
        /// Einstellung_bis
        /// </summary>
        public DateTime EinstellungBis { set; get; }
        /// <summary>
        /// Kontonummer des GuV-Kontos
        /// </summary>
        public int PflichtkontoGuV { get; set; }
        /// <summary>
        /// Kontonummer des Ergebnisvortrag-Kontos
        /// </summary>
        public int PflichtkontoErgebnisvortrag { get; set; }
        /// <summary>
        /// Kontonummer des Saldovortragkontos für Bestandskonten
        /// </summary>
        public int PflichtkontoSaldovortragBestandskonto { get; set; }
        /// <summary>
        /// Kontonummer des Saldovortragkontos für Kreditoren
        /// </summary>
        public int PflichtkontoSaldovortragKreditoren { get; set; }
        /// <summary>
        /// Kontonummer des Saldovortragkontos für Debitoren
        /// </summary>
        public int PflichtkontoSaldovortragDebitoren { get; set; }
        /// <summary>
        /// Gibt an, ob das KoRe-Modul vorhanden und aktiviert ist.
        /// </summary>
        public bool KoreAktiv { get; set; }
        /// <summary>
        /// Anlagenbuchhaltung
        /// </summary>
        public bool Anlagenbuchhaltung { get; set; }
        /// <summary>
        /// ProfiFeatures
        /// </summary>
        public bool ProfiFeatures { get; set; }
        #endregion
        /// <summary>
        /// Ein Fehler ist aufgetreten
        /// </summary>
        public bool FehlerAufgetreten { get; set; }

        #region Methoden
        /// <summary>
        /// Tätigt den Jahresabgleich
        /// </summary>
        public void Jahresabgleich()
        {
            // A new log is created on every run, so text from a previous call is discarded. Every
            // later step appends to this instance, and the catch block at the end relies on it
            // already existing.
            Protokolltext = new StringBuilder();
            try
            {
                string connstrg_vorjahr = string.Empty;
                // Only the DataSource of the current connection is needed, which here is used as
                // the path of the current year's database file. The connection is disposed right
                // after, before any other work starts.
                using (cConnection conn = new cConnection(this.Provider, this.Connectionstring))
                {
                    connstrg_vorjahr = conn.Connection.DataSource;
                }

                // The prior-year file name is derived from the current one. Example: DataSource
                // dir\abc_2024.mdb splits on '_' into abc and 2024.mdb; the extension is stripped
                // to give 2024, one is subtracted, and dir\abc_2023.mdb is built. Only the first
                // two parts of the split are used. A name without an underscore makes
                // filenameArr[1] throw, and that exception lands in the catch block below.
                FileInfo dbfile = new FileInfo(connstrg_vorjahr);
                string[] filenameArr = dbfile.Name.Split('_');
                int jahr = cHelper.VarToInt(filenameArr[1].ToLower().Replace(dbfile.Extension, ""));
                jahr = jahr - 1;
                string vorjahresdatenbank = Path.Combine(dbfile.Directory.FullName, filenameArr[0] + "_" + jahr.ToString() + dbfile.Extension);
                // The derived file must exist. Otherwise the run stops here with a logged message,
                // and nothing has been written yet.
                if (File.Exists(vorjahresdatenbank) == false)
                {
                    throw new Exception("Die Vorjahresdatenbank konnte nicht ermittelt werden!");
                }

                /* Es werden nur Jahresabschluss-Abgleiche für Jahre zugelassen, bei denen das Vorjahr keine Stapelbuchungen mehr aufweist, um logische Ungereimtheiten zu vermeiden!*/
                if (this.stapelbuchungPruefung(vorjahresdatenbank) == false)
                {
                    // The check throws instead of returning so the message goes through the common
                    // catch block. That block marks FehlerAufgetreten before any data in the
                    // current year has changed.
                    throw new Exception("Der Jahresabgleich kann nicht durchgeführt werden, da im Vorjahr noch Stapelbuchungen vorhanden sind!");
                }

                // Cost accounting is copied first. koreUebernehmen catches its own errors, so a
                // failure there is logged but does not stop the financial-accounting steps that
                // follow.
                if (KoreAktiv)
                {
                    /* Übernahme der Kostenstellen, Kostenträger */
                    ReportProgress?.Invoke("Kostenrechnung übernehmen");
                    koreUebernehmen(vorjahresdatenbank);
                }

                double vorjahresGuV = 0;
                cSachkonto sachkonto = new cSachkonto(this.Connectionstring, this.Provider);
                ListDictionary fieldFilterList = new ListDictionary();
                // PflichtkontoGuV is used as the Nr row key of the GuV account, not as its account
                // number; guvKontoSaldenAktualisieren filters by the same key.
                fieldFilterList.Add("Nr", this.PflichtkontoGuV);
                guvKontoInformation = sachkonto.ErmittleTabellenWerte(fieldFilterList, new string[] { "Vorjahreshaben", "Vorjahreshaben_2", "Vorjahressoll", "Vorjahressoll_2" });
                // Rows[0] assumes the GuV account exists in the current year. If it does not, the
                // indexer throws and the run ends in the catch block.
                DataRow rowGuVKonto = guvKontoInformation.Rows[0];
                // vorjahresGuV is the result currently stored on the GuV account, computed as
                // prior-year credit minus prior-year debit. For example, Vorjahreshaben 5000 and
                // Vorjahressoll 3800 give 1200.00. It is compared below with the result recomputed
                // from the prior-year income and expense accounts.
                vorjahresGuV = cHelper.Round(cHelper.VarToDbl(rowGuVKonto["Vorjahreshaben"]) - cHelper.VarToDbl(rowGuVKonto["Vorjahressoll"]), 2);

                /* Saldovorträge der Erträge und Aufwände in Tabelle "Konten" schreiben */
                double vorjahresErgebnis = 0;
                ReportProgress?.Invoke("Vorjahreswerte für GuV Konten aktualisieren");
                // The callee sums the prior-year income and expense accounts into
                // vorjahresErgebnis through the ref parameter while writing their Vorjahres
                // columns. On false it has already logged the error, and every remaining step is
                // skipped.
                if (vorjahresWerteErtragsAufwandskontenAktualisieren(vorjahresdatenbank, ref vorjahresErgebnis) == false)
                {
                    return;
                }

                /* Saldovorträge des Gewinn- und Verlustkontos in Tabelle "Konten" schreiben */
                ReportProgress?.Invoke("Ergebnisvortragkonto aktualisieren");
                // Difference between the recomputed result and the one stored on the GuV account.
                // Example: recomputed 1500.00 and stored 1200.00 give 300.00, which
                // guvKontoSaldenAktualisieren adds to the prior-year credit. A difference that
                // rounds to exactly zero leaves the GuV account untouched.
                double abs_diff = cHelper.Round(vorjahresErgebnis - vorjahresGuV, 2);
                if (abs_diff != 0)
                {
                    if (this.guvKontoSaldenAktualisieren(abs_diff) == false)
                    {
                        return;
                    }
                }

                /* Saldovorträge der Bestandskonten in Tabelle "Konten" schreiben */
                ReportProgress?.Invoke("Vorjahreswerte für Bestandskonten aktualisieren");
                // Balance-sheet accounts get their Vorjahres columns next. The EB step that
                // follows writes Vorjahres values only for accounts it newly creates, so accounts
                // that already exist depend on this step running first. A false result ends the
                // run before the EB step. The EB step is only entered when this returns true.
                if (vorjahresWerteBestandskontenAktualisieren(vorjahresdatenbank) == false)
                {
                    return;
                }

                /* EB-Buchungen erstellen oder Salden korrigieren */
                ebBuchungenErstellen(vorjahresdatenbank, vorjahresErgebnis);

                // Documents, missing GuV accounts, assets and plan values do not depend on one
                // another, and each runs only when its option is set. The first three catch their
                // own exceptions, so one failing does not stop the next.
                if (this.ProfiFeatures)
                {
                    /* Dokumente aus Vorjahr abgleichen */
                    ReportProgress?.Invoke("Dokumente aktualisieren");
                    dokumenteAbgleichen(vorjahresdatenbank);
                }

                /* Konten des GuV Bereichs aus dem Vorjahr anlegen, die im aktuellen Jahr nicht verwendet werden */
                if (this.NichtVorhandeneGuVKontenAnlegen)
                {
                    // Runs after the EB step, so GuV accounts created here were never part of the
                    // EB loop, which selects only balance-sheet, debtor and creditor kinds.
                    ReportProgress?.Invoke("Übernahme von im aktuellen Wirtschaftsjahr nicht vorhandenen GuV Konten");
                    nichtVorhandeneGuVKontenAnlegen(vorjahresdatenbank);
                }

                /* Anlagenbuchhaltung */
                if (this.Anlagenbuchhaltung)
                {
                    ReportProgress?.Invoke("Anlagen abgleichen");
                    anlagenAbgleichen(vorjahresdatenbank);
                }

                if (PlanwerteUebernehmen)
                {
                    // Plan values are copied by a separate helper. Its progress events are
                    // forwarded to this object's subscribers, and it receives the shared
                    // Protokolltext so its messages land in the same log. The prior-year start is
                    // passed as EinstellungVon moved back by one year.
                    cJahreswechselHelper helper = new cJahreswechselHelper();
                    ReportProgress?.Invoke("Planwerte übernehmen");
                    helper.ReportProgress += helper_ReportProgress;
                    helper.PlanwerteUebernehmen(cHelper.BuildConnectionString(vorjahresdatenbank), this.Connectionstring, this.Provider, this.EinstellungVon.AddYears(-1), Protokolltext);
                }

            }
            catch (Exception ex)
            {

                // Any exception not handled inside a step ends the whole run here. Steps that have
                // already completed keep their changes, because each writes through its own
                // commands and no transaction is opened in this class.
                this.Protokolltext.Append("Es ist ein Fehler bei der Saldenübernahme aufgetreten. ");
                this.Protokolltext.Append(ex.Message);
                this.Protokolltext.Append(Environment.NewLine);
                this.FehlerAufgetreten = true;
            }
        }
        /// <summary>
        /// Gleicht die Dokumente ab
        /// </summary>
        private void dokumenteAbgleichen(string vorjahresdatenbank)
        {
            try
            {
                // Prior-year documents are inserted into the current year when no document with
                // the same Dateiname exists there. Dateiname is the match key, so running the step
                // again does not duplicate entries.
                using (cConnection conn = new cConnection(this.Provider, this.Connectionstring))
                {
                    conn.Open();

                    // The prior-year document table is always opened with the Access provider,
                    // regardless of this.Provider.
                    Dokumentenverwaltung.cDokument dokument = new Dokumentenverwaltung.cDokument(cHelper.BuildConnectionString(vorjahresdatenbank), cConnection.enProvider.Access);
                    ListDictionary fieldFilterList = new ListDictionary();
                    // The empty filter reads every prior-year document, and only the columns
                    // needed for the insert are selected. The DataTable is disposed after the
                    // loop.
                    using (DataTable tblDokumente = dokument.ErmittleTabellenWerte(fieldFilterList, new string[] { "Belegdatum", "BuchungsNr", "SplitNr", "Titel", "Dateiname", "Anmerkung", "geaendert_am", "geaendert_von", "Stapel", "Objekttyp", "QuelleID" }))
                    {
                        // With no prior-year documents there is nothing to do. The early return
                        // still disposes the table and the connection through the using blocks.
                        if (tblDokumente.Rows.Count == 0)
                        {
                            return;
                        }

                        foreach (DataRow rowVorjahreseintrag in tblDokumente.Rows)
                        {
                            // A new command is built per row on the single open connection. The
                            // count checks only the file name, so when two prior-year rows share a
                            // file name, only the first one processed is inserted.
                            using (cCommand command = new cCommand("SELECT COUNT(Nr) FROM Dokumente WHERE Dateiname=@Dateiname", conn))
                            {
                                command.Parameters.Add(new cParameter("@Dateiname", cHelper.VarToString(rowVorjahreseintrag["Dateiname"])));
                                int counter = cHelper.VarToInt(command.ExecuteScalar());
                                if (counter == 0)
                                {
                                    using (cCommand commandIns = new cCommand("INSERT INTO Dokumente (Belegdatum, BuchungsNr, SplitNr, Titel, Dateiname, Anmerkung, geaendert_am, geaendert_von, Stapel, Objekttyp, QuelleID) VALUES (@Belegdatum, @BuchungsNr, @SplitNr, @Titel, @Dateiname, @Anmerkung, @geaendert_am, @geaendert_von, @Stapel, @Objekttyp, @QuelleID)", conn))
                                    {
                                        // Belegdatum may be empty and goes through the
                                        // null-keeping converter, while geaendert_am goes through
                                        // VarToDate. BuchungsNr and SplitNr are copied unchanged,
                                        // so they still carry the prior-year posting numbers.
                                        commandIns.Parameters.Add(new cParameter("@Belegdatum", cHelper.VarToDateNull(rowVorjahreseintrag["Belegdatum"])));
                                        commandIns.Parameters.Add(new cParameter("@BuchungsNr", cHelper.VarToInt(rowVorjahreseintrag["BuchungsNr"])));
                                        commandIns.Parameters.Add(new cParameter("@SplitNr", cHelper.VarToInt(rowVorjahreseintrag["SplitNr"])));
                                        commandIns.Parameters.Add(new cParameter("@Titel", cHelper.VarToString(rowVorjahreseintrag["Titel"])));
                                        commandIns.Parameters.Add(new cParameter("@Dateiname", cHelper.VarToString(rowVorjahreseintrag["Dateiname"])));
                                        commandIns.Parameters.Add(new cParameter("@Anmerkung", cHelper.VarToString(rowVorjahreseintrag["Anmerkung"])));
                                        commandIns.Parameters.Add(new cParameter("@geaendert_am", cHelper.VarToDate(rowVorjahreseintrag["geaendert_am"])));
                                        commandIns.Parameters.Add(new cParameter("@geaendert_von", cHelper.VarToString(rowVorjahreseintrag["geaendert_von"])));
                                        commandIns.Parameters.Add(new cParameter("@Stapel", cHelper.VarToBool(rowVorjahreseintrag["Stapel"])));
                                        commandIns.Parameters.Add(new cParameter("@Objekttyp", cHelper.VarToInt(rowVorjahreseintrag["Objekttyp"])));
                                        commandIns.Parameters.Add(new cParameter("@QuelleID", cHelper.VarToString(rowVorjahreseintrag["QuelleID"])));
                                        commandIns.ExecuteNonQuery();

                                    }
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // The message names missing database updates in the prior-year file as a possible
                // cause. The error is logged and flagged, and the overall run continues with the
                // next step.
                this.Protokolltext.Append("Es ist ein Fehler beim Abgleich der Dokumente aufgetreten. Prüfen Sie ob die Vorjahresdatenbank alle nötigen Datenbankupdates erhalten hat (durch Öffnen des entsprechenden Wirtschaftsjahres ");
                this.Protokolltext.Append(ex.Message);
                this.Protokolltext.Append(Environment.NewLine);
                this.FehlerAufgetreten = true;
            }
        }

        /// <summary>
        /// Relays messages raised by cJahreswechselHelper to this object's own ReportProgress
        /// subscribers.
        /// </summary>
        private void helper_ReportProgress(string text)
        {
            ReportProgress?.Invoke(text);
        }

        /// <summary>
        /// Gleicht die Anlagenbuchhaltung ab
        /// </summary>
        /// <param name="vorjahresdatenbank">Vorjahresdatenbank</param>
        private void anlagenAbgleichen(string vorjahresdatenbank)
        {
            try
            {
                // Assets are matched across years by AFAGuid. Each prior-year asset whose GUID is
                // missing in the current year is cloned into it, with its accounts remapped by
                // account number. If the asset table does not exist in the prior-year file, the
                // step ends without changes.
                PribeRel.AFA.cAFA afaVorjahr = new PribeRel.AFA.cAFA(cHelper.BuildConnectionString(vorjahresdatenbank), this.Provider);
                if (cHelper.TableExist(afaVorjahr.Tabellenname, cHelper.BuildConnectionString(vorjahresdatenbank), this.Provider) == false)
                {
                    return;
                }
                ListDictionary fieldFilterList = new ListDictionary();
                // Only the GUID column is read here. Each asset is loaded in full further down,
                // and only when it has to be copied.
                DataTable afaVorjahrTable = afaVorjahr.ErmittleTabellenWerte(fieldFilterList, new string[] { "AFAGuid" });

                foreach (DataRow vorjahrRow in afaVorjahrTable.Rows)
                {
                    // A new object is created per asset because LoadFromDB fills the instance.
                    // Geladen then tells whether a current-year record with this GUID was found.
                    PribeRel.AFA.cAFA afaAktuell = new PribeRel.AFA.cAFA(this.Connectionstring, this.Provider);
                    fieldFilterList = new ListDictionary();
                    fieldFilterList.Add("AFAGuid", vorjahrRow["AFAGuid"]);
                    afaAktuell.LoadFromDB((cConnection)null, fieldFilterList);
                    if (afaAktuell.Geladen == false)
                    {
                        PribeRel.AFA.cAFA vorjahresAnlage = new PribeRel.AFA.cAFA(cHelper.BuildConnectionString(vorjahresdatenbank), this.Provider);
                        // The prior-year asset is loaded with the same filter, which still holds
                        // the asset's GUID from the lookup above.
                        vorjahresAnlage.LoadFromDB((cConnection)null, fieldFilterList);

                        DataTable detailTable = null;
                        // For AFATyp 5 the per-year rows of cAFA_DetailManuell are read here. This
                        // happens before fieldFilterList is replaced below, so the query is still
                        // filtered by the asset's GUID.
                        if (vorjahresAnlage.AFATyp == 5)
                        {
                            detailTable = new PribeRel.AFA.cAFA_DetailManuell(cHelper.BuildConnectionString(vorjahresdatenbank), this.Provider).ErmittleTabellenWerte(fieldFilterList, new string[] { "AFAJahr", "Abschreibung_lfd_Jahr" });
                        }

                        //Vorhandenen Datensatz kopieren
                        PribeRel.AFA.cAFA neueAnlage = (PribeRel.AFA.cAFA)vorjahresAnlage.Clone();
                        // The clone is pointed at the current-year connection string, and its
                        // Geladen flag and Nr are cleared. The same pattern is used for every
                        // record this class copies from the prior year before calling SaveToDB.
                        neueAnlage.ConnectionString = this.Connectionstring;
                        neueAnlage.Geladen = false;
                        neueAnlage.Nr = 0;

                        /* BuchugNr und Splitnr löschen */
                        neueAnlage.BuchungNr = null;
                        // Posting number, document date and split number are cleared because they
                        // refer to postings in the prior-year database.
                        neueAnlage.Belegdatum = null;
                        neueAnlage.Splitnr = null;

                        // Konto holds a row key, so it is looked up again in the current year
                        // using the account number recorded on the prior-year asset.
                        cSachkonto sachkonto = new cSachkonto(this.Connectionstring, this.Provider);
                        fieldFilterList = new ListDictionary();
                        fieldFilterList.Add("Kontonummer", vorjahresAnlage.Anlagekontonummer);
                        using (DataTable dt = sachkonto.ErmittleTabellenWerte(fieldFilterList, new string[] { "Nr" }))
                        {
                            if (dt.Rows.Count > 0)
                            {
                                neueAnlage.Konto = cHelper.VarToInt(dt.Rows[0]["Nr"]);
                            }
                            else
                            {
                                // A missing asset account throws, and the outer catch logs it. As
                                // a result, this asset and all later assets in the loop are not
                                // copied in this run.
                                throw new Exception("Inventar#" + neueAnlage.Inventarnummer + ": Das Anlagekonto mit der Kontonummer " + vorjahresAnlage.Anlagekontonummer + " ist im aktuellen Wirtschaftsjahr nicht vorhanden!");
                            }
                        }

                        // The depreciation account is optional. It is remapped the same way only
                        // when the prior-year asset has one, and a missing counterpart again ends
                        // the loop.
                        int? afaKonto = vorjahresAnlage.AFAKonto;
                        if (afaKonto != null)
                        {
                            fieldFilterList = new ListDictionary();
                            fieldFilterList.Add("Kontonummer", vorjahresAnlage.AFAKontonummer);
                            using (DataTable dt = sachkonto.ErmittleTabellenWerte(fieldFilterList, new string[] { "Nr" }))
                            {
                                if (dt.Rows.Count > 0)
                                {
                                    neueAnlage.AFAKonto = cHelper.VartoIntNull(dt.Rows[0]["Nr"]);
                                }
                                else
                                {
                                    throw new Exception("Inventar#" + neueAnlage.Inventarnummer + ": Das AfA Konto mit der Kontonummer " + vorjahresAnlage.AFAKontonummer + " ist im aktuellen Wirtschaftsjahr nicht vorhanden!");
                                }
                            }
                        }

                        neueAnlage.SaveToDB((cConnection)null, null, null);

                        // Manual detail rows are copied one by one and linked through
                        // neueAnlage.AFAGuid, which comes from the clone. Each row is written with
                        // its own SaveToDB call, and the prior-year table is disposed afterwards.
                        if (neueAnlage.AFATyp == 5 && detailTable != null)
                        {
                            foreach (DataRow row in detailTable.Rows)
                            {
                                PribeRel.AFA.cAFA_DetailManuell detail = new PribeRel.AFA.cAFA_DetailManuell(this.Connectionstring, this.Provider);
                                detail.AFAGuid = neueAnlage.AFAGuid;
                                detail.AFAJahr = cHelper.VarToInt(row["AFAJahr"]);
                                detail.Abschreibung_lfd_Jahr = cHelper.VarToDbl(row["Abschreibung_lfd_Jahr"]);
                                detail.SaveToDB((cConnection)null, null, null);
                            }
                            detailTable.Dispose();
                        }

                        // Each copied asset is logged by inventory number. Assets that already
                        // exist in the current year are neither logged nor updated.
                        Protokolltext.Append("Anlage " + neueAnlage.Inventarnummer + " wurde neu angelegt!");
                        Protokolltext.Append(Environment.NewLine);
                    }
                }


            }
            catch (Exception ex)
            {
                this.FehlerAufgetreten = true;
                this.Protokolltext.Append("Fehler beim Abgleichen der Anlagegüter mit dem Vorjahr, " + ex.Message);
                this.Protokolltext.Append(Environment.NewLine);
            }
        }
        /// <summary>
        /// Legt im Vorjahr verwendete Erträgs- und Aufwandskonten an, die im aktuellen WJ noch nicht vorhanden sind
        /// </summary>
        /// <param name="vorjahresdatenbank">Vorjahresdatenbank</param>
        private void nichtVorhandeneGuVKontenAnlegen(string vorjahresdatenbank)
        {
            // The prior-year income and expense accounts (Sachkontoart 3 and 4) are read, ordered
            // by account number. Each one whose Kontonummer is missing in the current year is
            // copied over with all of its settings.
            cSachkonto sachkonto = new cSachkonto(cHelper.BuildConnectionString(vorjahresdatenbank), Provider);
            DataTable tblVorjahreswerte = sachkonto.ErmittleTabellenWerte("SELECT Nr, Kontonummer FROM Konten WHERE Sachkontoart=@Ertragskonto OR Sachkontoart=@Aufwandskonto ORDER BY Kontonummer", new cParameter("@Ertragskonto", 3), new cParameter("@Aufwandskonto", 4));

            using (cConnection conn = new cConnection(this.Provider, Connectionstring))
            {
                conn.Open();

                foreach (DataRow rowVorjahreskonto in tblVorjahreswerte.Rows)
                {
                    // The try sits inside the loop, so a failure on one account is logged and
                    // flagged while the remaining accounts are still processed.
                    try
                    {
                        using (cCommand command = new cCommand("SELECT COUNT(Nr) AS myCounter FROM Konten WHERE Kontonummer=@Kontonummer", conn))
                        {
                            command.Parameters.Add(new cParameter("@Kontonummer", cHelper.VarToString(rowVorjahreskonto["Kontonummer"])));
                            int counter = cHelper.VarToInt( command.ExecuteScalar());
                            if (counter == 0)
                            {
                                /* Erträgs- und Aufwandskonten anlegen */
                                sachkonto = new cSachkonto(cHelper.BuildConnectionString(vorjahresdatenbank), Provider);
                                // The full record is loaded from the prior year by its prior-year
                                // Nr. It is then pointed at the current connection string with
                                // Geladen and Nr cleared before saving.
                                ListDictionary fieldFilterList = new ListDictionary();
                                fieldFilterList.Add("Nr", cHelper.VarToInt(rowVorjahreskonto["Nr"]));
                                sachkonto.LoadFromDB((cConnection)null, fieldFilterList);
                                sachkonto.ConnectionString = Connectionstring;
                                sachkonto.Geladen = false;
                                sachkonto.Nr = 0;
                                sachkonto.SaveToDB((cConnection)null, null, null);

                                Protokolltext.Append("GuV Konto " + sachkonto.Kontonummer + " neu angelegt.");
                                Protokolltext.Append(Environment.NewLine);
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        FehlerAufgetreten = true;
                        Protokolltext.Append("Fehler beim anlegen des GuV Konto " + cHelper.VarToString(rowVorjahreskonto["Kontonummer"]) + ", " + ex.Message);
                        Protokolltext.Append(Environment.NewLine);
                    }
                }
            }
        }
        /// <summary>
        /// Ermittelt die im Vorjahr verwendeten Konten (Jahresabgleich-Einstellungen)
        /// </summary>
        /// <param name="vorjahresdatenbank">Vorjahresdatenbank</param>
        /// <returns></returns>
        private DataTable vorjahreskontenErmitteln(string vorjahresdatenbank)
        {
            // Builds the list of prior-year accounts that the EB step reconciles. The joins turn
            // prior-year foreign keys for currency, payment term, tax rate, collective account and
            // tax accounts into ISO codes, names and account numbers. The copy helpers then look
            // these values up again in the current year instead of reusing prior-year row keys.
            cSachkonto sachkonto = new cSachkonto(cHelper.BuildConnectionString(vorjahresdatenbank), Provider);
            string statement = "SELECT Konten.Nr, Konten.Sachkontoart, Konten.Kontonummer, Konten.Anfangssoll, Konten.Anfangssoll_2, Konten.Anfangshaben, Konten.Anfangshaben_2, Konten.Soll, Konten.Soll_2, Konten.Haben, Konten.Haben_2, Waehrungen.ISOCode, Zahlungsziele.Bezeichnung AS Zahlungszielbezeichnung, USt.Bezeichnung AS UStBezeichnung, Konten_1.Kontonummer AS Sammelkonto, VStVerbuchenAuf.Kontonummer AS Vorsteuerkonto, UStVerbuchenAuf.Kontonummer AS Umsatzsteuerkonto FROM ((((((Konten LEFT JOIN Waehrungen ON Konten.Waehrungennr=Waehrungen.Nr) LEFT JOIN Zahlungsziele ON Konten.Zahlungszielnr=Zahlungsziele.Nr) LEFT JOIN USt ON Konten.USt=USt.Nr) LEFT JOIN Konten AS Konten_1 ON Konten.DBKontoNr=Konten_1.Nr) LEFT JOIN Konten AS VstVerbuchenAuf ON Konten.VSt_verbuchen_auf_Konto=VstVerbuchenAuf.Nr) LEFT JOIN Konten AS UStVerbuchenAuf ON Konten.USt_verbuchen_auf_Konto=UStVerbuchenAuf.Nr) WHERE ";
            // The WHERE clause is assembled from the option flags. The only caller returns early
            // when all four flags are false, so the filter is not empty when this runs.
            StringBuilder filter = new StringBuilder();

            List<cParameter> parameterList = new List<cParameter>();
            // Balance-sheet reconciliation selects cash, bank, stock and all tax-account kinds.
            // Each number passed is the Sachkontoart code named by its parameter.
            if (this.BestandskontenAbgleichen)
            {
                filter.Append("Konten.Sachkontoart=@Bestandskonto OR ");
                filter.Append("Konten.Sachkontoart=@Bankkonto OR ");
                filter.Append("Konten.Sachkontoart=@Kassakonto OR ");
                filter.Append("Konten.Sachkontoart=@Vorsteuerkonto OR ");
                filter.Append("Konten.Sachkontoart=@Umsatzsteuerkonto OR ");
                filter.Append("Konten.Sachkontoart=@VorsteuerkontoEU OR ");
                filter.Append("Konten.Sachkontoart=@UmsatzsteuerkontoEU OR ");
                filter.Append("Konten.Sachkontoart=@VorsteuerkontoBauleistungen OR ");
                filter.Append("Konten.Sachkontoart=@UmsatzsteuerkontoBauleistungen OR ");
                filter.Append("Konten.Sachkontoart=@Einfuhrumsatzsteuerkonto");

                parameterList.Add(new cParameter("@Bestandskonto", 2));
                parameterList.Add(new cParameter("@Bankkonto", 1));
                parameterList.Add(new cParameter("@Kassakonto", 0));
                parameterList.Add(new cParameter("@Vorsteuerkonto", 6));
                parameterList.Add(new cParameter("@Umsatzsteuerkonto", 7));
                parameterList.Add(new cParameter("@VorsteuerkontoEU", 8));
                parameterList.Add(new cParameter("@UmsatzsteuerkontoEU", 9));
                parameterList.Add(new cParameter("@VorsteuerkontoBauleistungen", 15));
                parameterList.Add(new cParameter("@UmsatzsteuerkontoBauleistungen", 16));
                parameterList.Add(new cParameter("@Einfuhrumsatzsteuerkonto", 10));
            }
            // Selects only bank and cash accounts.
            if (this.NurZahlungsmittelkontenAbgleichen)
            {
                filter.Append("Konten.Sachkontoart=@Bankkonto OR ");
                filter.Append("Konten.Sachkontoart=@Kassakonto");

                parameterList.Add(new cParameter("@Bankkonto", 1));
                parameterList.Add(new cParameter("@Kassakonto", 0));
            }
            // Debtor and creditor conditions are prefixed with OR only when an earlier block has
            // already written a condition. Example: with only Debitoren and Kreditoren set, the
            // filter is Konten.Sachkontoart=@Debitorenkonto OR
            // Konten.Sachkontoart=@Kreditorenkonto.
            if (this.DebitorenAbgleichen)
            {
                if (this.BestandskontenAbgleichen || this.NurZahlungsmittelkontenAbgleichen)
                {
                    filter.Append(" OR ");
                }
                filter.Append("Konten.Sachkontoart=@Debitorenkonto");
                parameterList.Add(new cParameter("@Debitorenkonto", 11));
            }
            if (this.KreditorenAbgleichen)
            {
                if (this.BestandskontenAbgleichen || this.NurZahlungsmittelkontenAbgleichen || this.DebitorenAbgleichen)
                {
                    filter.Append(" OR ");
                }
                filter.Append("Konten.Sachkontoart=@Kreditorenkonto");
                parameterList.Add(new cParameter("@Kreditorenkonto", 12));
            }

            // Ordering by Sachkontoart makes the EB loop handle the kinds in code order: cash (0)
            // and bank (1) first, and debtors (11) before creditors (12).
            statement = statement + filter.ToString() + " ORDER BY Konten.Sachkontoart";

            return sachkonto.ErmittleTabellenWerte(statement, parameterList.ToArray());
        }



        /// <summary>
        /// Gleicht die Debitoren-, Kreditoren- und sonstigen Kontensaldos sowie deren Anfangswerte anhand einer
        /// EB-Buchungen im Folgejahr ab
        /// </summary>
        /// <param name="vorjahresdatenbank">Vorjahresdatenbank</param>
        /// <param name="vorjahresGuV">vorjahresGuV</param>
        /// <returns></returns>
        private bool ebBuchungenErstellen(string vorjahresdatenbank, double vorjahresGuV)
        {
            // With none of the four reconciliation options set there is nothing to select, so the
            // step ends before opening any connection.
            if (this.BestandskontenAbgleichen == false && this.NurZahlungsmittelkontenAbgleichen == false && this.DebitorenAbgleichen == false && this.KreditorenAbgleichen == false)
            {
                return true;
            }
            ReportProgress?.Invoke("EB-Buchungen erstellen");

            string kontonummer_vorjahresergebnis = string.Empty;
            string kontonummer_saldovortrag_bestand = string.Empty;
            string kontonummer_saldovortrag_debitoren = string.Empty;
            string kontonummer_saldovortrag_kreditoren = string.Empty;

            // The prior-year accounts are read before the current-year connection opens; they
            // drive the loop below.
            DataTable tblVorjahregkonten = this.vorjahreskontenErmitteln(vorjahresdatenbank);

            // One SMSDatenbank with a single open connection is shared by every lookup, account
            // copy, posting and open-item copy in this loop.
            using (SMSDatenbank db = new SMSDatenbank())
            {
                db.Conn = new cConnection(this.Provider, Connectionstring);
                db.Conn.Open();

                cSachkonto sachkonto = new cSachkonto(this.Connectionstring, this.Provider);
                ListDictionary fieldFilterList = new ListDictionary();
                // The four mandatory accounts are configured by row key. Their account numbers are
                // fetched here because the loop compares prior-year rows by account number.
                // Rows[0] throws if a configured account is missing, and that exception leaves
                // this method uncaught.
                fieldFilterList.Add("Nr", this.PflichtkontoErgebnisvortrag);
                DataTable tblKonto = sachkonto.ErmittleTabellenWerte(db.Conn, fieldFilterList, new string[] { "Kontonummer" });
                kontonummer_vorjahresergebnis = cHelper.VarToString(tblKonto.Rows[0]["Kontonummer"]);

                fieldFilterList = new ListDictionary();
                fieldFilterList.Add("Nr", this.PflichtkontoSaldovortragBestandskonto);
                tblKonto = sachkonto.ErmittleTabellenWerte(db.Conn, fieldFilterList, new string[] { "Kontonummer" });
                kontonummer_saldovortrag_bestand = cHelper.VarToString(tblKonto.Rows[0]["Kontonummer"]);

                fieldFilterList = new ListDictionary();
                fieldFilterList.Add("Nr", this.PflichtkontoSaldovortragDebitoren);
                tblKonto = sachkonto.ErmittleTabellenWerte(db.Conn, fieldFilterList, new string[] { "Kontonummer" });
                kontonummer_saldovortrag_debitoren = cHelper.VarToString(tblKonto.Rows[0]["Kontonummer"]);

                fieldFilterList = new ListDictionary();
                fieldFilterList.Add("Nr", this.PflichtkontoSaldovortragKreditoren);
                tblKonto = sachkonto.ErmittleTabellenWerte(db.Conn, fieldFilterList, new string[] { "Kontonummer" });
                kontonummer_saldovortrag_kreditoren = cHelper.VarToString(tblKonto.Rows[0]["Kontonummer"]);


                foreach (DataRow rowVorjahreskonto in tblVorjahregkonten.Rows)
                {
                    // Defaults to a correcting entry. It becomes an opening entry further down
                    // only when the current account has no opening balance and no EB posting yet.
                    enEBTyp ebTypToDo = enEBTyp.Abgleichen;
                    ReportProgress?.Invoke("Abgleich für Konto " + cHelper.VarToString(rowVorjahreskonto["Kontonummer"]));

                    /* Ermitteln ob das Konto im aktuellen WJ vorhanden ist */
                    bool prf1 = true;
                    // Accounts are matched across years by Kontonummer.
                    using (cCommand command = new cCommand("SELECT COUNT(Nr) AS myCounter FROM Konten WHERE Kontonummer=@Kontonummer", db.Conn))
                    {
                        command.Parameters.Add(new cParameter("@Kontonummer", cHelper.VarToString(rowVorjahreskonto["Kontonummer"])));
                        int counter = cHelper.VarToInt( command.ExecuteScalar());
                        if (counter == 0)
                        {
                            prf1 = false;
                        }
                    }

                    // A missing account is created when it had movements in the prior year (Soll
                    // or Haben not zero), or when NichtVorhandeneKontenAnlegen asks for every
                    // missing account. Otherwise the account is skipped. If the copy fails, prf1
                    // stays false and the account is skipped as well.
                    if (prf1 == false)
                    {
                        bool prf_konto_anlegen = false;
                        if (cHelper.VarToDbl(rowVorjahreskonto["Soll"]) != 0 || cHelper.VarToDbl(rowVorjahreskonto["Haben"]) != 0)
                        {
                            prf_konto_anlegen = true;
                        }
                        else
                        {
                            if (this.NichtVorhandeneKontenAnlegen)
                            {
                                prf_konto_anlegen = true;
                            }
                        }

                        if (prf_konto_anlegen)
                        {
                            /* Konto aus dem Vorjahr im WJ anlegen */
                            if (neuesKontoUebernehmen(rowVorjahreskonto, vorjahresdatenbank, db.Conn))
                            {
                                prf1 = true;
                            }
                        }
                    }

                    if (prf1)
                    {
                        /* Werte des Kontos auslesen */
                        DataRow rowAktuellKonto = null;
                        // The current-year row supplies Nr, currency, kind and the stored opening
                        // balances that the differences below are measured against.
                        using (cCommand command = new cCommand("SELECT Nr, Waehrungennr, Sachkontoart, Kontonummer, Anfangssoll, Anfangssoll_2, Anfangshaben, Anfangshaben_2 FROM Konten WHERE Kontonummer=@Kontonummer", db.Conn))
                        {
                            command.Parameters.Add(new cParameter("@Kontonummer", cHelper.VarToString(rowVorjahreskonto["Kontonummer"])));
                            // The reader is loaded into a DataTable and closed afterwards.
                            // rowAktuellKonto is still read after that table's using block has
                            // ended.
                            DbDataReader reader = command.ExecuteReader();
                            using (DataTable tblAktuellKonto = new DataTable())
                            {
                                tblAktuellKonto.Load(reader);
                                if (tblAktuellKonto.Rows.Count > 0)
                                {
                                    rowAktuellKonto = tblAktuellKonto.Rows[0];
                                }
                            }
                            reader.Close();
                        }

                        /* Saldo ermitteln welcher abzugleichen ist und neuen Saldo für Folgejahr setzen */
                        double saldoDifferenz = 0;
                        // The three carry-forward accounts are excluded because they are the
                        // counter-accounts of every EB posting. For the result carry-forward
                        // account, the prior-year result is added to its closing balance. Example:
                        // prior closing credit 10000.00 plus result 1500.00, against a current
                        // opening credit of 10000.00, gives a difference of 1500.00.
                        if (cHelper.VarToString(rowVorjahreskonto["Kontonummer"]) != kontonummer_saldovortrag_bestand && cHelper.VarToString(rowVorjahreskonto["Kontonummer"]) != kontonummer_saldovortrag_debitoren && cHelper.VarToString(rowVorjahreskonto["Kontonummer"]) != kontonummer_saldovortrag_kreditoren)
                        {
                            /*Das darf auf keinen Fall verbucht werden, denn das soll ja nur dem Abgleich dienen*/
                            if (cHelper.VarToString(rowVorjahreskonto["Kontonummer"]) == kontonummer_vorjahresergebnis)
                            {
                                /* Es muss das Jahresergebnis gegengebucht werden, der Saldo im Grundbuch ändert sich nicht. */
                                saldoDifferenz = cHelper.Round(cHelper.Round(cHelper.VarToDbl(rowVorjahreskonto["Anfangshaben"]) + cHelper.VarToDbl(rowVorjahreskonto["Haben"]) - cHelper.VarToDbl(rowVorjahreskonto["Anfangssoll"]) - cHelper.VarToDbl(rowVorjahreskonto["Soll"]) + vorjahresGuV, 2) - (cHelper.VarToDbl(rowAktuellKonto["Anfangshaben"]) - cHelper.VarToDbl(rowAktuellKonto["Anfangssoll"])), 2);
                            }
                            else
                            {
                                // For every other account, the target is the prior-year closing
                                // balance (opening plus movements, credit minus debit), and the
                                // posting is the gap to the current opening balance. Example:
                                // prior Anfangshaben 0, Haben 500, Anfangssoll 1000 and Soll 2000
                                // give -2500.00. A current Anfangssoll of 2000 gives -2000.00, so
                                // saldoDifferenz is -500.00.
                                double saldo = cHelper.Round(cHelper.VarToDbl(rowAktuellKonto["Anfangshaben"]) - cHelper.VarToDbl(rowAktuellKonto["Anfangssoll"]), 2);
                                saldoDifferenz = cHelper.Round(cHelper.Round(cHelper.VarToDbl(rowVorjahreskonto["Anfangshaben"]) + cHelper.VarToDbl(rowVorjahreskonto["Haben"]) - cHelper.VarToDbl(rowVorjahreskonto["Anfangssoll"]) - cHelper.VarToDbl(rowVorjahreskonto["Soll"]), 2) - saldo, 2);
                            }


                            // Nothing is posted when both balances already agree to the cent. As a
                            // result, a repeated run posts only differences that have arisen since
                            // the last run.
                            if (saldoDifferenz != 0)
                            {
                                // The foreign-currency difference is computed the same way from
                                // the _2 columns. It is used only to derive the exchange rate of
                                // the posting.
                                double saldoDifferenzFW = cHelper.Round(cHelper.VarToDbl(rowAktuellKonto["Anfangshaben_2"]) - cHelper.VarToDbl(rowAktuellKonto["Anfangssoll_2"]), 2);
                                saldoDifferenzFW = cHelper.Round(cHelper.Round(cHelper.VarToDbl(rowVorjahreskonto["Anfangshaben_2"]) + cHelper.VarToDbl(rowVorjahreskonto["Haben_2"]) - cHelper.VarToDbl(rowVorjahreskonto["Anfangssoll_2"]) - cHelper.VarToDbl(rowVorjahreskonto["Soll_2"]), 2) - saldoDifferenzFW, 2);

                                /* EB-Buchung oder Saldokorrektur */
                                if (cHelper.VarToDbl(rowAktuellKonto["Anfangshaben"]) == 0 && cHelper.VarToDbl(rowAktuellKonto["Anfangssoll"]) == 0)
                                {
                                    /* Wenn der Anfangssaldo des Kontos 0 ist... */
                                    /* Prüfung ob bereits EB-Buchungen für das Konto bestehen */
                                    using (cCommand command = new cCommand("SELECT COUNT(Nr) FROM Buchungen WHERE (Sollkonto=@Sollkonto OR Habenkonto=@Habenkonto) AND EBBuchung=@EBBuchung", db.Conn))
                                    {
                                        // Existing EB postings on either the debit or the credit
                                        // side of this account are counted. The outcome changes
                                        // only the posting text.
                                        command.Parameters.Add(new cParameter("@Sollkonto", cHelper.VarToInt(rowAktuellKonto["Nr"])));
                                        command.Parameters.Add(new cParameter("@Habenkonto", cHelper.VarToInt(rowAktuellKonto["Nr"])));
                                        command.Parameters.Add(new cParameter("@EBBuchung", true));
                                        int counter = cHelper.VarToInt( command.ExecuteScalar());
                                        if (counter == 0)
                                        {
                                            ebTypToDo = enEBTyp.Eroeffnen;
                                        }
                                        else
                                        {
                                            ebTypToDo = enEBTyp.Abgleichen;
                                        }
                                    }
                                }

                                /* Prüfung, ob das Konto bereits manuell korrigiert wurde */
                                bool skip = false;
                                // Accounts listed in manuelle_Konten are left alone and get a log
                                // line instead of a posting.
                                using (cCommand command = new cCommand("SELECT COUNT(Nr) AS myCounter FROM manuelle_Konten WHERE Kontonummer=@Kontonummer", db.Conn))
                                {
                                    command.Parameters.Add(new cParameter("@Kontonummer", cHelper.VarToString(rowAktuellKonto["Kontonummer"])));
                                    skip = cHelper.VarToInt(command.ExecuteScalar()) > 0;
                                }

                                if (skip)
                                {
                                    Protokolltext.Append("Konto " + cHelper.VarToString(rowAktuellKonto["Kontonummer"]) + " Der Eröffnungssaldo des Kontos wurde bereits im aktuellen Wirtschaftsjahr manuell korrigiert");
                                    Protokolltext.Append(Environment.NewLine);
                                }
                                else
                                {                                
                                // Open items of debtors (11) and creditors (12) are copied only
                                // after their balance posting succeeded. A failed posting leaves
                                // the open items of that account untouched.
                                if (this.saldokorrekturBuchungErstellen(rowAktuellKonto, db, ebTypToDo, saldoDifferenz, saldoDifferenzFW))
                                {
                                    if (cHelper.VarToInt(rowVorjahreskonto["Sachkontoart"]) == 11 || cHelper.VarToInt(rowVorjahreskonto["Sachkontoart"]) == 12)
                                    {
                                        /* OP-Abgleich */
                                        opAbgleich(vorjahresdatenbank, rowVorjahreskonto, db);
                                    }
                                }
                                }
                            }
                        }
                    }
                }
            }

            // Returns true on every path that completes. Errors in postings and copies are
            // recorded in Protokolltext, while other exceptions escape to Jahresabgleich.
            return true;
        }
        /// <summary>
        /// Legt im Vorjahr verwendete Konten an, die im aktuellen WJ noch nicht vorhanden sind
        /// </summary>
        /// <param name="rowVorjahreskonto">Datenzeile des Vorjahreskontos</param>
        /// <param name="vorjahresdatenbank">Pfad zur Vorjahresdatenbank</param>
        /// <param name="parConnAktuell">Connectionobjekt</param>
        /// <returns></returns>
        private bool neuesKontoUebernehmen(DataRow rowVorjahreskonto, string vorjahresdatenbank, cConnection parConnAktuell)
        {
            ListDictionary fieldFilterList = null;
            try
            {
                using (cConnection connVorjahr = new cConnection(this.Provider, cHelper.BuildConnectionString(vorjahresdatenbank)))
                {
                    connVorjahr.Open();

                    bool zielkonto_vorhanden = false;
                    // The record type is chosen by Sachkontoart: debtors (11) and creditors (12)
                    // are copied in the branches below, and every other kind is copied as a
                    // cSachkonto after the switch.
                    switch (cHelper.VarToInt(rowVorjahreskonto["Sachkontoart"]))
                    {
                        case 11:
                            /* Debitorenkonto */
                            cDebitor debitorenkonto = new cDebitor(cHelper.BuildConnectionString(vorjahresdatenbank), Provider);
                            fieldFilterList = new ListDictionary();
                            fieldFilterList.Add("Nr", cHelper.VarToInt(rowVorjahreskonto["Nr"]));
                            // The debtor record is loaded from the prior year by its prior-year
                            // Nr. It is then pointed at the current database with Geladen and Nr
                            // cleared.
                            debitorenkonto.LoadFromDB((cConnection)null, fieldFilterList);
                            debitorenkonto.ConnectionString = Connectionstring;
                            debitorenkonto.Geladen = false;
                            debitorenkonto.Nr = 0;

                            /* Währung */
                            int waehrungsnummer = this.waehrungNeuesKontoPruefen(parConnAktuell, rowVorjahreskonto, vorjahresdatenbank);
                            // Currency and payment term are mapped to their current-year numbers,
                            // and are created there first if missing. A result of 0 means the
                            // prior-year account had none, and then the loaded value is kept.
                            if (waehrungsnummer != 0)
                            {
                                debitorenkonto.Waehrungennr = cHelper.VarToShortNull( waehrungsnummer);
                            }
                            /* Zahlungsziel */
                            int zielnummer = this.zahlungszielNeuesKontoPruefen(parConnAktuell, rowVorjahreskonto, vorjahresdatenbank);
                            if (zielnummer != 0)
                            {
                                debitorenkonto.Zahlungszielnr = zielnummer;
                            }
                            /* Sammelkonto */
                            int sammelkontonummer = this.sammelkontoNeuesKontoPruefen(parConnAktuell, rowVorjahreskonto, vorjahresdatenbank);
                            // The collective account is assigned without a zero check, so a debtor
                            // without one gets DBKontoNr 0.
                            debitorenkonto.DBKontoNr = sammelkontonummer;

                            debitorenkonto.SaveToDB(parConnAktuell, null, null);

                            // After saving, Nr holds the new current-year key. The prior-year
                            // closing totals go into the Vorjahres columns; for example,
                            // Anfangssoll 1000 plus Soll 2000 gives Vorjahressoll 3000.00. These
                            // are the same sums vorjahresWerteBestandskontenAktualisieren writes
                            // for accounts that already existed.
                            using (cCommand command = new cCommand("UPDATE Konten SET Vorjahressoll=@Vorjahressoll, Vorjahreshaben=@Vorjahreshaben, Vorjahressoll_2=@Vorjahressoll_2, Vorjahreshaben_2=@Vorjahreshaben_2 WHERE Nr=@Nr", parConnAktuell))
                            {
                                command.Parameters.Add(new cParameter("@Vorjahressoll", cHelper.Round( cHelper.VarToDbl(rowVorjahreskonto["Anfangssoll"]) + cHelper.VarToDbl(rowVorjahreskonto["Soll"]), 2)));
                                command.Parameters.Add(new cParameter("@Vorjahreshaben", cHelper.Round( cHelper.VarToDbl(rowVorjahreskonto["Anfangshaben"]) + cHelper.VarToDbl(rowVorjahreskonto["Haben"]), 2)));
                                command.Parameters.Add(new cParameter("@Vorjahressoll_2", cHelper.Round( cHelper.VarToDbl(rowVorjahreskonto["Anfangssoll_2"]) + cHelper.VarToDbl(rowVorjahreskonto["Soll_2"]), 2)));
                                command.Parameters.Add(new cParameter("@Vorjahreshaben_2", cHelper.Round( cHelper.VarToDbl(rowVorjahreskonto["Anfangshaben_2"]) + cHelper.VarToDbl(rowVorjahreskonto["Haben_2"]), 2)));
                                command.Parameters.Add(new cParameter("@Nr", debitorenkonto.Nr));
                                command.ExecuteNonQuery();
                            }
                            break;
                        // Creditors take the same steps as debtors, using cKreditor. The
                        // waehrungsnummer, zielnummer and sammelkontonummer variables are shared
                        // with the debtor branch.
                        case 12:
                            /* Kreditorenkonto */
                            cKreditor kreditorkonto = new cKreditor(cHelper.BuildConnectionString(vorjahresdatenbank), Provider);
                            fieldFilterList = new ListDictionary();
                            fieldFilterList.Add("Nr", cHelper.VarToInt(rowVorjahreskonto["Nr"]));
                            kreditorkonto.LoadFromDB((cConnection)null, fieldFilterList);
                            kreditorkonto.ConnectionString = Connectionstring;
                            kreditorkonto.Geladen = false;
                            kreditorkonto.Nr = 0;

                            /* Währung */
                            waehrungsnummer = this.waehrungNeuesKontoPruefen(parConnAktuell, rowVorjahreskonto, vorjahresdatenbank);
                            if (waehrungsnummer != 0)
                            {
                                kreditorkonto.Waehrungennr = cHelper.VarToShortNull( waehrungsnummer);
                            }
                            /* Zahlungsziel */
                            zielnummer = this.zahlungszielNeuesKontoPruefen(parConnAktuell, rowVorjahreskonto, vorjahresdatenbank);
                            if (zielnummer != 0)
                            {
                                kreditorkonto.Zahlungszielnr = zielnummer;
                            }
                            /* Sammelkonto */
                            sammelkontonummer = this.sammelkontoNeuesKontoPruefen(parConnAktuell, rowVorjahreskonto, vorjahresdatenbank);
                            kreditorkonto.DBKontoNr = sammelkontonummer;

                            kreditorkonto.SaveToDB(parConnAktuell, null, null);

                            using (cCommand command = new cCommand("UPDATE Konten SET Vorjahressoll=@Vorjahressoll, Vorjahreshaben=@Vorjahreshaben, Vorjahressoll_2=@Vorjahressoll_2, Vorjahreshaben_2=@Vorjahreshaben_2 WHERE Nr=@Nr", parConnAktuell))
                            {
                                command.Parameters.Add(new cParameter("@Vorjahressoll", cHelper.Round( cHelper.VarToDbl(rowVorjahreskonto["Anfangssoll"]) + cHelper.VarToDbl(rowVorjahreskonto["Soll"]), 2)));
                                command.Parameters.Add(new cParameter("@Vorjahreshaben", cHelper.Round( cHelper.VarToDbl(rowVorjahreskonto["Anfangshaben"]) + cHelper.VarToDbl(rowVorjahreskonto["Haben"]), 2)));
                                command.Parameters.Add(new cParameter("@Vorjahressoll_2", cHelper.Round(cHelper.VarToDbl(rowVorjahreskonto["Anfangssoll_2"]) + cHelper.VarToDbl(rowVorjahreskonto["Soll_2"]), 2)));
                                command.Parameters.Add(new cParameter("@Vorjahreshaben_2", cHelper.Round( cHelper.VarToDbl(rowVorjahreskonto["Anfangshaben_2"]) + cHelper.VarToDbl(rowVorjahreskonto["Haben_2"]), 2)));
                                command.Parameters.Add(new cParameter("@Nr", kreditorkonto.Nr));
                                command.ExecuteNonQuery();
                            }
                            break;
                        default:
                            /* Sachkonto */
                            zielkonto_vorhanden = true;
                            break;
                    }

                    if (zielkonto_vorhanden)
                    {
                        cSachkonto sachkonto = new cSachkonto(cHelper.BuildConnectionString(vorjahresdatenbank), Provider);
                        fieldFilterList = new ListDictionary();
                        fieldFilterList.Add("Nr", cHelper.VarToInt(rowVorjahreskonto["Nr"]));
                        sachkonto.LoadFromDB((cConnection)null, fieldFilterList);
                        sachkonto.ConnectionString = Connectionstring;
                        sachkonto.Geladen = false;
                        sachkonto.Nr = 0;

                        /* USt */
                        int ustnummer = this.ustNeuesKontoPruefen(parConnAktuell, rowVorjahreskonto, vorjahresdatenbank);
                        // The tax rate is mapped by name in the same way as the currency; a result
                        // of 0 keeps the loaded value.
                        if (ustnummer != 0)
                        {
                            sachkonto.USt = ustnummer;
                        }
                        /* Währung */
                        int waehrungsnummer = this.waehrungNeuesKontoPruefen(parConnAktuell, rowVorjahreskonto, vorjahresdatenbank);
                        if (waehrungsnummer != 0)
                        {
                            sachkonto.Waehrungennr = cHelper.VarToShortNull( waehrungsnummer);
                        }

                        /* Umsatzsteuerkonto */
                        if (cHelper.VarToString(rowVorjahreskonto["Umsatzsteuerkonto"]).Length > 0)
                        {
                            // If the linked output tax account is missing in the current year, the
                            // copy returns false before anything is saved, and the EB loop skips
                            // this account.
                            using (cCommand command = new cCommand("SELECT COUNT(Nr) FROM Konten WHERE Kontonummer=@Kontonummer", parConnAktuell))
                            {
                                command.Parameters.Add(new cParameter("@Kontonummer", cHelper.VarToString(rowVorjahreskonto["Umsatzsteuerkonto"])));
                                int counter = cHelper.VarToInt( command.ExecuteScalar());
                                if (counter == 0)
                                {
                                    this.Protokolltext.Append("Fehler bei der Übernahme des Kontos " + cHelper.VarToString(rowVorjahreskonto["Kontonummer"]) + " aus dem Vorjahr, das hinterlegte USt-Konto " + cHelper.VarToString(rowVorjahreskonto["Umsatzsteuerkonto"]) + " ist im aktuellen Wirtschaftsjahr noch nicht vorhanden!");
                                    this.Protokolltext.Append(Environment.NewLine);
                                    return false;
                                }
                            }
                        }
                        /* Vorsteuer-Konto */
                        if (cHelper.VarToString(rowVorjahreskonto["Vorsteuerkonto"]).Length > 0)
                        {
                            // A missing input tax account is only logged; the account is still
                            // saved.
                            using (cCommand command = new cCommand("SELECT COUNT(Nr) FROM Konten WHERE Kontonummer=@Kontonummer", parConnAktuell))
                            {
                                command.Parameters.Add(new cParameter("@Kontonummer", cHelper.VarToString(rowVorjahreskonto["Vorsteuerkonto"])));
                                int counter = cHelper.VarToInt( command.ExecuteScalar());
                                if (counter == 0)
                                {
                                    Protokolltext.Append("Fehler bei der Übernahme des Kontos " + cHelper.VarToString(rowVorjahreskonto["Kontonummer"]) + " aus dem Vorjahr, das hinterlegte VSt-Konto " + cHelper.VarToString(rowVorjahreskonto["Vorsteuerkonto"]) + " ist im aktuellen Wirtschaftsjahr noch nicht vorhanden!");
                                    Protokolltext.Append(Environment.NewLine);
                                }
                            }
                        }

                        // The save goes through the shared connection, so the new row is visible
                        // to the following UPDATE and to the balance lookup in the EB loop.
                        sachkonto.SaveToDB(parConnAktuell, null, null);

                        using (cCommand command = new cCommand("UPDATE Konten SET Vorjahressoll=@Vorjahressoll, Vorjahreshaben=@Vorjahreshaben, Vorjahressoll_2=@Vorjahressoll_2, Vorjahreshaben_2=@Vorjahreshaben_2 WHERE Nr=@Nr", parConnAktuell))
                        {
                            command.Parameters.Add(new cParameter("@Vorjahressoll", cHelper.Round(cHelper.VarToDbl(rowVorjahreskonto["Anfangssoll"]) + cHelper.VarToDbl(rowVorjahreskonto["Soll"]), 2)));
                            command.Parameters.Add(new cParameter("@Vorjahreshaben", cHelper.Round(cHelper.VarToDbl(rowVorjahreskonto["Anfangshaben"]) + cHelper.VarToDbl(rowVorjahreskonto["Haben"]), 2)));
                            command.Parameters.Add(new cParameter("@Vorjahressoll_2", cHelper.Round(cHelper.VarToDbl(rowVorjahreskonto["Anfangssoll_2"]) + cHelper.VarToDbl(rowVorjahreskonto["Soll_2"]), 2)));
                            command.Parameters.Add(new cParameter("@Vorjahreshaben_2", cHelper.Round(cHelper.VarToDbl(rowVorjahreskonto["Anfangshaben_2"]) + cHelper.VarToDbl(rowVorjahreskonto["Haben_2"]), 2)));
                            command.Parameters.Add(new cParameter("@Nr", sachkonto.Nr));
                            command.ExecuteNonQuery();
                        }
                    }

                    // Reached for all three kinds. The caller treats true as meaning the account
                    // now exists.
                    this.Protokolltext.Append("Das Konto " + cHelper.VarToString(rowVorjahreskonto["Kontonummer"]) + " wurde aus dem Vorjahr übernommen");
                    this.Protokolltext.Append(Environment.NewLine);
                    return true;
                }
            }
            catch (Exception ex)
            {
                // Any exception, including one from the currency, payment-term or
                // collective-account helpers, is logged and sets FehlerAufgetreten. The EB loop
                // then skips this account.
                this.Protokolltext.Append("Fehler bei der Übernahme des Kontos " + cHelper.VarToString(rowVorjahreskonto["Kontonummer"]) + " aus dem Vorjahr, " + ex.Message);
                this.Protokolltext.Append(Environment.NewLine);
                this.FehlerAufgetreten = true;
                return false;
            }
        }
        /// <summary>
        /// Prüft ob das Sammelkonto im aktuellen WJ angelegt ist und legt ggf. dieses an
        /// </summary>
        /// <param name="connAktuell">Connectionobjekt</param>
        /// <param name="rowVorjahreskonto">Datenzeile des Vorjahreskontos</param>
        /// <param name="vorjahresdatenbank">Pfad zur Vorjahresdatenbank</param>
        /// <returns>Die Nummer des (angelegten) Kontos</returns>
        private int sammelkontoNeuesKontoPruefen(cConnection connAktuell, DataRow rowVorjahreskonto, string vorjahresdatenbank)
        {
            // Maps the prior-year collective account to its current-year Nr by account number,
            // copying it from the prior year if it does not exist yet. An empty account number
            // returns 0.
            if (cHelper.VarToString(rowVorjahreskonto["Sammelkonto"]).Length == 0)
            {
                return 0;
            }

            int nr = 0;
            using (cCommand command = new cCommand("SELECT Nr FROM Konten WHERE Kontonummer=@Kontonummer", connAktuell))
            {
                command.Parameters.Add(new cParameter("@Kontonummer", cHelper.VarToString(rowVorjahreskonto["Sammelkonto"])));
                // A result of 0 from VarToInt is treated as not found and triggers the copy below.
                nr = cHelper.VarToInt(command.ExecuteScalar());
            }

            if (nr == 0)
            {
                // The copy is loaded by account number from the prior year and saved through the
                // shared current connection. Its new Nr is returned.
                cSachkonto sammelKonto = new cSachkonto(cHelper.BuildConnectionString(vorjahresdatenbank), Provider);
                ListDictionary fieldFilterList = new ListDictionary();
                fieldFilterList.Add("Kontonummer", cHelper.VarToString(rowVorjahreskonto["Sammelkonto"]));
                sammelKonto.LoadFromDB((cConnection)null, fieldFilterList);
                sammelKonto.ConnectionString = Connectionstring;
                sammelKonto.Geladen = false;
                sammelKonto.Nr = 0;
                sammelKonto.SaveToDB(connAktuell, null, null);
                nr = sammelKonto.Nr;
            }

            return nr;
        }
        /// <summary>
        /// Prüft ob die hinterlegten Zahlungsziele im aktuellen WJ angelegt sind und übernimmt die nicht vorhandenen
        /// </summary>
        /// <param name="connAktuell">Connectionobjekt</param>
        /// <param name="rowVorjahreskonto">Datenzeile des Vorjahreskontos</param>
        /// <param name="vorjahresdatenbank">Pfad zur Vorjahresdatenbank</param>
        /// <returns>Die Nummer des (angelegten) Zahlungsziels</returns>
        private int zahlungszielNeuesKontoPruefen(cConnection connAktuell, DataRow rowVorjahreskonto, string vorjahresdatenbank)
        {
            // Payment terms are matched by Bezeichnung, so a term renamed in the current year
            // counts as missing and is copied again under its prior-year name.
            if (cHelper.VarToString(rowVorjahreskonto["Zahlungszielbezeichnung"]).Length == 0)
            {
                return 0;
            }

            int nr = 0;
            using (cCommand command = new cCommand("SELECT Nr FROM Zahlungsziele WHERE Bezeichnung=@Bezeichnung", connAktuell))
            {
                command.Parameters.Add(new cParameter("@Bezeichnung", cHelper.VarToString(rowVorjahreskonto["Zahlungszielbezeichnung"])));
                nr = cHelper.VarToInt(command.ExecuteScalar());
            }

            if (nr == 0)
            {
                cZahlungsziel zielVorjahr = new cZahlungsziel(cHelper.BuildConnectionString(vorjahresdatenbank), Provider);
                ListDictionary fieldFilterList = new ListDictionary();
                fieldFilterList.Add("Bezeichnung", cHelper.VarToString(rowVorjahreskonto["Zahlungszielbezeichnung"]));
                zielVorjahr.LoadFromDB((cConnection)null, fieldFilterList);
                zielVorjahr.ConnectionString = Connectionstring;
                zielVorjahr.Geladen = false;
                zielVorjahr.Nr = 0;
                zielVorjahr.SaveToDB(connAktuell, null, null);
                nr = zielVorjahr.Nr;
            }

            return nr;
        }
        /// <summary>
        /// Prüft ob die hinterlegte Währung im aktuellen WJ angelegt ist und legt die ggf. nicht vorhandene Währung an
        /// </summary>
        /// <param name="connAktuell">Connectionobjekt</param>
        /// <param name="rowVorjahreskonto">Datenzeile des Vorjahreskontos</param>
        /// <param name="vorjahresdatenbank">Pfad zur Vorjahresdatenbank</param>
        /// <returns>Die Nummer der (angelegten) Währung</returns>
        private int waehrungNeuesKontoPruefen(cConnection connAktuell, DataRow rowVorjahreskonto, string vorjahresdatenbank)
        {
            // Currencies are matched by ISO code. The returned Nr is what the caller writes into
            // Waehrungennr.
            if (cHelper.VarToString(rowVorjahreskonto["ISOCode"]).Length == 0)
            {
                return 0;
            }

            int nr = 0;
            using (cCommand command = new cCommand("SELECT Nr FROM Waehrungen WHERE ISOCode=@ISOCode", connAktuell))
            {
                command.Parameters.Add(new cParameter("@ISOCode", cHelper.VarToString(rowVorjahreskonto["ISOCode"])));
                nr = cHelper.VarToInt(command.ExecuteScalar());
            }

            if (nr == 0)
            {
                cWaehrung waehrungVorjahr = new cWaehrung(cHelper.BuildConnectionString(vorjahresdatenbank), Provider);
                ListDictionary fieldFilterList = new ListDictionary();
                fieldFilterList.Add("ISOCode", cHelper.VarToString(rowVorjahreskonto["ISOCode"]));
                waehrungVorjahr.LoadFromDB((cConnection)null, fieldFilterList);
                waehrungVorjahr.ConnectionString = Connectionstring;
                waehrungVorjahr.Geladen = false;
                waehrungVorjahr.Nr = 0;
                waehrungVorjahr.SaveToDB(connAktuell, null, null);
                nr = waehrungVorjahr.Nr;
            }

            return nr;
        }
        /// <summary>
        /// Prüft ob der hinterlegte USt-Satz für das Konto im aktuellen WJ angelegt ist und legt den ggf. nicht vorhandene USt-Satz an
        /// </summary>
        /// <param name="connAktuell">Connectionobjekt</param>
        /// <param name="rowVorjahreskonto">Datenzeile des Vorjahreskontos</param>
        /// <param name="vorjahresdatenbank">Pfad zur Vorjahresdatenbank</param>
        /// <returns>Die Nummer des (angelegten) USt-Satz</returns>
        private int ustNeuesKontoPruefen(cConnection connAktuell, DataRow rowVorjahreskonto, string vorjahresdatenbank)
        {
            // Tax rates are matched by Bezeichnung and copied in full from the prior year when
            // missing. A return value of 0 tells the caller the account had no rate.
            if (cHelper.VarToString(rowVorjahreskonto["UStBezeichnung"]).Length == 0)
            {
                return 0;
            }

            int nr = 0;
            using (cCommand command = new cCommand("SELECT Nr FROM USt WHERE Bezeichnung=@Bezeichnung", connAktuell))
            {
                command.Parameters.Add(new cParameter("@Bezeichnung", cHelper.VarToString(rowVorjahreskonto["UStBezeichnung"])));
                nr = cHelper.VarToInt(command.ExecuteScalar());
            }

            if (nr == 0)
            {
                cUSt ustVorjahr = new cUSt(cHelper.BuildConnectionString(vorjahresdatenbank), Provider);
                ListDictionary fieldFilterList = new ListDictionary();
                fieldFilterList.Add("Bezeichnung", cHelper.VarToString(rowVorjahreskonto["UStBezeichnung"]));
                ustVorjahr.LoadFromDB((cConnection)null, fieldFilterList);
                ustVorjahr.ConnectionString = Connectionstring;
                ustVorjahr.Geladen = false;
                ustVorjahr.Nr = 0;
                ustVorjahr.SaveToDB(connAktuell, null, null);
                nr = ustVorjahr.Nr;
            }

            return nr;
        }
        /// <summary>
        /// Gleicht die OP-Tabellen ab
        /// </summary>
        /// <param name="vorjahresdatenbank">Vorjahresdatenbank</param>
        /// <param name="rowVorjahreskonto">Datenzeile des Vorjahreskontos</param>
        /// <param name="db">SMSDatenbank</param>
        /// <returns>true wenn erfolgreich, sonst false</returns>
        private bool opAbgleich(string vorjahresdatenbank, DataRow rowVorjahreskonto, SMSDatenbank db)
        {
            try
            {
                string operationenHaupttabelle = string.Empty;
                string operationenHistorietabelle = string.Empty;
                string operationenSteuertabelle = string.Empty;

                // Sachkontoart 11 selects the debtor open-item tables and every other value the
                // creditor ones; the caller passes only 11 or 12.
                if (cHelper.VarToInt(rowVorjahreskonto["Sachkontoart"]) == 11)
                {
                    operationenHaupttabelle = "Debitoren_OP";
                    operationenHistorietabelle = "Debitoren_OP_Historie";
                    operationenSteuertabelle = "Debitoren_OP_Steuersaetze";
                }
                else
                {
                    operationenHaupttabelle = "Kreditoren_OP";
                    operationenHistorietabelle = "Kreditoren_OP_Historie";
                    operationenSteuertabelle = "Kreditoren_OP_Steuersaetze";
                }

                using (cConnection connVorjahr = new cConnection(this.Provider, cHelper.BuildConnectionString(vorjahresdatenbank)))
                {
                    connVorjahr.Open();

                    // Reads all prior-year open items of the account. Joined columns get a my
                    // prefix and are skipped when a row is copied, because the target table has no
                    // such columns. The INNER JOIN to Konten drops items whose account row is
                    // missing.
                    StringBuilder sql = new StringBuilder();
                    sql.Append("SELECT ");
                    sql.Append(operationenHaupttabelle);
                    sql.Append(".*, ");
                    sql.Append(operationenHaupttabelle);
                    sql.Append(".Nr AS myNr, Konten.Kontonummer AS myKontonummer, Zahlungsziele.Bezeichnung AS myZahlungszielbezeichnung, Waehrungen.ISOCode AS myISOCode, Waehrungen.Nr AS myWaehrungNr, ");
                    sql.Append(operationenHaupttabelle);
                    sql.Append(".Zahlungszielnr AS myZahlungszielnr FROM ((");
                    sql.Append(operationenHaupttabelle);
                    sql.Append(" LEFT JOIN Zahlungsziele ON ");
                    sql.Append(operationenHaupttabelle);
                    sql.Append(".Zahlungszielnr = Zahlungsziele.Nr) LEFT JOIN Waehrungen ON ");
                    sql.Append(operationenHaupttabelle);
                    sql.Append(".Waehrungennr = Waehrungen.Nr) ");
                    sql.Append("INNER JOIN Konten ON ");
                    sql.Append(operationenHaupttabelle);
                    sql.Append(".Kontonummer = Konten.Nr WHERE ");
                    sql.Append(operationenHaupttabelle);
                    sql.Append(".Kontonummer=@Kontonummer");

                    DataTable tblVorjahresOP = new DataTable();
                    using (cCommand command = new cCommand(sql.ToString(), connVorjahr))
                    {
                        // The filter uses the account's prior-year Nr, because Kontonummer in the
                        // open-item tables holds an account row key, as the join on Konten.Nr
                        // shows.
                        command.Parameters.Add(new cParameter("@Kontonummer", cHelper.VarToInt(rowVorjahreskonto["Nr"])));
                        DbDataReader reader = command.ExecuteReader();
                        tblVorjahresOP.Load(reader);
                        reader.Close();
                    }

                    // Each prior-year item is linked to its current-year copy through NrVorjahr.
                    // Example: prior item 40 with history positions 1 to 5 is copied on the first
                    // run and ends with MaxPosVorjahr 5. On a later run with new positions 6 and
                    // 7, only those two are appended and their changes added to Ausstand.
                    foreach (DataRow rowVorjahreOP in tblVorjahresOP.Rows)
                    {
                        int nr_op_zeile = 0;
                        bool jahr_aktuell_schon_op = false;

                        /* Prüfen, ob die Korrespondenzoperation im AKTUELLEN Wirtschaftsjahr (Folgejahr) schon besteht -> Operation im aktuellen Wirtschaftsjahr */
                        using (cCommand command = new cCommand("SELECT Nr FROM " + operationenHaupttabelle + " WHERE NrVorjahr=@NrVorjahr", db.Conn))
                        {
                            command.Parameters.Add(new cParameter("@NrVorjahr", cHelper.VarToInt(rowVorjahreOP["myNr"])));
                            // A non-zero Nr means an earlier run already copied the item. In that
                            // case only new history is appended.
                            nr_op_zeile = cHelper.VarToInt(command.ExecuteScalar());
                            if (nr_op_zeile != 0)
                            {
                                jahr_aktuell_schon_op = true;
                            }
                            else
                            {
                                jahr_aktuell_schon_op = false;
                            }
                        }

                        if (jahr_aktuell_schon_op == false)
                        {
                            /* DEBITORENNUMMER IM AKTUELLEN WIRTSCHAFTSJAHR ERMITTELN */
                            int nr_konto_aktuell = 0;
                            int nr_waehrung_aktuell = 0;
                            int nr_zahlungsziel_aktuell = 0;
                            // The account number from the prior year is mapped to the current
                            // year, and the currency and payment term are taken from the current
                            // account.
                            using (cCommand command = new cCommand("SELECT Nr, Waehrungennr, Zahlungszielnr FROM Konten WHERE Kontonummer=@Kontonummer", db.Conn))
                            {

                                command.Parameters.Add(new cParameter("@Kontonummer", cHelper.VarToString(rowVorjahreOP["myKontonummer"])));
                                DbDataReader reader = command.ExecuteReader();
                                if (reader.HasRows)
                                {
                                    reader.Read();
                                    nr_konto_aktuell = cHelper.VarToInt(reader["Nr"]);
                                    nr_waehrung_aktuell = cHelper.VarToInt(reader["Waehrungennr"]);
                                    nr_zahlungsziel_aktuell = cHelper.VarToInt(reader["Zahlungszielnr"]);
                                }
                                else
                                {
                                    reader.Close();
                                    // A missing account throws, which ends the open-item loop for
                                    // this account through the catch. Items copied before it keep
                                    // their changes.
                                    throw new Exception("Das Konto " + cHelper.VarToString(rowVorjahreOP["myKontonummer"]) + " ist im aktuellen Jahr nicht vorhanden!");
                                }
                                reader.Close();
                            }

                            /* WÄHRUNG PRÜFEN */
                            if (cHelper.VarToInt(rowVorjahreOP["myWaehrungNr"]) > 0)
                            {
                                // An item in a foreign currency requires that currency to exist in
                                // the current year and the current account to carry the same
                                // currency number; either mismatch throws.
                                using (cCommand command = new cCommand("SELECT COUNT(Nr) FROM Waehrungen WHERE ISOCode=@ISOCode", db.Conn))
                                {
                                    command.Parameters.Add(new cParameter("@ISOCode", cHelper.VarToString(rowVorjahreOP["myISOCode"])));

                                    int counter = cHelper.VarToInt(command.ExecuteScalar());
                                    if (counter == 0)
                                    {
                                        throw new Exception("Die Währung " + cHelper.VarToString(rowVorjahreOP["myISOCode"]) + " des OPs ist im aktuellen Jahr nicht vorhanden!");
                                    }
                                }
                                if (nr_waehrung_aktuell != cHelper.VarToInt(rowVorjahreOP["myWaehrungnr"]))
                                {
                                    throw new Exception("Die Währung des Kontos " + cHelper.VarToString(rowVorjahreOP["myKontonummer"]) + " ist im aktuellen Jahr ungleich dem Vorjahr!");
                                }
                            }

                            /* ZAHLUNGSZIEL PRÜFEN */
                            if (cHelper.VarToInt(rowVorjahreOP["myZahlungszielnr"]) > 0)
                            {
                                // The payment term is only checked for existence by name; its
                                // current-year number comes from the account, not from this
                                // lookup.
                                using (cCommand command = new cCommand("SELECT COUNT(Nr) AS myCounter FROM Zahlungsziele WHERE Bezeichnung=@Bezeichnung", db.Conn))
                                {
                                    command.Parameters.Add(new cParameter("@Bezeichnung", cHelper.VarToString(rowVorjahreOP["myZahlungszielbezeichnung"])));
                                    int counter = cHelper.VarToInt(command.ExecuteScalar());
                                    if (counter == 0)
                                    {
                                        throw new Exception("Das Zahlungsziel " + cHelper.VarToString(rowVorjahreOP["myZahlungszielbezeichnung"]) + " ist im aktuellen Wirtschaftsjahr nicht vorhanden!");
                                    }
                                }
                            }

                            // The new item Nr is the current maximum plus one; for example, 99
                            // gives 100. It is read before the insert.
                            int max_nr_op_haupttabelle = cHelper.ErmittleMaxNrZuTabelle(db.Conn, operationenHaupttabelle, "Nr") + 1;

                            // SELECT TOP 1 * only gives the adapter the table schema. The command
                            // builder derives the insert from it, and Update writes just the newly
                            // added row.
                            using (cCommand command = new cCommand("SELECT TOP 1 * FROM " + operationenHaupttabelle, db.Conn))
                            {
                                using (cDataAdapter adapter = new cDataAdapter(command))
                                {
                                    using (cCommandBuilder builder = new cCommandBuilder(adapter))
                                    {
                                        using (DataSet ds = new DataSet())
                                        {
                                            adapter.Fill(ds);

                                            /* DATENZEILE DER DEBITOREN-BUCHUNG */
                                            DataRow rowNeu = ds.Tables[0].NewRow();

                                            foreach (DataColumn col in tblVorjahresOP.Columns)
                                            {
                                                if (col.ColumnName.StartsWith("my") == false)
                                                {
                                                    rowNeu[col.ColumnName] = rowVorjahreOP[col.ColumnName];
                                                }
                                            }

                                            // The copy gets the new Nr, the link back to the
                                            // prior-year item and MaxPosVorjahr 0. That way the
                                            // history loop below copies every prior-year position.
                                            rowNeu["Nr"] = max_nr_op_haupttabelle;
                                            rowNeu["NrVorjahr"] = cHelper.VarToInt(rowVorjahreOP["myNr"]);
                                            rowNeu["MaxPosVorjahr"] = 0;
                                            /*Sollkonto Nr im aktuellen Jahr ändern*/
                                            rowNeu["Kontonummer"] = nr_konto_aktuell;
                                            /*Währungsnummer im aktuellen Jahr ändern*/
                                            if (nr_waehrung_aktuell != 0)
                                            {
                                                rowNeu["Waehrungennr"] = nr_waehrung_aktuell;
                                            }
                                            /*Zahlungszielnummer im aktuellen Jahr ändern*/
                                            if (nr_zahlungsziel_aktuell != 0 && cHelper.VarToInt(rowVorjahreOP["myZahlungszielnr"]) != 0)
                                            {
                                                // The payment term is remapped only when both the
                                                // item and the current account have one. Otherwise
                                                // the prior-year value copied above stays.
                                                rowNeu["Zahlungszielnr"] = nr_zahlungsziel_aktuell;
                                            }

                                            ds.Tables[0].Rows.Add(rowNeu);
                                            adapter.Update(ds);

                                            // nr_op_zeile now names the new item, so the history
                                            // below attaches to it.
                                            nr_op_zeile = max_nr_op_haupttabelle;
                                        }
                                    }
                                }
                            }

                            /* STEUERSÄTZE ÜBERNEHMEN */
                            DataTable tblTax = new DataTable();
                            // Tax rows are copied only together with a newly created item. Later
                            // runs for an item that already exists do not add tax rows.
                            using (cCommand command = new cCommand("SELECT " + operationenSteuertabelle + ".*, USt.Bezeichnung as myUSt FROM " + operationenSteuertabelle + " LEFT JOIN USt ON " + operationenSteuertabelle + ".UstNummer=USt.Nr where OPNummer=@OPNummer ORDER BY " + operationenSteuertabelle + ".Nr", connVorjahr))
                            {
                                command.Parameters.Add(new cParameter("@OPNummer", cHelper.VarToInt(rowVorjahreOP["myNr"])));
                                DbDataReader reader = command.ExecuteReader();
                                tblTax.Load(reader);
                                reader.Close();
                            }

                            // Unlike the main table, this maximum is taken as is and raised inside
                            // the loop, so the rows get maximum+1, +2 and so on. Each row's
                            // OPNummer points at the new item.
                            int max_nr_op_steuertabelle = cHelper.ErmittleMaxNrZuTabelle(db.Conn, operationenSteuertabelle, "Nr");

                            using (cCommand command = new cCommand("SELECT TOP 1 * FROM " + operationenSteuertabelle, db.Conn))
                            {
                                using (cDataAdapter adapter = new cDataAdapter(command))
                                {
                                    using (cCommandBuilder builder = new cCommandBuilder(adapter))
                                    {
                                        using (DataSet ds = new DataSet())
                                        {
                                            adapter.Fill(ds);

                                            foreach (DataRow rowVorjahr in tblTax.Rows)
                                            {
                                                DataRow rowNeu = ds.Tables[0].NewRow();

                                                foreach (DataColumn col in tblTax.Columns)
                                                {
                                                    if (col.ColumnName.StartsWith("my") == false)
                                                    {
                                                        rowNeu[col.ColumnName] = rowVorjahr[col.ColumnName];
                                                    }
                                                }

                                                max_nr_op_steuertabelle += 1;
                                                rowNeu["Nr"] = max_nr_op_steuertabelle;
                                                rowNeu["OPNummer"] = max_nr_op_haupttabelle;
                                                ds.Tables[0].Rows.Add(rowNeu);
                                            }

                                            adapter.Update(ds);
                                        }
                                    }
                                }
                            }

                        }

                        /* HISTORIETABELLE */
                        DataTable tblHistorie = new DataTable();
                        // For an item copied earlier, only prior-year positions after its
                        // MaxPosVorjahr are read; for a new item, all positions are read. Both are
                        // ordered by Position.
                        if (jahr_aktuell_schon_op)
                        {
                            /* Holen wir uns die Historienposition, die bisher abgeglichen wurde */
                            int max_vorjahreshistorienposition = 0;
                            using (cCommand command = new cCommand("SELECT MaxPosVorjahr FROM " + operationenHaupttabelle + " WHERE Nr=@OPNr", db.Conn))
                            {
                                command.Parameters.Add(new cParameter("@OPNr", nr_op_zeile));
                                max_vorjahreshistorienposition = cHelper.VarToInt(command.ExecuteScalar());
                            }

                            using (cCommand command = new cCommand("SELECT * FROM " + operationenHistorietabelle + " WHERE OPNr=@OPNr AND [Position]>@Pos ORDER BY [Position]", connVorjahr))
                            {
                                command.Parameters.Add(new cParameter("@OPNr", cHelper.VarToInt(rowVorjahreOP["myNr"])));
                                command.Parameters.Add(new cParameter("@Pos", max_vorjahreshistorienposition));
                                DbDataReader reader = command.ExecuteReader();
                                tblHistorie.Load(reader);
                                reader.Close();
                            }
                        }
                        else
                        {
                            using (cCommand command = new cCommand("SELECT * FROM " + operationenHistorietabelle + " WHERE OPNr=@OPNr ORDER BY [Position]", connVorjahr))
                            {
                                command.Parameters.Add(new cParameter("@OPNr", cHelper.VarToInt(rowVorjahreOP["myNr"])));
                                DbDataReader reader = command.ExecuteReader();
                                tblHistorie.Load(reader);
                                reader.Close();
                            }
                        }

                        int max_historypos = 0;
                        // New positions continue after the item's highest current-year position,
                        // so entries made in the current year keep their numbers.
                        using (cCommand command = new cCommand("SELECT MAX([Position]) FROM " + operationenHistorietabelle + " WHERE OPNr=@OPNr", db.Conn))
                        {
                            command.Parameters.Add(new cParameter("@OPNr", nr_op_zeile));
                            max_historypos = cHelper.VarToInt(command.ExecuteScalar());
                        }

                        double sum_aenderung = 0;
                        int max_vorjahreshistorienposition_neu = 0;
                        foreach (DataRow rowHistory in tblHistorie.Rows)
                        {
                            // Each history row is inserted with its own adapter round trip. The
                            // command builder quotes identifiers with brackets, matching the
                            // bracketed Position column in the queries.
                            using (cCommand command = new cCommand("SELECT TOP 1 * FROM " + operationenHistorietabelle, db.Conn))
                            {
                                using (cDataAdapter adapter = new cDataAdapter(command))
                                {
                                    using (cCommandBuilder builder = new cCommandBuilder(adapter, "[", "]"))
                                    {
                                        using (DataSet ds = new DataSet())
                                        {
                                            adapter.Fill(ds);

                                            max_historypos += 1;
                                            DataRow rowNew = ds.Tables[0].NewRow();
                                            foreach (DataColumn col in tblHistorie.Columns)
                                            {
                                                // All columns are copied first. Then the item link
                                                // and position are replaced, and the posting number
                                                // and date are cleared, since those refer to
                                                // prior-year postings.
                                                rowNew[col.ColumnName] = rowHistory[col.ColumnName];
                                            }
                                            rowNew["OPNr"] = nr_op_zeile;
                                            rowNew["Position"] = max_historypos;
                                            rowNew["Buchung_Nummer"] = DBNull.Value;
                                            rowNew["Buchung_Datum"] = DBNull.Value;

                                            ds.Tables[0].Rows.Add(rowNew);

                                            // Tracks the highest prior-year position copied in
                                            // this pass, which then becomes MaxPosVorjahr.
                                            if (cHelper.VarToInt(rowHistory["Position"]) > max_vorjahreshistorienposition_neu)
                                            {
                                                max_vorjahreshistorienposition_neu = cHelper.VarToInt(rowHistory["Position"]);
                                            }

                                            // Ausstand changes are summed only for items copied
                                            // earlier. A new item already carries the prior-year
                                            // Ausstand in its copied row, so adding the history
                                            // again would count it twice.
                                            if (jahr_aktuell_schon_op)
                                            {
                                                sum_aenderung = cHelper.Round(sum_aenderung + cHelper.VarToDbl(rowHistory["Aenderung_Ausstand"]), 2);
                                            }

                                            adapter.Update(ds);
                                        }
                                    }
                                }
                            }
                        }

                        /* MaxPosVorjahr SETZEN */
                        if (max_vorjahreshistorienposition_neu > 0)
                        {
                            // Written only when something was copied, so a run with no new history
                            // leaves MaxPosVorjahr as it was.
                            using (cCommand command = new cCommand("UPDATE " + operationenHaupttabelle + " SET MaxPosVorjahr=@MaxPosVorjahr WHERE Nr=@Nr", db.Conn))
                            {
                                command.Parameters.Add(new cParameter("@MaxPosVorjahr", max_vorjahreshistorienposition_neu));
                                command.Parameters.Add(new cParameter("@Nr", nr_op_zeile));
                                command.ExecuteNonQuery();
                            }
                        }

                        /* OP-FELDER AKTUALISIEREN */
                        if (jahr_aktuell_schon_op)
                        {
                            // The summed changes are applied to the current outstanding amount.
                            // Example: Ausstand 300.00 with new changes of -50.00 and -25.00
                            // becomes 225.00.
                            if (sum_aenderung != 0)
                            {
                                double ausstand = 0;
                                using (cCommand command = new cCommand("SELECT Ausstand FROM " + operationenHaupttabelle + " WHERE Nr=@Nr", db.Conn))
                                {
                                    command.Parameters.Add(new cParameter("@Nr", nr_op_zeile));
                                    ausstand = cHelper.VarToDbl(command.ExecuteScalar());
                                }
                                double ausstand_neu = cHelper.Round(ausstand + sum_aenderung, 2);


                                using (cCommand command = new cCommand("UPDATE " + operationenHaupttabelle + " SET Ausstand=@Ausstand WHERE Nr=@Nr", db.Conn))
                                {
                                    command.Parameters.Add(new cParameter("@Ausstand", ausstand_neu));
                                    command.Parameters.Add(new cParameter("@Nr", nr_op_zeile));
                                    command.ExecuteNonQuery();
                                }
                            }
                        }
                    }
                }

                return true;
            }
            catch (Exception ex)
            {
                // An exception ends the open-item copy for this account and is logged and flagged.
                // Items processed before it keep their changes.
                this.Protokolltext.Append("Fehler beim Abgleich des offenen Posten für das Konto " + cHelper.VarToString(rowVorjahreskonto["Kontonummer"]) + ", " + ex.Message);
                this.Protokolltext.Append(Environment.NewLine);
                this.FehlerAufgetreten = true;
                return false;
            }
        }
        /// <summary>
        /// Erstellt die EB-Buchung eines aktuellen Kontos oder korrigiert dessen Saldo
        /// </summary>
        /// <param name="rowAktuellesKonto">Datenzeile des aktuellen Kontos</param>
        /// <param name="db">SMSDatenbank</param>
        /// <param name="ebTyp">Abgleich oder EB-Buchung</param>
        /// <param name="saldodifferenz">Saldodifferenz</param>
        /// <param name="saldodifferenzFW">Saldodifferenz in Fremdwährung</param>
        /// <returns></returns>
        private bool saldokorrekturBuchungErstellen(DataRow rowAktuellesKonto, SMSDatenbank db, enEBTyp ebTyp, double saldodifferenz, double saldodifferenzFW)
        {
            // Builds a single-line posting on the shared SMSDatenbank. It is dated EinstellungVon,
            // marked as an EB posting in document circle EB, and booked without open-item
            // handling.
            PribeRel.Buchen.cBuchung neuebuchung = new PribeRel.Buchen.cBuchung(db);
            neuebuchung.Systembenutzer = this.Systembenutzer;
            neuebuchung.Belegdatum=EinstellungVon;
            neuebuchung.Buchungszeilen = new List<PribeRel.Buchen.cBuchungszeile>();
            neuebuchung.Systembenutzer = this.Systembenutzer;
            neuebuchung.Oesterreich = this.OesterreichischeVersion;
            neuebuchung.KeineOPVerwaltung = true;

            PribeRel.Buchen.cBuchungszeile row = new PribeRel.Buchen.cBuchungszeile();
            row.datenbank = db;
            row.EBBuchung = true;
            row.Belegdatum = EinstellungVon;
            row.Belegkreis = "EB";
            // The document number is padded to at least four digits; for example, 7 becomes 0007.
            row.Belegnummer = string.Format("{0:000#}", neueEBBelegnummer(db.Conn));
            //EB-Buchung oder Saldokorrektur
            if(ebTyp== enEBTyp.Eroeffnen)
            {
                row.Buchungstext = "EB-Buchung";
            }
            else
            {
                row.Buchungstext = "Korrektur Saldovortrag";
            }

            // An exchange rate is set only for accounts with a currency. Example: saldodifferenz
            // -500.00 and saldodifferenzFW -550.00 give 550/500 = 1.1, while a foreign difference
            // of zero keeps the rate at 1. The only caller posts only non-zero differences, so the
            // division has a non-zero divisor.
            if (cHelper.VarToInt(rowAktuellesKonto["Waehrungennr"]) != 0)
            {
                double kurs = 1;
                if(saldodifferenzFW!=0d)
                {
                    kurs = cHelper.Round(Math.Abs(saldodifferenzFW) / Math.Abs(saldodifferenz),15);
                }

                row.Kurs = kurs;
            }
            // The amount is always positive; the sign of the difference only decides which side
            // the account is on.
            row.Buchungsbetrag = Math.Abs(saldodifferenz);



            // A positive difference credits the account and debits the carry-forward account for
            // its kind: debtors, creditors, or every other kind. Example: +300.00 on a bank
            // account debits PflichtkontoSaldovortragBestandskonto and credits the bank account
            // with 300.00.
            if (saldodifferenz > 0)
            {
                //Bestand Soll
                switch (cHelper.VarToInt(rowAktuellesKonto["Sachkontoart"]))
                {
                    case 11:
                        row.Sollkonto_Nr = this.PflichtkontoSaldovortragDebitoren;
                        break;
                    case 12:
                        row.Sollkonto_Nr = this.PflichtkontoSaldovortragKreditoren;
                        break;
                    default:
                        row.Sollkonto_Nr = this.PflichtkontoSaldovortragBestandskonto;
                        break;
                }

                row.Habenkonto_Nr = cHelper.VarToInt(rowAktuellesKonto["Nr"]);
            }
            else
            {
                //Bestand Haben
                row.Sollkonto_Nr = cHelper.VarToInt(rowAktuellesKonto["Nr"]);
                // A negative difference mirrors this: the account is debited, and the
                // carry-forward account for its kind is credited.
                switch (cHelper.VarToInt(rowAktuellesKonto["Sachkontoart"]))
                {
                    case 11:
                        row.Habenkonto_Nr = PflichtkontoSaldovortragDebitoren;
                        break;
                    case 12:
                        row.Habenkonto_Nr = PflichtkontoSaldovortragKreditoren;
                        break;
                    default:
                        row.Habenkonto_Nr = PflichtkontoSaldovortragBestandskonto;
                        break;
                }
            }

            neuebuchung.Buchungszeilen.Add(row);

            string fehlertext = string.Empty;
            // A false result is logged with fehlertext and sets FehlerAufgetreten. The caller then
            // skips the open-item copy for this account.
            bool erfolg = neuebuchung.Verbuchen(true,false,ref fehlertext);

            if (erfolg == false)
            {
                this.Protokolltext.Append("Konto: " + cHelper.VarToString(rowAktuellesKonto["Kontonummer"]) + ", Fehler: " + fehlertext);
                this.FehlerAufgetreten = true;
            }
            else
            {
                // The log shows the absolute amount with two decimals and a suffix chosen by the
                // sign of the difference.
                this.Protokolltext.Append("Konto: " + cHelper.VarToString(rowAktuellesKonto["Kontonummer"]) + " mit einem Wert von " + string.Format("{0:n2}", Math.Abs(saldodifferenz)) + (saldodifferenz < 0 ? " H" : " S") + " korrigiert");
            }
            this.Protokolltext.Append(Environment.NewLine);

            return erfolg;
        }
        /// <summary>
        /// Erstellt eine für alle Konten gültige Belegnummer der EB-Buchungen
        /// </summary>
        /// <param name="conn">Connection-Objekt</param>
        /// <returns>Die nächste fortlaufende Belegnummer der EB-Buchungen</returns>
        private int neueEBBelegnummer(cConnection conn)
        {
            // Counts the EB postings already stored, taking only split number 1 so that a
            // multi-line posting counts once, and adds one. Example: 6 stored gives 7. The number
            // is recomputed for each posting, so it follows what has been written so far.
            using (cCommand command = new cCommand("SELECT COUNT(Nr) AS myCounter FROM Buchungen WHERE EBBuchung=@EBBuchung AND SplitNr=@SplitNr", conn))
            {
                command.Parameters.Add(new cParameter("@EBBuchung", true));
                command.Parameters.Add(new cParameter("@SplitNr", 1));
                return cHelper.VarToInt( command.ExecuteScalar()) + 1;
            }
        }
        /// <summary>
        /// Stellt man auf das aktuelle Jahr um und muss immer noch das alte Jahr abschließen, dann ändern sich die Salden
        /// des GuV-Kontos im aktuellen Jahr, deshalb müssen die Salden in diesem Konto aktualisiert werden
        /// </summary>
        /// <param name="guvDifferenz">GuV-Differenz</param>
        /// <returns>true wenn erfolgreich, sonst false</returns>
        private bool guvKontoSaldenAktualisieren(double guvDifferenz)
        {
            try
            {
                using (cConnection conn = new cConnection(this.Provider, Connectionstring))
                {
                    conn.Open();

                    // A positive difference raises the prior-year credit and a negative one the
                    // prior-year debit, each by the absolute amount added to the value cached in
                    // guvKontoInformation. Example: a difference of -200.00 with Vorjahressoll
                    // 3800.00 writes 4000.00. The foreign-currency column receives the same
                    // amount.
                    if (guvDifferenz > 0)
                    {
                        using (cCommand command = new cCommand("UPDATE Konten SET Vorjahreshaben=@Vorjahreshaben, Vorjahreshaben_2=@Vorjahreshaben_2 WHERE Nr=@Nr", conn))
                        {
                            command.Parameters.Add(new cParameter("@Vorjahreshaben", cHelper.Round(cHelper.VarToDbl(this.guvKontoInformation.Rows[0]["Vorjahreshaben"]) + cHelper.VarToDbl(Math.Abs(guvDifferenz)), 2)));
                            command.Parameters.Add(new cParameter("@Vorjahreshaben_2", cHelper.Round(cHelper.VarToDbl(this.guvKontoInformation.Rows[0]["Vorjahreshaben_2"]) + cHelper.VarToDbl(Math.Abs(guvDifferenz)), 2)));
                            command.Parameters.Add(new cParameter("@Nr", this.PflichtkontoGuV));
                            command.ExecuteNonQuery();
                        }
                    }
                    else
                    {
                        using (cCommand command = new cCommand("UPDATE Konten SET Vorjahressoll=@Vorjahressoll, Vorjahressoll_2=@Vorjahressoll_2 WHERE Nr=@Nr", conn))
                        {
                            command.Parameters.Add(new cParameter("@Vorjahressoll", cHelper.Round(cHelper.VarToDbl(this.guvKontoInformation.Rows[0]["Vorjahressoll"]) + cHelper.VarToDbl(Math.Abs(guvDifferenz)), 2)));
                            command.Parameters.Add(new cParameter("@Vorjahressoll_2", cHelper.Round(cHelper.VarToDbl(this.guvKontoInformation.Rows[0]["Vorjahressoll_2"]) + cHelper.VarToDbl(Math.Abs(guvDifferenz)), 2)));
                            command.Parameters.Add(new cParameter("@Nr", this.PflichtkontoGuV));
                            command.ExecuteNonQuery();
                        }
                    }
                }

                return true;
            }
            catch (Exception ex)
            {
                // Returns false after logging, which makes Jahresabgleich stop before the
                // balance-sheet step.
                this.Protokolltext.Append("Fehler beim Aktualisieren der Vorjahressalden des Gewinnvortragkontos, " + ex.Message);
                this.Protokolltext.Append(Environment.NewLine);
                return false;
            }
        }
        /// <summary>
        /// Aktualisiert die Vorjahrswerte der Konten der Bestandskonten im aktuellen WJ
        /// </summary>
        /// <param name="vorjahresdatenbank">Vorjahresdatenbank</param>
        /// <returns>true wenn erfolgreich, sonst false</returns>
        private bool vorjahresWerteBestandskontenAktualisieren(string vorjahresdatenbank)
        {
            try
            {
                cSachkonto sachkonto = new cSachkonto(cHelper.BuildConnectionString(vorjahresdatenbank), Provider);
                // Reads every prior-year account that is neither income nor expense and not the
                // row whose Nr equals PflichtkontoGuV. Its closing totals, per side and per
                // currency column, become the current year's Vorjahres values.
                string statement = "SELECT Kontonummer, Soll, Anfangssoll, Soll_2, Anfangssoll_2, Haben, Haben_2, Anfangshaben, Anfangshaben_2 FROM Konten WHERE Sachkontoart NOT IN (@Ertragskonto, @Aufwandskonto) AND Nr<>@PflichtkontoGuV";
                DataTable tblKonten = sachkonto.ErmittleTabellenWerte(statement, new cParameter("@Ertragskonto", 3), new cParameter("@Aufwandskonto", 4), new cParameter("@PflichtkontoGuV", this.PflichtkontoGuV));
                using (cConnection conn = new cConnection(this.Provider, Connectionstring))
                {
              
                    conn.Open();
                    

                    foreach (DataRow rowBestandskonto in tblKonten.Rows)
                    {
                        // Matched by account number. An account missing in the current year simply
                        // updates no row, and the EB step may create it later with its own
                        // Vorjahres values.
                        using (cCommand command = new cCommand("UPDATE Konten SET Vorjahressoll=@Vorjahressoll, Vorjahressoll_2=@Vorjahressoll_2, Vorjahreshaben=@Vorjahreshaben, Vorjahreshaben_2=@Vorjahreshaben_2 WHERE Kontonummer=@Kontonummer", conn))
                        {
                            // Each side is movements plus opening value; for example, Soll 2000
                            // and Anfangssoll 1000 give Vorjahressoll 3000.00.
                            command.Parameters.Add(new cParameter("@Vorjahressoll", cHelper.Round(cHelper.VarToDbl(rowBestandskonto["Soll"]) + cHelper.VarToDbl(rowBestandskonto["Anfangssoll"]), 2)));
                            command.Parameters.Add(new cParameter("@Vorjahressoll_2", cHelper.Round(cHelper.VarToDbl(rowBestandskonto["Soll_2"]) + cHelper.VarToDbl(rowBestandskonto["Anfangssoll_2"]), 2)));
                            command.Parameters.Add(new cParameter("@Vorjahreshaben", cHelper.Round(cHelper.VarToDbl(rowBestandskonto["Haben"]) + cHelper.VarToDbl(rowBestandskonto["Anfangshaben"]), 2)));
                            command.Parameters.Add(new cParameter("@Vorjahreshaben_2", cHelper.Round(cHelper.VarToDbl(rowBestandskonto["Haben_2"]) + cHelper.VarToDbl(rowBestandskonto["Anfangshaben_2"]), 2)));
                            command.Parameters.Add(new cParameter("@Kontonummer", cHelper.VarToString(rowBestandskonto["Kontonummer"])));
                            command.ExecuteNonQuery();
                        }
                    }
                }

                return true;
            }
            catch (Exception ex)
            {
                this.Protokolltext.Append("Fehler beim Aktualisieren der Vorjahressalden der Bestandskonten, " + ex.Message);
                this.Protokolltext.Append(Environment.NewLine);
                return false;
            }
        }
        /// <summary>
        /// Aktualisiert die Vorjahrswerte in den GuV-Konten im aktuellen WJ
        /// </summary>
        /// <param name="vorjahresdatenbank">Vorjahresdatenbank</param>
        /// <param name="vorjahresGuV">GuV des letzten Wirtschaftsjahres</param>
        /// <returns>true wenn erfolgreich, sonst false</returns>
        private bool vorjahresWerteErtragsAufwandskontenAktualisieren(string vorjahresdatenbank, ref double vorjahresGuV)
        {
            try
            {
                cSachkonto sachkonto = new cSachkonto(cHelper.BuildConnectionString(vorjahresdatenbank), Provider);
                // Reads all prior-year income and expense accounts. The loop writes their totals
                // into the current year's Vorjahres columns and also accumulates the prior-year
                // result.
                string statement = "SELECT Kontonummer, Soll, Anfangssoll, Soll_2, Anfangssoll_2, Haben, Haben_2, Anfangshaben, Anfangshaben_2 FROM Konten WHERE Sachkontoart=@Aufwandskonto OR Sachkontoart=@Ertragskonto";
                DataTable tblKonten = sachkonto.ErmittleTabellenWerte(statement, new cParameter("@Aufwandskonto", 4), new cParameter("@Ertragskonto", 3));
                using (cConnection conn = new cConnection(this.Provider, Connectionstring))
                {
                    conn.Open();
              

                    foreach (DataRow rowAufwandsErtragskonto in tblKonten.Rows)
                    {
                        // The result is credit minus debit including opening values, summed over
                        // all accounts and rounded at each step. Example: starting from 0, an
                        // income account with Haben 10000 and an expense account with Soll 7000
                        // leave vorjahresGuV at 3000.00.
                        vorjahresGuV = cHelper.Round(vorjahresGuV + cHelper.VarToDbl(rowAufwandsErtragskonto["Anfangshaben"]) + cHelper.VarToDbl(rowAufwandsErtragskonto["Haben"]) - cHelper.VarToDbl(rowAufwandsErtragskonto["Anfangssoll"]) - cHelper.VarToDbl(rowAufwandsErtragskonto["Soll"]), 2);

                        using (cCommand command = new cCommand("UPDATE Konten SET Vorjahressoll=@Vorjahressoll, Vorjahressoll_2=@Vorjahressoll_2, Vorjahreshaben=@Vorjahreshaben, Vorjahreshaben_2=@Vorjahreshaben_2 WHERE Kontonummer=@Kontonummer", conn))
                        {
                            command.Parameters.Add(new cParameter("@Vorjahressoll", cHelper.Round(cHelper.VarToDbl(rowAufwandsErtragskonto["Soll"]) + cHelper.VarToDbl(rowAufwandsErtragskonto["Anfangssoll"]), 2)));
                            command.Parameters.Add(new cParameter("@Vorjahressoll_2", cHelper.Round(cHelper.VarToDbl(rowAufwandsErtragskonto["Soll_2"]) + cHelper.VarToDbl(rowAufwandsErtragskonto["Anfangssoll_2"]), 2)));
                            command.Parameters.Add(new cParameter("@Vorjahreshaben", cHelper.Round(cHelper.VarToDbl(rowAufwandsErtragskonto["Haben"]) + cHelper.VarToDbl(rowAufwandsErtragskonto["Anfangshaben"]), 2)));
                            command.Parameters.Add(new cParameter("@Vorjahreshaben_2", cHelper.Round(cHelper.VarToDbl(rowAufwandsErtragskonto["Haben_2"]) + cHelper.VarToDbl(rowAufwandsErtragskonto["Anfangshaben_2"]), 2)));
                            command.Parameters.Add(new cParameter("@Kontonummer", cHelper.VarToString(rowAufwandsErtragskonto["Kontonummer"])));
                            command.ExecuteNonQuery();
                        }
                    }
                }

                return true;
            }
            catch (Exception ex)
            {
                this.Protokolltext.Append("Fehler beim Aktualisieren der Vorjahressalden der GuV-Konten, " + ex.Message);
                this.Protokolltext.Append(Environment.NewLine);
                return false;
            }
        }
        /// <summary>
        /// Prüft ob Stapelbuchungen im Vorjahr vorhanden sind
        /// </summary>
        /// <param name="vorjahresdatenbank">Vorjahresdatenbank</param>
        /// <returns>true wenn keine Stapelbuchungen vorhanden sind, sonst false</returns>
        private bool stapelbuchungPruefung(string vorjahresdatenbank)
        {
            using (cConnection conn = new cConnection(this.Provider, cHelper.BuildConnectionString(vorjahresdatenbank)))
            {
                conn.Open();
                // Any row in the prior year's batch-posting table blocks the run, whatever its
                // content; only a count of zero returns true.
                using (cCommand command = new cCommand("SELECT COUNT(Nr) AS myCounter FROM Stapel_Buchungen", conn))
                {
                    int counter = cHelper.VarToInt(command.ExecuteScalar());
                    if (counter != 0)
                    {
                        return false;
                    }
                    return true;
                }
            }
        }
        /// <summary>
        /// Übernahme der Kostenstellen, Kostenträger
        /// </summary>
        /// <param name="vorjahresdatenbank">Fibudatenbank Vorjahr</param>
        private void koreUebernehmen(string vorjahresdatenbank)
        {
            try
            {
                //Dateiname bestimmen
                FileInfo fibuVJ = new FileInfo(vorjahresdatenbank);
                // The prior year's cost-accounting file is found in the same folder by replacing
                // FiBu with KoRe in the prior-year file name.
                string koreVJ = fibuVJ.Name.Replace("FiBu", "KoRe");
                string korePath = Path.Combine(fibuVJ.Directory.FullName, koreVJ);

                DataTable tblKostentraeger = null;
                // Two connections stay open for the whole step: connVJ on the prior-year
                // cost-accounting file and connAktuell on KoreConnectionstring.
                using (cConnection connVJ = new cConnection(Provider, cHelper.BuildConnectionString(korePath)))
                {
                    connVJ.Open();
                    using (cConnection connAktuell = new cConnection(Provider, KoreConnectionstring))
                    {
                        connAktuell.Open();

                        /* Kostenstellen, Kostenträger */
                        for (int i = 0; i <= 1; i++)
                        {
                            // The loop runs twice, first over cost centres and then over cost
                            // objects. The table name and GUID column name switch with i.
                            string tablename = i == 0 ? "Kostenstellen" : "Kostentraeger";
                            string guidfldname = i == 0 ? "KostenstelleGUID" : "KostentraegerGUID";

                            ListDictionary filter = new ListDictionary();
                            // Only records not flagged Inaktiv in the prior year are processed.
                            filter.Add("Inaktiv", false);
                            if (i == 0)
                            {
                                tblKostentraeger = new PribeRel.KoRe.cKostenstelle(cHelper.BuildConnectionStringWithoutPassword(korePath), this.Provider).ErmittleTabellenWerte(connVJ, filter, new string[] { "Nr", "Saldo_beibehalten", "KostenstelleGUID", "Soll", "Haben" });
                            }
                            else
                            {
                                tblKostentraeger = new PribeRel.KoRe.cKostentraeger(cHelper.BuildConnectionStringWithoutPassword(korePath), this.Provider).ErmittleTabellenWerte(connVJ, filter, new string[] { "Nr", "Saldo_beibehalten", "KostentraegerGUID", "Soll", "Haben" });
                            }

                            foreach (DataRow rowKostentraeger in tblKostentraeger.Rows)
                            {
                                bool existiert = true;
                                // Records are matched across years by GUID, not by Nr.
                                using (cCommand command = new cCommand("SELECT COUNT(Nr) FROM " + tablename + " WHERE " + guidfldname + "=@GUIDFeld", connAktuell))
                                {
                                    command.Parameters.Add(new cParameter("@GUIDFeld", cHelper.VarToString(rowKostentraeger[guidfldname])));
                                    existiert = cHelper.VarToInt(command.ExecuteScalar()) > 0;
                                }

                                if (existiert == false)
                                {
                                    /* Neue Kostentraeger übernehmen */
                                    if (i == 0)
                                    {
                                        /* Kostenstelle */
                                        PribeRel.KoRe.cKostenstelle kostenstelle = new PribeRel.KoRe.cKostenstelle(cHelper.BuildConnectionString(korePath), this.Provider);
                                        // A missing cost centre is copied from the prior year with
                                        // all turnover, batch and prior-year amounts set to zero.
                                        // The carry-forward values are set afterwards by the
                                        // update at the end of the loop.
                                        filter = new ListDictionary();
                                        filter.Add("Nr", cHelper.VarToInt(rowKostentraeger["Nr"]));
                                        kostenstelle.LoadFromDB((cConnection)null, filter);
                                        kostenstelle.ConnectionString = KoreConnectionstring;
                                        kostenstelle.Geladen = false;
                                        kostenstelle.Nr = 0;
                                        kostenstelle.Soll = 0;
                                        kostenstelle.Haben = 0;
                                        kostenstelle.Stapelbuchung_Soll = 0;
                                        kostenstelle.Stapelbuchung_Haben = 0;
                                        kostenstelle.Vorjahressoll = 0;
                                        kostenstelle.Vorjahreshaben = 0;
                                        kostenstelle.SaveToDB((cConnection)null, null, null);

                                        Protokolltext.Append("Die Kostenstelle " + kostenstelle.Bezeichnung + " wurde im aktuellen Wirtschaftsjahr angelegt");
                                        Protokolltext.Append(Environment.NewLine);
                                    }
                                    else
                                    {
                                        /* Kostenraeger */
                                        PribeRel.KoRe.cKostentraeger kostenträger = new PribeRel.KoRe.cKostentraeger(cHelper.BuildConnectionString(korePath), this.Provider);
                                        // Cost objects are copied the same way as cost centres,
                                        // with the same amounts set to zero.
                                        filter = new ListDictionary();
                                        filter.Add("Nr", cHelper.VarToInt(rowKostentraeger["Nr"]));
                                        kostenträger.LoadFromDB((cConnection)null, filter);
                                        kostenträger.ConnectionString = KoreConnectionstring;
                                        kostenträger.Geladen = false;
                                        kostenträger.Nr = 0;
                                        kostenträger.Soll = 0;
                                        kostenträger.Haben = 0;
                                        kostenträger.Stapelbuchung_Soll = 0;
                                        kostenträger.Stapelbuchung_Haben = 0;
                                        kostenträger.Vorjahressoll = 0;
                                        kostenträger.Vorjahreshaben = 0;
                                        kostenträger.SaveToDB((cConnection)null, null, null);

                                        Protokolltext.Append("Der Kostenträger " + kostenträger.Bezeichnung + " wurde im aktuellen Wirtschaftsjahr angelegt");
                                        Protokolltext.Append(Environment.NewLine);
                                    }
                                }

                                /* SALDOVORTRAG vonKosten */
                                double saldo_vj_s = 0;
                                double saldo_vj_h = 0;
                                // With Saldo_beibehalten, the prior-year debit and credit totals
                                // are recomputed from the booked-entries queries. Without it, both
                                // carry-forward values are zero.
                                if (cHelper.VarToBool(rowKostentraeger["Saldo_beibehalten"]))
                                {
                                    /* letztes Jahr: Neuen Abschlusssaldo ermitteln und damit Saldovortrag buchen; die ggf. alte Buchung wird vorher gelöscht*/
                                    int nr_st = cHelper.VarToInt(rowKostentraeger["Nr"]);
                                    // sollseite selects the debit sum, and stlle chooses between
                                    // the cost-centre and the cost-object query. The second call
                                    // below repeats this for the credit side.
                                    bool sollseite = true;
                                    bool stlle;
                                    if (i != 0)
                                    {
                                        stlle = false;
                                    }
                                    else
                                    {
                                        stlle = true;
                                    }
                                    /* Saldo Vorjahreskostenstelle/Kostenträger */
                                    saldo_vj_s = koreSaldoErmitteln(nr_st, sollseite, stlle, connVJ);

                                    int nr_st1 = cHelper.VarToInt(rowKostentraeger["Nr"]);
                                    bool sollseite1 = false;
                                    bool stlle1;
                                    if (i != 0)
                                    {
                                        stlle1 = false;
                                    }
                                    else
                                    {
                                        stlle1 = true;
                                    }
                                    saldo_vj_h = koreSaldoErmitteln(nr_st1, sollseite1, stlle1, connVJ);

                                    /* Saldo aktuelle Kostenstelle/Kostenträger anpassen */
                                    if (cHelper.Round(cHelper.VarToDbl(rowKostentraeger["Soll"]) - saldo_vj_s, 2) != 0)
                                    {
                                        // When the stored prior-year Soll differs from the
                                        // recomputed sum by at least a cent, the stored value is
                                        // replaced through connVJ, that is, in the prior-year
                                        // cost-accounting file.
                                        using (cCommand command = new cCommand("UPDATE " + tablename + " SET Soll=@Soll WHERE Nr=@Nr", connVJ))
                                        {
                                            command.Parameters.Add(new cParameter("@Soll", saldo_vj_s));
                                            command.Parameters.Add(new cParameter("@Nr", cHelper.VarToInt(rowKostentraeger["Nr"])));
                                            command.ExecuteNonQuery();
                                        }
                                    }
                                    // Same comparison and replacement for the credit side, again
                                    // through connVJ.
                                    if (cHelper.Round(cHelper.VarToDbl(rowKostentraeger["Haben"]) - saldo_vj_h, 2) != 0)
                                    {
                                        using (cCommand command = new cCommand("UPDATE " + tablename + " SET Haben=@Haben WHERE Nr=@Nr", connVJ))
                                        {
                                            command.Parameters.Add(new cParameter("@Haben", saldo_vj_h));
                                            command.Parameters.Add(new cParameter("@Nr", cHelper.VarToInt(rowKostentraeger["Nr"])));
                                            command.ExecuteNonQuery();
                                        }
                                    }
                                }
                                else
                                {
                                    saldo_vj_s = 0;
                                    saldo_vj_h = 0;
                                }

                                // The current-year record, found by GUID, receives the
                                // carry-forward values: for example, a debit sum of 1200.00 and a
                                // credit sum of 800.00, or zeros when the balance is not kept.
                                using (cCommand command = new cCommand("UPDATE " + tablename + " SET Vorjahressoll=@Vorjahressoll, Vorjahreshaben=@Vorjahreshaben WHERE " + guidfldname + "=@Guidfeld", connAktuell))
                                {
                                    command.Parameters.Add(new cParameter("@Vorjahressoll", saldo_vj_s));
                                    command.Parameters.Add(new cParameter("@Vorjahreshaben", saldo_vj_h));
                                    command.Parameters.Add(new cParameter("@Guidfeld", cHelper.VarToString(rowKostentraeger[guidfldname])));
                                    command.ExecuteNonQuery();
                                }
                            }
                        }
                    }
                }

            }
            catch (Exception ex)
            {
                // An error anywhere ends the whole cost-accounting copy. Records already processed
                // keep their changes, and the financial-accounting steps still run.
                this.FehlerAufgetreten = true;
                this.Protokolltext.Append("Fehler bei der Übernahme der Kostenrechnung, " + ex.Message);
                this.Protokolltext.Append(Environment.NewLine);
            }
        }
        /// <summary>
        /// Ermittelt den Saldo eines (alten) Kostenstellen-/Kostenträgersaldos (Abschlußsaldo)
        /// </summary>
        /// <param name="nr">Identifizierung</param>
        /// <param name="soll">Sollseite?</param>
        /// <param name="kostenstelle">Kostenstelle?</param>
        /// <param name="conn">Connection-Objekt</param>
        /// <returns>Abschlusssaldo der Kostenstelle/Kostenträger</returns>
        private double koreSaldoErmitteln(int nr, bool soll, bool kostenstelle, cConnection conn)
        {
            // Sums the variable and fixed parts of one side from the booked cost-centre or
            // cost-object query. The sum is filtered by the record's prior-year Nr and read on the
            // connection passed in.
            string tablename = kostenstelle ? "qry_bebuchte_Kostenstellen" : "qry_bebuchte_Kostentraeger";
            double abschluss;
            if (soll)
            {
                using (cCommand command = new cCommand("SELECT SUM(mySollVariabel + mySollFix) AS mySumme FROM " + tablename + " WHERE myKostenstelleNr=@Nr", conn))
                {
                    command.Parameters.Add(new cParameter("@Nr", nr));
                    abschluss = cHelper.VarToDbl( command.ExecuteScalar());
                }
            }
            else
            {
                using (cCommand command = new cCommand("SELECT SUM(myHabenVariabel + myHabenFix) AS mySumme FROM " + tablename + " WHERE myKostenstelleNr=@Nr", conn))
                {
                    command.Parameters.Add(new cParameter("@Nr", nr));
                    abschluss = cHelper.VarToDbl( command.ExecuteScalar());
                }
            }
            return abschluss;
        }
        #endregion

        #region Enumerationen
        /// <summary>
        /// EBTyp
        /// </summary>
        enum enEBTyp
        {
            /// <summary>
            /// Abgleichen
            /// </summary>
            Abgleichen = 0,
            /// <summary>
            /// Eröffnen
            /// </summary>
            Eroeffnen = 1
        }
        #endregion
    }
}
