/*
 * Imports a HOGAST XML export into the ledger. ErmittleBuchungssaetze reads the file into a
 * DataSet and groups the rows of the ArDokument, ErDokument, Adresse, UStWerte and Buchungssatz
 * tables by ArDokument_ID into cHogastBuchungssatz records. ErstelleBuchungssaetzeWinFiBu turns
 * those records into cBuchung postings. Each record is anchored on its line for the configured
 * Verrechnungskonto. Its other lines become the counter side, with amounts grossed up by their tax
 * rate, and they are posted either one cBuchung per line or one cBuchung per record. The public
 * properties are settings that must be filled before the import is called, and small private
 * helpers look up accounts in the Konten table by Nr or by Kontonummer.
 */
using QuavoLix;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Text;
using RalvaFen;
using PribeRel.Buchen;

namespace PribeRel.HOGAST
{
    /// <summary>
    /// HOGAST Schnittstelle
    /// </summary>
    public class cHogastVorkontiert
    {
        /// <summary>
        /// Mandantennummer
        /// </summary>
        public int MandantNr { get; set; }

        /// <summary>
        /// Wirtschaftsjahr
        /// </summary>
        public int? Wirtschaftsjahr { get; set; }

        /// <summary>
        /// Connection
        /// </summary>
        public String Connectionstring { get; set; }

        /// <summary>
        /// Datenbankprovider
        /// </summary>
        public cConnection.enProvider Provider { get; set; }

        /// <summary>
        /// Ist Versteueung
        /// </summary>
        public Boolean Istversteuerung { get; set; }

        /// <summary>
        /// Kleinunternehmer
        /// </summary>
        public Boolean Kleinunternehmer { get; set; }

        /// <summary>
        /// OESTERREICHISCHE USt
        /// </summary>
        public Boolean Oesterreich { get; set; }

        /// <summary>
        /// Einstellung für den Buchungsimport - Von
        /// </summary>
        public DateTime EinstellungVon { get; set; }

        /// <summary>
        /// Einstellung für den Buchungsimport - Bis
        /// </summary>
        public DateTime EinstellungBis { get; set; }

        /// <summary>
        /// Hogast Verrechnungskonto
        /// </summary>
        public int VerrechnungskontoHogast { get; set; }

        /// <summary>
        /// Konto, wenn Gegenkonto nicht ermittelt werden kann
        /// </summary>
        public int NichtZuordenbarKonto { get; set; }

        /// <summary>
        /// Stapelnummer
        /// </summary>
        public int Stapel { get; set; }

        /// <summary>
        /// Belegkreis
        /// </summary>
        public String Belegkreis { get; set; }

        /// <summary>
        /// Hogast Belegnummer verwenden
        /// </summary>
        public bool HogastBelegnummerVerwenden { get; set; }

        /// <summary>
        /// Fixe Belegnummer verwenden
        /// </summary>
        public bool FixeBelegnummerVerwenden { get; set; }

        /// <summary>
        /// Fixe Belegnummer
        /// </summary>
        public string FixeBelegnummer { get; set; }

        /// <summary>
        /// Lieferant im Buchungstext mitschreiben
        /// </summary>
        public bool LieferantAlsBuchungstext { get; set; }

        /// <summary>
        /// Den Kontonummer muss eine 0 vorangestellt werden, wenn Sie nur aus 3 Zeichen besteht
        /// </summary>
        public bool DreistelligeKontonummerMitFuehrenderNull { get; set; }

        /// <summary>
        /// Bei Anzahlungsrechnung mit Aufschlusszeile wird diese Option eingebunden
        /// </summary>
        public bool SplitbuchungenErstellen { get; set; }

        /// <summary>
        /// Const für Transaction
        /// </summary>
        private const string Transaction = "Transaction";

        /// <summary>
        /// Const für ArDokument
        /// </summary>
        private const string ArDokument = "ArDokument";

        /// <summary>
        /// Const für UStWerte
        /// </summary>
        private const string UStWerte = "UStWerte";

        /// <summary>
        /// Const für ErDokument
        /// </summary>
        private const string ErDokument = "ErDokument";

        /// <summary>
        /// Const für Buchungssatz
        /// </summary>
        private const string Buchungssatz = "Buchungssatz";

        /// <summary>
        /// Const für Adresse
        /// </summary>
        private const string Adresse = "Adresse";

        /// <summary>
        /// Konvertiert einen String anhand der Ländereinstellung in ein Double
        /// </summary>
        /// <param name="value"></param>
        /// <returns></returns>
        private double stringTodouble(object value)
        {
            // Dots are replaced by commas before the value goes to cHelper.VarToDbl, so a file
            // value "19.5" is handed over as "19,5". Every numeric field read from the file
            // (amounts, tax rates, bases) passes through here.
            return cHelper.VarToDbl(cHelper.VarToString(value).Replace(".", ","));
        }

        /// <summary>
        /// Buchungssätze aus TAG anlegen
        /// </summary>
        /// <param name="file"></param>
        /// <param name="protokoll"></param>
        /// <param name="anzahlVerbucht"></param>
        /// <param name="anzahlFehler"></param>
        /// <returns></returns>
        public Boolean ErstelleBuchungssaetzeWinFiBu(String file, out string protokoll, out int anzahlVerbucht, out int anzahlFehler)
        {
            // Gets one line per outcome (record skipped, line skipped with error, posted, failed).
            // It is handed back through protokoll on every exit path that follows parsing.
            StringBuilder strprotokoll = new StringBuilder();
            var errmessage = string.Empty;
            string hogastverrechnungskonto = string.Empty;
            int anzahlverbuchungen = 0;
            int anzahlfehler = 0;
            // These three are declared outside all loops. The Verrechnungskonto side is set once
            // per record, and the counter side is overwritten for each line, so the value from the
            // previous record or line stays in place until it is replaced.
            string kontonummersoll = string.Empty;
            string kontonummerhaben = string.Empty;
            bool umdrehen = false;

            // Parsing happens before any database access. On failure the list is null and
            // errmessage is filled, so the check below must come before the list is used.
            List<cHogastBuchungssatz> Buchungssaetze = ErmittleBuchungssaetze(file, ref errmessage);

            if(!String.IsNullOrEmpty(errmessage))
            {
                // Both counters are zero here because nothing has been posted yet.
                protokoll = "Fehler beim Einlesen der HOGAST Datei - " + errmessage;
                anzahlVerbucht = 0;
                anzahlFehler = 0;
                return false;
            }

            try
            {
                // All lookups and postings share this one SMSDatenbank and its Conn. The using
                // block disposes it when the import ends, also when an exception jumps to the
                // catch below.
                using (SMSDatenbank datenbank = SMSDatenbank.AktuelleDBVorbereiten(Connectionstring, string.Empty, Provider, MandantNr, Wirtschaftsjahr, true))
                {
                    // Converts the configured internal Nr of the Verrechnungskonto into its
                    // account number string, because parsed lines carry account numbers (KtNr),
                    // not Nr values. Lines are matched by exact string equality, so "480" and
                    // "0480" are different accounts here.
                    hogastverrechnungskonto = ermittleKontonummerZuNr(VerrechnungskontoHogast, datenbank.Conn);

                    // Without split bookings, each remaining line of a record is posted as its own
                    // cBuchung with a single cBuchungszeile. The else branch collects all lines of
                    // a record into one cBuchung.
                    if (!SplitbuchungenErstellen)
                    {

                        foreach (cHogastBuchungssatz buchungssatz in Buchungssaetze)
                        {

                            // Records dated before EinstellungVon or after EinstellungBis (both
                            // ends inclusive) are logged, counted as one error each and never
                            // posted.
                            if (buchungssatz.Belegdatum < EinstellungVon || buchungssatz.Belegdatum > EinstellungBis)
                            {
                                strprotokoll.Append("Beleg " + buchungssatz.Belegnummer + " - Der Buchungssatz befindet sich außerhalb des aktuellen Wirtschaftsjahres");
                                strprotokoll.Append(Environment.NewLine);

                                anzahlfehler++;
                                continue;
                            }

                            umdrehen = false;

                            // Only the first line on the Verrechnungskonto serves as the anchor.
                            // All lines on that account are left out of the counter-side loop
                            // below by the FindAll filter.
                            var vorhandenes_hogastverrechnungskonto = buchungssatz.Buchungszeilen.Find(x => x.Kontonummer.Equals(hogastverrechnungskonto));

                            if (vorhandenes_hogastverrechnungskonto == null)
                            {
                                strprotokoll.Append("Beleg " + buchungssatz.Belegnummer + " - Im Buchungssatz wurde kein HOGAST Verrechnungskonto gefunden");
                                strprotokoll.Append(Environment.NewLine);

                                anzahlfehler++;
                                continue;
                            }

                            // Sets the direction. If the anchor line has a Soll amount, the
                            // Verrechnungskonto is the debit side, every other line goes to credit
                            // (umdrehen = true) and uses its Haben amount. Otherwise the
                            // Verrechnungskonto is credited and the other lines are debited with
                            // their Soll amount.
                            if (vorhandenes_hogastverrechnungskonto.Soll != 0)
                            {
                                kontonummersoll = vorhandenes_hogastverrechnungskonto.Kontonummer;
                                umdrehen = true;
                            }
                            else
                            {
                                kontonummerhaben = vorhandenes_hogastverrechnungskonto.Kontonummer;
                                umdrehen = false;
                            }

                            // Every line not on the Verrechnungskonto is a candidate counter entry
                            // and is checked step by step below.
                            foreach (cHogastBuchungszeile buchungszeile in buchungssatz.Buchungszeilen.FindAll(x => !x.Kontonummer.Equals(hogastverrechnungskonto)))
                            {
                                // Reads the Sachkontoart of the line's account so that lines on
                                // tax accounts can be dropped. The query text depends on Provider.
                                string sql = string.Empty;
                                if (Provider == cConnection.enProvider.SQLServer)
                                {
                                    sql = "SELECT Sachkontoart FROM Konten WHERE Kontonummer=@Kontonummer";
                                }
                                else
                                {
                                    sql = "SELECT Sachkontoart FROM Konten WHERE Kontonummer=@Kontonummer AND Mandant=@Mandant";
                                }
                                using (cCommand comm = new cCommand(sql, datenbank.Conn))
                                {
                                    comm.Parameters.Add(new cParameter("@Kontonummer", buchungszeile.Kontonummer));
                                    if (Provider == cConnection.enProvider.SQLServer)
                                    {
                                        comm.Parameters.Add(new cParameter("@Mandant", MandantNr));
                                    }
                                    // The scalar is converted with cHelper.VarToInt and cast to
                                    // the account-kind enum before the switch.
                                    var kontoart = (SMST_Win1AFiBu.EnumKONTO_SAKO_ART)cHelper.VarToInt(comm.ExecuteScalar());
                                    // Lines on any of the six listed sales-tax or input-tax
                                    // account kinds are skipped without a log entry or error
                                    // count. The remaining counter lines are posted gross further
                                    // down.
                                    switch (kontoart)
                                    {
                                        case SMST_Win1AFiBu.EnumKONTO_SAKO_ART.KONTO_SAKO_ART_UST_Konto: // Umust-Konto
                                        case SMST_Win1AFiBu.EnumKONTO_SAKO_ART.KONTO_SAKO_ART_UST_Konto_Bauleistungen:
                                        case SMST_Win1AFiBu.EnumKONTO_SAKO_ART.KONTO_SAKO_ART_UST_Konto_EU:
                                        case SMST_Win1AFiBu.EnumKONTO_SAKO_ART.KONTO_SAKO_ART_VST_Konto:
                                        case SMST_Win1AFiBu.EnumKONTO_SAKO_ART.KONTO_SAKO_ART_VST_Konto_Bauleistungen:
                                        case SMST_Win1AFiBu.EnumKONTO_SAKO_ART.KONTO_SAKO_ART_VST_Konto_EU:
                                            // This continue leaves the using block, which disposes
                                            // the command, and moves on to the next line of the
                                            // foreach.
                                            continue; // nicht importieren
                                    }
                                }


                                // Lines with neither a Soll nor a Haben amount are skipped
                                // silently.
                                if (buchungszeile.Soll == 0 && buchungszeile.Haben == 0)
                                {
                                    continue;
                                }

                                // Puts this line's account on the counter side. The other side
                                // keeps the Verrechnungskonto number set before the loop.
                                if (umdrehen)
                                {
                                    kontonummerhaben = buchungszeile.Kontonummer;
                                }
                                else
                                {
                                    kontonummersoll = buchungszeile.Kontonummer;
                                }

                                // The account must exist in Konten. Otherwise the line is logged,
                                // counted as an error and skipped. This check runs before the "0"
                                // replacement below and uses the account number as it appears in
                                // the file.
                                if (!kontovorhanden(buchungszeile.Kontonummer, datenbank.Conn))
                                {
                                    strprotokoll.Append("Beleg " + buchungssatz.Belegnummer + " - Das Konto " + buchungszeile.Kontonummer + " ist nicht im aktuellen Kontorahmen vorhanden!");
                                    strprotokoll.Append(Environment.NewLine);

                                    anzahlfehler++;
                                    continue;
                                }

                                // An account number "0" is replaced on the counter side by the
                                // configured NichtZuordenbarKonto, but only when that setting is
                                // non-zero. Its account number is looked up from its Nr.
                                if (buchungszeile.Kontonummer == "0" && NichtZuordenbarKonto != 0)
                                {
                                    if (umdrehen)
                                    {
                                        kontonummerhaben = ermittleKontonummerZuNr(NichtZuordenbarKonto, datenbank.Conn);
                                    }
                                    else
                                    {
                                        kontonummersoll = ermittleKontonummerZuNr(NichtZuordenbarKonto, datenbank.Conn);
                                    }
                                }

                                //Belegnummer
                                string belegnummer = string.Empty;
                                // Belegnummer precedence: the HOGAST number if enabled, then
                                // overridden by a non-empty fixed number if that option is set.
                                // Only when neither option is set is a number drawn from the
                                // Belegkreis. Example: both options on with FixeBelegnummer "X1"
                                // gives "X1". The fixed option on with an empty FixeBelegnummer
                                // and HOGAST off gives an empty number.
                                if (HogastBelegnummerVerwenden)
                                {
                                    belegnummer = buchungssatz.Belegnummer;
                                }
                                if (FixeBelegnummerVerwenden && !string.IsNullOrEmpty(FixeBelegnummer))
                                {
                                    belegnummer = FixeBelegnummer;
                                }
                                if (!HogastBelegnummerVerwenden && !FixeBelegnummerVerwenden)
                                {
                                    // In this branch the number is requested once for every posted
                                    // line, not once per record.
                                    belegnummer = cBuchenHelper.BelegnummerErmitteln(Belegkreis, datenbank.Conn, MandantNr, Wirtschaftsjahr);
                                }

                                //Buchungstext
                                string buchungstext = string.Empty;
                                // The text stays empty unless the option is set. Lieferant itself
                                // stays unset when the file had no matching supplier address.
                                if (LieferantAlsBuchungstext)
                                {
                                    buchungstext = buchungssatz.Lieferant;
                                }

                                // A new cBuchung is created for every line and marked as a Stapel
                                // posting under the configured Stapel number.
                                var buchung = new cBuchung(datenbank)
                                {
                                    Datenbank = datenbank,
                                    Belegdatum = buchungssatz.Belegdatum,
                                    Geaendert_Am = DateTime.Now,
                                    Oesterreich = Oesterreich,
                                    Istversteuerung = Istversteuerung,
                                    Stapelbuchung = true,
                                    Stapelnummer = Stapel,
                                    Buchungszeilen = new List<cBuchungszeile>()
                                };

                                var zeile = new cBuchungszeile();

                                zeile.Istversteuerung = Istversteuerung;
                                zeile.KeineSteuerberechnung = Kleinunternehmer;
                                zeile.datenbank = datenbank;
                                zeile.Belegdatum = buchungssatz.Belegdatum;
                                zeile.Belegkreis = Belegkreis;
                                zeile.Belegnummer = belegnummer;
                                zeile.Buchungstext = buchungstext;
                                // Both account number strings are turned into internal Nr values,
                                // which is what the posting line expects.
                                zeile.Sollkonto_Nr = ermittleNrZuKontonummer(kontonummersoll, datenbank.Conn);
                                zeile.Habenkonto_Nr = ermittleNrZuKontonummer(kontonummerhaben, datenbank.Conn);

                                // The net amount is grossed up by the line's tax rate and rounded
                                // to two places. Haben 100 with UstSatz 20 gives 100 * 1.2 =
                                // 120.00, and with UstSatz 0 it stays 100.00. The side read
                                // matches the direction chosen above.
                                if (umdrehen)
                                {
                                    zeile.Buchungsbetrag = cHelper.Round(buchungszeile.Haben * (1 + buchungszeile.UstSatz / 100), 2);
                                }
                                else
                                {
                                    zeile.Buchungsbetrag = cHelper.Round(buchungszeile.Soll * (1 + buchungszeile.UstSatz / 100), 2);
                                }
                                zeile.Umsatzsteuersatz = buchungszeile.UstSatz;

                                // The calculation runs on the fully populated line. The tax-type
                                // fields checked below are read after it.
                                zeile.BerechneBuchung();

                                // When the counter account (Haben if umdrehen, otherwise Soll)
                                // reports the Ertrags_Aufwandskonto kind as its tax type, the
                                // line's rate is reset to 0 after the calculation and before
                                // posting.
                                if (umdrehen)
                                {
                                    if (cHelper.VarToInt(zeile.HabenUST_Typ) == (int)SMST_Win1AFiBu.EnumKONTO_SAKO_ART.KONTO_SAKO_ART_Ertrags_Aufwandskonto)
                                    {
                                        zeile.Umsatzsteuersatz = 0;
                                    }
                                }
                                else
                                {
                                    if (cHelper.VarToInt(zeile.SollUSt_Typ) == (int)SMST_Win1AFiBu.EnumKONTO_SAKO_ART.KONTO_SAKO_ART_Ertrags_Aufwandskonto)
                                    {
                                        zeile.Umsatzsteuersatz = 0;
                                    }
                                }

                                buchung.Buchungszeilen.Add(zeile);

                                String buchungsfehler = string.Empty;

                                // Each line is posted at once. Success and failure are logged per
                                // line, so one HOGAST record can add several log entries under the
                                // same Belegnummer and raise both counters.
                                if (buchung.Verbuchen(true, false, ref buchungsfehler))
                                {
                                    strprotokoll.Append("Beleg " + buchungssatz.Belegnummer + " - wurde erfolgreich verbucht.");
                                    strprotokoll.Append(Environment.NewLine);

                                    anzahlverbuchungen++;
                                }
                                else
                                {
                                    strprotokoll.Append("Beleg " + buchungssatz.Belegnummer + " - Fehler beim Verbuchen über die Schnittstelle. " + buchungsfehler);
                                    strprotokoll.Append(Environment.NewLine);

                                    anzahlfehler++;
                                }

                            }
                        }

                    }
                    else
                    {
                        // Split mode: one cBuchung per record collects all surviving lines and is
                        // posted once, so a record counts as a single success or failure.
                        foreach (cHogastBuchungssatz buchungssatz in Buchungssaetze)
                        {
                            //Buchung
                            var buchung = new cBuchung(datenbank)
                            {
                                Datenbank = datenbank,
                                Belegdatum = buchungssatz.Belegdatum,
                                Geaendert_Am = DateTime.Now,
                                Oesterreich = Oesterreich,
                                Istversteuerung = Istversteuerung,
                                Stapelbuchung = true,
                                Stapelnummer = Stapel,
                                Buchungszeilen = new List<cBuchungszeile>()
                            };

                            // Same inclusive date range as in the per-line branch. The cBuchung
                            // created above is simply dropped for records outside it.
                            if (buchungssatz.Belegdatum < EinstellungVon || buchungssatz.Belegdatum > EinstellungBis)
                            {
                                strprotokoll.Append("Beleg " + buchungssatz.Belegnummer + " - Der Buchungssatz befindet sich außerhalb des aktuellen Wirtschaftsjahres");
                                strprotokoll.Append(Environment.NewLine);

                                anzahlfehler++;
                                continue;
                            }

                            umdrehen = false;

                            // Same anchor and direction logic as in the per-line branch: the first
                            // Verrechnungskonto line decides which side the other lines go to.
                            var vorhandenes_hogastverrechnungskonto = buchungssatz.Buchungszeilen.Find(x => x.Kontonummer.Equals(hogastverrechnungskonto));

                            if (vorhandenes_hogastverrechnungskonto == null)
                            {
                                strprotokoll.Append("Beleg " + buchungssatz.Belegnummer + " - Im Buchungssatz wurde kein HOGAST Verrechnungskonto gefunden");
                                strprotokoll.Append(Environment.NewLine);

                                anzahlfehler++;
                                continue;
                            }

                            if (vorhandenes_hogastverrechnungskonto.Soll != 0)
                            {
                                kontonummersoll = vorhandenes_hogastverrechnungskonto.Kontonummer;
                                umdrehen = true;
                            }
                            else
                            {
                                kontonummerhaben = vorhandenes_hogastverrechnungskonto.Kontonummer;
                                umdrehen = false;
                            }

                            // The counter lines go through the same tax-account, zero-amount,
                            // existence and "0"-account steps as in the per-line branch.
                            foreach (cHogastBuchungszeile buchungszeile in buchungssatz.Buchungszeilen.FindAll(x => !x.Kontonummer.Equals(hogastverrechnungskonto)))
                            {
                                string sql = string.Empty;
                                if (Provider == cConnection.enProvider.SQLServer)
                                {
                                    sql = "SELECT Sachkontoart FROM Konten WHERE Kontonummer=@Kontonummer";
                                }
                                else
                                {
                                    sql = "SELECT Sachkontoart FROM Konten WHERE Kontonummer=@Kontonummer AND Mandant=@Mandant";
                                }
                                using (cCommand comm = new cCommand(sql, datenbank.Conn))
                                {
                                    comm.Parameters.Add(new cParameter("@Kontonummer", buchungszeile.Kontonummer));
                                    if (Provider == cConnection.enProvider.SQLServer)
                                    {
                                        comm.Parameters.Add(new cParameter("@Mandant", MandantNr));
                                    }
                                    var kontoart = (SMST_Win1AFiBu.EnumKONTO_SAKO_ART)cHelper.VarToInt(comm.ExecuteScalar());
                                    switch (kontoart)
                                    {
                                        case SMST_Win1AFiBu.EnumKONTO_SAKO_ART.KONTO_SAKO_ART_UST_Konto: // Umust-Konto
                                        case SMST_Win1AFiBu.EnumKONTO_SAKO_ART.KONTO_SAKO_ART_UST_Konto_Bauleistungen:
                                        case SMST_Win1AFiBu.EnumKONTO_SAKO_ART.KONTO_SAKO_ART_UST_Konto_EU:
                                        case SMST_Win1AFiBu.EnumKONTO_SAKO_ART.KONTO_SAKO_ART_VST_Konto:
                                        case SMST_Win1AFiBu.EnumKONTO_SAKO_ART.KONTO_SAKO_ART_VST_Konto_Bauleistungen:
                                        case SMST_Win1AFiBu.EnumKONTO_SAKO_ART.KONTO_SAKO_ART_VST_Konto_EU:
                                            continue; // nicht importieren
                                    }
                                }


                                if (buchungszeile.Soll == 0 && buchungszeile.Haben == 0)
                                {
                                    continue;
                                }

                                if (umdrehen)
                                {
                                    kontonummerhaben = buchungszeile.Kontonummer;
                                }
                                else
                                {
                                    kontonummersoll = buchungszeile.Kontonummer;
                                }

                                // Unknown accounts count as errors but do not stop the record. The
                                // remaining lines are still collected and posted.
                                if (!kontovorhanden(buchungszeile.Kontonummer, datenbank.Conn))
                                {
                                    strprotokoll.Append("Beleg " + buchungssatz.Belegnummer + " - Das Konto " + buchungszeile.Kontonummer + " ist nicht im aktuellen Kontorahmen vorhanden!");
                                    strprotokoll.Append(Environment.NewLine);

                                    anzahlfehler++;
                                    continue;
                                }

                                if (buchungszeile.Kontonummer == "0" && NichtZuordenbarKonto != 0)
                                {
                                    if (umdrehen)
                                    {
                                        kontonummerhaben = ermittleKontonummerZuNr(NichtZuordenbarKonto, datenbank.Conn);
                                    }
                                    else
                                    {
                                        kontonummersoll = ermittleKontonummerZuNr(NichtZuordenbarKonto, datenbank.Conn);
                                    }
                                }

                                //Belegnummer
                                string belegnummer = string.Empty;
                                if (HogastBelegnummerVerwenden)
                                {
                                    belegnummer = buchungssatz.Belegnummer;
                                }
                                if (FixeBelegnummerVerwenden && !string.IsNullOrEmpty(FixeBelegnummer))
                                {
                                    belegnummer = FixeBelegnummer;
                                }
                                if (!HogastBelegnummerVerwenden && !FixeBelegnummerVerwenden)
                                {
                                    // The number is requested for each line before the record is
                                    // posted, not once for the whole record.
                                    belegnummer = cBuchenHelper.BelegnummerErmitteln(Belegkreis, datenbank.Conn, MandantNr, Wirtschaftsjahr);
                                }

                                //Buchungstext
                                string buchungstext = string.Empty;
                                if (LieferantAlsBuchungstext)
                                {
                                    buchungstext = buchungssatz.Lieferant;
                                }

                                var zeile = new cBuchungszeile();

                                zeile.Istversteuerung = Istversteuerung;
                                zeile.KeineSteuerberechnung = Kleinunternehmer;
                                zeile.datenbank = datenbank;
                                zeile.Belegdatum = buchungssatz.Belegdatum;
                                zeile.Belegkreis = Belegkreis;
                                zeile.Belegnummer = belegnummer;
                                zeile.Buchungstext = buchungstext;
                                zeile.Sollkonto_Nr = ermittleNrZuKontonummer(kontonummersoll, datenbank.Conn);
                                zeile.Habenkonto_Nr = ermittleNrZuKontonummer(kontonummerhaben, datenbank.Conn);

                                // Same gross-up as above. For example, Soll 50 with UstSatz 10
                                // gives 55.00 when the Verrechnungskonto is on the credit side.
                                if (umdrehen)
                                {
                                    zeile.Buchungsbetrag = cHelper.Round(buchungszeile.Haben * (1 + buchungszeile.UstSatz / 100), 2);
                                }
                                else
                                {
                                    zeile.Buchungsbetrag = cHelper.Round(buchungszeile.Soll * (1 + buchungszeile.UstSatz / 100), 2);
                                }
                                zeile.Umsatzsteuersatz = buchungszeile.UstSatz;

                                zeile.BerechneBuchung();

                                if (umdrehen)
                                {
                                    if (cHelper.VarToInt(zeile.HabenUST_Typ) == (int)SMST_Win1AFiBu.EnumKONTO_SAKO_ART.KONTO_SAKO_ART_Ertrags_Aufwandskonto)
                                    {
                                        zeile.Umsatzsteuersatz = 0;
                                    }
                                }
                                else
                                {
                                    if (cHelper.VarToInt(zeile.SollUSt_Typ) == (int)SMST_Win1AFiBu.EnumKONTO_SAKO_ART.KONTO_SAKO_ART_Ertrags_Aufwandskonto)
                                    {
                                        zeile.Umsatzsteuersatz = 0;
                                    }
                                }

                                // Lines are only collected here. Nothing is written until every
                                // line of the record has been processed.
                                buchung.Buchungszeilen.Add(zeile);

                            }

                            string buchungsfehler = string.Empty;

                            // A record whose lines were all skipped (tax accounts, zero amounts,
                            // unknown accounts) produces no posting and no success entry. Unknown
                            // accounts among them have still been counted as errors.
                            if (buchung.Buchungszeilen.Count > 0)
                            {
                                // The whole record is posted as one unit with all its lines, and
                                // counted once.
                                if (buchung.Verbuchen(true, false, ref buchungsfehler))
                                {
                                    strprotokoll.Append("Beleg " + buchungssatz.Belegnummer + " - wurde erfolgreich verbucht.");
                                    strprotokoll.Append(Environment.NewLine);

                                    anzahlverbuchungen++;
                                }
                                else
                                {
                                    strprotokoll.Append("Beleg " + buchungssatz.Belegnummer + " - Fehler beim Verbuchen über die Schnittstelle. " + buchungsfehler);
                                    strprotokoll.Append(Environment.NewLine);

                                    anzahlfehler++;
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // Any exception ends the entire import. Postings already made stay counted in
                // anzahlVerbucht, and the partial log is returned along with the exception
                // message.
                strprotokoll.Append("Fehler - " + ex.Message);
                protokoll = strprotokoll.ToString();
                anzahlVerbucht = anzahlverbuchungen;
                anzahlFehler = anzahlfehler;
                return false;
            }

            anzahlVerbucht = anzahlverbuchungen;
            anzahlFehler = anzahlfehler;
            protokoll = strprotokoll.ToString();
            // Success means no error was counted, which includes out-of-range dates and records
            // without a Verrechnungskonto line. The posted count may still be zero, for example
            // when the file has no ArDokument rows.
            if (anzahlfehler == 0)
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Prüfung ob das Konto vorhanden ist
        /// </summary>
        /// <param name="kontonummer"></param>
        /// <param name="conn"></param>
        /// <returns></returns>
        private Boolean kontovorhanden(String kontonummer, cConnection conn)
        {
            // Counts Konten rows with the given account number. The query text depends on
            // Provider.
            string sql = string.Empty;
            if (Provider == cConnection.enProvider.SQLServer)
            {
                sql = "SELECT COUNT(Nr) FROM Konten WHERE Kontonummer=@Kontonummer";
            }
            else
            {
                sql = "SELECT COUNT(Nr) FROM Konten WHERE Kontonummer=@Kontonummer AND Mandant=@Mandant";
            }
            using (cCommand comm = new cCommand(sql, conn))
            {
                comm.Parameters.Add(new cParameter("@Kontonummer", kontonummer));
                if (Provider == cConnection.enProvider.SQLServer)
                {
                    comm.Parameters.Add(new cParameter("@Mandant", MandantNr));
                }

                // Any count above zero means present, so duplicate account numbers also pass.
                if (cHelper.VarToInt(comm.ExecuteScalar()) > 0)
                {
                    return true;
                }
                return false;
            }
        }

        /// <summary>
        /// Ermittelt die Hogast-Buchungssätze aus der tag-Datei
        /// </summary>
        /// <param name="file"></param>
        /// <param name="errmessage"></param>
        /// <returns></returns>
        public List<cHogastBuchungssatz> ErmittleBuchungssaetze(String file, ref string errmessage)
        {
            // Any failure, such as an unreadable file or a missing table or column, is caught. The
            // method then returns null and leaves the message in errmessage, which the caller must
            // check before touching the result.
            try
            {
                //Rückgabe
                List<cHogastBuchungssatz> temp = new List<cHogastBuchungssatz>();

                //XML einlesen
                DataSet dsBuchungssaetze = new DataSet();
                // ReadXml builds tables from the XML element names. The code below expects tables
                // named ArDokument, ErDokument, Adresse, UStWerte and Buchungssatz.
                dsBuchungssaetze.ReadXml(file);

                // Each ArDokument row becomes one record. Its ArDokument_ID is the key that links
                // the rows of the other tables to it.
                foreach (DataRow dataRow_ArDokument in dsBuchungssaetze.Tables[ArDokument].Rows)
                {
                    //Buchungssätze
                    cHogastBuchungssatz buchungssatz = new cHogastBuchungssatz();

                    // Both lists are created empty up front, so a record without matching UStWerte
                    // or Buchungssatz rows still has non-null, empty lists.
                    buchungssatz.UStWerte = new List<cHogastUStWerte>();
                    buchungssatz.Buchungszeilen = new List<cHogastBuchungszeile>();

                    buchungssatz.Belegnummer = cHelper.VarToString(dataRow_ArDokument["Belegnummer"]);
                    buchungssatz.Belegdatum = cHelper.VarToDate(dataRow_ArDokument["Belegdatum"]);
                    buchungssatz.Faelligkeitsdatum = cHelper.VarToDate(dataRow_ArDokument["Faelligkeitsdatum"]);
                    buchungssatz.Rechnungsbetrag = stringTodouble(dataRow_ArDokument["Rechnungsbetrag"]);

                    // This ID filters ErDokument, UStWerte and Buchungssatz below. A row whose ID
                    // field is null never matches, because the nullable Equals returns false.
                    int ardokumentid = cHelper.VarToInt(dataRow_ArDokument["ArDokument_ID"]);

                    //Lieferant ermitteln
                    var erdokument = dsBuchungssaetze.Tables[ErDokument].AsEnumerable().Where(er => er.Field<int?>("ARDokument_ID").Equals(ardokumentid)).Select(er => new { lieferant = er.Field<string>("LieferantUrsacheAdresse") }).FirstOrDefault();
                    // The supplier name is resolved in two steps. First comes the
                    // LieferantUrsacheAdresse value of the first ErDokument row for this ID, then
                    // the Kurzbez of the first Adresse row whose Referenz equals it. Empty or "0"
                    // references leave Lieferant unset.
                    if (erdokument != null)
                    {
                        String lieferant = cHelper.VarToString(erdokument.lieferant);

                        if (lieferant.Length > 0 && lieferant != "0")
                        {
                            var adresse = dsBuchungssaetze.Tables[Adresse].AsEnumerable().Where(l => l.Field<string>("Referenz").Equals(lieferant)).Select(l => new { kurzbezeichnung = l.Field<string>("Kurzbez") }).FirstOrDefault();

                            if (adresse != null)
                            {
                                //Lieferantbezeichnung
                                buchungssatz.Lieferant = cHelper.VarToString(adresse.kurzbezeichnung);
                            }
                        }
                    }

                    //UStWerte
                    foreach (var ust in dsBuchungssaetze.Tables[UStWerte].AsEnumerable().Where(ust => ust.Field<int?>("ArDokument_ID").Equals(ardokumentid)).Select(ust => new { ustsatz = ust.Field<string>("Ustsatz"), bemessung = ust.Field<string>("Bemessung"), ustwert = ust.Field<string>("Ustwert") }))
                    {
                        // One cHogastUStWerte per UStWerte row of this document. Base, rate and
                        // tax amount are stored as text in the file and converted with
                        // stringTodouble.
                        cHogastUStWerte ustWerte = new cHogastUStWerte();

                        ustWerte.Bemessung = stringTodouble(ust.bemessung);
                        ustWerte.UstSatz = stringTodouble(ust.ustsatz);
                        ustWerte.UStWert = stringTodouble(ust.ustwert);

                        buchungssatz.UStWerte.Add(ustWerte);
                    }

                    //Buchungszeilen
                    foreach (var buchungszeilen in dsBuchungssaetze.Tables[Buchungssatz].AsEnumerable().Where(buchungszeilen => buchungszeilen.Field<int?>("ArDokument_ID").Equals(ardokumentid)).Select(buchungszeilen => new { kontonummer = buchungszeilen.Field<string>("KtNr"), kontobezeichnung = buchungszeilen.Field<string>("Bezeichnung"), ustsatz = buchungszeilen.Field<string>("Ustsatz"), soll = buchungszeilen.Field<string>("Soll"), haben = buchungszeilen.Field<string>("Haben") }))
                    {
                        // One cHogastBuchungszeile per Buchungssatz row of this document, kept in
                        // file order. Soll, Haben and rate are converted from text.
                        cHogastBuchungszeile buchungszeile = new cHogastBuchungszeile();

                        string kontonummer = cHelper.VarToString(buchungszeilen.kontonummer);

                        // With the option on, three-character account numbers get a leading zero,
                        // so "480" becomes "0480" while "4800" and "48" stay as they are. This
                        // matters because the importer compares these strings exactly with Konten.
                        if (DreistelligeKontonummerMitFuehrenderNull && kontonummer.Length == 3)
                        {
                            kontonummer = "0" + kontonummer;
                        }

                        buchungszeile.Kontonummer = kontonummer;
                        buchungszeile.Kontobezeichnung = buchungszeilen.kontobezeichnung;
                        buchungszeile.Soll = stringTodouble(buchungszeilen.soll);
                        buchungszeile.Haben = stringTodouble(buchungszeilen.haben);
                        buchungszeile.UstSatz = stringTodouble(buchungszeilen.ustsatz);

                        buchungssatz.Buchungszeilen.Add(buchungszeile);
                    }


                    // Records keep the order of the ArDokument rows, and the importer posts them
                    // in that order.
                    temp.Add(buchungssatz);
                }
                // Cleared on success so that a non-empty errmessage after the call can only mean
                // failure.
                errmessage = string.Empty;
                return temp;
            }
            catch (Exception ex)
            {
                errmessage = ex.Message;
                return null;
            }
        }


        /// <summary>
        /// Liest die Datei in ein DataSet ein
        /// </summary>
        /// <param name="file"></param>
        /// <returns></returns>
        public DataSet ErmittleBuchungssaetzeInDataset(String file)
        {
            //XML einlesen
            DataSet dsBuchungssaetze = new DataSet();
            // Reads the raw file into a DataSet without mapping or exception handling, so errors
            // from ReadXml reach the caller directly.
            dsBuchungssaetze.ReadXml(file);
            return dsBuchungssaetze;
        }

        /// <summary>
        /// Ermitteln einer Kontonummer zu einer bestimmten Nummer
        /// </summary>
        /// <param name="kontonr"></param>
        /// <param name="conn"></param>
        /// <returns></returns>
        private string ermittleKontonummerZuNr(int kontonr, cConnection conn)
        {
            // Looks up the account number by internal Nr, with no Mandant filter and no
            // Provider-specific variant of the query.
            using (cCommand comm = new cCommand("SELECT Kontonummer FROM Konten WHERE Nr=@Nr", conn))
            {
                comm.Parameters.Add(new cParameter("@Nr", kontonr));

                // The scalar is converted with cHelper.VarToString. The importer uses the result
                // for exact string comparisons and as an account number on postings.
                return cHelper.VarToString(comm.ExecuteScalar());
            }
        }

        /// <summary>
        /// Ermitteln der Nummer zu einer bestimmten Kontonummer
        /// </summary>
        /// <param name="kontonummer"></param>
        /// <param name="conn"></param>
        /// <returns></returns>
        private int ermittleNrZuKontonummer(string kontonummer, cConnection conn)
        {
            // The reverse of ermittleKontonummerZuNr: maps an account number string to its
            // internal Nr. The query text depends on Provider.
            string sql = string.Empty;
            if (Provider == cConnection.enProvider.SQLServer)
            {
                sql = "SELECT Nr FROM Konten WHERE Kontonummer=@Kontonummer";
            }
            else
            {
                sql = "SELECT Nr FROM Konten WHERE Kontonummer=@Kontonummer AND Mandant=@Mandant";
            }
            using (cCommand comm = new cCommand(sql, conn))
            {
                comm.Parameters.Add(new cParameter("@Kontonummer", kontonummer));
                if (Provider == cConnection.enProvider.SQLServer)
                {
                    comm.Parameters.Add(new cParameter("@Mandant", MandantNr));
                }

                // The scalar is converted with cHelper.VarToInt, and the importer uses the result
                // directly as Sollkonto_Nr or Habenkonto_Nr of a posting line.
                return cHelper.VarToInt(comm.ExecuteScalar());
            }
        }

    }
}
