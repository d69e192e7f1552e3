/*
 * Imports opening-balance amounts from a delimited text file and posts each as an opening booking.
 * The public async method runs the import on a worker thread; the import walks the file line by
 * line from a given start line, parses the debit and credit columns and passes each valid line to
 * ebBuchungErstellen. That method looks up the account, rejects income, expense and collective
 * accounts, subtracts opening postings already in the period and posts the remainder against the
 * configured carry-forward account. Every message, success or error, is collected into one log
 * text that is returned. All properties should be set first, since both the lookup and the booking
 * read them.
 */
using QuavoLix;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Collections.Specialized;
using System.IO;
using System.Text;
using System.Linq;
using System.Threading.Tasks;
using static PribeRel.SMST_Win1AFiBu;
using RalvaFen;
using PribeRel;
using PribeRel.Buchen;

namespace PribeRel
{
    /// <summary>
    /// Stellt die Funktion zum Importieren der Eröffnungsbilanzsalden zur Verfügung
    /// </summary>
    public sealed class cEBSaldenImportierenAktion
    {
        /// <summary>
        /// Set by any failed line or exception; once true it stays true for the life of the
        /// instance, because no member here resets it.
        /// </summary>
        private bool _fehlerAufgetreten = false;
        /// <summary>
        /// True wenn ein Fehler aufgetrten ist
        /// </summary>
        public bool FehlerAufgetreten
        {
            get { return _fehlerAufgetreten; }
        }

        #region Eigenschaften
        /// <summary>
        /// Der Verbindungsstring
        /// </summary>
        public string Connectionstring { get; set; }

        /// <summary>
        /// Der Datenbankprovider
        /// </summary>
        public cConnection.enProvider Provider { get; set; }

        /// <summary>
        /// Der betroffene Mandant
        /// </summary>
        public cMandant Mandant { get; set; }

        /// <summary>
        /// Das betroffene Wirtschaftsjahr
        /// </summary>
        public int? Wirtschaftsjahr { get; set; }

        /// <summary>
        /// Startdatum
        /// </summary>
        public DateTime EinstellungVon { get; set; }

        /// <summary>
        /// Enddatum
        /// </summary>
        public DateTime EinstellungBis { get; set; }

        /// <summary>
        /// Name des Systembenutzers
        /// </summary>
        public string Systembenutzer { get; set; }

        /// <summary>
        /// Konto für Eröffnungsbilanzsaldovortrag bei Sachkonten
        /// </summary>
        public int SaldovortragkontoSachkonten { get; set; }

        /// <summary>
        /// Konto für Eröffnungsbilanzsaldovortrag bei Debitoren
        /// </summary>
        public int SaldovortragkontoDebitoren { get; set; }

        /// <summary>
        /// Konto für Eröffnungsbilanzsaldovortrag bei Kreditoren
        /// </summary>
        public int SaldovortragkontoKreditoren { get; set; }
        #endregion

        #region Funktionen

        /// <summary>
        /// Die Eröffnungsbilanzsalden importieren
        /// </summary>
        /// <param name="datei">Dateiname</param>
        /// <param name="importbeginnt">Beginn des Imports ab Zeile</param>
        /// <param name="trennzeichen">Trennzeichen der Datei</param>
        /// <param name="spalteKontonummer">Spalte der Kontonummer</param>
        /// <param name="spalteSollsaldo">Spalte des Sollsaldovertrages</param>
        /// <param name="spalteHabensaldo">Spalte des Habensaldovertrages</param>
        /// <param name="progress">Der Fortschritt für den ProgressReport</param>
        /// <returns>Der Import als Fehlerlog zurückerhalten</returns>
        public Task<string> EBSaldenImportierenAsync(string datei, int importbeginnt, char trennzeichen, int spalteKontonummer, int spalteSollsaldo, int spalteHabensaldo, IProgress<string> progress)
        {
            // The synchronous import runs on a thread-pool thread, so progress.Report is called
            // from that thread, not from the caller's.
            return Task.Run(() =>
            {
                return ebsaldenimportieren(datei, importbeginnt, trennzeichen, spalteKontonummer, spalteSollsaldo, spalteHabensaldo, progress);
            });
        }

        /// <summary>
        /// Die Eröffnungsbilanzsalden importieren
        /// </summary>
        /// <param name="datei">Dateiname</param>
        ///  <param name="importbeginnt">Beginn des Imports ab Zeile</param>
        /// <param name="trennzeichen">Trennzeichen der Datei</param>
        /// <param name="spalteKontonummer">Spalte der Kontonummer</param>
        /// <param name="spalteSollsaldo">Spalte des Sollsaldovertrages</param>
        /// <param name="spalteHabensaldo">Spalte des Habensaldovertrages</param>
        /// <param name="progress">Der Fortschritt für den ProgressReport</param>
        /// <returns>Der Import als Fehlerlog zurückerhalten</returns>
        private string ebsaldenimportieren(string datei, int importbeginnt, char trennzeichen, int spalteKontonummer, int spalteSollsaldo, int spalteHabensaldo, IProgress<string> progress)
        {
            #region ZeilenzahlErmitteln
            // The file is read completely once only to learn the total line count shown in
            // progress messages; if this read fails, the fixed message is returned and
            // FehlerAufgetreten is left unchanged.
            int ilines = 0;
            try
            {
                string[] lines = File.ReadAllLines(datei);
                ilines = lines.Length;
            }
            catch
            {
                return "Auf die Imortdatei kann nicht zugegriffen werden, prüfen Sie ob diese durch eine andere Anwendung exklusiv geöffnet ist";
            }
            #endregion

            StringBuilder sbresult = new StringBuilder();

            try
            {
                // Line numbers start at 1 and match the file, so importbeginnt 2 skips a single
                // header line, and any value of 1 or less imports from the first line.
                int ilinecount = 1;
                // Zeile überspringen
                using (StreamReader reader = new StreamReader(datei, Encoding.Default))
                {
                    // Peek returns -1 at the end of the stream, which ends the loop after the last
                    // line.
                    while (reader.Peek() != -1)
                    {
                        // Zeile lesen
                        string sline = reader.ReadLine();

                        // Lines before the start line are still read, so the reader stays
                        // positioned and the counter stays in step with the file.
                        if (ilinecount >= importbeginnt)
                        {
                            // Progress Statusmeldung
                            progress.Report("Importiere Zeile " + ilinecount.ToString() + " von " + ilines.ToString());

                            // Zeile splitten
                            string[] sval = sline.Split(trennzeichen);

                            // Salden prüfen
                            double dsollsaldo = 0;
                            // Column indices are zero-based positions in the split array; a line
                            // with fewer fields than an index requires throws, and the outer catch
                            // then ends the whole import at that line.
                            double dhabensaldo = 0;

                            bool bvalidsaldo = true;

                            // TryParse uses the current culture, so under a German culture
                            // "1234,56" reads as 1234.56; both columns are checked even if the
                            // first fails, so one line can add two messages.
                            if (double.TryParse(sval[spalteSollsaldo], out dsollsaldo) == false)
                            {
                                sbresult.Append("Der Wert " + sval[spalteSollsaldo] + " in Zeile " + ilinecount.ToString() + " wurde nicht als gültiger Zahlenwert erkannt");
                                sbresult.Append(Environment.NewLine);
                                bvalidsaldo = false;
                            }
                            if (double.TryParse(sval[spalteHabensaldo], out dhabensaldo) == false)
                            {
                                sbresult.Append("Der Wert " + sval[spalteHabensaldo] + " in Zeile " + ilinecount.ToString() + " wurde nicht als gültiger Zahlenwert erkannt");
                                sbresult.Append(Environment.NewLine);
                                bvalidsaldo = false;
                            }

                            // Only lines whose two balances both parsed are posted; an empty cell
                            // fails parsing and the line is skipped with a message.
                            if (bvalidsaldo == true)
                            {
                                // Buchung erstellen
                                string sfehler = ebBuchungErstellen(sval[spalteKontonummer], dsollsaldo, dhabensaldo, ilinecount);

                                // Meldung anhängen, falls vorhanden
                                if (!string.IsNullOrEmpty(sfehler))
                                {
                                    // An empty return means there was nothing left to post, and no
                                    // log line is written for it.
                                    sbresult.Append(sfehler);
                                    sbresult.Append(Environment.NewLine);
                                }
                            }
                        }
                        // Incremented for every line, skipped or not, so messages name the real
                        // line number in the file.
                        ilinecount++;
                    }
                }
            }
            catch (Exception ex)
            {
                // Lines before the failing one stay posted; the exception text is appended after
                // the messages gathered so far.
                sbresult.Append(ex.Message);
                sbresult.Append(Environment.NewLine);
                this._fehlerAufgetreten = true;
            }

            return sbresult.ToString();
        }

        /// <summary>
        /// Die Eröffnungsbuchung für ein Konto erstellen
        /// </summary>
        /// <param name="kontonummer">Die Kontonummer</param>
        /// <param name="sollsaldo">Der Sollsaldo</param>
        /// <param name="habensaldo">Der Habensaldo</param>
        /// <param name="zeile">Die Zeile</param>
        private string ebBuchungErstellen(string kontonummer, double sollsaldo, double habensaldo,int zeile)
        {
            #region Variablen
            int ikontonr;
            #endregion

            #region Prüfungen

            // A fresh account object is created per line and used only for the lookup by account
            // number.
            cSachkonto sachkonto = new cSachkonto(Connectionstring, Provider);

            EnumKONTO_SAKO_ART eart;

            // Kontonummer ermitteln
            ListDictionary parameters = new ListDictionary();
            // The account number is the raw text from the file; the client filter is added only
            // for SQL Server.
            parameters.Add("Kontonummer", kontonummer);
            if (Provider == cConnection.enProvider.SQLServer)
            {
                parameters.Add("Mandant", Mandant.Nr);
            }

            // Only the columns Nr and Sachkontoart are read; if several rows match, the first is
            // used.
            using (DataTable table = sachkonto.ErmittleTabellenWerte(parameters, "Nr", "Sachkontoart"))
            {
                if (table.Rows.Count == 0)
                {
                    this._fehlerAufgetreten = true;
                    return "Das Konto " + kontonummer + " in Zeile " + zeile.ToString() + " ist im Kontenrahmen nicht vorhanden";
                }

                // The stored integer is cast straight to the account type enum, which drives both
                // the rejections below and the choice of carry-forward account.
                eart = (EnumKONTO_SAKO_ART)cHelper.VarToInt(table.Rows[0]["Sachkontoart"]);

                // Income and expense accounts are refused, as are the two collective account types
                // below; each refusal sets the error flag and ends this line.
                if ((eart == EnumKONTO_SAKO_ART.KONTO_SAKO_ART_Ertragskonto) ||
                    eart == EnumKONTO_SAKO_ART.KONTO_SAKO_ART_Aufwandskonto)
                {
                    this._fehlerAufgetreten = true;
                    return "Das Konto " + kontonummer + " in Zeile " + zeile.ToString() + " ist als GuV Konto definiert und kann somit nicht eröffnet werden";
                }
                else if (eart == EnumKONTO_SAKO_ART.KONTO_SAKO_ART_Debitorensammelkonto ||
                        eart == EnumKONTO_SAKO_ART.KONTO_SAKO_ART_Kreditorensammelkonto)
                {
                    this._fehlerAufgetreten = true;
                    return "Das Konto " + kontonummer + " in Zeile " + zeile.ToString() + " ist als Sammelkonto Konto definiert und kann somit nicht eröffnet werden";
                }
                // The internal Nr, not the account number text, is what the booking line and the
                // sum query use.
                ikontonr = cHelper.VarToInt(table.Rows[0]["Nr"]);
            }
            #endregion

            try
            {
                // A separate database context and connection are set up for each imported line;
                // the fiscal year is assigned only for SQL Server.
                using (SMSDatenbank gd = new SMSDatenbank())
                {
                    // Der gewünschte Mandant
                    gd.Connectionstring = Connectionstring;
                    gd.Mandant = Mandant.Nr;

                    if (Provider == cConnection.enProvider.SQLServer)
                    {
                        gd.Wirtschaftsjahr = Wirtschaftsjahr;
                    }

                    gd.EinstellungVon = EinstellungVon;
                    gd.EinstellungBis = EinstellungBis;


                    gd.Conn = new cConnection(Provider, Connectionstring);
                    gd.Conn.Open();

                    #region Andere Daten lesen
                    // ExecuteScalar returns the first column of the first row; on SQL Server the
                    // row is picked by client and fiscal year, otherwise no filter is applied.
                    string szeinstellungensql = "SELECT Nettomethode FROM Einstellungen";

                    if (Provider == cConnection.enProvider.SQLServer)
                    {
                        szeinstellungensql += " WHERE Mandant=@Mandant AND Wirtschaftsjahr=@Wirtschaftsjahr";
                    }

                    using (cCommand command = new cCommand(szeinstellungensql, gd.Conn))
                    {
                        if (Provider == cConnection.enProvider.SQLServer)
                        {
                            command.Parameters.Add(new cParameter("@Mandant", Mandant.Nr));
                            command.Parameters.Add(new cParameter("@Wirtschaftsjahr", Wirtschaftsjahr));
                        }

                        gd.Nettomethode = cHelper.VarToBool(command.ExecuteScalar());
                    }
                    #endregion

                    #region Prüfen ob das Konto bereits eine Eröffnungsbilanz hat
                    double ebsaldo = 0;
                    double ebsaldo2 = 0;

                    // Sums all opening postings dated inside EinstellungVon to EinstellungBis in
                    // which this account appears on either side; because the booking below is also
                    // an opening posting dated EinstellungVon, a repeated import only posts the
                    // difference.
                    szeinstellungensql = "SELECT SUM(Sollbetrag) AS SumSoll, SUM(Habenbetrag) AS SumHaben FROM Buchungen WHERE EBBuchung=@EBBuchung AND (Sollkonto=@Sollkonto OR Habenkonto=@Habenkonto) AND (Belegdatum>=@Startdatum AND Belegdatum<=@Enddatum)";
                    using (cCommand command = new cCommand(szeinstellungensql, gd.Conn))
                    {
                        command.Parameters.Add(new cParameter("@EBBuchung", true));
                        command.Parameters.Add(new cParameter("@Sollkonto", ikontonr));
                        command.Parameters.Add(new cParameter("@Habenkonto", ikontonr));
                        command.Parameters.Add(new cParameter("@Startdatum", EinstellungVon));
                        command.Parameters.Add(new cParameter("@Enddatum", EinstellungBis));

                        using (DbDataReader rdr = command.ExecuteReader())
                        {
                            if (rdr.HasRows)
                            {
                                rdr.Read();

                                ebsaldo = cHelper.VarToDbl(rdr["SumSoll"]);
                                ebsaldo2 = cHelper.VarToDbl(rdr["SumHaben"]);
                            }
                            rdr.Close();
                        }
                    }

                    // The file balances become the part not yet posted, rounded to cents, e.g.
                    // debit 1000 in the file with 600 already posted leaves 400.
                    sollsaldo = cHelper.Round(sollsaldo - ebsaldo, 2);
                    habensaldo = cHelper.Round(habensaldo - ebsaldo2, 2);

                    // Wenn der Saldo auch ohne Eö nicht verändert wurde
                    if (sollsaldo == 0 && habensaldo == 0)
                    {
                        // Both differences zero means the existing opening postings already match
                        // the file.
                        return string.Empty;
                    }
                    #endregion

                    #region Eröffnungsbuchung erstellen
                    // Open-item handling is switched off for this booking, and its date is the
                    // start of the period.
                    cBuchung buchung = new cBuchung(gd);

                    buchung.Belegdatum = EinstellungVon;
                    buchung.Datenbank = gd;
                    buchung.KeineOPVerwaltung = true;
                    buchung.Oesterreich = Mandant.Oesterreichische_Version;
                    buchung.Systembenutzer = Systembenutzer;
                    buchung.Geaendert_Am = DateTime.Now;

                    // Buchung erstellen
                    buchung.Buchungszeilen = new List<cBuchungszeile>();

                    cBuchungszeile bzeile = new cBuchungszeile();
                    bzeile.datenbank = gd;
                    bzeile.Belegkreis = "EB";
                    // Each line gets its own voucher number in the document range "EB".
                    bzeile.Belegnummer = cBuchenHelper.BelegnummerErmitteln("EB", gd);
                    bzeile.Belegdatum = EinstellungVon;
                    bzeile.Buchungstext = "EB Import " + kontonummer;

                    // The net amount decides the side: debit 400 and credit 150 give 250, so the
                    // account is debited and the carry-forward account credited; debit 100 and
                    // credit 300 give -200, so the account is credited.
                    double dverm = cHelper.Round(sollsaldo - habensaldo, 2);
                    if (dverm > 0)
                    {
                        bzeile.Sollkonto_Nr = ikontonr;
                        // Debtor and creditor accounts use their own carry-forward accounts, and
                        // every other account type uses the general one; the same mapping is
                        // repeated for the credit side below.
                        switch (eart)
                        {
                            // Regel Debitorensammelkontenkonto
                            case SMST_Win1AFiBu.EnumKONTO_SAKO_ART.KONTO_SAKO_ART_Debitorenkonto:
                                bzeile.Habenkonto_Nr = SaldovortragkontoDebitoren;
                                break;

                            // Regel Kreditorensammelkontenkonto
                            case SMST_Win1AFiBu.EnumKONTO_SAKO_ART.KONTO_SAKO_ART_Kreditorenkonto:
                                bzeile.Habenkonto_Nr = SaldovortragkontoKreditoren;
                                break;

                            // Alle anderen Konten
                            default:
                                bzeile.Habenkonto_Nr = SaldovortragkontoSachkonten;
                                break;
                        }
                    }
                    else
                    {
                        bzeile.Habenkonto_Nr = ikontonr;
                        switch (eart)
                        {
                            // Regel Debitorensammelkontenkonto
                            case SMST_Win1AFiBu.EnumKONTO_SAKO_ART.KONTO_SAKO_ART_Debitorenkonto:
                                bzeile.Sollkonto_Nr = SaldovortragkontoDebitoren;
                                break;

                            // Regel Kreditorensammelkontenkonto
                            case SMST_Win1AFiBu.EnumKONTO_SAKO_ART.KONTO_SAKO_ART_Kreditorenkonto:
                                bzeile.Sollkonto_Nr = SaldovortragkontoKreditoren;
                                break;

                            // Alle anderen Konten
                            default:
                                bzeile.Sollkonto_Nr = SaldovortragkontoSachkonten;
                                break;
                        }
                    }
                    // The sign only chose the side, so the posted amount is the absolute value,
                    // e.g. 200 for -200.
                    bzeile.Buchungsbetrag = Math.Abs(dverm);

                    // This flag is what the sum query above filters on when the same account is
                    // imported again.
                    bzeile.EBBuchung = true;

                    buchung.Buchungszeilen.Add(bzeile);

                    string sfehler = string.Empty;
                    // On failure the text filled into sfehler is added to the line's message and
                    // the error flag is set.
                    if (buchung.Verbuchen(true, false, ref sfehler) == false)
                    {
                        this._fehlerAufgetreten = true;
                        return "Fehler beim Verbuchen der Zeile " + zeile.ToString() + ", " + sfehler;
                    }
                    // Success also produces a log line naming range and voucher number together,
                    // e.g. "EB" followed by the number.
                    return "Zeile " + zeile.ToString() + " wurde erfolgreich in Buchung " + bzeile.Belegkreis +  bzeile.Belegnummer + " verbucht";
                    #endregion
                }
            }
            catch (Exception ex)
            {
                // Any exception while posting is reported for this line only; the calling loop
                // continues with the next line.
                this._fehlerAufgetreten = true;
                return "Fehler beim Verbuchen der Zeile " + zeile.ToString() + ", " + ex.Message;
            }
        }

        #endregion
    }
}
