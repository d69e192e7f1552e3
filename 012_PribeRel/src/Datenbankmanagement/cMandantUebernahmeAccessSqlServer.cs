/*
 * Copies one client (Mandant) from a set of prepared Access databases into a SQL Server database
 * by running a fixed chain of transfer steps on a worker thread. The caller fills the public
 * connection strings and options, then calls DatenbankUebernehmenAsync. datenbankUebernehmen
 * creates the client first, and later steps share the new client number, the fiscal year number
 * and the re-targeted mandant object, all kept in fields. Each step reports failure through one
 * shared ref string. Most failures after the client exists call
 * datenuebernahmeFehlgeschlagenMandantLoeschen before a failed cStatusMandantUebernahme is
 * returned. Records are copied by loading an object from Access, pointing it at SQL Server and
 * saving it again.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Threading.Tasks;

using QuavoLix;
using RalvaFen;

namespace PribeRel.Datenbankmanagement
{
    /// <summary>
    /// Diese Klasse übernimmt den Inhalt einer zuvor vorbereiteten, aktualisierteun Access SMSC Datenbank
    /// in eine SQL Serverdatenbank.
    /// </summary>
    public sealed partial class cMandantUebernahmeAccessSqlServer
    {
        // internal fields
        private int _mandantNrSQLServer, _wirtschaftsjahrNr;
        /// <summary>
        /// Holds a copy of mandant.EAMandant, taken right after the client has been saved in SQL
        /// Server by mandantAnlegen.
        /// </summary>
        private bool _eaMandant;

        /// <summary>
        /// Starts as the client loaded from the Access client database. mandantAnlegen then
        /// re-targets it to SQL Server and saves it there. datenbankUebernehmen later reads its
        /// EAMandant flag, so it must be filled before any step after client creation runs.
        /// </summary>
        private cMandant mandant;

        /// <summary>
        /// Working tables for the transfer steps of this class. For example, laenderAnlegen fills
        /// tblLaender with the Access numbers plus an added NrNeu column holding the number each
        /// row got in SQL Server.
        /// </summary>
        private DataTable tblGliederungskennzahlen;
        private DataTable tblZahlungsziele;
        private DataTable tblZessionsvermerke;
        private DataTable tblStapel;
        private DataTable tblBanken;
        private DataTable tblWaehrungen;
        private DataTable tblUSt;
        private DataTable tblSachkonten;
        private DataTable tblDebitoren;
        private DataTable tblKreditoren;
        private DataTable tblDebitorenOP;
        private DataTable tblKreditorenOP;
        private DataTable tblLaender;
        private DataTable tblBuchungen;
        private DataTable tblKostenstellen;
        private DataTable tblKostentraeger;
        private DataTable tblKosten;
        private DataTable tblKostenschablonen;
        private DataTable tblKostenbuchungen;
        private DataTable tblAnzahlungsarten;
        private DataTable tblLieferanten;


        /// <summary>
        /// Connectionstring an die Access Mandantendatenbank
        /// </summary>
        public string AccessMandantdatenbankConnectionstring { get; set; }
        /// <summary>
        /// Connectionstring an die Access Programmdatenbank
        /// </summary>
        public string AccessProgrammdatenbankConnectionstring { get; set; }
        /// <summary>
        /// Connectionstring an die Access Koredatenbank
        /// </summary>
        public string AccessKoredatenbankConnectionstring { get; set; }
        /// <summary>
        /// Connectionstring an die Access Einstellungsdatenbank
        /// </summary>
        public string AccessEinstellungenConnectionstring { get; set; }
        /// <summary>
        /// Pfad zur Access Programmdatenbank
        /// </summary>
        public string AccessProgrammdatenbankPfad { get; set; }
        /// <summary>
        /// Connectionstring an die SQL Serverdatenbank
        /// </summary>
        public string SQLServerConnectionstring { get; set; }
        /// <summary>
        /// Connectionstring an die SQL Server Mandanten Masterdatenbank
        /// </summary>
        public string SQLMasterConnectionstring { get; set; }
        /// <summary>
        /// Connectionstring an die SQL Server System SAdatenbank
        /// </summary>
        public string SQLSAConnectionstring { get; set; }
        /// <summary>
        /// Mandantnr aus der Access Mandantendatenbank
        /// </summary>
        public int Mandant { get; set; }
        /// <summary>
        /// Kostenrechnung ja/nein
        /// </summary>
        public bool Kostenrechnung { get; set; }
        /// <summary>
        /// Systembenutzer
        /// </summary>
        public string Systembenutzerbezeichnung { get; set; }
        /// <summary>
        /// RALBETODokumente Pfad
        /// </summary>
        public string Dokumentenverzeichnis { get; set; }
        /// <summary>
        /// Wirtschaftsjahr Von
        /// </summary>
        public DateTime WJVon { get; set; }
        /// <summary>
        /// Wirtschaftsjahr Bis
        /// </summary>
        public DateTime WJBis { get; set;}
        /// <summary>
        /// Liste der zu übernehmenden Benutzer
        /// </summary>
        public List<Int32> BenutzerUebernahme { get; set; }
        /// <summary>
        /// Dokumentenstorage
        /// </summary>
        public Int32 Dokumentstorage { get; set; }

        /// <summary>
        /// Runs the whole synchronous transfer on a thread-pool thread so the caller is not blocked
        /// while it works. Progress goes through the supplied IProgress. The shown steps catch
        /// their own exceptions and turn them into the returned status instead of throwing.
        /// </summary>
        public async Task<cStatusMandantUebernahme> DatenbankUebernehmenAsync(IProgress<cMandantenUebernahmeProgress> progress)
        {
            return await Task.Run(() =>
            {
                // The status object built by datenbankUebernehmen is passed through unchanged as
                // the task result.
                return datenbankUebernehmen(progress);
            });
        }

        /// <summary>
        /// übernimmt den Mandanteninhalt aus einer Accessdatenbank in eine SQL Serverdatenbank
        /// </summary>
        /// <returns></returns>
        private cStatusMandantUebernahme datenbankUebernehmen(IProgress<cMandantenUebernahmeProgress> progress)
        {
            // Shared by every step through ref. A failing step writes its prefixed message and
            // stack trace here, and that text becomes the message of the returned failure status.
            string errmessage = string.Empty;

            // progress is used here without a null check, so callers must pass an instance.
            progress.Report(new cMandantenUebernahmeProgress("Mandant erstellen", cMandantenUebernahmeProgress.enProgressStep.MandantErstellen));

            // A failed client creation returns at once without the cleanup call. At that point
            // _mandantNrSQLServer has not been set, so there is no client number to hand to the
            // cleanup.
            if (!mandantAnlegen(ref errmessage))
            {
                return new cStatusMandantUebernahme(false, errmessage);
            }

            // Still reported under the MandantErstellen step, as is the fiscal year message that
            // follows.
            progress.Report(new cMandantenUebernahmeProgress("Systembenutzer übernehmen", cMandantenUebernahmeProgress.enProgressStep.MandantErstellen));

            // Unlike most steps, its result is not checked here, so the run continues whatever it
            // reports.
            benutzerUndEinstellungenAnlegen(progress, ref errmessage);

            progress.Report(new cMandantenUebernahmeProgress("Wirtschaftsjahr erstellen", cMandantenUebernahmeProgress.enProgressStep.MandantErstellen));

            // From here on, each checked step that fails first calls
            // datenuebernahmeFehlgeschlagenMandantLoeschen for the partly filled client, then
            // returns the error status.
            if (!wirtschaftsjahrAnlegen(ref errmessage))
            {
                datenuebernahmeFehlgeschlagenMandantLoeschen(progress);

                return new cStatusMandantUebernahme(false, errmessage);
            }

            // Belegkreise and Buchungstexte share one progress message, but each has its own
            // check.
            progress.Report(new cMandantenUebernahmeProgress("Belegkreise und Buchungstext übernehmen", cMandantenUebernahmeProgress.enProgressStep.Stammdaten));

            if (!belegkreiseAnlegen(ref errmessage))
            {
                datenuebernahmeFehlgeschlagenMandantLoeschen(progress);

                return new cStatusMandantUebernahme(false, errmessage);
            }

            if (!buchungstexteAnlegen(ref errmessage))
            {
                datenuebernahmeFehlgeschlagenMandantLoeschen(progress);

                return new cStatusMandantUebernahme(false, errmessage);
            }

            // Called without checking its result. The FO protocol, year-end data, print template,
            // private share, Zahllast and VAT steps further down are handled the same way.
            buchungstextAutomatikAnlegen(ref errmessage);

            // Anzahlungsarten are created before the Gliederungen and before any accounts.
            progress.Report(new cMandantenUebernahmeProgress("Anzahlungsarten übernehmen", cMandantenUebernahmeProgress.enProgressStep.Stammdaten));

            if (!anzahlungsartenAnlegen(ref errmessage))
            {
                datenuebernahmeFehlgeschlagenMandantLoeschen(progress);

                return new cStatusMandantUebernahme(false, errmessage);
            }

            // Runs once, before all gliederungenAnlegen calls, and has no result to check.
            gliederungentabelleVorbereiten();

            progress.Report(new cMandantenUebernahmeProgress("Gliederungskennzahlen Bilanz übernehmen", cMandantenUebernahmeProgress.enProgressStep.Stammdaten));

            // The number passed in is paired with the progress text: 2 with Bilanz, 1 with GuV, 3
            // with KER and, only when Kostenrechnung is set, 4 with the Kostenhierarchie.
            // aufbautenAnlegen below uses the same pairing.
            if (!gliederungenAnlegen(2, ref errmessage))
            {
                datenuebernahmeFehlgeschlagenMandantLoeschen(progress);

                return new cStatusMandantUebernahme(false, errmessage);
            }

            progress.Report(new cMandantenUebernahmeProgress("Gliederungskennzahlen GuV übernehmen", cMandantenUebernahmeProgress.enProgressStep.Stammdaten));

            if (!gliederungenAnlegen(1, ref errmessage))
            {
                datenuebernahmeFehlgeschlagenMandantLoeschen(progress);

                return new cStatusMandantUebernahme(false, errmessage);
            }

            progress.Report(new cMandantenUebernahmeProgress("Gliederungskennzahlen KER übernehmen", cMandantenUebernahmeProgress.enProgressStep.Stammdaten));

            if (!gliederungenAnlegen(3, ref errmessage))
            {
                datenuebernahmeFehlgeschlagenMandantLoeschen(progress);

                return new cStatusMandantUebernahme(false, errmessage);
            }

            // Without Kostenrechnung, type 4 is skipped both here and for the Aufbauten, and the
            // whole cost accounting block near the end is left out.
            if (Kostenrechnung)
            {

                progress.Report(new cMandantenUebernahmeProgress("Kostenhierarchie Gliederungen übernehmen", cMandantenUebernahmeProgress.enProgressStep.Stammdaten));

                if (!gliederungenAnlegen(4, ref errmessage))
                {
                    datenuebernahmeFehlgeschlagenMandantLoeschen(progress);

                    return new cStatusMandantUebernahme(false, errmessage);
                }
            }

            // The Aufbauten are created only after the Gliederungen of every type exist, in the
            // same 2, 1, 3, 4 order.
            progress.Report(new cMandantenUebernahmeProgress("Bilanz Aufbauten übernehmen", cMandantenUebernahmeProgress.enProgressStep.Stammdaten));

            if (!aufbautenAnlegen(2, ref errmessage))
            {
                datenuebernahmeFehlgeschlagenMandantLoeschen(progress);

                return new cStatusMandantUebernahme(false, errmessage);
            }

            progress.Report(new cMandantenUebernahmeProgress("GuV Aufbauten übernehmen", cMandantenUebernahmeProgress.enProgressStep.Stammdaten));

            if (!aufbautenAnlegen(1, ref errmessage))
            {
                datenuebernahmeFehlgeschlagenMandantLoeschen(progress);

                return new cStatusMandantUebernahme(false, errmessage);
            }

            progress.Report(new cMandantenUebernahmeProgress("KER Aufbauten übernehmen", cMandantenUebernahmeProgress.enProgressStep.Stammdaten));

            if (!aufbautenAnlegen(3, ref errmessage))
            {
                datenuebernahmeFehlgeschlagenMandantLoeschen(progress);

                return new cStatusMandantUebernahme(false, errmessage);
            }

            if (Kostenrechnung)
            {
                progress.Report(new cMandantenUebernahmeProgress("Kostenhierarchie Aufbauten übernehmen", cMandantenUebernahmeProgress.enProgressStep.Stammdaten));

                if (!aufbautenAnlegen(4, ref errmessage))
                {
                    datenuebernahmeFehlgeschlagenMandantLoeschen(progress);

                    return new cStatusMandantUebernahme(false, errmessage);
                }
            }

            // Fills tblLaender. Its NrNeu column then maps each Access country number to its new
            // SQL Server number.
            progress.Report(new cMandantenUebernahmeProgress("Länder übernehmen", cMandantenUebernahmeProgress.enProgressStep.Stammdaten));

            if (!laenderAnlegen(ref errmessage))
            {
                datenuebernahmeFehlgeschlagenMandantLoeschen(progress);

                return new cStatusMandantUebernahme(false, errmessage);
            }

            // Zahlungsziele, Zessionsvermerke and Stapel follow as plain master data steps, each
            // with its own failure check.
            progress.Report(new cMandantenUebernahmeProgress("Zahlungsziele übernehmen", cMandantenUebernahmeProgress.enProgressStep.Stammdaten));

            if (!zahlungszieleAnlegen(ref errmessage))
            {
                datenuebernahmeFehlgeschlagenMandantLoeschen(progress);

                return new cStatusMandantUebernahme(false, errmessage);
            }

            progress.Report(new cMandantenUebernahmeProgress("Zessionsvermerke übernehmen", cMandantenUebernahmeProgress.enProgressStep.Stammdaten));

            if (!zessionsvermerkeAnlegen(ref errmessage))
            {
                datenuebernahmeFehlgeschlagenMandantLoeschen(progress);

                return new cStatusMandantUebernahme(false, errmessage);
            }

            progress.Report(new cMandantenUebernahmeProgress("Stapel übernehmen", cMandantenUebernahmeProgress.enProgressStep.Stammdaten));

            if (!stapelAnlegen(ref errmessage))
            {
                datenuebernahmeFehlgeschlagenMandantLoeschen(progress);

                return new cStatusMandantUebernahme(false, errmessage);
            }

            progress.Report(new cMandantenUebernahmeProgress("Banken übernehmen", cMandantenUebernahmeProgress.enProgressStep.Stammdaten));

            // bankenAnlegen and ustAnlegen receive the progress object as well as the shared error
            // text.
            if (!bankenAnlegen(progress, ref errmessage))
            {
                datenuebernahmeFehlgeschlagenMandantLoeschen(progress);

                return new cStatusMandantUebernahme(false, errmessage);
            }

            progress.Report(new cMandantenUebernahmeProgress("Währungen übernehmen", cMandantenUebernahmeProgress.enProgressStep.Stammdaten));

            if (!waehrungenAnlegen(ref errmessage))
            {
                datenuebernahmeFehlgeschlagenMandantLoeschen(progress);

                return new cStatusMandantUebernahme(false, errmessage);
            }

            progress.Report(new cMandantenUebernahmeProgress("USt-Sätze übernehmen", cMandantenUebernahmeProgress.enProgressStep.Stammdaten));

            if (!ustAnlegen(progress, ref errmessage))
            {
                datenuebernahmeFehlgeschlagenMandantLoeschen(progress);

                return new cStatusMandantUebernahme(false, errmessage);
            }

            progress.Report(new cMandantenUebernahmeProgress("FO Protokolle übernehmen", cMandantenUebernahmeProgress.enProgressStep.Stammdaten));

            // The FO protocol, year-end data and print template steps report progress, but their
            // results are not checked.
            fonProtokollAnlegen(ref errmessage);

            progress.Report(new cMandantenUebernahmeProgress("Jahresabschluss Daten übernehmen", cMandantenUebernahmeProgress.enProgressStep.Stammdaten));

            jabDatenAnlegen(progress, ref errmessage);

            progress.Report(new cMandantenUebernahmeProgress("Druckvorlagen übernehmen", cMandantenUebernahmeProgress.enProgressStep.Stammdaten));

            druckvorlagenAnlegen(progress, ref errmessage);

            // Sachkonten are created here and updated in a second pass. A second pass over the USt
            // rates created earlier follows, and both run before Debitoren and Kreditoren are
            // copied.
            progress.Report(new cMandantenUebernahmeProgress("Sachkonten übernehmen", cMandantenUebernahmeProgress.enProgressStep.Sachkonten));

            if (!sachkontenAnlegen(progress, ref errmessage))
            {
                datenuebernahmeFehlgeschlagenMandantLoeschen(progress);

                return new cStatusMandantUebernahme(false, errmessage);
            }

            progress.Report(new cMandantenUebernahmeProgress("Sachkonten aktualisieren", cMandantenUebernahmeProgress.enProgressStep.Sachkonten));

            if (!sachkontenAktualisieren(progress, ref errmessage))
            {
                datenuebernahmeFehlgeschlagenMandantLoeschen(progress);

                return new cStatusMandantUebernahme(false, errmessage);
            }

            progress.Report(new cMandantenUebernahmeProgress("USt Sätze aktualisieren", cMandantenUebernahmeProgress.enProgressStep.Sachkonten));

            if (!ustAktualisieren(progress, ref errmessage))
            {
                datenuebernahmeFehlgeschlagenMandantLoeschen(progress);

                return new cStatusMandantUebernahme(false, errmessage);
            }

            progress.Report(new cMandantenUebernahmeProgress("Debitoren übernehmen", cMandantenUebernahmeProgress.enProgressStep.Personenkonten));

            // Personenkonten start with Debitoren and Kreditoren. Manual accounts, down payment
            // accounts and the CAMT assignment and keyword steps follow.
            if (!debitorenAnlegen(progress, ref errmessage))
            {
                datenuebernahmeFehlgeschlagenMandantLoeschen(progress);

                return new cStatusMandantUebernahme(false, errmessage);
            }

            progress.Report(new cMandantenUebernahmeProgress("Kreditoren übernehmen", cMandantenUebernahmeProgress.enProgressStep.Personenkonten));

            if (!kreditorenAnlegen(progress, ref errmessage))
            {
                datenuebernahmeFehlgeschlagenMandantLoeschen(progress);

                return new cStatusMandantUebernahme(false, errmessage);
            }

            progress.Report(new cMandantenUebernahmeProgress("Manuelle Konten übernehmen", cMandantenUebernahmeProgress.enProgressStep.Personenkonten));

            if (!manuelleKontenAnlegen(ref errmessage))
            {
                datenuebernahmeFehlgeschlagenMandantLoeschen(progress);

                return new cStatusMandantUebernahme(false, errmessage);
            }

            progress.Report(new cMandantenUebernahmeProgress("Anzahlungskonten übernehmen", cMandantenUebernahmeProgress.enProgressStep.Personenkonten));

            if (!anzahlungskontenAnlegen(ref errmessage))
            {
                datenuebernahmeFehlgeschlagenMandantLoeschen(progress);

                return new cStatusMandantUebernahme(false, errmessage);
            }

            progress.Report(new cMandantenUebernahmeProgress("CAMT Kontierung übernehmen", cMandantenUebernahmeProgress.enProgressStep.Personenkonten));

            if (!camtKontierungAnlegen(ref errmessage))
            {
                datenuebernahmeFehlgeschlagenMandantLoeschen(progress);

                return new cStatusMandantUebernahme(false, errmessage);
            }

            progress.Report(new cMandantenUebernahmeProgress("CAMT Stichwörter übernehmen", cMandantenUebernahmeProgress.enProgressStep.Personenkonten));

            if (!camtStichwoerterAnlegen(ref errmessage))
            {
                datenuebernahmeFehlgeschlagenMandantLoeschen(progress);

                return new cStatusMandantUebernahme(false, errmessage);
            }

            // Lieferanten are copied only for a client whose EAMandant flag is set. The flag is
            // read from the saved mandant object, not from _eaMandant.
            if (mandant.EAMandant)
            {
                progress.Report(new cMandantenUebernahmeProgress("Lieferanten übernehmen", cMandantenUebernahmeProgress.enProgressStep.Personenkonten));

                if (!lieferantenAnlegen(progress, ref errmessage))
                {
                    datenuebernahmeFehlgeschlagenMandantLoeschen(progress);

                    return new cStatusMandantUebernahme(false, errmessage);
                }
            }

            // Settings are copied after all accounts and before any booking.
            progress.Report(new cMandantenUebernahmeProgress("Einstellungen übernehmen", cMandantenUebernahmeProgress.enProgressStep.Einstellungen));

            if (!einstellungenAnlegen(ref errmessage))
            {
                datenuebernahmeFehlgeschlagenMandantLoeschen(progress);

                return new cStatusMandantUebernahme(false, errmessage);
            }

            // Bookings are copied only after all master data and accounts exist.
            progress.Report(new cMandantenUebernahmeProgress("Buchungen übernehmen", cMandantenUebernahmeProgress.enProgressStep.Buchungen));

            if (!buchungenAnlegen(progress, ref errmessage))
            {
                datenuebernahmeFehlgeschlagenMandantLoeschen(progress);

                return new cStatusMandantUebernahme(false, errmessage);
            }

            // Has no progress message of its own, so it runs under the Buchungen message reported
            // before it.
            if (!kontenSaldenAktualisieren(progress, ref errmessage))
            {
                datenuebernahmeFehlgeschlagenMandantLoeschen(progress);

                return new cStatusMandantUebernahme(false, errmessage);
            }

            // Booking templates and fixed assets follow the bookings under the same Buchungen
            // step.
            progress.Report(new cMandantenUebernahmeProgress("Buchungsschablonen übernehmen", cMandantenUebernahmeProgress.enProgressStep.Buchungen));

            if (!buchungsschablonenAnlegen(progress, ref errmessage))
            {
                datenuebernahmeFehlgeschlagenMandantLoeschen(progress);

                return new cStatusMandantUebernahme(false, errmessage);
            }

            progress.Report(new cMandantenUebernahmeProgress("Anlagen übernehmen", cMandantenUebernahmeProgress.enProgressStep.Buchungen));

            if (!afaAnlegen(progress, ref errmessage))
            {
                datenuebernahmeFehlgeschlagenMandantLoeschen(progress);

                return new cStatusMandantUebernahme(false, errmessage);
            }

            // The WEB step is likewise limited to clients with the EAMandant flag.
            if (mandant.EAMandant)
            {
                progress.Report(new cMandantenUebernahmeProgress("WEB übernehmen", cMandantenUebernahmeProgress.enProgressStep.Buchungen));

                if (!webAnlegen(progress, ref errmessage))
                {
                    datenuebernahmeFehlgeschlagenMandantLoeschen(progress);

                    return new cStatusMandantUebernahme(false, errmessage);
                }

            }

            // These three steps report progress, but their results are not checked, so a failure
            // in them still lets the open item steps run.
            progress.Report(new cMandantenUebernahmeProgress("Privatanteilbuchungen übernehmen", cMandantenUebernahmeProgress.enProgressStep.Buchungen));

            privatanteilBuchungenAnlegen(progress, ref errmessage);

            progress.Report(new cMandantenUebernahmeProgress("USt Umbuchungen übernehmen", cMandantenUebernahmeProgress.enProgressStep.Buchungen));

            zahllastkontoBuchungenAnlegen(ref errmessage);

            progress.Report(new cMandantenUebernahmeProgress("VAT übernehmen", cMandantenUebernahmeProgress.enProgressStep.Buchungen));

            vatAnlegen(progress, ref errmessage);

            progress.Report(new cMandantenUebernahmeProgress("Debitoren OP übernehmen", cMandantenUebernahmeProgress.enProgressStep.OffenePosten));

            // Open items for Debitoren and Kreditoren are copied after all bookings, followed by
            // dunning runs and SEPA transfers.
            if (!debitorenOPAnlegen(progress, ref errmessage))
            {
                datenuebernahmeFehlgeschlagenMandantLoeschen(progress);

                return new cStatusMandantUebernahme(false, errmessage);
            }

            progress.Report(new cMandantenUebernahmeProgress("Kreditoren OP übernehmen", cMandantenUebernahmeProgress.enProgressStep.OffenePosten));

            if (!kreditorenOPAnlegen(progress, ref errmessage))
            {
                datenuebernahmeFehlgeschlagenMandantLoeschen(progress);

                return new cStatusMandantUebernahme(false, errmessage);
            }

            progress.Report(new cMandantenUebernahmeProgress("Mahnläufe übernehmen", cMandantenUebernahmeProgress.enProgressStep.OffenePosten));

            if (!mahnungenAnlegen(progress, ref errmessage))
            {
                datenuebernahmeFehlgeschlagenMandantLoeschen(progress);

                return new cStatusMandantUebernahme(false, errmessage);
            }

            progress.Report(new cMandantenUebernahmeProgress("SEPA Überweisungen übernehmen", cMandantenUebernahmeProgress.enProgressStep.OffenePosten));

            if (!sepaUeberweisungAnlegen(progress, ref errmessage))
            {
                datenuebernahmeFehlgeschlagenMandantLoeschen(progress);

                return new cStatusMandantUebernahme(false, errmessage);
            }

            // Documents are the last checked step of the FiBu part.
            progress.Report(new cMandantenUebernahmeProgress("Dokumente übernehmen", cMandantenUebernahmeProgress.enProgressStep.Dokumente));

            if (!dokumenteAnlegen(progress, ref errmessage))
            {
                datenuebernahmeFehlgeschlagenMandantLoeschen(progress);

                return new cStatusMandantUebernahme(false, errmessage);
            }

            // Marks the end of the FiBu part under the Dokumente step. The cost accounting steps
            // after it run only when Kostenrechnung is set.
            progress.Report(new cMandantenUebernahmeProgress("FiBu Daten abgeschlossen", cMandantenUebernahmeProgress.enProgressStep.Dokumente));

            if (Kostenrechnung)
            {
                // kostenstellenAnlegen and kostentraegerAnlegen receive progress themselves, and
                // no message is reported here before them.
                if (!kostenstellenAnlegen(progress, ref errmessage))
                {
                    datenuebernahmeFehlgeschlagenMandantLoeschen(progress);

                    return new cStatusMandantUebernahme(false, errmessage);
                }

                if (!kostentraegerAnlegen(progress, ref errmessage))
                {
                    datenuebernahmeFehlgeschlagenMandantLoeschen(progress);

                    return new cStatusMandantUebernahme(false, errmessage);
                }

                // Calculated costs and cost allocation schemes get their own messages under
                // KoReSonstigeStammdaten. The cost bookings that follow get none here.
                progress.Report(new cMandantenUebernahmeProgress("kalkulatorische Kosten übernehmen", cMandantenUebernahmeProgress.enProgressStep.KoReSonstigeStammdaten));

                if (!kostenAnlegen(ref errmessage))
                {
                    datenuebernahmeFehlgeschlagenMandantLoeschen(progress);

                    return new cStatusMandantUebernahme(false, errmessage);
                }

                progress.Report(new cMandantenUebernahmeProgress("Kostenaufteilungsschemata übernehmen", cMandantenUebernahmeProgress.enProgressStep.KoReSonstigeStammdaten));

                if (!kostenaufteilungsschemaAnlegen(ref errmessage))
                {
                    datenuebernahmeFehlgeschlagenMandantLoeschen(progress);

                    return new cStatusMandantUebernahme(false, errmessage);
                }

                if (!kostenbuchungenAnlegen(progress, ref errmessage))
                {
                    datenuebernahmeFehlgeschlagenMandantLoeschen(progress);

                    return new cStatusMandantUebernahme(false, errmessage);
                }
            }

            // Runs last, after all data is in place. Even a failure to grant the user access
            // removes the new client through the cleanup call.
            if (!benutzerRechte(ref errmessage))
            {
                datenuebernahmeFehlgeschlagenMandantLoeschen(progress);

                return new cStatusMandantUebernahme(false, errmessage);
            }

            // Success always carries string.Empty, whatever errmessage holds at this point.
            return new cStatusMandantUebernahme(true, string.Empty);

        }

        /// <summary>
        /// legt den neuen Mandanten an
        /// </summary>
        /// <param name="errmessage"></param>
        /// <returns></returns>
        private bool mandantAnlegen(ref string errmessage)
        {
            // Any exception below, including the duplicate match code, ends in the catch block and
            // makes the method return false.
            try
            {
                // The client object is first bound to the Access client database and loaded there,
                // keyed by the Access number from the Mandant property.
                mandant = new cMandant(AccessMandantdatenbankConnectionstring, cConnection.enProvider.Access);

                System.Collections.Specialized.ListDictionary fieldList = new System.Collections.Specialized.ListDictionary();
                fieldList.Add("Nr", Mandant);
                mandant.LoadFromDB(null, fieldList);

                // Mandanten mit gleichem Matchcode prüfen
                using (cConnection conn = new cConnection(cConnection.enProvider.SQLServer, SQLServerConnectionstring))
                {
                    conn.Open();

                    // Kurzbez must be unique among the clients in SQL Server. A count above 0
                    // throws before anything is written to SQL Server.
                    using (cCommand cmd = new cCommand("SELECT COUNT(Nr) AS myCounter FROM Mandanten WHERE Kurzbez=@Kurzbez", conn))
                    {
                        cmd.Parameters.Add(new cParameter("@Kurzbez", mandant.Kurzbez));

                        // VarToInt turns the scalar result into an Int32 for the comparison.
                        Int32 anz = cHelper.VarToInt(cmd.ExecuteScalar());
                        if (anz > 0)
                        {
                            throw new Exception("Es ist bereits ein Mandant mit dem Matchcode '" + mandant.Kurzbez + "' auf der angegebenen SQL Serverdatenbank vorhanden!");
                        }
                    }
                }

                // The Access document path GUID is kept in a field before the next lines overwrite
                // it with the target values.
                this._dokumentenpfadGUIDAccess = mandant.DokumentenpfadGUID;

                // From here on, the same object is re-targeted. Storage type and document path
                // come from the public properties, the provider and connection switch to SQL
                // Server, and Geladen is cleared before the save.
                mandant.Dokumentenstorage = (Int32?)Dokumentstorage;
                mandant.DokumentenpfadGUID = Dokumentenverzeichnis;
                mandant.Provider = cConnection.enProvider.SQLServer;
                mandant.ConnectionString = SQLServerConnectionstring;
                mandant.Geladen = false;

                // prüfen ob FiÄ bereits besteht (anhand der FiÄ Nr)
                if(mandant.Finanzamt != 0)
                {
                    // Runs only when the client references a tax office; 0 means it has none. The
                    // office is then matched in SQL Server by its Nummer, and a lookup result of 0
                    // is treated as no match.
                    Int32 nrfinanzamt = 0;

                    using (cConnection conn = new cConnection(cConnection.enProvider.SQLServer, SQLServerConnectionstring))
                    {
                        conn.Open();
                        
                        using (cCommand cmd = new cCommand("SELECT Nr FROM Finanzaemter WHERE Nummer=@Nummer", conn))
                        {
                            cmd.Parameters.Add(new cParameter("@Nummer", mandant.FinanzamtObjekt.Nummer));
                            nrfinanzamt = cHelper.VarToInt(cmd.ExecuteScalar());
                        }
                    }
                    
                    // Example: if SQL Server already holds an office with the same Nummer under Nr
                    // 5, the client gets Finanzamt 5 and no copy is made.
                    if(nrfinanzamt != 0)
                    {
                        mandant.Finanzamt = nrfinanzamt;
                    }
                    else
                    {
                        // With no match, a clone of the loaded office is re-targeted to SQL Server
                        // and saved. The client's number and object are then both switched to that
                        // clone.
                        cFinanzamt fiaementry = (cFinanzamt)mandant.FinanzamtObjekt.Clone();
                        fiaementry.Geladen = false;
                        fiaementry.Provider = cConnection.enProvider.SQLServer;
                        fiaementry.ConnectionString = SQLServerConnectionstring;

                        fiaementry.SaveToDB(null, null, null);
                        mandant.Finanzamt = fiaementry.Nr;
                        mandant.FinanzamtObjekt = fiaementry;
                    }
                }

                // This save assigns the SQL Server client number. Later steps use it, for example
                // as Mandant on countries and on the fiscal year and for the user right.
                this.mandant.SaveToDB(null, null, null);

                this._mandantNrSQLServer = this.mandant.Nr;
                // Both fields are set only after a successful save, so a failure before this point
                // leaves them unchanged.
                this._eaMandant = mandant.EAMandant;

                return true;
            }
            catch (Exception ex)
            {
                // The error text starts with the step name, followed by the message and then the
                // stack trace on a new line. The other shown steps use the same layout.
                errmessage = "Mandant anlegen: " + ex.Message + System.Environment.NewLine + ex.StackTrace.ToString();
                return false;
            }
        }

        /// <summary>
        /// legt die Länder neu an
        /// </summary>
        /// <param name="errmessage"></param>
        /// <returns></returns>
        private bool laenderAnlegen(ref string errmessage)
        {
            try
            {
                // A new table is created on each call, so the old-to-new mapping covers only this
                // run.
                tblLaender = new DataTable();

                using (cConnection conn = new cConnection(cConnection.enProvider.Access, AccessProgrammdatenbankConnectionstring))
                {
                    conn.Open();

                    // Only the key column is read here; each full record is loaded separately
                    // inside the loop.
                    using (cCommand cmd = new cCommand("SELECT Nr FROM Laender", conn))
                    {
                        DbDataReader dr = cmd.ExecuteReader();

                        tblLaender.Load(dr);
                        dr.Close();
                    }
                }

                // NrNeu is added after loading so it can receive the SQL Server number for each
                // Access row.
                tblLaender.Columns.Add(new DataColumn() { ColumnName = "NrNeu", DataType = System.Type.GetType("System.Int32") });

                foreach (DataRow row in tblLaender.Rows)
                {
                    // Countries come from the Access program database, not from the client
                    // database.
                    cLand laenderentry = new cLand(AccessProgrammdatenbankConnectionstring, cConnection.enProvider.Access);

                    System.Collections.Specialized.ListDictionary fieldList = new System.Collections.Specialized.ListDictionary();
                    fieldList.Add("Nr", cHelper.VarToInt(row["Nr"]));
                    laenderentry.LoadFromDB(null, fieldList);

                    laenderentry.Geladen = false;
                    laenderentry.Provider = cConnection.enProvider.SQLServer;
                    laenderentry.ConnectionString = SQLServerConnectionstring;
                    // The change user and timestamp are set to the system user and the current
                    // time rather than kept from Access, and Mandant ties each row to the new
                    // client.
                    laenderentry.Geaendert_von = this.Systembenutzerbezeichnung;
                    laenderentry.Geaendert_am = cHelper.NowOLEDBCompliant();
                    laenderentry.Mandant = _mandantNrSQLServer;

                    laenderentry.SaveToDB(null, null, null);
                    // Example: an Access row with Nr 7 that is saved as Nr 312 ends up with NrNeu
                    // 312. If a save throws midway, the rows saved before it stay written and the
                    // method returns false.
                    row["NrNeu"] = laenderentry.Nr;
                }

                return true;
            }
            catch (Exception ex)
            {
                errmessage = "Länder anlegen: " + ex.Message + System.Environment.NewLine + ex.StackTrace.ToString();
                return false;
            }
        }

        /// <summary>
        /// legt das Wirtschaftsahr neu an
        /// </summary>
        /// <param name="errmessage"></param>
        /// <returns></returns>
        private bool wirtschaftsjahrAnlegen(ref string errmessage)
        {
            try
            {
                DataTable tblEinstellungen = new DataTable();

                using (cConnection conn = new cConnection(cConnection.enProvider.Access, AccessProgrammdatenbankConnectionstring))
                {
                    conn.Open();

                    // Von and Bis come from the Einstellungen table of the Access program
                    // database.
                    using (cCommand cmd = new cCommand("SELECT Von, Bis FROM Einstellungen", conn))
                    {
                        DbDataReader dr = cmd.ExecuteReader();

                        tblEinstellungen.Load(dr);

                        dr.Close();
                    }
                }

                // Only the first row is used. An empty table throws here, and the catch turns that
                // into a false result.
                DataRow rowEinstellungen = tblEinstellungen.Rows[0];

                cWirtschaftsjahr wirtschaftsjahrentry;

                // Unlike the other copied records, the fiscal year is built fresh for SQL Server
                // instead of being loaded from Access.
                wirtschaftsjahrentry = new cWirtschaftsjahr(this.SQLServerConnectionstring, cConnection.enProvider.SQLServer);

                wirtschaftsjahrentry.Von = cHelper.VarToDate(rowEinstellungen["Von"]);
                wirtschaftsjahrentry.Bis = cHelper.VarToDate(rowEinstellungen["Bis"]);
                wirtschaftsjahrentry.Mandant = this._mandantNrSQLServer;

                wirtschaftsjahrentry.SaveToDB(null, null, null);

                // The new fiscal year number is kept in a field for the steps that follow.
                this._wirtschaftsjahrNr = wirtschaftsjahrentry.Nr;

                return true;
            }
            catch (Exception ex)
            {
                errmessage = "Wirtschaftsjahr anlegen: " + ex.Message + System.Environment.NewLine + ex.StackTrace.ToString();
                return false;
            }

        }

        /// <summary>
        /// gibt dem Systembenutzer das Recht auf den neuen Mandanten
        /// </summary>
        /// <param name="errmessage"></param>
        /// <returns></returns>
        private bool benutzerRechte(ref string errmessage)
        {
            try
            {
                // The user is loaded from SQL Server, matched by Bezeichnung against
                // Systembenutzerbezeichnung.
                cSystembenutzer systembenutzer = new cSystembenutzer(this.SQLServerConnectionstring, RalvaFen.cConnection.enProvider.SQLServer);

                System.Collections.Specialized.ListDictionary fieldList = new System.Collections.Specialized.ListDictionary();
                fieldList.Add("Bezeichnung", Systembenutzerbezeichnung);
                systembenutzer.LoadFromDB(null, fieldList);

                // Administrators and users with the right to all clients already reach the new
                // client, so nothing is saved for them and the method returns true.
                if (systembenutzer.Systemadministrator)
                    return true;

                if (systembenutzer.Systembenutzer_Fibu.Recht_AlleMandanten)
                    return true;

                // Otherwise one entry with Bearbeiten set is added for the new SQL Server client
                // number, and the user is saved together with it.
                cSystembenutzer_Mandanten newMandantLesen = new cSystembenutzer_Mandanten();
                newMandantLesen.Bearbeiten = true;
                newMandantLesen.Mandant = this._mandantNrSQLServer;
                systembenutzer.Systembenutzer_Mandanten.Add(newMandantLesen);

                systembenutzer.SaveToDB(null, null, null);

            }
            catch (Exception ex)
            {
                // A failure here makes datenbankUebernehmen remove the whole new client, even
                // though all data has been copied.
                errmessage = "Benutzerrechte: " + ex.Message + System.Environment.NewLine + ex.StackTrace.ToString();
                return false;
            }

            return true;
        }

    }
}
