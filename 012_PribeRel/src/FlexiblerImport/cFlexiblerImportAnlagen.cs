/*
 * Defines the fixed-asset record for the flexible import and writes one such record to the
 * database. The property attributes mark required columns, set display labels and limit text
 * lengths, which the text import enforces per value. ImportierteDatenSpeichern rejects a duplicate
 * inventory number and resolves the asset, depreciation and supplier account numbers to their
 * internal Nr keys. It then copies the remaining fields and saves. Every failure is returned as a
 * message instead of being thrown.
 */
using QuavoLix;
using RalvaFen;
using PribeRel.AFA;
using System;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Data;
using System.Data.Common;

namespace PribeRel.FlexiblerImport
{
    public class cFlexiblerImportAnlagen : cFlexiblerImport
    {
        /// <summary>
        /// The MaxLengthOfText limits on these string properties are checked by the string case of
        /// the text import, and a longer value marks the row as not importable.
        /// </summary>
        [IsPflichtfeld(true)]
        [MaxLengthOfText(35)]
        public string Inventarnummer { get; set; }

        [IsPflichtfeld(true)]
        [MaxLengthOfText(255)]
        public string Bezeichnung { get; set; }

        [IsPflichtfeld(true)]
        [MaxLengthOfText(8)]
        public string Anlagekonto { get; set; }

        [MaxLengthOfText(8)]
        [Description("AfA-Konto")]
        public string AfAKonto { get; set; }

        [MaxLengthOfText(30)]
        [Description("Lieferant")]
        public string Lieferant { get; set; }

        [IsPflichtfeld(true)]
        public DateTime Anschaffungsdatum { get; set; }

        [IsPflichtfeld(true)]
        public DateTime Inbetriebnahme { get; set; }

        [Description("AfA Satz")]
        [IsPflichtfeld(true)]
        public double AFASatz { get; set; }

        [IsPflichtfeld(true)]
        public double Anschaffungskosten { get; set; }

        [Description("ausgeschieden am")]
        public DateTime? Ausgeschieden_am { get; set; }

        public bool Beweglich { get; set; }

        [Description("begünstigungsfähige Investition gem. § 10 EStG")]
        public bool KUMFoerderung { get; set; }

        [Description("begünstigungsfähige Wertpapiere gem. § 14 Abs. 7 Z 4 EStG")]
        public bool KUMFoerderungWertpapier { get; set; }

        public double IFB { get; set; }

        [Description("AfA-Art")]
        [MaxLengthOfText(15)]
        public string AFATyp { get; set; }
        public double Erinnerungswert { get; set; }

        /// <summary>
        /// Returns a message in both outcomes: a success text, or the exception's message with
        /// FehlerAufgetreten set. conn supplies the connection string and provider for each lookup
        /// object. mandant is added to every lookup filter and to the saved record only when the
        /// provider is SQL Server.
        /// </summary>
        public override string ImportierteDatenSpeichern(cConnection conn, string benutzer, int mandant)
        {
            string retVal;
            try
            {
                cAFA anlage = new cAFA(conn.Connection.ConnectionString, conn.Provider);
                ListDictionary paramlist = new ListDictionary();
                paramlist.Add("Inventarnummer", this.Inventarnummer);
                // With any other provider no Mandant filter is added, so the duplicate check
                // covers every record the lookup returns.
                if (conn.Provider == cConnection.enProvider.SQLServer)
                {
                    paramlist.Add("Mandant", mandant);
                }
                // Only the Nr column is requested. Any row found means the inventory number
                // already exists, and throwing here sends control to the catch below, skipping the
                // save.
                using (DataTable testdaten = anlage.ErmittleTabellenWerte(paramlist, new string[] { "Nr" }))
                {
                    if (testdaten.Rows.Count > 0)
                    {
                        throw new Exception("Es ist bereits eine Anlage mit der Inventarnummer " + this.Inventarnummer + " vorhanden");
                    }
                }

                anlage.Inventarnummer = this.Inventarnummer;
                anlage.Bezeichnung = this.Bezeichnung;
                cSachkonto testkonto = new cSachkonto(conn.Connection.ConnectionString, conn.Provider);
                paramlist = new ListDictionary();
                paramlist.Add("Kontonummer", this.Anlagekonto);
                if (conn.Provider == cConnection.enProvider.SQLServer)
                {
                    paramlist.Add("Mandant", mandant);
                }
                using (DataTable sachkonten = testkonto.ErmittleTabellenWerte(paramlist, new string[] { "Nr" }))
                {
                    if (sachkonten.Rows.Count == 0)
                    {

                        throw new Exception("Das Anlagekonto " + this.Anlagekonto + " ist im Kontenrahmen nicht vorhanden");
                    }
                    else
                    {
                        // The record stores the account's internal Nr, not the account number
                        // taken from the file.
                        anlage.Konto = cHelper.VarToInt(sachkonten.Rows[0]["Nr"]);
                    }
                }
                // The depreciation account and the supplier are optional. An empty value skips the
                // lookup and leaves that field unset, while a value that cannot be found aborts
                // the save.
                if (!string.IsNullOrEmpty(this.AfAKonto))
                {
                    cSachkonto testkonto1 = new cSachkonto(conn.Connection.ConnectionString, conn.Provider);
                    paramlist = new ListDictionary();
                    paramlist.Add("Kontonummer", this.AfAKonto);
                    if (conn.Provider == cConnection.enProvider.SQLServer)
                    {
                        paramlist.Add("Mandant", mandant);
                    }
                    using (DataTable sachkonten1 = testkonto1.ErmittleTabellenWerte(paramlist, new string[] { "Nr" }))
                    {
                        if (sachkonten1.Rows.Count == 0)
                        {
                            throw new Exception("Das AfA-Konto " + this.AfAKonto + " ist im Kontenrahmen nicht vorhanden");
                        }
                        else
                        {
                            anlage.AFAKonto = cHelper.VarToInt(sachkonten1.Rows[0]["Nr"]);
                        }
                    }
                }
                if (!string.IsNullOrEmpty(this.Lieferant))
                {
                    cKreditor testlieferant = new cKreditor(conn.Connection.ConnectionString, conn.Provider);
                    paramlist = new ListDictionary();
                    // The supplier is looked up among creditor accounts using its account number.
                    paramlist.Add("Kontonummer", this.Lieferant);
                    if (conn.Provider == cConnection.enProvider.SQLServer)
                    {
                        paramlist.Add("Mandant", mandant);
                    }
                    using (DataTable lieferanten = testlieferant.ErmittleTabellenWerte(paramlist, new string[] { "Nr" }))
                    {
                        if (lieferanten.Rows.Count == 0)
                        {
                            throw new Exception("Das Lieferantenkonto " + this.Lieferant + " ist im Kontenrahmen nicht vorhanden");
                        }
                        else
                        {
                            anlage.LieferantenNr = cHelper.VarToInt(lieferanten.Rows[0]["Nr"]);
                        }
                    }
                }
                anlage.Anschaffungsdatum = this.Anschaffungsdatum;
                anlage.Inbetriebnahme = this.Inbetriebnahme;
                anlage.AFASatz = this.AFASatz;
                // Useful life in years is derived from the rate: 12.5 percent gives 100 / 12.5 =
                // 8, and 3 percent gives 33.33 after rounding to two places.
                anlage.Nutzungsdauer = cHelper.Round((100 / this.AFASatz), 2);
                anlage.Anschaffungskosten = this.Anschaffungskosten;
                anlage.Ausgeschieden_am = this.Ausgeschieden_am;
                anlage.Beweglich = this.Beweglich;
                anlage.KMUFoerderung = this.KUMFoerderung;
                anlage.KMUFoerderungWertpapier = this.KUMFoerderungWertpapier;
                anlage.IFB = this.IFB;

                // The text is compared in lower case. An empty or unrecognised value falls back to
                // 1, the same result as "linear".
                if (string.IsNullOrEmpty(this.AFATyp))
                {
                    anlage.AFATyp = 1;
                }
                else
                {
                    switch (this.AFATyp.ToLower())
                    {
                        case "geringwertig":
                            anlage.AFATyp = 0;
                            break;
                        case "linear":
                            anlage.AFATyp = 1;
                            break;
                        case "gemischt":
                            anlage.AFATyp = 2;
                            break;
                        case "betriebsgebäude":
                            anlage.AFATyp = 3;
                            break;
                        case "wohngebäude":
                            anlage.AFATyp = 4;
                            break;
                        default:
                            anlage.AFATyp = 1;
                            break;
                    }
                }
                anlage.Erinnerungswert = this.Erinnerungswert;
                // The change stamp uses the local clock and the user name passed in.
                anlage.Geaendert_am = DateTime.Now;
                anlage.Geaendert_von = benutzer;
                if (conn.Provider == cConnection.enProvider.SQLServer)
                {
                    anlage.Mandant = mandant;
                }
                // SaveToDB is the last call, so any lookup failure above ends the method before
                // the save is attempted.
                anlage.SaveToDB(null);
                retVal = this.Inventarnummer + " wurde erfolgreich importiert";
            }
            catch (Exception ex)
            {
                this.FehlerAufgetreten = true;
                retVal = ex.Message;
            }
            return retVal;
        }
    }
}
