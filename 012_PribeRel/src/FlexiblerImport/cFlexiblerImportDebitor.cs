/*
 * Imports one row of debtor data: the properties hold the row's parsed column values, and their
 * attributes mark required fields, text length limits, a hidden column and display captions.
 * ImportierteDatenSpeichern checks for an existing account with the same Kontonummer and either
 * reloads it for overwriting or rejects the row. It then resolves the collective account, optional
 * currency and default payment term through further table lookups and copies only the columns that
 * were assigned. Finally it validates and saves the record. Every failure is caught and returned
 * as a message string, with FehlerAufgetreten set.
 */
#region
using QuavoLix;
using System;
using System.Collections.Specialized;
using System.Data;
using System.ComponentModel;
using RalvaFen;
using static PribeRel.SMST_Win1AFiBu;

#endregion

namespace PribeRel.FlexiblerImport
{
    public class cFlexiblerImportDebitor : cFlexiblerImport
    {
        [IsPflichtfeld(true)]
        [MaxLengthOfText(8)]
        public string Kontonummer { get; set; }
        /// <summary>
        /// Although marked as required, an empty value is accepted by ImportierteDatenSpeichern,
        /// which then falls back to the first collective account whose Sachkontoart is
        /// Debitorensammelkonto.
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
        [Description("E-Mailadresse")]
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
        [Description("Skontofrist 1")]
        public int Tage1 { get; set; }
        [Description("Skontofrist 1 in %")]
        public double Skonto1 { get; set; }
        [Description("Skontofrist 2")]
        public int Tage2 { get; set; }
        [Description("Skontofrist 2 in %")]
        public double Skonto2 { get; set; }
        /// <summary>
        /// When Tage1, Tage2 and TageNetto are all 0 on the record and it has no Zahlungszielnr,
        /// the save assigns the payment term flagged StandardDebitor instead.
        /// </summary>
        [Description("Netto Zahlungsziel")]
        public int TageNetto { get; set; }
        [MaxLengthOfText(35)]
        public string IBAN { get; set; }
        [MaxLengthOfText(255)]
        [Description("Kontoinhaber Zeile 1")]
        public string Kontoinhaber_Zeile1 { get; set; }
        [MaxLengthOfText(255)]
        [Description("Kontoinhaber Zeile 2")]
        public string Kontoinhaber_Zeile2 { get; set; }
        [Description("Bankeinzug")]
        public bool Einzug { get; set; }
        [Description("Einzugverfahren")]
        public int Einzugverfahren { get; set; }
        [MaxLengthOfText(50)]
        [Description("Referenz Zahlungsempfänger")]
        public string RefernzZahlungsempfaenger { get; set; }
        /// <summary>
        /// Nullable, and unlike the other optional fields it is copied whenever it has a value,
        /// whether or not its column was assigned.
        /// </summary>
        [Description("Referenz Unterzeichnungsdatum")]
        public DateTime? ReferenzUnterzeichnungsdatum { get; set; }
        /// <summary>
        /// Resolved to a currency number by looking up this code in the ISOcode column; an unknown
        /// code leaves the record's currency unchanged.
        /// </summary>
        [MaxLengthOfText(3)]
        [Description("Währung ISO Code")]
        public string Waehrung { get; set; }
        /// <summary>
        /// Returns a result text for this row instead of throwing; benutzer is stored as
        /// Geaendert_von, and mandant scopes every lookup on SQL Server.
        /// </summary>
        public override string ImportierteDatenSpeichern(cConnection conn, string benutzer, int mandant)
        {
            // Reused for each lookup below; only the Nr column is fetched each time.
            DataTable dtValues = null;
            try
            {
                cDebitor deb = new cDebitor(conn.Connection.ConnectionString, conn.Provider);
                deb.Mandant = mandant;
                var wheres = new ListDictionary();
                wheres.Add("Kontonummer", Kontonummer);
                // The Mandant filter is added only for SQL Server, so other providers match on
                // Kontonummer alone.
                if (conn.Provider == cConnection.enProvider.SQLServer) wheres.Add("Mandant", mandant);
                dtValues = deb.ErmittleTabellenWerte(conn, wheres, new string[] { "Nr" });
                if (dtValues.Rows.Count>0)
                {
                    // Overwriting loads the stored record into deb, so fields skipped below keep
                    // their stored values; otherwise the exception text becomes the returned
                    // message via the catch.
                    if (VorhandeneDatensaetzeUeberschreiben) deb.LoadFromDB(conn, wheres);
                    else throw new Exception("Es ist bereits ein Konto mit der Kontonummer " + Kontonummer + " vorhanden");
                }
                deb.Kontonummer = Kontonummer;
                if (!string.IsNullOrEmpty(Sammelkonto))
                {
                    cSachkonto sk = new cSachkonto(conn.Connection.ConnectionString, conn.Provider);
                    sk.Mandant = mandant;
                    wheres = new ListDictionary();
                    wheres.Add("Kontonummer", Sammelkonto);
                    if (conn.Provider == cConnection.enProvider.SQLServer) wheres.Add("Mandant", mandant);
                    dtValues = sk.ErmittleTabellenWerte(conn, wheres, new string[] { "Nr" });
                    // Rows[0] is read without a count check, so an unknown Sammelkonto throws
                    // here, and the catch reports it as an import error for this row.
                    deb.DBKontoNr = cHelper.VarToInt(dtValues.Rows[0]["Nr"]);
                }
                else
                {
                    cSachkonto sk = new cSachkonto(conn.Connection.ConnectionString, conn.Provider);
                    sk.Mandant = mandant;
                    wheres = new ListDictionary();
                    // With no Sammelkonto given, the first collective account of kind
                    // Debitorensammelkonto is used; as above, none found means an exception and an
                    // error result.
                    wheres.Add("Sachkontoart", EnumKONTO_SAKO_ART.KONTO_SAKO_ART_Debitorensammelkonto);
                    if (conn.Provider == cConnection.enProvider.SQLServer) wheres.Add("Mandant", mandant);
                    dtValues = sk.ErmittleTabellenWerte(conn, wheres, new string[] { "Nr" });
                    deb.DBKontoNr = cHelper.VarToInt(dtValues.Rows[0]["Nr"]);
                }
                deb.Bezeichnung = Bezeichnung;
                deb.Firmenname = Firmenname;
                // Optional fields are copied only when their column has a position. For example,
                // if Telefon was unassigned, an overwritten account keeps its stored phone number
                // and a new one keeps the cDebitor default. Find returns null when no entry with
                // that name exists, and the resulting exception is caught as a row error.
                if (Spaltenzuweisungen.Find(x => x.Propertyname.Equals("Zusatz")).SpaltenPosition != null) deb.Zusatz = Zusatz;
                if (Spaltenzuweisungen.Find(x => x.Propertyname.Equals("Ansprechparter")).SpaltenPosition != null) deb.Ansprechpartner = Ansprechparter;
                if (Spaltenzuweisungen.Find(x => x.Propertyname.Equals("Strasse")).SpaltenPosition != null) deb.Strasse = Strasse;
                if (Spaltenzuweisungen.Find(x => x.Propertyname.Equals("Land")).SpaltenPosition != null) deb.Land = Land;
                if (Spaltenzuweisungen.Find(x => x.Propertyname.Equals("PLZ")).SpaltenPosition != null) deb.PLZ = PLZ;
                if (Spaltenzuweisungen.Find(x => x.Propertyname.Equals("Ort")).SpaltenPosition != null) deb.Ort = Ort;
                if (Spaltenzuweisungen.Find(x => x.Propertyname.Equals("EMailadresse")).SpaltenPosition != null) deb.EMailadresse = EMailadresse;
                if (Spaltenzuweisungen.Find(x => x.Propertyname.Equals("UID")).SpaltenPosition != null) deb.UID = UID;
                if (Spaltenzuweisungen.Find(x => x.Propertyname.Equals("Telefon")).SpaltenPosition != null) deb.Telefon = Telefon;
                if (Spaltenzuweisungen.Find(x => x.Propertyname.Equals("Mobil")).SpaltenPosition != null) deb.Mobil = Mobil;
                if (Spaltenzuweisungen.Find(x => x.Propertyname.Equals("Fax")).SpaltenPosition != null) deb.Fax = Fax;
                if (Spaltenzuweisungen.Find(x => x.Propertyname.Equals("Anmerkung")).SpaltenPosition != null) deb.Anmerkung = Anmerkung;
                if (Spaltenzuweisungen.Find(x => x.Propertyname.Equals("Buchungssperre")).SpaltenPosition != null) deb.Buchungssperre = Buchungssperre;
                if (Spaltenzuweisungen.Find(x => x.Propertyname.Equals("Tage1")).SpaltenPosition != null) deb.Tage1 = Tage1;
                if (Spaltenzuweisungen.Find(x => x.Propertyname.Equals("Skonto1")).SpaltenPosition != null) deb.Skonto1 = Skonto1;
                if (Spaltenzuweisungen.Find(x => x.Propertyname.Equals("Tage2")).SpaltenPosition != null) deb.Tage2 = Tage2;
                if (Spaltenzuweisungen.Find(x => x.Propertyname.Equals("TageNetto")).SpaltenPosition != null) deb.TageNetto = TageNetto;
                if (Spaltenzuweisungen.Find(x => x.Propertyname.Equals("IBAN")).SpaltenPosition != null) deb.IBAN = IBAN;
                if (Spaltenzuweisungen.Find(x => x.Propertyname.Equals("Kontoinhaber_Zeile1")).SpaltenPosition != null) deb.Kontoinhaber_Zeile1 = Kontoinhaber_Zeile1;
                if (Spaltenzuweisungen.Find(x => x.Propertyname.Equals("Kontoinhaber_Zeile2")).SpaltenPosition != null) deb.Kontoinhaber_Zeile2 = Kontoinhaber_Zeile2;
                // The boolean import value is stored as Int16 1 or 0.
                if (Spaltenzuweisungen.Find(x => x.Propertyname.Equals("Einzug")).SpaltenPosition != null) deb.Einzug = Einzug ? (Int16)1 : (Int16)0;
                // Set on every save, new or overwritten, regardless of the imported columns.
                deb.Mahnen = true;
                if (Spaltenzuweisungen.Find(x => x.Propertyname.Equals("Einzugverfahren")).SpaltenPosition != null) deb.EinzugVerfahren = Einzugverfahren;
                if (Spaltenzuweisungen.Find(x => x.Propertyname.Equals("RefernzZahlungsempfaenger")).SpaltenPosition != null) deb.Konten_Zusatz.ReferenzZahlungsempfaenger = RefernzZahlungsempfaenger;
                if (ReferenzUnterzeichnungsdatum!= null ) deb.Konten_Zusatz.ReferenzUnterzeichnungsdatum = ReferenzUnterzeichnungsdatum;
                // Set unconditionally to 11 on every save.
                deb.Sachkontoart = 11;
                // Local time, together with the importing user, records the change.
                deb.Geaendert_am = DateTime.Now;
                deb.Geaendert_von = benutzer;
                if (!string.IsNullOrEmpty(Waehrung))
                {
                    cWaehrung wr = new cWaehrung(conn.Connection.ConnectionString, conn.Provider);
                    wheres = new ListDictionary();
                    wheres.Add("ISOcode", Waehrung);
                    if (conn.Provider == cConnection.enProvider.SQLServer) wheres.Add("Mandant", mandant);
                    dtValues = wr.ErmittleTabellenWerte(conn, wheres, new string[] { "Nr" });
                    // With no matching currency row, Waehrungennr keeps its stored value on
                    // overwrite or its default on a new record.
                    if (dtValues.Rows.Count > 0) deb.Waehrungennr = cHelper.VarToShort(dtValues.Rows[0]["Nr"]);
                }
                // The test reads deb after the copy. Example: on a new record with the Tage
                // columns unassigned, all three are 0 and Zahlungszielnr is null, so the standard
                // term is applied; on an overwritten record that already has a Zahlungszielnr, no
                // lookup happens.
                if (deb.Zahlungszielnr == null && deb.Tage1 == 0 && deb.Tage2 == 0 && deb.TageNetto == 0)
                {
                    cZahlungsziel zz = new cZahlungsziel(conn.Connection.ConnectionString, conn.Provider);
                    zz.Mandant = mandant;
                    wheres = new ListDictionary();
                    wheres.Add("StandardDebitor", true);
                    if (conn.Provider == cConnection.enProvider.SQLServer) wheres.Add("Mandant", mandant);
                    dtValues = zz.ErmittleTabellenWerte(wheres, new string[] { "Nr" });
                    if (dtValues.Rows.Count>0) deb.Zahlungszielnr = cHelper.VartoIntNull(dtValues.Rows[0]["Nr"]);
                }
                // Only OK leads to SaveToDB; the three listed failure codes throw, and their
                // messages reach the caller through the catch.
                switch ((cDebitor.enValidation)deb.ValidateObject())
                {
                    case cDebitor.enValidation.OK:
                        deb.SaveToDB(conn, null, null);
                        break;
                    case cDebitor.enValidation.KontonummerAlphanummerisch:
                        throw new Exception("Die angegebene Kontonummer " + Kontonummer + " darf keine alphanummerischen Werte enthalten");
                    case cDebitor.enValidation.KeinSammelkonto:
                        throw new Exception("Es wurde kein Sammelkonto angegeben");
                    case cDebitor.enValidation.KeineBezeichnung:
                        throw new Exception("Es wurde keine Kontenbezeichnung angegeben");
                }
                // The result always starts with Kontonummer, so callers can match messages to
                // rows.
                return Kontonummer + " wurde erfolgreich importiert";
            }
            catch (Exception ex)
            {
                // Marks the import as having errors, while the returned text carries the reason
                // for this row.
                this.FehlerAufgetreten = true;
                return Kontonummer + " Fehler beim Import der Daten: " + ex.Message;
            }
        }
    }
}
