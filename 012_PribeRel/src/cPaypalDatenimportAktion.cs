/*
 * Reads a PayPal monthly statement CSV into row objects, then posts bookings for each row. Each
 * row gets up to three batch bookings: the main amount against the PayPal clearing account, the
 * PayPal fee, and the shipping/handling fee. The account numbers, the client, the separators, the
 * date format and the booking-text template must all be set before the import runs. Each row opens
 * its own database context, and a failure on one row is logged without stopping later rows. The
 * method returns a text log, and FehlerAufgetreten records whether reading or any row threw.
 */
using QuavoLix;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using System.IO;
using PribeRel.Buchen;

namespace PribeRel
{
    /// <summary>
    /// Configure the properties, then call PaypalMonthlyStatementVerbuchen or its async wrapper
    /// once per file. FehlerAufgetreten is only ever set to true, so a reused instance keeps that
    /// flag from earlier imports.
    /// </summary>
    public sealed class cPaypalDatenimportAktion
    {
        public int PayPalVerrechnungsKonto { get; set; }
        public int Bankkonto { get; set; }
        public int? Gebuehrenkonto { get; set; }
        public int? VersandBearbeitungsgebuehrKonto { get; set; }
        public int StapelNr { get; set; }
        /// <summary>
        /// erloeskontoErmitteln scans this list in order and returns the first account whose joined
        /// tax record has the computed rate. If two accounts share a rate, the earlier one wins.
        /// </summary>
        public List<cSachkonto> Erloeskonten { get; set; }      //nur die mit gültigem Steuersatz anführen 
        public char Spaltentrennzeichen { get; set; }
        public RalvaFen.cConnection.enProvider Provider { get; set; }
        public string Connectionstring { get; set; }
        public string KoreConnectionstring { get; set; }
        public cMandant Mandant { get; set; }
        public int? Wirtschaftsjahr { get; set; }
        public bool Kleinunternehmer { get; set; }
        public string SystembenutzerBezeichnung { get; set; }
        public string Belegkreis { get; set; }
        public string Tausendertrennzeichen { get; set; }
        public string Dezimaltrennzeichen { get; set; }
        public string BuchungstextAutomatik { get; set; }
        /// <summary>
        /// Matched exactly with the invariant culture, so the first column must contain only the
        /// date in this pattern.
        /// </summary>
        public string Datumsformat { get; set; } = "dd.MM.yyyy";
        /// <summary>
        /// Set when the file cannot be read or a row throws. A booking that Verbuchen rejects is
        /// logged but does not set this flag.
        /// </summary>
        public bool FehlerAufgetreten { get; private set; }

        public async Task<string> PaypalMonthlyStatementVerbuchenAsync(string datei)
        {
            // Runs the synchronous import on the thread pool, reading the instance properties
            // while it runs. They should not be changed until the task completes.
            return await Task.Run(() => { return PaypalMonthlyStatementVerbuchen(datei); });
        }

        public string PaypalMonthlyStatementVerbuchen(string datei)
        {
            StringBuilder protokoll = new StringBuilder();

            List<cPaypalMonthlyStatementZeile> liste = null;

            try
            {
                // The whole file is parsed before anything is posted. A bad date, number or column
                // count in any row therefore aborts the import with no bookings made.
                liste = paypalMonthlyStatementZeilen(datei);
            }
            catch (Exception ex)
            {
                this.FehlerAufgetreten = true;
                return "Fehler beim Einlesen der Datei, " + ex.Message;
            }

            foreach (cPaypalMonthlyStatementZeile zeile in liste)
            {
                try
                {
                    // A fresh database context is prepared for every row and disposed when the row
                    // finishes, whether it succeeds or throws.
                    using (SMSDatenbank datenbank = SMSDatenbank.AktuelleDBVorbereiten(this.Connectionstring, this.KoreConnectionstring, this.Provider, this.Mandant.Nr, this.Wirtschaftsjahr, true))
                    {
                        //Buchung 
                        int? erloeskonto_Nr = null;

                        // Rows without a bank name are treated as sales, and their counter account
                        // is chosen by tax rate. Rows that carry a bank name are booked against
                        // the configured bank account instead.
                        if (string.IsNullOrEmpty(zeile.NameBank))
                        {
                            erloeskonto_Nr = erloeskontoErmitteln(zeile.Brutto, zeile.Umsatzsteuer);

                            if (erloeskonto_Nr.HasValue == false)
                            {
                                // Caught by the row-level catch below. That skips the row's
                                // bookings, logs the transaction code and sets FehlerAufgetreten
                                // before the loop continues.
                                throw new Exception("Zu der Transaktion " + zeile.Transaktionscode + " kann kein Erlöskonto ermittelt werden");
                            }
                        }
                        else
                        {
                            erloeskonto_Nr = Bankkonto;
                        }

                        cBuchung buchung = new cBuchung(datenbank)
                        {
                            Istversteuerung = this.Mandant.Istversteuerung,
                            Belegdatum = zeile.Datum,
                            Oesterreich = this.Mandant.Oesterreichische_Version,
                            Systembenutzer = this.SystembenutzerBezeichnung,
                            Stapelbuchung = true,
                            Stapelnummer = this.StapelNr
                        };

                        cBuchungszeile erloeszeile = new cBuchungszeile();
                        erloeszeile.Istversteuerung = this.Mandant.Istversteuerung;
                        erloeszeile.KeineSteuerberechnung = this.Kleinunternehmer;
                        erloeszeile.datenbank = datenbank;
                        erloeszeile.Belegdatum = zeile.Datum;
                        erloeszeile.Belegkreis = this.Belegkreis;
                        // A voucher number is requested separately for each booking. The main
                        // booking is posted before the fee bookings request theirs.
                        erloeszeile.Belegnummer = Buchen.cBuchenHelper.BelegnummerErmitteln(this.Belegkreis, datenbank.Conn, this.Mandant.Nr, this.Wirtschaftsjahr);
                        erloeszeile.oesterreich = this.Mandant.Oesterreichische_Version;

                        // The sign of Netto sets the direction. A positive Netto debits the PayPal
                        // clearing account and credits the counter account. Zero or negative swaps
                        // debit and credit.
                        if (zeile.Netto > 0)      //erhalten 
                        {
                            erloeszeile.Sollkonto_Nr = this.PayPalVerrechnungsKonto;
                            erloeszeile.Habenkonto_Nr = erloeskonto_Nr;
                        }
                        else
                        {
                            erloeszeile.Sollkonto_Nr = erloeskonto_Nr;
                            erloeszeile.Habenkonto_Nr = this.PayPalVerrechnungsKonto;
                        }

                        // For bank rows the gross amount is negated. For example, a bank row with
                        // Brutto -100 and a negative Netto books 100 as a debit to Bankkonto and a
                        // credit to the PayPal account. For all other rows Brutto keeps its sign.
                        if (erloeskonto_Nr == this.Bankkonto)
                        {
                            erloeszeile.Buchungsbetrag = zeile.Brutto * -1;
                        }
                        else
                        {
                            erloeszeile.Buchungsbetrag = zeile.Brutto;
                        }

                        erloeszeile.Buchungstext = buchungstextErstellen(zeile);

                        buchung.Buchungszeilen = new List<cBuchungszeile>();
                        buchung.Buchungszeilen.Add(erloeszeile);

                        string fehler = string.Empty;

                        // A rejected booking only adds a log line. The fee bookings below are
                        // still attempted for the same row.
                        if (!buchung.Verbuchen(true, false, ref fehler))
                        {
                            protokoll.Append("Fehler beim Verbuchen des Paypal Umsatzes " + zeile.Transaktionscode + ", " + fehler + Environment.NewLine);
                        }
                        else
                        {
                            protokoll.Append("Paypal Umsatz in der Höhe von " + string.Format("{0:n2}", zeile.Brutto) + " für den Transaktionscode " + zeile.Transaktionscode + " mit Buchung " + erloeszeile.Belegkreis + erloeszeile.Belegnummer + " verbucht" + Environment.NewLine);
                        }

                        // The fee is booked only when a fee account is configured and the fee is
                        // non-zero. Its sign is flipped, so a fee of -0.65 books 0.65 as a debit
                        // to Gebuehrenkonto and a credit to the PayPal account.
                        if (Gebuehrenkonto.HasValue && zeile.Gebuehr != 0)
                        {
                            cBuchung buchgebuehr = new cBuchung(datenbank)
                            {
                                Belegdatum = zeile.Datum,
                                Oesterreich = this.Mandant.Oesterreichische_Version,
                                Systembenutzer = this.SystembenutzerBezeichnung,
                                Stapelbuchung = true,
                                Stapelnummer = this.StapelNr,
                                Istversteuerung = this.Mandant.Istversteuerung
                            };

                            // The same variable is reused so that the log line below reports this
                            // booking's own voucher circle and number.
                            erloeszeile = new cBuchungszeile();
                            erloeszeile.Istversteuerung = this.Mandant.Istversteuerung;
                            erloeszeile.KeineSteuerberechnung = this.Kleinunternehmer;
                            erloeszeile.datenbank = datenbank;
                            erloeszeile.Belegdatum = zeile.Datum;
                            erloeszeile.Belegkreis = this.Belegkreis;
                            erloeszeile.Belegnummer = Buchen.cBuchenHelper.BelegnummerErmitteln(this.Belegkreis, datenbank.Conn, this.Mandant.Nr, this.Wirtschaftsjahr);
                            erloeszeile.oesterreich = this.Mandant.Oesterreichische_Version;

                            erloeszeile.Sollkonto_Nr = this.Gebuehrenkonto;
                            erloeszeile.Habenkonto_Nr = this.PayPalVerrechnungsKonto;

                            erloeszeile.Buchungsbetrag = zeile.Gebuehr * -1;
                            erloeszeile.Buchungstext = buchungstextErstellen(zeile);

                            buchgebuehr.Buchungszeilen = new List<cBuchungszeile>();
                            buchgebuehr.Buchungszeilen.Add(erloeszeile);

                            fehler = string.Empty;

                            if (!buchgebuehr.Verbuchen(true, false, ref fehler))
                            {
                                protokoll.Append("Fehler beim Verbuchen der Paypal Gebühr " + zeile.Transaktionscode + ", " + fehler + Environment.NewLine);
                            }
                            else
                            {
                                protokoll.Append("Paypal Gebühr in der Höhe von " + string.Format("{0:n2}", zeile.Gebuehr) + " für den Transaktionscode " + zeile.Transaktionscode + " mit Buchung " + erloeszeile.Belegkreis + erloeszeile.Belegnummer + " verbucht" + Environment.NewLine);
                            }
                        }

                        // This follows the same pattern as the fee, using the shipping/handling
                        // fee account and amount, negated.
                        if (VersandBearbeitungsgebuehrKonto.HasValue && zeile.VersandBearbeitungsgebuehr != 0)
                        {
                            cBuchung buchgebuehr = new cBuchung(datenbank)
                            {
                                Belegdatum = zeile.Datum,
                                Istversteuerung = this.Mandant.Istversteuerung,
                                Oesterreich = this.Mandant.Oesterreichische_Version,
                                Systembenutzer = this.SystembenutzerBezeichnung,
                                Stapelbuchung = true,
                                Stapelnummer = this.StapelNr
                            };

                            erloeszeile = new cBuchungszeile();
                            erloeszeile.Istversteuerung = this.Mandant.Istversteuerung;
                            erloeszeile.KeineSteuerberechnung = this.Kleinunternehmer;
                            erloeszeile.datenbank = datenbank;
                            erloeszeile.Belegdatum = zeile.Datum;
                            erloeszeile.Belegkreis = this.Belegkreis;
                            erloeszeile.Belegnummer = Buchen.cBuchenHelper.BelegnummerErmitteln(this.Belegkreis, datenbank.Conn, this.Mandant.Nr, this.Wirtschaftsjahr);
                            erloeszeile.oesterreich = this.Mandant.Oesterreichische_Version;

                            erloeszeile.Sollkonto_Nr = this.VersandBearbeitungsgebuehrKonto;
                            erloeszeile.Habenkonto_Nr = this.PayPalVerrechnungsKonto;

                            erloeszeile.Buchungsbetrag = zeile.VersandBearbeitungsgebuehr * -1;
                            erloeszeile.Buchungstext = buchungstextErstellen(zeile);

                            buchgebuehr.Buchungszeilen = new List<cBuchungszeile>();
                            buchgebuehr.Buchungszeilen.Add(erloeszeile);

                            fehler = string.Empty;

                            if (!buchgebuehr.Verbuchen(true, false, ref fehler))
                            {
                                protokoll.Append("Fehler beim Verbuchen der Paypal Versandgebühr " + zeile.Transaktionscode + ", " + fehler + Environment.NewLine);
                            }
                            else
                            {
                                protokoll.Append("Paypal Versandgebühr in der Höhe von " + string.Format("{0:n2}", zeile.VersandBearbeitungsgebuehr) + " für den Transaktionscode " + zeile.Transaktionscode + " mit Buchung " + erloeszeile.Belegkreis + erloeszeile.Belegnummer + " verbucht" + Environment.NewLine);
                            }
                        }
                    }
                }
                catch (Exception ex)
                {
                    this.FehlerAufgetreten = true;
                    // The exception message comes after the transaction code, and a line break is
                    // appended separately.
                    protokoll.Append("Fehler beim Verbuchen des Paypal Umsatzes" + zeile.Transaktionscode + ", " + ex.Message);
                    protokoll.Append(Environment.NewLine);
                }
            }

            return protokoll.ToString();
        }

        /// <summary>
        /// Replaces the four placeholders in the template with the row's values and cuts the result
        /// to 250 characters. BuchungstextAutomatik must be non-null, otherwise Replace throws, and
        /// the row-level catch turns that into a failed row.
        /// </summary>
        private string buchungstextErstellen(cPaypalMonthlyStatementZeile zeile)
        {
            string buchungstext = this.BuchungstextAutomatik;
            buchungstext = buchungstext.Replace("%Absender E-Mail-Adresse%", zeile.AbsenderEmailadresse);
            buchungstext = buchungstext.Replace("%Transaktionscode%", zeile.Transaktionscode);
            buchungstext = buchungstext.Replace("%Kundenname%", zeile.NameKunde);
            buchungstext = buchungstext.Replace("%Rechnungsnummer%", zeile.Rechnungsnummer);

            if (buchungstext.Length > 250)  //max buchungstext
            {
                buchungstext = buchungstext.Substring(0, 250);
            }

            return buchungstext;
        }

        private int? erloeskontoErmitteln(double brutto, double umsatzsteuer)
        {
            // The rate is the tax as a percentage of the net amount (Brutto minus tax), rounded to
            // whole numbers. For example, Brutto 120 and tax 20 give 20 / 100 * 100 = 20. A row
            // with zero tax gives 0, which matches an account whose tax rate is 0.
            double umsatzsteuersatz = cHelper.Round((umsatzsteuer / (brutto - umsatzsteuer) * 100), 0);

            foreach (cSachkonto konto in this.Erloeskonten)
            {
                // The tax record is loaded for every account on every row. Accounts without a
                // joined tax record are skipped.
                cUSt usteuer = (cUSt)konto.LoadJoinedObject("USt", "Nr", typeof(cUSt));

                if (usteuer != null)
                {
                    if (usteuer.Satz == umsatzsteuersatz)
                    {
                        return konto.Nr;
                    }
                }
            }

            // No account matched the rate, so the caller throws for this row.
            return null;
        }

        private List<cPaypalMonthlyStatementZeile> paypalMonthlyStatementZeilen(string datei)
        {
            int zeilenNr = 0;

            List<cPaypalMonthlyStatementZeile> liste = new List<cPaypalMonthlyStatementZeile>();

            // The file is read as UTF-8, and the first line is consumed as the header without
            // being parsed.
            using (StreamReader reader = new StreamReader(datei, System.Text.Encoding.UTF8))
            {
                while (reader.Peek() != -1)
                {
                    zeilenNr++;

                    if (zeilenNr == 1)                  //Spaltenüberschrift
                    {
                        reader.ReadLine();
                        continue;
                    }

                    // Columns are split only where a closing quote is followed by a comma. The
                    // leftover quotes are stripped from each field below. The indices that follow
                    // assume the 17-column order in the header comment, and a shorter line throws
                    // when it is indexed, which aborts the read.
                    string[] zeile = reader.ReadLine().Replace("\",", "|").Split('|');

                    //  Datum,Zeit,UTC-Zeitzone,Beschreibung,Währung,Brutto,Entgelt,Netto,"Von E-Mail-Adresse","Transaktionscode","Kundenname","Name der Bank","Aussteller",USt. Satz,Bearbeitungsgebühr für Versand,Umsatzsteuerbetrag,"Rechnungsnummer"

                    cPaypalMonthlyStatementZeile paypal = new cPaypalMonthlyStatementZeile();
                    // parseDate and parseDouble throw rather than return null, so .Value only ever
                    // sees a value.
                    paypal.Datum = parseDate(zeile[0].Replace("\"", ""), zeilenNr).Value;
                    paypal.Beschreibung = zeile[3].Replace("\"", "");
                    paypal.Waehrung = zeile[4].Replace("\"", "");
                    paypal.Brutto = parseDouble(zeile[5].Replace("\"", ""), zeilenNr).Value;
                    paypal.Gebuehr = parseDouble(zeile[6].Replace("\"", ""), zeilenNr).Value;
                    paypal.Netto = parseDouble(zeile[7].Replace("\"", ""), zeilenNr).Value;
                    // The tax is stored as an absolute value, so erloeskontoErmitteln always
                    // divides a non-negative tax amount.
                    paypal.Umsatzsteuer = Math.Abs(parseDouble(zeile[15].Replace("\"", ""), zeilenNr).Value);
                    paypal.AbsenderEmailadresse = zeile[10].Replace("\"", "");
                    paypal.Transaktionscode = zeile[9].Replace("\"", "");
                    // This column goes through cHelper.VarToDbl rather than parseDouble, so the
                    // configured thousands and decimal separators are not applied to it here.
                    paypal.VersandBearbeitungsgebuehr = cHelper.VarToDbl(zeile[14].Replace("\"", ""));
                    paypal.NameKunde = zeile[11].Replace("\"", "");
                    paypal.NameBank = zeile[12].Replace("\"", "");
                    paypal.Rechnungsnummer = zeile[16].Replace("\"", "");

                    liste.Add(paypal);
                }
            }

            return liste;
        }

        private DateTime? parseDate(string text, int zeile)
        {
            System.Globalization.CultureInfo provider = System.Globalization.CultureInfo.InvariantCulture;

            DateTime datum;

            if (DateTime.TryParseExact(text, this.Datumsformat, provider, System.Globalization.DateTimeStyles.None, out datum))
            {
                return datum;
            }
            else
            {
                throw new Exception("Das Belegdatum kann in Zeile " + zeile.ToString() + " nicht erkannt werden!");
            }
        }

        private double? parseDouble(string text, int zeile)
        {
            // The text is first normalised to the current UI culture's decimal separator: the
            // thousands separator is removed and the configured decimal separator is swapped in.
            // With "." for thousands, "," for decimals and a UI culture using ".", "1.234,56"
            // becomes "1234.56". Dezimaltrennzeichen must be non-empty, or Replace throws.
            string dec = System.Globalization.CultureInfo.CurrentUICulture.NumberFormat.NumberDecimalSeparator;
            double zahl = 0;

            if (!string.IsNullOrEmpty(this.Tausendertrennzeichen))
            {
                text = text.Replace(this.Tausendertrennzeichen, "");
            }

            text = text.Replace(this.Dezimaltrennzeichen, dec);

            // TryParse uses the current culture, so the result depends on it agreeing with the UI
            // culture's separator chosen above.
            if (double.TryParse(text, out zahl))
            {
                return zahl;
            }
            else
            {
                throw new Exception("Das Zahlenformat kann in Zeile " + zeile.ToString() + " nicht erkannt werden!");
            }
        }


        /// <summary>
        /// Holds one parsed data line of the statement. The time, time zone, tax rate and issuer
        /// columns are read but not stored.
        /// </summary>
        public sealed class cPaypalMonthlyStatementZeile
        {
            public DateTime Datum { get; set; }
            public string Beschreibung { get; set; }
            public string Waehrung { get; set; }
            public double Brutto { get; set; }
            public double Gebuehr { get; set; }
            public double Netto { get; set; }
            public double Umsatzsteuer { get; set; }
            public string AbsenderEmailadresse { get; set; }
            public string Transaktionscode { get; set; }
            public double VersandBearbeitungsgebuehr { get; set; }
            public string NameBank { get; set; }
            public string NameKunde { get; set; }
            public string Rechnungsnummer { get; set; }
        }

    }

}
