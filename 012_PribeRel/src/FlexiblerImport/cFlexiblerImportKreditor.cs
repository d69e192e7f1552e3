/*
 * Holds one imported creditor row and writes it to the creditor table. Attributes on the
 * properties mark required fields, maximum text lengths, a hidden column and display captions.
 * ImportierteDatenSpeichern first looks up the account number and either loads the existing
 * creditor or stops. It then resolves the collective account, copies only the mapped columns,
 * resolves currency and a default payment term, and validates and saves. Every outcome comes back
 * as a message string, and failures also set the inherited error flag.
 */
using QuavoLix;
using System;

#region Using Directives
using System.Collections.Specialized;
using System.Data;
using System.Data.Common;
using RalvaFen;
#endregion

namespace PribeRel.FlexiblerImport
{
    /// <summary>
    /// VorhandeneDatensaetzeUeberschreiben, Spaltenzuweisungen and FehlerAufgetreten are not
    /// declared here and come from cFlexiblerImport.
    /// </summary>
    public class cFlexiblerImportKreditor : cFlexiblerImport
    {
        [IsPflichtfeld(true)]
        [MaxLengthOfText(8)]
        public string Kontonummer { get; set; }

        /// <summary>
        /// Although required, this column is hidden, and an empty value is allowed at save time:
        /// the method then falls back to a collective account looked up by its account type.
        /// </summary>
        [IsPflichtfeld(true)]
        [MaxLengthOfText(8)]
        [SpalteAusblenden(true)]
        public string Sammelkonto { get; set; }

        [IsPflichtfeld(true)]
        [MaxLengthOfText(50)]
        public string Bezeichnung { get; set; }

        [IsPflichtfeld(true)]
        [MaxLengthOfText(50)]
        public string Firmenname { get; set; }

        [MaxLengthOfText(50)]
        public string Zusatz { get; set; }

        /// <summary>
        /// The name is used as spelled, and the Spaltenzuweisungen lookup in
        /// ImportierteDatenSpeichern matches this exact string, so a rename must change both
        /// places; it is written to cKreditor.Ansprechpartner.
        /// </summary>
        [MaxLengthOfText(50)]
        public string Ansprechparter { get; set; }

        [MaxLengthOfText(50)]
        public string Strasse { get; set; }

        [MaxLengthOfText(2)]
        public string Land { get; set; }

        [MaxLengthOfText(8)]
        public string PLZ { get; set; }

        [MaxLengthOfText(50)]
        public string Ort { get; set; }

        [MaxLengthOfText(255)]
        [System.ComponentModel.Description("E-Mailadresse")]
        public string EMailadresse { get; set; }

        [MaxLengthOfText(14)]
        public string UID { get; set; }

        [MaxLengthOfText(25)]
        public string Telefon { get; set; }

        [MaxLengthOfText(25)]
        public string Mobil { get; set; }

        [MaxLengthOfText(25)]
        public string Fax { get; set; }

        [MaxLengthOfText(100)]
        public string Anmerkung { get; set; }

        public bool Buchungssperre { get; set; }

        /// <summary>
        /// Tage1, Tage2 and TageNetto also steer the default payment term: if all three are 0 on
        /// the creditor and it has no Zahlungszielnr, the standard creditor term is looked up.
        /// </summary>
        [System.ComponentModel.Description("Skontofrist 1")]
        public int Tage1 { get; set; }

        [System.ComponentModel.Description("Skontofrist 1 in %")]
        public double Skonto1 { get; set; }

        [System.ComponentModel.Description("Skontofrist 2")]
        public int Tage2 { get; set; }

        [System.ComponentModel.Description("Skontofrist 2 in %")]
        public double Skonto2 { get; set; }

        [System.ComponentModel.Description("Netto Zahlungsziel")]
        public int TageNetto { get; set; }

        [MaxLengthOfText(35)]
        public string IBAN { get; set; }

        [System.ComponentModel.Description("Kontoinhaber Zeile 1")]
        [MaxLengthOfText(255)]
        public string Kontoinhaber_Zeile1 { get; set; }

        [System.ComponentModel.Description("Kontoinhaber Zeile 2")]
        [MaxLengthOfText(255)]
        public string Kontoinhaber_Zeile2 { get; set; }

        /// <summary>
        /// Stored on the creditor as a short, 1 for true and 0 for false.
        /// </summary>
        [System.ComponentModel.Description("Bankeinzug")]
        public bool Einzug { get; set; }

        [System.ComponentModel.Description("Währung ISO Code")]
        [MaxLengthOfText(3)]
        public string Waehrung { get; set; }

        /// <summary>
        /// Saves this row for the given client (mandant) and records benutzer as the last editor.
        /// Any exception inside, including the deliberate ones for duplicates and validation codes,
        /// is caught. So the caller gets a text result instead of an exception.
        /// </summary>
        public override string ImportierteDatenSpeichern(cConnection conn, string benutzer, int mandant)
        {
            try
            {

                ListDictionary pKeyDictionary = null;

                cKreditor pKreditor = new cKreditor(conn.Connection.ConnectionString, conn.Provider);
                pKreditor.Mandant = mandant;

                DataTable pTable = null;

                pKeyDictionary = new ListDictionary();
                pKeyDictionary.Add("Kontonummer", Kontonummer);
                // The client is part of the lookup key only for SQL Server; with other providers
                // the account number alone identifies the record.
                if (conn.Provider == cConnection.enProvider.SQLServer)
                    pKeyDictionary.Add("Mandant", mandant);

                // Only the row count matters here; the Nr column is requested just to keep the
                // query small.
                pTable = pKreditor.ErmittleTabellenWerte(conn, pKeyDictionary, new string[] { "Nr" });
                if (pTable.Rows.Count > 0)
                {
                    // When overwriting, the existing record is loaded so that columns not mapped
                    // in the import keep their stored values. Without overwrite, a duplicate
                    // account number throws and ends up as an error message.
                    if (VorhandeneDatensaetzeUeberschreiben == true)
                        pKreditor.LoadFromDB(conn, pKeyDictionary);
                    else
                        throw new Exception("Es ist bereits ein Konto mit der Kontonummer " + Kontonummer + " vorhanden");
                }
                pKreditor.Kontonummer = Kontonummer;
                if (!string.IsNullOrEmpty(Sammelkonto))
                {
                    cSachkonto pSachkonto = new cSachkonto(conn.Connection.ConnectionString, conn.Provider);
                    pSachkonto.Mandant = mandant;

                    pKeyDictionary = new ListDictionary();
                    pKeyDictionary.Add("Kontonummer", Sammelkonto);
                    if (conn.Provider == cConnection.enProvider.SQLServer)
                        pKeyDictionary.Add("Mandant", mandant);

                    pTable = pSachkonto.ErmittleTabellenWerte(conn, pKeyDictionary, new string[] { "Nr" });
                    // The first matching row is taken without a count check; if no Sachkonto has
                    // this number, the row access throws and the catch reports it.
                    pKreditor.DBKontoNr = cHelper.VarToInt(pTable.Rows[0]["Nr"]);
                }
                else
                {
                    cSachkonto pSachkonto = new cSachkonto(conn.Connection.ConnectionString, conn.Provider);
                    pSachkonto.Mandant = mandant;

                    pKeyDictionary = new ListDictionary();
                    // With no collective account given, the first Sachkonto of type
                    // Kreditorensammelkonto is used; if several exist, the result depends on the
                    // query's row order.
                    pKeyDictionary.Add("Sachkontoart", SMST_Win1AFiBu.EnumKONTO_SAKO_ART.KONTO_SAKO_ART_Kreditorensammelkonto);
                    if (conn.Provider == cConnection.enProvider.SQLServer)
                        pKeyDictionary.Add("Mandant", mandant);

                    pTable = pSachkonto.ErmittleTabellenWerte(conn, pKeyDictionary, new string[] { "Nr" });
                    pKreditor.DBKontoNr = cHelper.VarToInt(pTable.Rows[0]["Nr"]);
                }

                pKreditor.Bezeichnung = Bezeichnung;
                pKreditor.Firmenname = Firmenname;

                // A property is copied only when its column is mapped (SpaltenPosition not null),
                // so unmapped fields keep loaded or default values. Find returns null if a name is
                // missing from Spaltenzuweisungen, which throws and becomes an error message.
                if (Spaltenzuweisungen.Find(x => x.Propertyname.Equals("Zusatz")).SpaltenPosition != null)
                    pKreditor.Zusatz = Zusatz;
                if (Spaltenzuweisungen.Find(x => x.Propertyname.Equals("Ansprechparter")).SpaltenPosition != null)
                    pKreditor.Ansprechpartner = Ansprechparter;
                if (Spaltenzuweisungen.Find(x => x.Propertyname.Equals("Strasse")).SpaltenPosition != null)
                    pKreditor.Strasse = Strasse;
                if (Spaltenzuweisungen.Find(x => x.Propertyname.Equals("Land")).SpaltenPosition != null)
                    pKreditor.Land = Land;
                if (Spaltenzuweisungen.Find(x => x.Propertyname.Equals("PLZ")).SpaltenPosition != null)
                    pKreditor.PLZ = PLZ;
                if (Spaltenzuweisungen.Find(x => x.Propertyname.Equals("Ort")).SpaltenPosition != null)
                    pKreditor.Ort = Ort;
                if (Spaltenzuweisungen.Find(x => x.Propertyname.Equals("EMailadresse")).SpaltenPosition != null)
                    pKreditor.EMailadresse = EMailadresse;
                if (Spaltenzuweisungen.Find(x => x.Propertyname.Equals("UID")).SpaltenPosition != null)
                    pKreditor.UID = UID;
                if (Spaltenzuweisungen.Find(x => x.Propertyname.Equals("Telefon")).SpaltenPosition != null)
                    pKreditor.Telefon = Telefon;
                if (Spaltenzuweisungen.Find(x => x.Propertyname.Equals("Mobil")).SpaltenPosition != null)
                    pKreditor.Mobil = Mobil;
                if (Spaltenzuweisungen.Find(x => x.Propertyname.Equals("Fax")).SpaltenPosition != null)
                    pKreditor.Fax = Fax;
                if (Spaltenzuweisungen.Find(x => x.Propertyname.Equals("Anmerkung")).SpaltenPosition != null)
                    pKreditor.Anmerkung = Anmerkung;
                if (Spaltenzuweisungen.Find(x => x.Propertyname.Equals("Buchungssperre")).SpaltenPosition != null)
                    pKreditor.Buchungssperre = Buchungssperre;
                if (Spaltenzuweisungen.Find(x => x.Propertyname.Equals("Tage1")).SpaltenPosition != null)
                    pKreditor.Tage1 = Tage1;
                if (Spaltenzuweisungen.Find(x => x.Propertyname.Equals("Skonto1")).SpaltenPosition != null)
                    pKreditor.Skonto1 = Skonto1;
                if (Spaltenzuweisungen.Find(x => x.Propertyname.Equals("Tage2")).SpaltenPosition != null)
                    pKreditor.Tage2 = Tage2;
                if (Spaltenzuweisungen.Find(x => x.Propertyname.Equals("TageNetto")).SpaltenPosition != null)
                    pKreditor.TageNetto = TageNetto;
                if (Spaltenzuweisungen.Find(x => x.Propertyname.Equals("IBAN")).SpaltenPosition != null)
                    pKreditor.IBAN = IBAN;
                if (Spaltenzuweisungen.Find(x => x.Propertyname.Equals("Kontoinhaber_Zeile1")).SpaltenPosition != null)
                    pKreditor.Kontoinhaber_Zeile1 = Kontoinhaber_Zeile1;
                if (Spaltenzuweisungen.Find(x => x.Propertyname.Equals("Kontoinhaber_Zeile2")).SpaltenPosition != null)
                    pKreditor.Kontoinhaber_Zeile2 = Kontoinhaber_Zeile2;
                // Example: Einzug true becomes 1, false becomes 0.
                if (Spaltenzuweisungen.Find(x => x.Propertyname.Equals("Einzug")).SpaltenPosition != null)
                    pKreditor.Einzug = (short)(Einzug ? 1 : 0);
                // Set to 12 on every save, whatever the input and also when overwriting a loaded
                // record.
                pKreditor.Sachkontoart = 12;

                // Set before validation, so every successful save stamps the current time and
                // user.
                pKreditor.Geaendert_am = DateTime.Now;
                pKreditor.Geaendert_von = benutzer;

                // An unknown ISO code finds no row and leaves Waehrungennr as it was, loaded or
                // default, without an error.
                if (string.IsNullOrEmpty(Waehrung) == false)
                {
                    cWaehrung pWaehrung = new cWaehrung(conn.Connection.ConnectionString, conn.Provider);
                    pWaehrung.Mandant = mandant;
                    pKeyDictionary = new ListDictionary();
                    pKeyDictionary.Add("ISOcode", Waehrung);
                    if (conn.Provider == cConnection.enProvider.SQLServer)
                        pKeyDictionary.Add("Mandant", mandant);

                    pTable = pWaehrung.ErmittleTabellenWerte(conn, pKeyDictionary, new string[] { "Nr" });
                    if (pTable.Rows.Count > 0)
                        pKreditor.Waehrungennr = cHelper.VarToShort(pTable.Rows[0]["Nr"]);
                }

                // Reads the values from pKreditor, not from the import row, so after an overwrite,
                // stored days count when their columns are unmapped. Example: Tage1=0, Tage2=0,
                // TageNetto=0 and no Zahlungszielnr gives the first term flagged StandardKreditor.
                if (pKreditor.Zahlungszielnr == null && pKreditor.Tage1 == 0 && pKreditor.Tage2 == 0 && pKreditor.TageNetto == 0)
                {
                    cZahlungsziel pZahlungsziel = new cZahlungsziel(conn.Connection.ConnectionString, conn.Provider);
                    pZahlungsziel.Mandant = mandant;

                    pKeyDictionary = new ListDictionary();
                    pKeyDictionary.Add("StandardKreditor", true);
                    if (conn.Provider == cConnection.enProvider.SQLServer)
                        pKeyDictionary.Add("Mandant", mandant);

                    // This overload is called without the connection object, unlike the other
                    // lookups here; the table is disposed when the block ends.
                    using (DataTable pTableZiel = pZahlungsziel.ErmittleTabellenWerte(pKeyDictionary, new string[] { "Nr" }))
                    {
                        if (pTableZiel.Rows.Count > 0)
                            pKreditor.Zahlungszielnr = cHelper.VartoIntNull(pTableZiel.Rows[0]["Nr"]);
                    } 
                }

                // ValidateObject returns a number that is cast to the enum; 0 means valid, and
                // only then is the record written.
                cKreditor.enValidation pValidation = (cKreditor.enValidation)pKreditor.ValidateObject();
                if (pValidation == 0)
                {
                    pKreditor.SaveToDB(conn, null, null);
                }
                else
                {
                    // These three codes each map to a specific message, which the catch below
                    // turns into the returned error text.
                    switch (pValidation)
                    {
                        case cKreditor.enValidation.KontonummerAlphanummerisch:
                            throw new Exception("Die angegebene Kontonummer " + Kontonummer + " darf keine alphanummerischen Werte enthalten");
                        case cKreditor.enValidation.KeinSammelkonto:
                            throw new Exception("Es wurde kein Sammelkonto angegeben");
                        case cKreditor.enValidation.KeineBezeichnung:
                            throw new Exception("Es wurde keine Kontenbezeichnung angegeben");
                    }
                }
                // Reached after a save; the message names the imported account number.
                return Kontonummer + " wurde erfolgreich importiert";
            }
            catch (Exception ex)
            {
                // Marks the failure on the inherited flag; the returned text joins the account
                // number with the exception message.
                FehlerAufgetreten = true;
                return Kontonummer + " Fehler beim Import der Daten: " + ex.Message;
            }
        }
    }
}
