/*
 * Imports semicolon-separated text files into the accounting database: opening balances, open
 * items for customer or supplier accounts, journal entries, customer and supplier master records,
 * and general-ledger accounts. Each public async method runs a private synchronous worker on the
 * thread pool through Task.Run and returns a text report built line by line, or for ledger
 * accounts a list of suggestions. Every worker first reads the whole file once only to count its
 * lines for the progress text, then reads it again with a StreamReader in Encoding.Default and
 * splits each line on ';'. Connection, client number, fiscal year, period and user name are read
 * from the properties of this object. Ledger accounts take two calls: SakoImportVorbereitenAsync
 * builds suggestions from the file, and SakoImportiernAsync later saves those flagged
 * Aktualisieren.
 */
using System;
using System.Collections.Specialized;
using System.Data;
using System.Data.Common;
using System.Text;
using System.IO;
using System.Threading.Tasks;
using System.Collections.Generic;
using System.Text.RegularExpressions;

namespace PribeRel.ImportExport
{
    /// <summary>
    /// Objekt für den EU-FiBu Import
    /// </summary>
    public sealed class cEUFiBuImport
    {

        #region Properties

        /// <summary>
        /// The Connectionstring.
        /// </summary>
        public string Connectionstring
        {
            get;
            set;
        }

        /// <summary>
        /// The Datenbank provider.
        /// </summary>
        public RalvaFen.cConnection.enProvider Provider
        {
            // Every query and every ListDictionary filter in this class adds the client number
            // only when this is SQLServer; with other providers no Mandant condition or parameter
            // is added.
            get;
            set;
        }

        /// <summary>
        /// Mandantennummer.
        /// </summary>
        public int MandantNr
        {
            get;
            set;

        }

        /// <summary>
        /// Wirtschaftsjahr.
        /// </summary>
        public int? Wirtschaftsjahr
        {
            // Copied into each database context built here; on SQL Server it also selects the
            // settings row that supplies the net-method flag and is set on saved ledger accounts.
            get;
            set;
        }

        /// <summary>
        /// Start of the period; copied into each SMSDatenbank the imports build and used as the
        /// voucher date of every opening-balance booking in saldenImportieren.
        /// </summary>
        public DateTime EinstellungVon { get; set; }

        /// <summary>
        /// End of the period; only copied into the SMSDatenbank objects the imports build.
        /// </summary>
        public DateTime EinstellungBis { get; set; }

        /// <summary>
        /// User name stored as the last changer on the open items, accounts and bookings written by
        /// the imports.
        /// </summary>
        public string Systembenutzer { get; set; }

        /// <summary>
        /// Passed only to the bookings built in buchungenImport; the opening-balance bookings in
        /// saldenImportieren do not set it.
        /// </summary>
        public bool Kleinunternehmerregelung { get; set; }


        #endregion

        /// <summary>
        /// Runs saldenImportieren on a thread-pool thread; the returned text holds one result line
        /// per account line that was rejected or posted, and progress reports are made from that
        /// worker.
        /// </summary>
        public async Task<string> SaldenImportierenAsync(string dateiname, SMST_Win1AFiBu.EnumKONTO_SAKO_ART sakoart, IProgress<string> progress)
        {
            return await Task.Run(() =>
            {
                return saldenImportieren(dateiname, sakoart, progress);
            });
        }

        /// <summary>
        /// Posts opening balances: each line holds an account number in column 0 and two amounts in
        /// columns 1 and 2, and a non-zero difference becomes one opening booking against the
        /// carry-forward account chosen by sakoart. Lines whose account is unknown or of the wrong
        /// kind only add a message; lines whose balance rounds to zero add nothing to the report.
        /// </summary>
        private string saldenImportieren(string dateiname, SMST_Win1AFiBu.EnumKONTO_SAKO_ART sakoart, IProgress<string> progress)
        {
            StringBuilder sb = new StringBuilder();

            // lineNr and lines only feed the progress text "Verarbeite Zeile n von m".
            int lineNr = 0;
            int lines = 0;
            try
            {
                // The full read serves only to know the total for the progress text; any failure
                // here, such as a file held open exclusively by another program, ends the import
                // with a fixed message before anything is posted.
                lines = File.ReadAllLines(dateiname).Length;
            }
            catch
            {
                return "Auf die Imortdatei kann nicht zugegriffen werden, prüfen Sie ob diese durch eine andere Anwendung exklusiv geöffnet ist";
            }
            // Loads the mandatory-account settings once, through a temporary database context with
            // an open connection; the Saldovortrag_* values read in the loop are taken from
            // cPflichtkonten after this call, and the context is disposed before the file is read.
            using (SMSDatenbank Datenbank = new SMSDatenbank())
            {
                Datenbank.Conn = new RalvaFen.cConnection(Provider, Connectionstring);
                Datenbank.Conn.Open();
                Datenbank.Connectionstring = Connectionstring;
                Datenbank.Mandant = MandantNr;
                Datenbank.Wirtschaftsjahr = Wirtschaftsjahr;
                Datenbank.EinstellungVon = EinstellungVon;
                Datenbank.EinstellungBis = EinstellungBis;
                PribeRel.Buchen.cPflichtkonten.PflichtkontenLaden(Datenbank);
            }


            // Second pass over the file: Peek returns -1 at end of stream, so the loop runs once
            // per line and lineNr counts from 1.
            using (StreamReader sr = new StreamReader(dateiname, Encoding.Default))
            {
                while (sr.Peek() != -1)
                {
                    lineNr++;
                    progress.Report("Verarbeite Zeile " + lineNr.ToString() + " von " + lines.ToString());
                    string[] split = sr.ReadLine().Split(';');
                    int pflichtkonto = 0;
                    // Picks the carry-forward account from the import type: customer and supplier
                    // imports use their own carry-forward accounts, every other type uses the one
                    // for balance-sheet accounts.
                    switch (sakoart)
                    {
                        case SMST_Win1AFiBu.EnumKONTO_SAKO_ART.KONTO_SAKO_ART_Debitorenkonto:
                            pflichtkonto = PribeRel.Buchen.cPflichtkonten.Saldovortrag_Debitorenkonten;
                            break;
                        case SMST_Win1AFiBu.EnumKONTO_SAKO_ART.KONTO_SAKO_ART_Kreditorenkonto:
                            pflichtkonto = PribeRel.Buchen.cPflichtkonten.Saldovortrag_Kreditorenkonten;
                            break;
                        default:
                            pflichtkonto = PribeRel.Buchen.cPflichtkonten.Saldovortrag_Bestandskonten;
                            break;

                    }
                    string s1 = split[0].Trim();

                    int sachkontonr = 0;

                    // Looks up the account's kind and internal number by the account number from
                    // the file, restricted to the current client on SQL Server; only the first
                    // matching row is used.
                    cSachkonto obj = new cSachkonto(Connectionstring, Provider);

                    ListDictionary Params = new ListDictionary();

                    Params.Add("Kontonummer", s1);
                    if (Provider == RalvaFen.cConnection.enProvider.SQLServer)
                    {
                        Params.Add("Mandant", MandantNr);
                    }
                    using (DataTable dtSako = obj.ErmittleTabellenWerte(Params, new string[] { "Sachkontoart", "Nr" }))
                    {
                        if (dtSako.Rows.Count == 0)
                        {
                            // An unknown account adds this message and moves on to the next line
                            // without booking anything.
                            sb.Append(s1 + " kann nicht im aktuellen Kontenrahmen gefunden werden");
                            sb.Append(Environment.NewLine);
                            continue;
                        }
                        // Customer and supplier imports accept only accounts of exactly that kind;
                        // any other import type rejects customer, supplier, asset and cash/bank
                        // accounts, so only the remaining kinds receive a balance through the
                        // balance-sheet carry-forward account.
                        if (sakoart == SMST_Win1AFiBu.EnumKONTO_SAKO_ART.KONTO_SAKO_ART_Debitorenkonto)
                        {
                            if (QuavoLix.cHelper.VarToInt(dtSako.Rows[0]["Sachkontoart"]) != (int)sakoart)
                            {
                                sb.Append(s1 + " die Sachkontoart stimmt nicht mit dem ausgewählten Importtyp überein");
                                sb.Append(Environment.NewLine);
                                continue;
                            }
                        }
                        else if (sakoart == SMST_Win1AFiBu.EnumKONTO_SAKO_ART.KONTO_SAKO_ART_Kreditorenkonto)
                        {
                            if (QuavoLix.cHelper.VarToInt(dtSako.Rows[0]["Sachkontoart"]) != (int)sakoart)
                            {
                                sb.Append(s1 + " die Sachkontoart stimmt nicht mit dem ausgewählten Importtyp überein");
                                sb.Append(Environment.NewLine);
                                continue;
                            }
                        }
                        else
                        {
                            if (QuavoLix.cHelper.VarToInt(dtSako.Rows[0]["Sachkontoart"]) == (int)SMST_Win1AFiBu.EnumKONTO_SAKO_ART.KONTO_SAKO_ART_Debitorenkonto ||
                                QuavoLix.cHelper.VarToInt(dtSako.Rows[0]["Sachkontoart"]) == (int)SMST_Win1AFiBu.EnumKONTO_SAKO_ART.KONTO_SAKO_ART_Kreditorenkonto ||
                                QuavoLix.cHelper.VarToInt(dtSako.Rows[0]["Sachkontoart"]) == (int)SMST_Win1AFiBu.EnumKONTO_SAKO_ART.KONTO_SAKO_ART_Anlage_Konto ||
                                QuavoLix.cHelper.VarToInt(dtSako.Rows[0]["Sachkontoart"]) == (int)SMST_Win1AFiBu.EnumKONTO_SAKO_ART.KONTO_SAKO_ART_Kassa_Bank_Konto)
                            {
                                sb.Append(s1 + " die Sachkontoart stimmt nicht mit dem ausgewählten Importtyp überein");
                                sb.Append(Environment.NewLine);
                                continue;
                            }
                        }
                        // Internal key (Nr) of the account, used as the booking account below; the
                        // file's account number appears only in messages.
                        sachkontonr = QuavoLix.cHelper.VarToInt(dtSako.Rows[0]["Nr"]);
                    }

                    // Balance is column 1 minus column 2, rounded to two decimals; for example
                    // 1500.00 and 200.50 give 1299.50, while equal amounts give 0 and skip the
                    // line.
                    double saldo = QuavoLix.cHelper.Round(QuavoLix.cHelper.VarToDbl(split[1].Trim()) - QuavoLix.cHelper.VarToDbl(split[2].Trim()), 2);

                    if (saldo != 0)
                    {
                        // A fresh database context with its own open connection is built for each
                        // posted line and disposed after that line is booked.
                        using (SMSDatenbank Einstellungen = new SMSDatenbank())
                        {
                            Einstellungen.Conn = new RalvaFen.cConnection(Provider, Connectionstring);
                            Einstellungen.Conn.Open();
                            Einstellungen.Connectionstring = Connectionstring;
                            Einstellungen.Mandant = MandantNr;
                            Einstellungen.Wirtschaftsjahr = Wirtschaftsjahr;
                            Einstellungen.EinstellungVon = EinstellungVon;
                            Einstellungen.EinstellungBis = EinstellungBis;

                            // Reads the net-method flag for the booking context; on SQL Server the
                            // settings row is chosen by client and fiscal year, other providers
                            // take the first value the query returns.
                            string sql = "SELECT Nettomethode FROM Einstellungen";

                            if (Provider == RalvaFen.cConnection.enProvider.SQLServer)
                            {
                                sql += " WHERE Mandant=@Mandant AND Wirtschaftsjahr=@Wirtschaftsjahr";
                            }

                            using (RalvaFen.cCommand cmd = new RalvaFen.cCommand(sql, Einstellungen.Conn))
                            {

                                if (Provider == RalvaFen.cConnection.enProvider.SQLServer)
                                {
                                    cmd.Parameters.Add(new RalvaFen.cParameter("@Mandant", MandantNr));
                                    cmd.Parameters.Add(new RalvaFen.cParameter("@Wirtschaftsjahr", Wirtschaftsjahr));
                                }

                                Einstellungen.Nettomethode = QuavoLix.cHelper.VarToBool(cmd.ExecuteScalar());

                            }

                            // One booking holding a single line, with open-item handling switched
                            // off and Oesterreich set to true.
                            PribeRel.Buchen.cBuchung Buchung = new Buchen.cBuchung(Einstellungen)
                            {
                                Buchungszeilen = new List<Buchen.cBuchungszeile>(),
                                Datenbank = Einstellungen,
                                Geaendert_Am = DateTime.Now,
                                Oesterreich = true,
                                Systembenutzer = Systembenutzer,
                                KeineOPVerwaltung = true
                            };

                            Buchen.cBuchungszeile Buchungszeile = new Buchen.cBuchungszeile();

                            Buchungszeile.datenbank = Einstellungen;


                            // Opening entries carry the period start as voucher date, the voucher
                            // circle "EB", a voucher number obtained from BelegnummerErmitteln for
                            // that circle, and the EB flag.
                            Buchungszeile.Belegdatum = EinstellungVon;
                            Buchungszeile.Belegkreis = "EB";
                            Buchungszeile.Belegnummer = Buchen.cBuchenHelper.BelegnummerErmitteln("EB", Einstellungen);
                            Buchungszeile.Buchungstext = "EB-Buchung";
                            Buchungszeile.EBBuchung = true;

                            // The sign decides the side and the amount is made positive: 1299.50
                            // debits the account and credits the carry-forward account, while
                            // -300.00 debits the carry-forward account and credits the account
                            // with 300.00.
                            if (saldo > 0)
                            {
                                Buchungszeile.Sollkonto_Nr = sachkontonr;
                                Buchungszeile.Habenkonto_Nr = pflichtkonto;
                            }
                            else
                            {
                                Buchungszeile.Sollkonto_Nr = pflichtkonto;
                                Buchungszeile.Habenkonto_Nr = sachkontonr;
                            }
                            Buchungszeile.Buchungsbetrag = Math.Abs(saldo);

                            Buchung.Buchungszeilen.Add(Buchungszeile);

                            string meldung = string.Empty;
                            // Verbuchen reports failure through its return value and the meldung
                            // text, which is copied into the report next to the account number.
                            if (Buchung.Verbuchen(true, false, ref meldung))
                            {
                                sb.Append(s1 + " erfolgreich eröffnet");
                                sb.Append(Environment.NewLine);
                            }
                            else
                            {
                                sb.Append(s1 + " Fehler beim Eröffnen: " + meldung);
                                sb.Append(Environment.NewLine);
                            }
                        }
                    }

                }
            }
            return sb.ToString();
        }

        /// <summary>
        /// Runs opImport on a thread-pool thread; debitoren chooses between customer and supplier
        /// open items, and belegkreis is written as voucher circle on every imported item.
        /// </summary>
        public async Task<string> OPImportierenAsync(string dateiname, bool debitoren, string belegkreis, IProgress<string> progress)
        {
            return await Task.Run(() =>
            {
                return opImport(dateiname, debitoren, belegkreis, progress);
            });
        }

        /// <summary>
        /// Hands each split line to the customer or supplier open-item import and appends the
        /// single message it returns, so the report gets one line per file line.
        /// </summary>
        private string opImport(string dateiname, bool debitoren, string belegkreis, IProgress<string> progress)
        {
            StringBuilder sb = new StringBuilder();

            int lineNr = 0;
            int lines = 0;
            try
            {
                lines = File.ReadAllLines(dateiname).Length;
            }
            catch
            {
                return "Auf die Imortdatei kann nicht zugegriffen werden, prüfen Sie ob diese durch eine andere Anwendung exklusiv geöffnet ist";
            }
            using (StreamReader sr = new StreamReader(dateiname, Encoding.Default))
            {
                while (sr.Peek() != -1)
                {
                    lineNr++;
                    progress.Report("Verarbeite Zeile " + lineNr.ToString() + " von " + lines.ToString());
                    string[] split = sr.ReadLine().Split(';');

                    if (debitoren == true)
                    {
                        // The helpers return one message without a line break; the newline is
                        // added here.
                        sb.Append(debitorenOPImportieren(split, belegkreis));
                        sb.Append(Environment.NewLine);
                    }
                    else
                    {
                        sb.Append(kreditorenOPImportieren(split, belegkreis));
                        sb.Append(Environment.NewLine);
                    }
                }
            }
            return sb.ToString();
        }


        /// <summary>
        /// Creates one customer open item from a split line. Columns used: 0 account, 2 voucher
        /// number, 3 voucher date, 4 due date, 5 date compared with the value date for discount
        /// days, 6 discount, 7 amount, 10 outstanding, 13 text, 14 remark, 15 dunning level, 17
        /// counter account, 18 payment block, 19 value date, 20 open-item number. An unknown
        /// account and a failed save come back as messages.
        /// </summary>
        private string debitorenOPImportieren(string[] split, string belegkreis)
        {

            cDebitoren_OP op = new cDebitoren_OP(Connectionstring, Provider);

            // The account number is resolved to its internal Nr over a separate connection; a
            // converted result of 0 is treated as account not found and rejects the item before
            // any other field is set.
            op.Kontonummer = QuavoLix.cHelper.VarToInt(nrZuKontonummer(split[0].Trim()));

            if (op.Kontonummer == 0)
                return "OP " + split[2].Trim() + " das Konto " + split[0].Trim() + " ist nicht im Kontenrahmen vorhanden";

            op.Belegkreis = belegkreis;
            op.Belegnummer = split[2].Trim();
            op.Belegdatum = QuavoLix.cHelper.VarToDate(split[3].Trim());
            op.Valutadatum = QuavoLix.cHelper.VarToDate(split[19].Trim());
            op.Faelligkeit = QuavoLix.cHelper.VarToDate(split[4].Trim());
            op.Mahnstufe = QuavoLix.cHelper.VarToShort(split[15].Trim());
            // Any non-zero value in column 18 sets the payment block.
            op.Zahlungssperre = QuavoLix.cHelper.VarToInt(split[18].Trim()) == 0 ? false : true;

            op.Buchungstext = split[13].Trim();
            op.OPNummer = split[20].Trim();
            op.Anmerkung = split[14].Trim();
            // The exchange rate is fixed at 1 for every imported item.
            op.Kurs = 1;


            // Column 7 is signed: a negative value goes to the credit side as its absolute value,
            // zero or positive to the debit side; for example -250.00 sets Habenbetrag 250.00.
            double dblBetrag = QuavoLix.cHelper.VarToDbl(split[7].Trim());

            if (dblBetrag < 0)
            {
                op.Habenbetrag = Math.Abs(dblBetrag);
            }
            else
            {
                op.Sollbetrag = dblBetrag;

            }

            // The outstanding amount is taken from column 10 as given and is not derived from the
            // amount.
            op.Ausstand = QuavoLix.cHelper.VarToDbl(split[10].Trim());

            // Discount terms are set only when column 6 is non-zero and the date in column 5 lies
            // after the value date in column 19; if it lies 14 days later, Tage1 becomes 14 and
            // Skonto1 takes column 6, while an equal or earlier date sets no discount.
            if (QuavoLix.cHelper.VarToDbl(split[6].Trim()) != 0)
            {
                DateTime datFaellig = QuavoLix.cHelper.VarToDate(split[5].Trim());
                DateTime datValuta = QuavoLix.cHelper.VarToDate(split[19].Trim());

                int skontotage = QuavoLix.cHelper.VarToInt((datFaellig - datValuta).TotalDays);

                if (skontotage > 0)
                {
                    op.Tage1 = skontotage;
                    op.Skonto1 = QuavoLix.cHelper.VarToDbl(split[6].Trim());
                }
            }

            // Net days are the due date minus the voucher date; Faelligkeit was assigned just
            // above, so its Value is present.
            int nettoTage = QuavoLix.cHelper.VarToInt((op.Faelligkeit.Value - op.Belegdatum).TotalDays);

            op.TageNetto = nettoTage;





            // A single tax entry, with the absolute amount as base, is attached only when the
            // counter account in column 17 exists and carries a USt key; otherwise the item is
            // saved without tax rates.
            cDebitoren_OP_Steuersatz OpSteuer = new cDebitoren_OP_Steuersatz();

            OpSteuer.Bemessungsgrundlage = Math.Abs(dblBetrag);

            string gegenkonto = split[17].Trim();

            int? gegenkontonr = nrZuKontonummer(split[17].Trim());

            if (gegenkonto == null)
                return "OP " + split[2].Trim() + " das Gegenkonto " + split[17].Trim() + " ist nicht im Kontenrahmen vorhanden";
            else
            {
                if (gegenkontonr != null)
                {
                    cSachkonto sako = new cSachkonto(Connectionstring, Provider);
                    ListDictionary Params = new ListDictionary();
                    Params.Add("Nr", gegenkontonr.Value);
                    using (DataTable dtSako = sako.ErmittleTabellenWerte(Params, new string[] { "USt" }))
                    {
                        int? ustnr = QuavoLix.cHelper.VartoIntNull(dtSako.Rows[0]["USt"]);
                        if (ustnr != null)
                        {
                            OpSteuer.UStNummer = QuavoLix.cHelper.VarToInt(ustnr);
                            op.Steuersaetze.Add(OpSteuer);
                        }
                    }
                }
            }



            // Change stamp and, on SQL Server only, the client number are set last; any exception
            // from SaveToDB becomes the returned message instead of stopping the import.
            op.Geaendert_am = DateTime.Now;
            op.Geaendert_von = Systembenutzer;
            if (Provider == RalvaFen.cConnection.enProvider.SQLServer)
            {
                op.Mandant = MandantNr;
            }

            try
            {
                op.SaveToDB(null, null);
                return "OP " + split[2].Trim() + " wurde erfolgreich angelegt";

            }
            catch (Exception ex)
            {
                return "OP " + split[2].Trim() + " Fehler beim Speichern: " + ex.Message;
            }

        }

        /// <summary>
        /// Supplier counterpart of debitorenOPImportieren using the same columns, except that no
        /// dunning level is read and the amount sides are swapped.
        /// </summary>
        private string kreditorenOPImportieren(string[] split, string belegkreis)
        {

            cKreditoren_OP op = new cKreditoren_OP(Connectionstring, Provider);

            op.Kontonummer = QuavoLix.cHelper.VarToInt(nrZuKontonummer(split[0].Trim()));

            if (op.Kontonummer == 0)
                return "OP " + split[2].Trim() + " das Konto " + split[0].Trim() + " ist nicht im Kontenrahmen vorhanden";

            op.Belegkreis = belegkreis;
            op.Belegnummer = split[2].Trim();
            op.Belegdatum = QuavoLix.cHelper.VarToDate(split[3].Trim());
            op.Valutadatum = QuavoLix.cHelper.VarToDate(split[19].Trim());
            op.Faelligkeit = QuavoLix.cHelper.VarToDate(split[4].Trim());
            op.Zahlungssperre = QuavoLix.cHelper.VarToInt(split[18].Trim()) == 0 ? false : true;
            op.Buchungstext = split[13].Trim();
            op.OPNummer = split[20].Trim();
            op.Anmerkung = split[14].Trim();
            op.Kurs = 1;


            double dblBetrag = QuavoLix.cHelper.VarToDbl(split[7].Trim());

            // For suppliers a negative column 7 becomes a debit amount and a zero or positive one
            // a credit amount; for example 480.00 sets Habenbetrag 480.00.
            if (dblBetrag < 0)
            {
                op.Sollbetrag = Math.Abs(dblBetrag);
            }
            else
            {
                op.Habenbetrag = dblBetrag;
            }

            op.Ausstand = QuavoLix.cHelper.VarToDbl(split[10].Trim());

            if (QuavoLix.cHelper.VarToDbl(split[6].Trim()) != 0)
            {
                DateTime datFaellig = QuavoLix.cHelper.VarToDate(split[5].Trim());
                DateTime datValuta = QuavoLix.cHelper.VarToDate(split[19].Trim());

                int skontotage = QuavoLix.cHelper.VarToInt((datFaellig - datValuta).TotalDays);

                if (skontotage > 0)
                {
                    op.Tage1 = skontotage;
                    op.Skonto1 = QuavoLix.cHelper.VarToDbl(split[6].Trim());
                }
            }

            int nettoTage = QuavoLix.cHelper.VarToInt((op.Faelligkeit.Value - op.Belegdatum).TotalDays);

            op.TageNetto = nettoTage;


            // The tax entry follows the same rule as for customer items: added only when the
            // counter account exists and has a USt key.
            cKreditoren_OP_Steuersatz OpSteuer = new cKreditoren_OP_Steuersatz();

            OpSteuer.Bemessungsgrundlage = Math.Abs(dblBetrag);

            string gegenkonto = split[17].Trim();

            int? gegenkontonr = nrZuKontonummer(split[17].Trim());

            if (gegenkonto == null)
                return "OP " + split[2].Trim() + " das Gegenkonto " + split[17].Trim() + " ist nicht im Kontenrahmen vorhanden";
            else
            {
                if (gegenkontonr != null)
                {
                    cSachkonto sako = new cSachkonto(Connectionstring, Provider);
                    ListDictionary Params = new ListDictionary();
                    Params.Add("Nr", gegenkontonr.Value);
                    using (DataTable dtSako = sako.ErmittleTabellenWerte(Params, new string[] { "USt" }))
                    {
                        int? ustnr = QuavoLix.cHelper.VartoIntNull(dtSako.Rows[0]["USt"]);
                        if (ustnr != null)
                        {
                            OpSteuer.UStNummer = QuavoLix.cHelper.VarToInt(ustnr);
                            op.Steuersaetze.Add(OpSteuer);
                        }
                    }
                }
            }


            op.Geaendert_am = DateTime.Now;
            op.Geaendert_von = Systembenutzer;
            if (Provider == RalvaFen.cConnection.enProvider.SQLServer)
            {
                op.Mandant = MandantNr;
            }

            try
            {
                op.SaveToDB(null, null);
                return "OP " + split[2].Trim() + " wurde erfolgreich angelegt";
            }
            catch (Exception ex)
            {
                return "OP " + split[2].Trim() + " Fehler beim Speichern: " + ex.Message;
            }

        }

        /// <summary>
        /// Runs buchungenImport on a thread-pool thread; stapel is written as batch number on every
        /// booking and belegkreis as voucher circle on every booking line.
        /// </summary>
        public async Task<string> BuchungenImportAsync(string dateiname, int stapel,string belegkreis, IProgress<string> progress)
        {
            return await Task.Run(() =>
            {
                return buchungenImport(dateiname, stapel,belegkreis, progress);
            });
        }

        /// <summary>
        /// Imports journal entries. Only lines with "L" in column 0 are read; a line with "*" in
        /// column 3 or 4 continues the current booking, any other L line closes it and starts a new
        /// one. Columns: 1 voucher date, 2 voucher number, 3 debit account, 4 credit account, 5
        /// text, 6 amount, 7 tax rate, 8 input tax, 12 value date, 13 open-item number. The report
        /// lists all error messages first, then the remaining messages.
        /// </summary>
        private string buchungenImport(string dateiname, int stapel,string belegkreis, IProgress<string> progress)
        {
            StringBuilder sb = new StringBuilder();
            // Error messages collect here and success messages in sb; the two are joined only when
            // the method returns.
            StringBuilder sbMeldung = new StringBuilder();

            int lineNr = 0;
            int lines = 0;
            try
            {
                lines = File.ReadAllLines(dateiname).Length;
            }
            catch
            {
                return "Auf die Imortdatei kann nicht zugegriffen werden, prüfen Sie ob diese durch eine andere Anwendung exklusiv geöffnet ist";
            }
            // One database context and connection serve the whole file; the net-method flag is
            // read once before the first line and stays the same for every booking.
            using (SMSDatenbank Einstellungen = new SMSDatenbank())
            {
                Einstellungen.Conn = new RalvaFen.cConnection(Provider, Connectionstring);
                Einstellungen.Conn.Open();
                Einstellungen.Connectionstring = Connectionstring;
                Einstellungen.Mandant = MandantNr;
                Einstellungen.Wirtschaftsjahr = Wirtschaftsjahr;
                Einstellungen.EinstellungVon = EinstellungVon;
                Einstellungen.EinstellungBis = EinstellungBis;

                string sql = "SELECT Nettomethode FROM Einstellungen";

                if (Provider == RalvaFen.cConnection.enProvider.SQLServer)
                {
                    sql += " WHERE Mandant=@Mandant AND Wirtschaftsjahr=@Wirtschaftsjahr";
                }

                using (RalvaFen.cCommand cmd = new RalvaFen.cCommand(sql, Einstellungen.Conn))
                {

                    if (Provider == RalvaFen.cConnection.enProvider.SQLServer)
                    {
                        cmd.Parameters.Add(new RalvaFen.cParameter("@Mandant", MandantNr));
                        cmd.Parameters.Add(new RalvaFen.cParameter("@Wirtschaftsjahr", Wirtschaftsjahr));
                    }

                    Einstellungen.Nettomethode = QuavoLix.cHelper.VarToBool(cmd.ExecuteScalar());

                }

                // Booking currently being collected; it lives across loop iterations so that
                // continuation lines can add to it.
                Buchen.cBuchung Buchung = null;
                string[] split = null;


                using (StreamReader sr = new StreamReader(dateiname, Encoding.Default))
                {
                    while (sr.Peek() != -1)
                    {
                        lineNr++;
                        progress.Report("Verarbeite Zeile " + lineNr.ToString() + " von " + lines.ToString());
                        split = sr.ReadLine().Split(';');

                        // Lines whose first column is not "L" are skipped without a message.
                        if (split[0].Trim().Equals("L"))
                        {
                            bool multiBuchung = false;

                            // A "*" in the debit or credit column marks a further line of the same
                            // booking; for example debit 4000 with credit "*" adds a line whose
                            // credit account is copied from the booking's first line.
                            if (split[3].Trim().Equals("*") || split[4].Trim().Equals("*"))
                            {
                                multiBuchung = true;
                            }

                            // Before a new booking starts, the pending one is posted only if every
                            // line passes Validate, so one failing line blocks the whole booking.
                            // lineNr here is the line that starts the next booking, so these
                            // messages point just past the booking they concern.
                            if (multiBuchung == false && Buchung != null && Buchung.Buchungszeilen.Count > 0)
                            {
                                string meldung = string.Empty;
                                bool xok = true;
                                foreach (var item in Buchung.Buchungszeilen)
                                {
                                    if (item.Validate(ref meldung, true) != Buchen.cBuchungszeile.enBuchungszeileFehlermeldungen.OK)
                                    {
                                        xok = false;
                                        sbMeldung.Append(item.Belegnummer + " Fehler: " + meldung + ", Zeile: " + lineNr.ToString());
                                        sbMeldung.Append(Environment.NewLine);
                                    }
                                }
                                if (xok == true)
                                {
                                    if (Buchung.Verbuchen(true, false, ref meldung))
                                    {
                                        sb.Append(Buchung.Buchungszeilen[0].Belegnummer + " erfolgreich verbucht");
                                        sb.Append(Environment.NewLine);
                                    }
                                    else
                                    {
                                        sbMeldung.Append(Buchung.Buchungszeilen[0].Belegnummer + " Fehler: " + meldung + ", Zeile: " + lineNr.ToString());
                                        sbMeldung.Append(Environment.NewLine);
                                    }
                                }

                            }

                            if (multiBuchung == false)
                            {
                                // Each new booking is a batch booking with the given batch number,
                                // no open-item handling, Oesterreich set and the small-business
                                // flag taken from Kleinunternehmerregelung.
                                Buchung = new Buchen.cBuchung(Einstellungen);
                                Buchung.Buchungszeilen = new List<Buchen.cBuchungszeile>();
                                Buchung.Datenbank = Einstellungen;
                                Buchung.Geaendert_Am = DateTime.Now;
                                Buchung.KeineOPVerwaltung = true;
                                Buchung.Kleinunternehmerregelung = Kleinunternehmerregelung;
                                Buchung.Oesterreich = true;
                                Buchung.Systembenutzer = Systembenutzer;
                                Buchung.Stapelbuchung = true;
                                Buchung.Stapelnummer = stapel;
                            }


                            // Every L line becomes its own booking line, with the voucher circle
                            // passed in rather than one read from the file.
                            Buchen.cBuchungszeile Buchungszeile = new Buchen.cBuchungszeile();

                            Buchungszeile.datenbank = Einstellungen;


                            Buchungszeile.Belegdatum = QuavoLix.cHelper.VarToDate(split[1].Trim());

                            Buchungszeile.Belegkreis = belegkreis;

                            Buchungszeile.Belegnummer = split[2].Trim();
                            Buchungszeile.Buchungstext = split[5].Trim();




                            // Normal lines resolve both account numbers over the shared
                            // connection. Continuation lines copy the side marked "*" from the
                            // booking's first line and get no accounts set here when the booking
                            // has no lines yet.
                            if (multiBuchung == false)
                            {
                                Buchungszeile.Sollkonto_Nr = nrZuKontonummer(split[3].Trim(), Einstellungen.Conn);
                                Buchungszeile.Habenkonto_Nr = nrZuKontonummer(split[4].Trim(), Einstellungen.Conn);
                            }
                            else if (split[3].Trim().Equals("*"))
                            {
                                if (Buchung.Buchungszeilen.Count > 0)
                                {
                                    Buchungszeile.Sollkonto_Nr = Buchung.Buchungszeilen[0].Sollkonto_Nr;
                                    Buchungszeile.Habenkonto_Nr = nrZuKontonummer(split[4].Trim(), Einstellungen.Conn);
                                }
                            }
                            else
                            {
                                if (Buchung.Buchungszeilen.Count > 0)
                                {
                                    Buchungszeile.Sollkonto_Nr = nrZuKontonummer(split[3].Trim(), Einstellungen.Conn);
                                    Buchungszeile.Habenkonto_Nr = Buchung.Buchungszeilen[0].Habenkonto_Nr;
                                }

                            }

                            // All whitespace is removed from the amount before conversion, so a
                            // value such as "1 234.50" reaches VarToDbl as "1234.50".
                            Buchungszeile.Buchungsbetrag = QuavoLix.cHelper.VarToDbl(Regex.Replace(split[6], @"\s", "").Trim());

                            //ab hier optional

                            DateTime dt2;
                            // Column 12 becomes the value date only when it parses as a date later
                            // than the voucher date.
                            if (string.IsNullOrEmpty(split[12].Trim()) == false && DateTime.TryParse(split[12].Trim(), out dt2) == true)
                            {
                                if (dt2 > Buchungszeile.Belegdatum)
                                {
                                    Buchungszeile.Valutadatum = dt2;
                                }

                            }

                            // The open-item number from column 13 is copied as text, and may be
                            // empty.
                            Buchungszeile.OPNummer = split[13].Trim();



                            // Amount, tax rate and input-tax total are read again from columns 6
                            // to 8, with whitespace removed, for the tax checks below.
                            double dblBetrag = QuavoLix.cHelper.VarToDbl(Regex.Replace(split[6], @"\s", "").Trim());
                            double dblMwst = QuavoLix.cHelper.VarToDbl(Regex.Replace(split[7], @"\s", "").Trim());
                            double dblVStGesamt = QuavoLix.cHelper.VarToDbl(Regex.Replace(split[8], @"\s", "").Trim());


                            // With a tax rate in the file, an input tax on the line that differs
                            // from column 8 by more than 0.01 is replaced by the file value and
                            // marked manual: 20.00 against 20.02 is replaced, against 20.01 it is
                            // kept. If the line carries output tax at a rate other than column 7,
                            // it is dropped with a message written to sb.
                            if (dblMwst != 0)
                            {
                                if (Buchungszeile.Vorsteuer != 0 && Math.Abs(QuavoLix.cHelper.Round(Math.Abs(Buchungszeile.Vorsteuer) - dblVStGesamt, 2)) > 0.01)
                                {
                                    Buchungszeile.VorsteuerManuell = true;
                                    Buchungszeile.Vorsteuer = dblVStGesamt;
                                }
                                if (Buchungszeile.Umsatzsteuer != 0 && (QuavoLix.cHelper.Round(Buchungszeile.Umsatzsteuersatz - dblMwst, 2)) != 0)
                                {
                                    sb.Append(split[2].Trim() + ", der Steuersatz des bebuchten Kontos weicht vom Steuersatz in der Buchungsdatei ab, Zeile: " + lineNr.ToString());
                                    sb.Append(Environment.NewLine);
                                    continue;
                                }
                            }
                            else
                            {
                                // Without a tax rate, the file's input tax replaces the line's
                                // only when the line has a debit input-tax account and no credit
                                // output-tax account, using the same 0.01 tolerance.
                                if (Buchungszeile.SollVSt_verbuchen_auf_Konto != null && Buchungszeile.HabenUSt_verbuchen_auf_Konto == null && Math.Abs(QuavoLix.cHelper.Round(Math.Abs(Buchungszeile.Vorsteuer) - dblVStGesamt, 2)) > 0.01)
                                {
                                    Buchungszeile.VorsteuerManuell = true;
                                    Buchungszeile.Vorsteuer = dblVStGesamt;
                                }
                            }

                            // Lines missing either account are not added to the booking; each
                            // missing side is reported with the number as it appears in the file.
                            if (Buchungszeile.Sollkonto_Nr != null && Buchungszeile.Habenkonto_Nr != null)
                            {
                                Buchung.Buchungszeilen.Add(Buchungszeile);
                            }
                            else
                            {
                                if (Buchungszeile.Sollkonto_Nr == null)
                                {
                                    sbMeldung.Append(split[2].Trim() + ", das Sollkonto " + split[3].Trim() + " ist nicht vorhanden");
                                    sbMeldung.Append(Environment.NewLine);
                                }
                                if (Buchungszeile.Habenkonto_Nr == null)
                                {
                                    sbMeldung.Append(split[2].Trim() + ", das Habenkonto " + split[4].Trim() + " ist nicht vorhanden");
                                    sbMeldung.Append(Environment.NewLine);
                                }
                            }
                        }
                    }

                }

                // After the last line the pending booking still has to be posted, under the same
                // all-lines-valid rule; lineNr then holds the line count of the file.
                if (Buchung != null)
                {
                    if (Buchung.Buchungszeilen.Count > 0)
                    {
                        string meldung = string.Empty;
                        bool xok = true;
                        foreach (var item in Buchung.Buchungszeilen)
                        {
                            if (item.Validate(ref meldung, true) != Buchen.cBuchungszeile.enBuchungszeileFehlermeldungen.OK)
                            {
                                xok = false;
                                sbMeldung.Append(item.Belegnummer + " Fehler: " + meldung + ", Zeile: " + lineNr.ToString());
                                sbMeldung.Append(Environment.NewLine);
                            }
                        }
                        if (xok == true)
                        {
                            if (Buchung.Verbuchen(true, false, ref meldung))
                            {
                                sb.Append(Buchung.Buchungszeilen[0].Belegnummer + " erfolgreich verbucht");
                                sb.Append(Environment.NewLine);
                            }
                            else
                            {
                                sbMeldung.Append(Buchung.Buchungszeilen[0].Belegnummer + " Fehler: " + meldung + ", Zeile: " + lineNr.ToString());
                                sbMeldung.Append(Environment.NewLine);
                            }
                        }
                    }
                }
            }




            // Error messages first, followed by the contents of sb, as one text.
            return sbMeldung.Append(sb.ToString()).ToString();

        }

        /// <summary>
        /// Resolves an account number to its internal Nr on the caller's open connection,
        /// restricted to the client on SQL Server; callers check the result for null to detect an
        /// unknown account.
        /// </summary>
        private int? nrZuKontonummer(string kontonummer, RalvaFen.cConnection conn)
        {

            string sql = "SELECT Nr FROM Konten WHERE Kontonummer=@Kontonummer";

            if (Provider == RalvaFen.cConnection.enProvider.SQLServer)
            {
                sql += " AND Mandant=@Mandant";
            }

            using (RalvaFen.cCommand cmd = new RalvaFen.cCommand(sql, conn))
            {

                cmd.Parameters.Add(new RalvaFen.cParameter("@Kontonummer", kontonummer));

                if (Provider == RalvaFen.cConnection.enProvider.SQLServer)
                {
                    cmd.Parameters.Add(new RalvaFen.cParameter("@Mandant", MandantNr));
                }
                return QuavoLix.cHelper.VartoIntNull(cmd.ExecuteScalar());
            }
        }


        /// <summary>
        /// Same lookup as the overload above but on its own short-lived connection, for callers
        /// without an open connection such as the open-item imports.
        /// </summary>
        private int? nrZuKontonummer(string kontonummer)
        {
            using (RalvaFen.cConnection conn = new RalvaFen.cConnection(Provider, Connectionstring))
            {

                conn.Open();


                string sql = "SELECT Nr FROM Konten WHERE Kontonummer=@Kontonummer";

                if (Provider == RalvaFen.cConnection.enProvider.SQLServer)
                {
                    sql += " AND Mandant=@Mandant";
                }

                using (RalvaFen.cCommand cmd = new RalvaFen.cCommand(sql, conn))
                {
                    cmd.Parameters.Add(new RalvaFen.cParameter("@Kontonummer", kontonummer));

                    if (Provider == RalvaFen.cConnection.enProvider.SQLServer)
                    {
                        cmd.Parameters.Add(new RalvaFen.cParameter("@Mandant", MandantNr));
                    }


                    return QuavoLix.cHelper.VartoIntNull(cmd.ExecuteScalar());
                }
            }
        }


        /// <summary>
        /// Runs meldetraImport on a thread-pool thread; sakoArt selects customer or supplier
        /// records, ueberschreiben allows existing accounts to be updated, and sammelkonto is
        /// written to DBKontoNr of each record.
        /// </summary>
        public async Task<string> MeldetraImportAsync(string dateiname, SMST_Win1AFiBu.EnumKONTO_SAKO_ART sakoArt, bool ueberschreiben, int sammelkonto, IProgress<string> progress)
        {
            return await Task.Run(() =>
            {
                return meldetraImport(dateiname, sakoArt, ueberschreiben, sammelkonto, progress);
            });
        }

        /// <summary>
        /// Builds one suggestion per file line; it only reads from the database and saves nothing.
        /// </summary>
        public async Task<List<cEUFibuSachkontovorschlag>> SakoImportVorbereitenAsync(string dateiname, IProgress<string> progress)
        {
            return await Task.Run(() =>
            {
                return sakoImport(dateiname, progress);
            });
        }

        /// <summary>
        /// Saves the suggestions flagged Aktualisieren; the outcome for each one is written into
        /// its Meldung.
        /// </summary>
        public async Task<bool> SakoImportiernAsync(List<cEUFibuSachkontovorschlag> sachkonten, IProgress<string> progress)
        {
            return await Task.Run(() =>
            {
                return sakoImportieren(sachkonten, progress);
            });
        }

        /// <summary>
        /// Saves one group of ledger-account suggestions, writing the outcome into each
        /// suggestion's Meldung instead of throwing on save errors. The continue statements inside
        /// the switch below move on to the next suggestion of the foreach.
        /// </summary>
        private bool sakoGruppeImportieren(List<cEUFibuSachkontovorschlag> sachkonten, IProgress<string> progress)
        {
            foreach (var sachkonto in sachkonten)
            {
                progress.Report("Bearbeite Konto " + sachkonto.Kontonummer);

                if (sachkonto.Sachkontoart == null)
                {
                    sachkonto.Meldung = "Konto " + sachkonto.Kontonummer + ", es wurde keine Sachkontoart festgelegt";
                    continue;
                }

                if (sachkonto.Typ == null)
                {
                    sachkonto.Meldung = "Konto " + sachkonto.Kontonummer + ", es wurde kein Typ festgelegt";
                    continue;
                }

                // The messages here treat Sachkontoart 3 as revenue accounts, 4 as expense
                // accounts and Typ 2 as not taxable; that combination records a message on the
                // suggestion.
                if (sachkonto.Sachkontoart == 3 || sachkonto.Sachkontoart == 4)
                {
                    if (sachkonto.Typ == 2)
                    {
                        if (sachkonto.Sachkontoart == 3)
                        {
                            sachkonto.Meldung = "Ertragskonten können nicht als 'nicht steuerbar' definiert sein, hinterlegen Sie einen USt 0 % Satz ohne USt-Land und USt-KZ";
                        }
                        else
                        {
                            sachkonto.Meldung = "Aufwandskonten können nicht als 'nicht steuerbar' definiert sein, hinterlegen Sie einen VSt 0 % Satz ohne USt-Land und USt-KZ";
                        }
                    }
                }

                // For expense accounts with a USt key, a key of type EG rate or construction
                // services requires both a VSt and a USt posting account; without both the
                // suggestion is skipped with a message.
                if (sachkonto.USt != null && sachkonto.Sachkontoart == 4)
                {
                    cUSt ust = new cUSt(Connectionstring, Provider);
                    System.Collections.Specialized.ListDictionary Params = new System.Collections.Specialized.ListDictionary();
                    Params.Add("Nr", QuavoLix.cHelper.VarToInt(sachkonto.USt));
                    using (DataTable dtUst = ust.ErmittleTabellenWerte(Params, new string[] { "Typ" }))
                    {
                        if (dtUst.Rows.Count > 0)
                        {
                            SMST_Win1AFiBu.EnumUST_TYP typ = (SMST_Win1AFiBu.EnumUST_TYP)QuavoLix.cHelper.VarToInt(dtUst.Rows[0]["Typ"]);
                            if (typ == SMST_Win1AFiBu.EnumUST_TYP.UST_TYP_EG_Steuersatz || typ == SMST_Win1AFiBu.EnumUST_TYP.UST_TYP_Bauleistungen)
                            {
                                if (sachkonto.USt_verbuchen_auf_Konto == null || sachkonto.VSt_verbuchen_auf_Konto == null)
                                {
                                    sachkonto.Meldung = "Bei einem EG oder §19 Steursatz muss ein VSt und USt Konto hinterlegt werden";
                                    continue;
                                }
                            }
                        }

                    }
                }


                cSachkonto obj = new cSachkonto(Connectionstring, Provider);




                // Existing accounts are loaded by number, and by client on SQL Server, before
                // saving; the assignments below then overwrite the loaded values with those of the
                // suggestion.
                if (sachkonto.Vorhanden == true)
                {
                    ListDictionary Params = new ListDictionary();
                    Params.Add("Kontonummer", sachkonto.Kontonummer);
                    if (Provider == RalvaFen.cConnection.enProvider.SQLServer)
                    {
                        Params.Add("Mandant", MandantNr);
                    }
                    obj.LoadFromDB(null, Params);
                }



                obj.Kontonummer = sachkonto.Kontonummer;
                obj.Bezeichnung = sachkonto.Bezeichnung;
                obj.Typ = QuavoLix.cHelper.VarToInt(sachkonto.Typ);
                obj.Sachkontoart = QuavoLix.cHelper.VarToInt(sachkonto.Sachkontoart);
                obj.USt = sachkonto.USt;
                obj.VSt_verbuchen_auf_Konto = sachkonto.VSt_verbuchen_auf_Konto;
                obj.USt_verbuchen_auf_Konto = sachkonto.USt_verbuchen_auf_Konto;
                obj.Umsatzsteuerland = sachkonto.Umsatzsteuerland;
                obj.Umsatzsteuerkennzahl = QuavoLix.cHelper.VarToShortNull(sachkonto.Umsatzsteuerkennzahl);
                obj.Zahllastkonto = sachkonto.Zahllastkonto;
                obj.Geaendert_am = DateTime.Now;
                obj.Geaendert_von = Systembenutzer;
                obj.Verrechnungskonto_FA = sachkonto.Verrechnungskonto_FA;
                // Client and fiscal year are set only for SQL Server.
                if (Provider == RalvaFen.cConnection.enProvider.SQLServer)
                {
                    obj.Mandant = MandantNr;
                    obj.Wirtschaftsjahr = Wirtschaftsjahr;
                }

                try
                {
                    // Four validation results stop the save with a message; any other result
                    // saves. After a save the suggestion is marked present, no longer to be
                    // updated, and takes the internal Nr of the saved account.
                    switch (obj.ValidateObject())
                    {
                        case cSachkonto.enValidation.KontonummerAlphanummerisch:
                            sachkonto.Meldung = "Alphanummerische Kontonummern sind nicht erlaubt";
                            continue;
                        case cSachkonto.enValidation.KeineUSt:
                            sachkonto.Meldung = "Einem Konto vom Typ Vorsteuer oder Umsatzsteuer muss ein USt-Schlüssel zugeordnet sein";
                            continue;
                        case cSachkonto.enValidation.KeinUStKonto:
                            sachkonto.Meldung = "Sie müssen ein Konto angeben, auf das die Umsatzsteuer gebucht werden soll";
                            continue;
                        case cSachkonto.enValidation.KeinVStKonto:
                            sachkonto.Meldung = "Sie müssen ein Konto angeben, auf das die Vorsteuer gebucht werden soll";
                            continue;
                        default:
                            obj.SaveToDB(null, null);
                            if (sachkonto.Vorhanden == true)
                            {
                                sachkonto.Meldung = "Konto " + sachkonto.Kontonummer + " wurde aktualisiert";
                            }
                            else
                            {
                                sachkonto.Meldung = "Konto " + sachkonto.Kontonummer + " wurde neu angelegt";
                            }
                            sachkonto.Aktualisieren = false;
                            sachkonto.Vorhanden = true;
                            sachkonto.Nr = obj.Nr;
                            break;
                    }

                }
                catch (Exception ex)
                {
                    // Save failures are reported on the suggestion with wording for update or new
                    // account, and the loop continues with the next suggestion.
                    if (sachkonto.Vorhanden == true)
                    {
                        sachkonto.Meldung = "Konto " + sachkonto.Kontonummer + " Fehler beim Aktualisieren: " + ex.Message;
                    }
                    else
                    {
                        sachkonto.Meldung = "Konto " + sachkonto.Kontonummer + " Fehler bei der Neuanlage: " + ex.Message;
                    }
                }

            }
            // Returns true once the whole group has been processed.
            return true;
        }

        /// <summary>
        /// Saves suggestions flagged Aktualisieren in a fixed order of account kinds, one group per
        /// call. Each FindAll runs after the previous group is saved, and a save clears
        /// Aktualisieren, so a suggestion saved in one group is not selected again. Suggestions
        /// with no kind or a kind outside these groups are not saved and keep their Meldung.
        /// </summary>
        private bool sakoImportieren(List<cEUFibuSachkontovorschlag> sachkonten, IProgress<string> progress)
        {


            var sakoGruppen = sachkonten.FindAll(x => x.Aktualisieren == true && x.Sachkontoart == (int)cSachkonto.en_SachKontoArt.Eroeff_Abschluss);

            sakoGruppeImportieren(sakoGruppen, progress);

            var sakoGruppen1 = sachkonten.FindAll(x => x.Aktualisieren == true && x.Sachkontoart == (int)cSachkonto.en_SachKontoArt.Reserve);

            sakoGruppeImportieren(sakoGruppen1, progress);

            var sakoGruppen2 = sachkonten.FindAll(x => x.Aktualisieren == true && x.Sachkontoart == (int)cSachkonto.en_SachKontoArt.Kostenstelle);

            sakoGruppeImportieren(sakoGruppen2, progress);

            var sakoGruppen3 = sachkonten.FindAll(x => x.Aktualisieren == true && x.Sachkontoart == (int)cSachkonto.en_SachKontoArt.Bilanzkonto);

            sakoGruppeImportieren(sakoGruppen3, progress);

            var sakoGruppen4 = sachkonten.FindAll(x => x.Aktualisieren == true && x.Sachkontoart == (int)cSachkonto.en_SachKontoArt.Privatentnahme);

            sakoGruppeImportieren(sakoGruppen4, progress);

            var sakoGruppen5 = sachkonten.FindAll(x => x.Aktualisieren == true && x.Sachkontoart == (int)cSachkonto.en_SachKontoArt.Privateinlage);

            sakoGruppeImportieren(sakoGruppen5, progress);

            var sakoGruppen6 = sachkonten.FindAll(x => x.Aktualisieren == true && x.Sachkontoart == (int)cSachkonto.en_SachKontoArt.Kassa_Bank_Konto);

            sakoGruppeImportieren(sakoGruppen6, progress);

            var sakoGruppen7 = sachkonten.FindAll(x => x.Aktualisieren == true && x.Sachkontoart == (int)cSachkonto.en_SachKontoArt.Steuerkonto);

            sakoGruppeImportieren(sakoGruppen7, progress);

            var sakoGruppen8 = sachkonten.FindAll(x => x.Aktualisieren == true && x.Sachkontoart == (int)cSachkonto.en_SachKontoArt.Anlage_Konto);

            sakoGruppeImportieren(sakoGruppen8, progress);

            var sakoGruppen9 = sachkonten.FindAll(x => x.Aktualisieren == true && x.Sachkontoart == (int)cSachkonto.en_SachKontoArt.Kreditorenkonto);

            sakoGruppeImportieren(sakoGruppen9, progress);

            var sakoGruppen10 = sachkonten.FindAll(x => x.Aktualisieren == true && x.Sachkontoart == (int)cSachkonto.en_SachKontoArt.Debitorenkonto);

            sakoGruppeImportieren(sakoGruppen10, progress);

            // Kind 2 is compared as a plain number; it is the kind sakoAnlegen gives new accounts
            // whose number starts with 0, 1, 3 or 9.
            var sakoGruppen11 = sachkonten.FindAll(x => x.Aktualisieren == true && x.Sachkontoart == 2);

            sakoGruppeImportieren(sakoGruppen11, progress);

            var sakoGruppen12 = sachkonten.FindAll(x => x.Aktualisieren == true && x.Sachkontoart == (int)cSachkonto.en_SachKontoArt.Aufwandskonto);

            sakoGruppeImportieren(sakoGruppen12, progress);

            var sakoGruppen13 = sachkonten.FindAll(x => x.Aktualisieren == true && x.Sachkontoart == (int)cSachkonto.en_SachKontoArt.Ertragskonto);

            sakoGruppeImportieren(sakoGruppen13, progress);

            return true;
        }

        /// <summary>
        /// Turns every file line into an account suggestion; if the file cannot be read, an empty
        /// list is returned without any message.
        /// </summary>
        private List<cEUFibuSachkontovorschlag> sakoImport(string dateiname, IProgress<string> progress)
        {
            List<cEUFibuSachkontovorschlag> sakoVorschlaege = new List<cEUFibuSachkontovorschlag>();

            int lineNr = 0;
            int lines = 0;
            try
            {
                lines = File.ReadAllLines(dateiname).Length;
            }
            catch
            {
                return sakoVorschlaege;
            }
            using (StreamReader sr = new StreamReader(dateiname, Encoding.Default))
            {
                while (sr.Peek() != -1)
                {
                    lineNr++;
                    progress.Report("Verarbeite Zeile " + lineNr.ToString() + " von " + lines.ToString());
                    string[] split = sr.ReadLine().Split(';');

                    // The line number is passed on but sakoAnlegen does not use it in the
                    // suggestion.
                    sakoVorschlaege.Add(sakoAnlegen(split,lineNr));

                }
            }
            return sakoVorschlaege;
        }

        /// <summary>
        /// Creates or updates customer or supplier accounts line by line according to sakoArt; for
        /// any other sakoArt the lines are read but add nothing to the report.
        /// </summary>
        private string meldetraImport(string dateiname, SMST_Win1AFiBu.EnumKONTO_SAKO_ART sakoArt, bool ueberschreiben, int sammelkonto, IProgress<string> progress)
        {
            StringBuilder sb = new StringBuilder();

            int lineNr = 0;
            int lines = 0;
            try
            {
                lines = File.ReadAllLines(dateiname).Length;
            }
            catch
            {
                return "Auf die Imortdatei kann nicht zugegriffen werden, prüfen Sie ob diese durch eine andere Anwendung exklusiv geöffnet ist";
            }
            using (StreamReader sr = new StreamReader(dateiname, Encoding.Default))
            {
                while (sr.Peek() != -1)
                {
                    lineNr++;
                    progress.Report("Verarbeite Zeile " + lineNr.ToString() + " von " + lines.ToString());
                    string[] split = sr.ReadLine().Split(';');
                    switch (sakoArt)
                    {
                        case SMST_Win1AFiBu.EnumKONTO_SAKO_ART.KONTO_SAKO_ART_Debitorenkonto:
                            // Each helper returns one message for its line; the newline is added
                            // here.
                            sb.Append(debitorAnlegen(split,ueberschreiben, sammelkonto, lineNr));
                            sb.Append(Environment.NewLine);
                            break;
                        case SMST_Win1AFiBu.EnumKONTO_SAKO_ART.KONTO_SAKO_ART_Kreditorenkonto:
                            sb.Append(kreditorAnlegen(split, ueberschreiben, sammelkonto, lineNr));
                            sb.Append(Environment.NewLine);
                            break;
                    }
                }
            }
            return sb.ToString();
        }

        /// <summary>
        /// Creates, or when allowed updates, one customer account and returns one message. Columns:
        /// 0 number, 2 name, 3 addition, 4 street, 5 postcode, 6 city, 7 country, 13 discount days,
        /// 14 net days, 15 discount, 17 UID, 18 currency code, 22 contact, 24 phone, 25 fax, 26
        /// e-mail, 27 remark, 30 one-time account, 36 IBAN, 53 posting block, 54 account holder, 62
        /// and 63 direct debit. Every step runs inside the try, so any exception, a short line
        /// included, comes back as a message.
        /// </summary>
        private string debitorAnlegen(string[] split, bool ueberschreiben, int sammelkonto, int zeilennummer)
        {
            try
            {
                bool xUeberschreiben = false;
                using (RalvaFen.cConnection conn = new RalvaFen.cConnection(Provider, Connectionstring))
                {
                    conn.Open();


                    // Counts accounts with this number, per client on SQL Server: an existing one
                    // yields an error message unless ueberschreiben is set, in which case it is
                    // loaded and updated below.
                    string sql = "SELECT COUNT(Nr) FROM Konten WHERE Kontonummer=@Kontonummer";

                    if (Provider == RalvaFen.cConnection.enProvider.SQLServer)
                    {
                        sql += " AND Mandant=@Mandant";
                    }

                    using (RalvaFen.cCommand cmd = new RalvaFen.cCommand(sql, conn))
                    {
                        cmd.Parameters.Add(new RalvaFen.cParameter("@Kontonummer", split[0]));

                        if (Provider == RalvaFen.cConnection.enProvider.SQLServer)
                        {
                            cmd.Parameters.Add(new RalvaFen.cParameter("@Mandant", MandantNr));
                        }


                        int nr = QuavoLix.cHelper.VarToInt(cmd.ExecuteScalar());
                        if (ueberschreiben == false && nr > 0)
                        {
                            return "Kontonummer " + split[0] + " in Zeile " + zeilennummer.ToString() + ", das Konto bereits vorhanden";
                        }
                        if (ueberschreiben == true && nr > 0)
                        {
                            xUeberschreiben = true;
                        }
                    }
                }

                cDebitor konto = new cDebitor(Connectionstring, Provider);

                // An existing account may only be overwritten if it is a customer account;
                // otherwise the thrown exception ends in the catch below and becomes the line's
                // error message.
                if (xUeberschreiben == true)
                {
                    ListDictionary Params = new ListDictionary();
                    Params.Add("Kontonummer", split[0].Trim());
                    if (Provider == RalvaFen.cConnection.enProvider.SQLServer)
                    {
                        Params.Add("Mandant", MandantNr);
                    }
                    konto.LoadFromDB(null, Params);
                    if (konto.Sachkontoart != (int)SMST_Win1AFiBu.EnumKONTO_SAKO_ART.KONTO_SAKO_ART_Debitorenkonto)
                    {
                        throw new Exception("Kontonummer " + split[0] + " in Zeile " + zeilennummer.ToString() + ", das Konto ist bereits in der Buchhaltung vorhanden und nicht als Debitorenkonto definiert");
                    }
                }
                // These fields are set whether the account is new or loaded, so an update replaces
                // them with the file's values; the success message reads "angelegt" in both cases.
                konto.DBKontoNr = sammelkonto;
                if (Provider == RalvaFen.cConnection.enProvider.SQLServer)
                {
                    konto.Mandant = MandantNr;
                }
                konto.Sachkontoart = (int)SMST_Win1AFiBu.EnumKONTO_SAKO_ART.KONTO_SAKO_ART_Debitorenkonto;
                konto.Kontonummer = split[0].Trim();
                konto.Bezeichnung = split[2].Trim();
                konto.Firmenname = split[2].Trim();
                konto.Zusatz = split[3].Trim();
                konto.Strasse = split[4].Trim();
                konto.PLZ = split[5].Trim();
                konto.Ort = split[6].Trim();
                konto.Land = split[7].Trim();
                konto.Tage1 = QuavoLix.cHelper.VarToInt(split[13].Trim());
                konto.Skonto1 = QuavoLix.cHelper.VarToDbl(split[15].Trim());
                konto.TageNetto = QuavoLix.cHelper.VarToInt(split[14].Trim());
                konto.UID = split[17].Trim();
                // The ISO code in column 18 is turned into the internal currency number; an empty
                // or unknown code leaves it null.
                konto.Waehrungennr = waehrungNr(split[18].Trim());
                konto.Ansprechpartner = split[22].Trim();
                konto.Telefon = split[24].Trim();
                konto.Fax = split[25].Trim();
                konto.EMailadresse = split[26].Trim();
                konto.Anmerkung = split[27].Trim();
                // Columns 30 and 53 are handed to VarToBool without trimming, unlike the text
                // columns.
                konto.Einmalkonto = QuavoLix.cHelper.VarToBool(split[30]);
                konto.IBAN = split[36].Trim();
                konto.Buchungssperre = QuavoLix.cHelper.VarToBool(split[53]);
                konto.Kontoinhaber_Zeile1 = split[54].Trim();

                // Direct debit is switched on only when both the reference (column 62) and its
                // signature date (column 63) are filled.
                if(split[62].Trim().Length > 0 && split[63].Trim().Length > 0)
                {
                    konto.Einzug = 1;
                    konto.EinzugVerfahren = 0;
                    konto.Konten_Zusatz.ReferenzZahlungsempfaenger = split[62].Trim();
                    konto.Konten_Zusatz.ReferenzUnterzeichnungsdatum = QuavoLix.cHelper.VarToDate(split[63].Trim());
                }

                konto.Geaendert_von = Systembenutzer;
                konto.Geaendert_am = DateTime.Now;
                konto.SaveToDB(null, null);
                return "Kontonummer " + split[0] + " in Zeile " + zeilennummer.ToString() + ", erfolgreich angelegt";

            }
            catch (Exception ex)
            {
                return "Kontonummer " + split[0] + " in Zeile " + zeilennummer.ToString() + ", Fehler: " + ex.Message;

            }
        }

        /// <summary>
        /// Supplier counterpart of debitorAnlegen with the same columns, except that no
        /// direct-debit data is read and an existing account must be a supplier account.
        /// </summary>
        private string kreditorAnlegen(string[] split, bool ueberschreiben, int sammelkonto, int zeilennummer)
        {
            try
            {
                bool xUeberschreiben = false;
                using (RalvaFen.cConnection conn = new RalvaFen.cConnection(Provider, Connectionstring))
                {
                    conn.Open();


                    string sql = "SELECT COUNT(Nr) FROM Konten WHERE Kontonummer=@Kontonummer";

                    if (Provider == RalvaFen.cConnection.enProvider.SQLServer)
                    {
                        sql += " AND Mandant=@Mandant";
                    }

                    using (RalvaFen.cCommand cmd = new RalvaFen.cCommand(sql, conn))
                    {
                        cmd.Parameters.Add(new RalvaFen.cParameter("@Kontonummer", split[0]));

                        if (Provider == RalvaFen.cConnection.enProvider.SQLServer)
                        {
                            cmd.Parameters.Add(new RalvaFen.cParameter("@Mandant", MandantNr));
                        }


                        int nr = QuavoLix.cHelper.VarToInt(cmd.ExecuteScalar());
                        if (ueberschreiben == false && nr > 0)
                        {
                            return "Kontonummer " + split[0] + " in Zeile " + zeilennummer.ToString() + ", das Konto bereits vorhanden";
                        }
                        if (ueberschreiben == true && nr > 0)
                        {
                            xUeberschreiben = true;
                        }
                    }
                }

                cKreditor konto = new cKreditor(Connectionstring, Provider);

                if (xUeberschreiben == true)
                {
                    ListDictionary Params = new ListDictionary();
                    Params.Add("Kontonummer", split[0].Trim());
                    if (Provider == RalvaFen.cConnection.enProvider.SQLServer)
                    {
                        Params.Add("Mandant", MandantNr);
                    }
                    konto.LoadFromDB(null, Params);
                    if (konto.Sachkontoart != (int)SMST_Win1AFiBu.EnumKONTO_SAKO_ART.KONTO_SAKO_ART_Kreditorenkonto)
                    {
                        throw new Exception("Kontonummer " + split[0] + " in Zeile " + zeilennummer.ToString() + ", das Konto ist bereits in der Buchhaltung vorhanden und nicht als Kreditorenkonto definiert");
                    }
                }
                konto.DBKontoNr = sammelkonto;
                if (Provider == RalvaFen.cConnection.enProvider.SQLServer)
                {
                    konto.Mandant = MandantNr;
                }
                konto.Sachkontoart = (int)SMST_Win1AFiBu.EnumKONTO_SAKO_ART.KONTO_SAKO_ART_Kreditorenkonto;
                konto.Kontonummer = split[0].Trim();
                konto.Bezeichnung = split[2].Trim();
                konto.Firmenname = split[2].Trim();
                konto.Zusatz = split[3].Trim();
                konto.Strasse = split[4].Trim();
                konto.PLZ = split[5].Trim();
                konto.Ort = split[6].Trim();
                konto.Land = split[7].Trim();
                konto.Tage1 = QuavoLix.cHelper.VarToInt(split[13].Trim());
                konto.Skonto1 = QuavoLix.cHelper.VarToDbl(split[15].Trim());
                konto.TageNetto = QuavoLix.cHelper.VarToInt(split[14].Trim());
                konto.UID = split[17].Trim();
                konto.Waehrungennr = waehrungNr(split[18].Trim());
                konto.Ansprechpartner = split[22].Trim();
                konto.Telefon = split[24].Trim();
                konto.Fax = split[25].Trim();
                konto.EMailadresse = split[26].Trim();
                konto.Anmerkung = split[27].Trim();
                konto.Einmalkonto = QuavoLix.cHelper.VarToBool(split[30]);
                konto.IBAN = split[36].Trim();
                konto.Buchungssperre = QuavoLix.cHelper.VarToBool(split[53]);
                konto.Kontoinhaber_Zeile1 = split[54].Trim();



                konto.Geaendert_am = DateTime.Now;
                konto.Geaendert_von = Systembenutzer;
                konto.SaveToDB(null, null);
                return "Kontonummer " + split[0] + " in Zeile " + zeilennummer.ToString() + ", erfolgreich angelegt";

            }
            catch (Exception ex)
            {
                return "Kontonummer " + split[0] + " in Zeile " + zeilennummer.ToString() + ", Fehler: " + ex.Message;

            }
        }

        /// <summary>
        /// Builds the suggestion for one ledger-account line. If the number in column 0 already
        /// exists, its stored settings are returned with the name from column 2 and Vorhanden set;
        /// otherwise a new suggestion is derived from the number's first digit and the type code in
        /// column 5.
        /// </summary>
        private cEUFibuSachkontovorschlag sakoAnlegen(string[] split, int zeilennummer)
        {
            using (RalvaFen.cConnection conn = new RalvaFen.cConnection(Provider, Connectionstring))
            {
                conn.Open();


                string sql = "SELECT Nr, Kontonummer, Bezeichnung, Sachkontoart, USt, Typ, Sachkontoart, VSt_verbuchen_auf_Konto, USt_verbuchen_auf_Konto, Zahllastkonto, Verrechnungskonto_FA, Umsatzsteuerkennzahl, Umsatzsteuerland FROM Konten WHERE Kontonummer=@Kontonummer";

                if (Provider == RalvaFen.cConnection.enProvider.SQLServer)
                {
                    sql += " AND Mandant=@Mandant";
                }

                using (RalvaFen.cCommand cmd = new RalvaFen.cCommand(sql, conn))
                {
                    cmd.Parameters.Add(new RalvaFen.cParameter("@Kontonummer", split[0]));

                    if (Provider == RalvaFen.cConnection.enProvider.SQLServer)
                    {
                        cmd.Parameters.Add(new RalvaFen.cParameter("@Mandant", MandantNr));
                    }


                    DbDataReader dr = cmd.ExecuteReader();

                    if (dr.HasRows == true)
                    {
                        dr.Read();

                        // For an existing account only the name comes from the file; kind, type,
                        // tax key and posting accounts keep their stored values.
                        return new cEUFibuSachkontovorschlag()
                        {
                            Kontonummer = QuavoLix.cHelper.VarToString(dr["Kontonummer"]),
                            Bezeichnung = split[2].Trim(),
                            Sachkontoart = QuavoLix.cHelper.VarToInt(dr["Sachkontoart"]),
                            USt = QuavoLix.cHelper.VartoIntNull(dr["Ust"]),
                            Typ = QuavoLix.cHelper.VarToInt(dr["Typ"]),
                            VSt_verbuchen_auf_Konto = QuavoLix.cHelper.VartoIntNull(dr["VSt_verbuchen_auf_Konto"]),
                            USt_verbuchen_auf_Konto = QuavoLix.cHelper.VartoIntNull(dr["USt_verbuchen_auf_Konto"]),
                            Zahllastkonto = QuavoLix.cHelper.VarToBool(dr["Zahllastkonto"]),
                            Verrechnungskonto_FA = QuavoLix.cHelper.VarToBool(dr["Verrechnungskonto_FA"]),
                            Umsatzsteuerkennzahl = QuavoLix.cHelper.VartoIntNull(dr["Umsatzsteuerkennzahl"]),
                            Umsatzsteuerland = QuavoLix.cHelper.VartoIntNull(dr["Umsatzsteuerland"]),
                            Vorhanden = true
                        };

                    }

                }
            }

            // A new suggestion starts with number and name from the file; kind and type are filled
            // in below where the file gives a known value.
            cEUFibuSachkontovorschlag neueVorlage = new cEUFibuSachkontovorschlag();
            neueVorlage.Kontonummer = split[0].Trim();
            neueVorlage.Bezeichnung = split[2].Trim();

            // Kind from the first digit: 0, 1, 3 and 9 give 2, 4 gives 3, 5 and 7 give 4; for
            // example "4000" becomes kind 3. Other digits leave the kind unset, and such a
            // suggestion is not picked up by sakoImportieren.
            switch (neueVorlage.Kontonummer.Substring(0, 1)) {
                case "0":
                case "1":
                case "3":
                case "9":
                    neueVorlage.Sachkontoart = 2;
                    break;
                case "4":
                    neueVorlage.Sachkontoart = 3;
                    break;
                case "5":
                case "7":
                    neueVorlage.Sachkontoart = 4;
                    break;
                default:
                    break;
            }
                
            

            // Type from column 5: 0 gives 2, 128 gives 1, 34 and 36 give 0; any other code leaves
            // the type unset, which sakoGruppeImportieren reports as missing.
            int kontoTyp = QuavoLix.cHelper.VarToInt(split[5].Trim());
            switch (kontoTyp)
            {
                case 0:
                    neueVorlage.Typ = 2;
                    break;
                case 128:
                    neueVorlage.Typ = 1;
                    break;
                case 34:
                    neueVorlage.Typ = 0;
                    break;
                case 36:
                    neueVorlage.Typ = 0;
                    break;
                default:
                    break;
            }

            return neueVorlage;
        }

        /// <summary>
        /// Maps an ISO currency code to the currency's internal number, per client on SQL Server;
        /// an empty code or no matching row returns null.
        /// </summary>
        private short? waehrungNr(string isocode)
        {
            if (string.IsNullOrEmpty(isocode))
                return null;

            ListDictionary Params = new ListDictionary();

            cWaehrung wa = new cWaehrung(Connectionstring, Provider);
            Params = new ListDictionary();
            Params.Add("ISOCode", isocode);
            if (Provider==RalvaFen.cConnection.enProvider.SQLServer)
            {
                Params.Add("Mandant", MandantNr);
            }
            using (DataTable dt = wa.ErmittleTabellenWerte(Params, new string[] { "Nr" }))
            {
                if (dt.Rows.Count > 0)
                {
                    return QuavoLix.cHelper.VarToShortNull(dt.Rows[0]["Nr"]);
                }
            }
            return null;
        }



    }
}
