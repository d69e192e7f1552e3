/*
 * Turns one imported row describing a general-ledger account into a stored cSachkonto record.
 * ImportierteDatenSpeichern checks whether the account number already exists. It then either loads
 * that record for overwriting or stops, and copies the row's values across. Text references (tax
 * rate name, pass-through account numbers, country code, classification numbers) become internal
 * Nr keys through four private lookup helpers; these helpers and the duplicate check filter by
 * Mandant only when the provider is SQL Server. The record is validated and saved, and any
 * exception becomes a per-row result string instead of propagating.
 */
using QuavoLix;
using System;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Data;
using RalvaFen;
using static PribeRel.SMST_Win1AFiBu;

namespace PribeRel.FlexiblerImport
{
    /// <summary>
    /// Holds the raw column values of one import row, mostly as strings. They are interpreted and
    /// resolved against the database in ImportierteDatenSpeichern.
    /// </summary>
    public class cFlexiblerImportSachkonto : cFlexiblerImport
    {
        [IsPflichtfeld(true), MaxLengthOfText(8)]
        public string Kontonummer { get; set; }

        [IsPflichtfeld(true), MaxLengthOfText(50)]
        public string Bezeichnung { get; set; }

        [MaxLengthOfText(50)]
        public string Sachkontoart { get; set; }

        [MaxLengthOfText(50)]
        public string Steuertyp { get; set; }

        [MaxLengthOfText(50)]
        public string Steuerbezeichnung { get; set; }

        /// <summary>
        /// Copied straight into UStSatz whether or not Steuerbezeichnung is given or resolves; an
        /// unset value stays 0.
        /// </summary>
        public double Steuersatz { get; set; }

        [Description("Vorsteuer Durchbuchungskonto"), MaxLengthOfText(8)]
        public string VorsteuerDurchbuchungskonto { get; set; }

        [Description("Umsatzsteuer Durchbuchungskonto"), MaxLengthOfText(8)]
        public string UmsatzsteuerDurchbuchungskonto { get; set; }

        /// <summary>
        /// Only the exact, case-sensitive values "DE" and "AT" are looked up. Any other non-empty
        /// value is ignored without an error.
        /// </summary>
        [Description("Ländercode (AT oder DE)"), MaxLengthOfText(2)]
        public string Umsatzsteuerland { get; set; }

        /// <summary>
        /// Parsed as an integer; text that does not parse, or the value 0, leaves the account's
        /// stored value as it is.
        /// </summary>
        [ MaxLengthOfText(2)]
        public string Umsatzsteuerkennzahl { get; set; }

        /// <summary>
        /// Must parse as an integer to be looked up at all. Non-numeric text is skipped silently,
        /// but a number with no matching entry fails the row.
        /// </summary>
        [Description("Soll Gliederungskennzahl"), MaxLengthOfText(5)]
        public string SollGKZ { get; set; }

        [Description("Haben Gliederungskennzahl"), MaxLengthOfText(5)]
        public string HabenGKZ { get; set; }

        [Description("KER Gliederungskennzahl"), MaxLengthOfText(5)]
        public string KERGKZ { get; set; }

        /// <summary>
        /// The E1a, E1b, E1c, K1 and E6a codes are copied as plain text with no lookup.
        /// </summary>
        [Description("E1a Gliederungskennzahl"), MaxLengthOfText(4)]
        public string E1aGKZ { get; set; }

        [Description("E1b Gliederungskennzahl"), MaxLengthOfText(4)]
        public string E1bGKZ { get; set; }

        [Description("E1c Gliederungskennzahl"), MaxLengthOfText(4)]
        public string E1cGKZ { get; set; }

        [Description("K1 Gliederungskennzahl"), MaxLengthOfText(4)]
        public string K1GKZ { get; set; }

        [Description("E6a Gliederungskennzahl"), MaxLengthOfText(4)]
        public string E6aGKZ { get; set; }

        public bool Eigenverbrauch { get; set; }

        public bool Zahllastkonto { get; set; }

        [Description("Verrechnungskonto Finanzamt")]
        public bool VerrechnungskontoFinanzamt { get; set; }

        [Description("Kreditorisches Sachkonto")]
        public bool KreditorischesSachkonto { get; set; }

        public double Privatanteil { get; set; }

        [Description("Nie auf ZM berücksichtigen")]
        public bool NieAufZMBeruecksichtigen { get; set; }

        [Description("Dreiecksgeschäft")]
        public bool Dreiecksgeschaeft { get; set; }

        [Description("Sonstige Leistungen")]
        public bool SonstigeLeistungen { get; set; }

        [SpalteAusblenden(true)]
        public int? Wirtschaftsjahr { get; set; }

        /// <summary>
        /// Returns a message that starts with Kontonummer in both cases. Every exception inside the
        /// try is caught here, whether from a lookup, a validation message or SaveToDB, so the
        /// caller learns of failure only through the text and FehlerAufgetreten.
        /// </summary>
        public override string ImportierteDatenSpeichern(cConnection conn, string benutzer, int mandant)
        {
            try
            {
               
                ListDictionary dic = null;
                
                // This object stays a new record unless an existing row is found, in which case
                // LoadFromDB fills it first.
                cSachkonto sachkonto = new cSachkonto(conn.Connection.ConnectionString, conn.Provider);
                sachkonto.Mandant = mandant;
                // Only SQL Server stores the fiscal year on the account; other providers leave it
                // unset.
                if (conn.Provider == cConnection.enProvider.SQLServer)
                {
                    sachkonto.Wirtschaftsjahr = Wirtschaftsjahr;
                }


                // The same filter serves both the duplicate check and LoadFromDB, so the record
                // that is loaded is the one the check found.
                dic = new ListDictionary();
                dic.Add("Kontonummer", this.Kontonummer);
                if (conn.Provider == cConnection.enProvider.SQLServer)
                {
                    dic.Add("Mandant", mandant);
                }

                // Lookup by account number only; under SQL Server the client is part of the key, so
                // the same number may exist for other clients without counting as a duplicate.
                if (sachkonto.ErmittleTabellenWerte(conn, dic, new string[] { "Nr" }).Rows.Count > 0)
                {
                    // Loading first means the assignments below change the stored record. Fields
                    // that are set only when their column is non-empty keep their stored values
                    // when left blank: tax rate, pass-through accounts, country, tax code number
                    // and the Soll and Haben numbers. The plain copies further down overwrite
                    // unconditionally, even with null.
                    if (this.VorhandeneDatensaetzeUeberschreiben)
                    {
                        // Es sind bereits Datensätze vorhanden
                        sachkonto.LoadFromDB(conn, dic);
                    }
                    else
                    {
                        throw new Exception("Es ist bereits ein Konto mit der Kontonummer " + Kontonummer + " vorhanden");
                    }
                }

                sachkonto.Kontonummer = this.Kontonummer;
                sachkonto.Bezeichnung = this.Bezeichnung;
                // The enum's int value is stored. For example, "Bank" is lowercased to "bank" and
                // maps to KONTO_SAKO_ART_Bank.
                sachkonto.Sachkontoart = (int)this.ermittleSachkontoart(this.Sachkontoart);
                sachkonto.Typ = (int)this.ermittleKontotyp(this.Steuertyp);

                // An empty name leaves USt at its loaded or default value. A name with no match in
                // the tax rate table aborts the row.
                if (!string.IsNullOrEmpty(this.Steuerbezeichnung))
                {
                    int? ermittelterWert = this.ermittleUSt(this.Steuerbezeichnung, conn, mandant);
                    if (ermittelterWert.HasValue)
                    {
                        sachkonto.USt = ermittelterWert;
                    }
                    else
                    {
                        throw new Exception("Es konnte kein Steuersatz mit der Bezeichnung '" + this.Steuerbezeichnung + "' ermittelt werden");
                    }
                }

                sachkonto.UStSatz = this.Steuersatz;

                // The pass-through account is stored by its internal Nr, not by its account
                // number. The referenced account must therefore already exist in the account table
                // for this client when this row is saved.
                if (!string.IsNullOrEmpty(this.VorsteuerDurchbuchungskonto))
                {
                    int? ermittelterWert = ermittleNrZuKonto(this.VorsteuerDurchbuchungskonto, conn, mandant);
                    if (ermittelterWert.HasValue)
                    {
                        sachkonto.VSt_verbuchen_auf_Konto = ermittelterWert;
                    }
                    else
                    {
                        throw new Exception("Es konnte kein Vorsteuerkonto mit der Kontonummer '" + this.VorsteuerDurchbuchungskonto + "' ermittelt werden");
                    }
                }

                if (!string.IsNullOrEmpty(this.UmsatzsteuerDurchbuchungskonto))
                {
                    int? ermittelterWert = ermittleNrZuKonto(this.UmsatzsteuerDurchbuchungskonto, conn, mandant);
                    if (ermittelterWert.HasValue)
                    {
                        sachkonto.USt_verbuchen_auf_Konto = ermittelterWert;
                    }
                    else
                    {
                        throw new Exception("Es konnte kein Umsatzsteuerkonto mit der Kontonummer '" + this.UmsatzsteuerDurchbuchungskonto + "' ermittelt werden");
                    }
                }

                if (!string.IsNullOrEmpty(this.Umsatzsteuerland))
                {
                    // Equals here is ordinal and case-sensitive, so "de" or "at" fall through and
                    // are skipped.
                    if (this.Umsatzsteuerland.Equals("DE") || this.Umsatzsteuerland.Equals("AT"))
                    {
                        int? ermittelterWert = ermittleLand(this.Umsatzsteuerland, conn, mandant);
                        if (ermittelterWert.HasValue)
                        {
                            sachkonto.Umsatzsteuerland = ermittelterWert;
                        }
                        else
                        {
                            throw new Exception("Es konnte kein Umsatzsteuerland mit dem ISOCode '" + this.Umsatzsteuerland + "' ermittelt werden");
                        }
                    }
                }


                if (!string.IsNullOrEmpty(this.Umsatzsteuerkennzahl))
                {
                    int wert7 = 0;
                    // Example: "22" parses to 22 and is stored as a short, while "x" or "0" leave
                    // the field unchanged.
                    if (int.TryParse(this.Umsatzsteuerkennzahl, out wert7))
                    {
                        if(wert7 != 0)
                        {
                            sachkonto.Umsatzsteuerkennzahl = (short)wert7;
                        }
                        
                    }
                }

                if (!string.IsNullOrEmpty(this.SollGKZ))
                {
                    // Example: "12a" fails to parse and is skipped without an error, while "123"
                    // with no matching GKZNr throws and fails the row.
                    int gkz = 0;
                    if (int.TryParse(this.SollGKZ, out gkz))
                    {
                        int? ermittelterWert = ermittleGKZ(gkz, conn, mandant);
                        if (ermittelterWert.HasValue)
                        {
                            sachkonto.Gliederungskennzahl_Soll = ermittelterWert;
                        }
                        else
                        {
                            throw new Exception("Die angegebene Soll Gliederungskennzahl '" + this.SollGKZ + "' konnte nicht ermittelt werden");
                        }
                    }
                }

                if (!string.IsNullOrEmpty(this.HabenGKZ))
                {
                    int gkz = 0;
                    if (int.TryParse(this.HabenGKZ, out gkz))
                    {
                        int? ermittelterWert = ermittleGKZ(gkz, conn, mandant);
                        if (ermittelterWert.HasValue)
                        {
                            sachkonto.Gliederungskennzahl_Haben = ermittelterWert;
                        }
                        else
                        {
                            throw new Exception("Die angegebene Haben Gliederungskennzahl '" + this.HabenGKZ + "' konnte nicht ermittelt werden");
                        }
                    }
                }

                if (!string.IsNullOrEmpty(this.KERGKZ))
                {
                    int gkz = 0;
                    if (int.TryParse(this.KERGKZ, out gkz))
                    {
                        int? ermittelterWert = ermittleGKZ(gkz, conn, mandant);
                        if (ermittelterWert.HasValue)
                        {
                            sachkonto.Gliederungskennzahl_Haben = ermittelterWert;
                        }
                        else
                        {
                            throw new Exception("Die angegebene KER Gliederungskennzahl '" + this.KERGKZ + "' konnte nicht ermittelt werden");
                        }
                    }
                }

                // Direct copies that always overwrite, including with null or false, whether the
                // record is new or loaded.
                sachkonto.GKZ_E1a = this.E1aGKZ;
                sachkonto.GKZ_E1b = this.E1bGKZ;
                sachkonto.GKZ_E1c = this.E1cGKZ;
                sachkonto.GKZ_K1 = this.K1GKZ;
                sachkonto.GKZ_E6a = this.E6aGKZ;

                sachkonto.Eigenverbrauch = this.Eigenverbrauch;
                sachkonto.Zahllastkonto = this.Zahllastkonto;
                sachkonto.Verrechnungskonto_FA = this.VerrechnungskontoFinanzamt;
                sachkonto.KrediSachkonto = this.KreditorischesSachkonto;
                sachkonto.Privatanteil = this.Privatanteil;
                sachkonto.Nicht_auf_ZM = this.NieAufZMBeruecksichtigen;
                sachkonto.Konten_Zusatzfelder.Dreiecksgeschaeft = this.Dreiecksgeschaeft;
                sachkonto.Konten_Zusatzfelder.SoLei = this.SonstigeLeistungen;
                // The change time and user are stamped on inserts and on overwritten records
                // alike.
                sachkonto.Geaendert_am = cHelper.NowOLEDBCompliant();
                sachkonto.Geaendert_von = benutzer;

                // The result of ValidateObject is cast to enValidation, and only OK leads to
                // SaveToDB. The four listed results are thrown as German messages, which the catch
                // below turns into the row's result text.
                cSachkonto.enValidation validierungsergebnis = (cSachkonto.enValidation)sachkonto.ValidateObject();
                if (validierungsergebnis == cSachkonto.enValidation.OK)
                {
                    sachkonto.SaveToDB(conn, null, null);
                }
                else
                {
                    switch (validierungsergebnis)
                    {
                        case cSachkonto.enValidation.KeineBezeichnung:
                            throw new Exception("Es wurde keine Bezeichnung angegeben");
                        case cSachkonto.enValidation.KeinUStKonto:
                            throw new Exception("Es wurde kein Umsatzsteuerkonto angegeben");
                        case cSachkonto.enValidation.KeinVStKonto:
                            throw new Exception("Es wurde kein Vorsteuerkonto angegeben");
                        case cSachkonto.enValidation.KontonummerAlphanummerisch:
                            throw new Exception("Die angegebene Kontonummer " + Kontonummer + " darf keine alphanummerischen Werte enthalten");
                    }
                }


                return this.Kontonummer + " wurde erfolgreich importiert";
            }
            catch (Exception ex)
            {
                // Marks that at least one row of this import object failed, so the caller can tell
                // even though the method returned normally.
                this.FehlerAufgetreten = true;
                return this.Kontonummer + " Fehler beim Import der Daten: " + ex.Message;
            }
        }

        /// <summary>
        /// Like the other lookup helpers, it filters by one key column plus Mandant under SQL
        /// Server and fetches only the Nr column. It returns the first row's Nr, or null when
        /// nothing matches, so with several matches the first row returned wins.
        /// </summary>
        private int? ermittleGKZ(int gliederungskennzahl, cConnection conn, int mandant)
        {
            cGliederungskennzahlBilanz gkzBilanz = new cGliederungskennzahlBilanz(conn.Connection.ConnectionString, conn.Provider);
            gkzBilanz.Mandant = mandant;
            ListDictionary dic = new ListDictionary();
            dic.Add("GKZNr", gliederungskennzahl);
            if (conn.Provider == cConnection.enProvider.SQLServer)
            {
                dic.Add("Mandant", mandant);
            }


            DataTable tbGKZ = gkzBilanz.ErmittleTabellenWerte(dic, new string[] { "Nr" });
            if (tbGKZ.Rows.Count > 0)
            {
                return cHelper.VartoIntNull(tbGKZ.Rows[0]["Nr"]);
            }

            return null;
        }


        /// <summary>
        /// The parameter is matched against the ISOCode column, so it must hold a code such as
        /// "AT".
        /// </summary>
        private int? ermittleLand(string landBezeichnung, cConnection conn, int mandant)
        {
            cLand Land = new cLand(conn.Connection.ConnectionString, conn.Provider);
            Land.Mandant = mandant;
            ListDictionary dic = new ListDictionary();
            dic.Add("ISOCode", landBezeichnung);
            if (conn.Provider == cConnection.enProvider.SQLServer)
            {
                dic.Add("Mandant", mandant);
            }


            DataTable tbLand = Land.ErmittleTabellenWerte(dic, new string[] { "Nr" });
            if (tbLand.Rows.Count > 0)
            {
                return cHelper.VarToInt(tbLand.Rows[0]["Nr"]);
            }

            return null;
        }


        /// <summary>
        /// Used for both the input-tax and the output-tax pass-through account.
        /// </summary>
        private int? ermittleNrZuKonto(string kontonummer, cConnection conn, int mandant)
        {
            cSachkonto sachkonto1 = new cSachkonto(conn.Connection.ConnectionString, conn.Provider);
            sachkonto1.Mandant = mandant;
            ListDictionary dic = new ListDictionary();
            dic.Add("Kontonummer", kontonummer);
            if (conn.Provider == cConnection.enProvider.SQLServer)
            {
                dic.Add("Mandant", mandant);
            }


            DataTable tbKonto = sachkonto1.ErmittleTabellenWerte(dic, new string[] { "Nr" });
            if (tbKonto.Rows.Count > 0)
            {
                return cHelper.VarToInt(tbKonto.Rows[0]["Nr"]);
            }

            return null;
        }

        /// <summary>
        /// Matches the tax rate by its Bezeichnung text, not by a percentage, and returns that
        /// entry's Nr.
        /// </summary>
        private int? ermittleUSt(string ustsatz, cConnection conn, int mandant)
        {
            cUSt USt = new cUSt(conn.Connection.ConnectionString, conn.Provider);
            USt.Mandant = mandant;
            ListDictionary dic = new ListDictionary();
            dic.Add("Bezeichnung", ustsatz);
            if (conn.Provider == cConnection.enProvider.SQLServer)
            {
                dic.Add("Mandant", mandant);
            }


            DataTable tbUst = USt.ErmittleTabellenWerte(dic, new string[] { "Nr" });
            if (tbUst.Rows.Count > 0)
            {
                return cHelper.VarToInt(tbUst.Rows[0]["Nr"]);
            }

            return null;
        }

        /// <summary>
        /// Matching is case-insensitive through ToLower. Any text other than the two names,
        /// including an empty string, yields KONTO_TYP_nicht_steuerbar.
        /// </summary>
        private EnumKONTO_TYP ermittleKontotyp(string kontotyp)
        {

            switch (kontotyp.ToLower())
            {
                case "vorsteuer":
                    return EnumKONTO_TYP.KONTO_TYP_Vorsteuer;
                case "umsatzsteuer":
                    return EnumKONTO_TYP.KONTO_TYP_Umsatzsteuer;
                default:
                    return EnumKONTO_TYP.KONTO_TYP_nicht_steuerbar;

            }
        }

        /// <summary>
        /// Compares the lowercased display text, so "VSt-Konto EU" becomes "vst-konto eu" and maps
        /// to KONTO_SAKO_ART_VST_Konto_EU. Unknown or empty text falls back to Bestandskonto, the
        /// same as an explicit "bestandskonto".
        /// </summary>
        private EnumKONTO_SAKO_ART ermittleSachkontoart(string sachkontoart)
        {

            switch (sachkontoart.ToLower())
            {
                case "kasse, schecks und sonst. zahlungsmittel":
                    return EnumKONTO_SAKO_ART.KONTO_SAKO_ART_Kasse;
                case "bank":
                    return EnumKONTO_SAKO_ART.KONTO_SAKO_ART_Bank;
                case "bestandskonto":
                    return EnumKONTO_SAKO_ART.KONTO_SAKO_ART_Bestandskonto;
                case "ertragskonto":
                    return EnumKONTO_SAKO_ART.KONTO_SAKO_ART_Ertragskonto;
                case "aufwandskonto":
                    return EnumKONTO_SAKO_ART.KONTO_SAKO_ART_Aufwandskonto;
                case "vst-konto":
                    return EnumKONTO_SAKO_ART.KONTO_SAKO_ART_VST_Konto;
                case "ust-konto":
                    return EnumKONTO_SAKO_ART.KONTO_SAKO_ART_UST_Konto;
                case "vst-konto eu":
                    return EnumKONTO_SAKO_ART.KONTO_SAKO_ART_VST_Konto_EU;
                case "ust-konto eu":
                    return EnumKONTO_SAKO_ART.KONTO_SAKO_ART_UST_Konto_EU;
                case "eust-konto":
                    return EnumKONTO_SAKO_ART.KONTO_SAKO_ART_EUST_Konto;
                case "debitoren sammelkonto":
                    return EnumKONTO_SAKO_ART.KONTO_SAKO_ART_Debitorensammelkonto;
                case "kreditoren sammelkonto":
                    return EnumKONTO_SAKO_ART.KONTO_SAKO_ART_Kreditorensammelkonto;
                case "vst gem. § 19 abs. 1 ustg":
                    return EnumKONTO_SAKO_ART.KONTO_SAKO_ART_VST_Konto_Bauleistungen;
                case "ust gem. § 19 abs. 1 ustg":
                    return EnumKONTO_SAKO_ART.KONTO_SAKO_ART_UST_Konto_Bauleistungen;
                default:
                    return EnumKONTO_SAKO_ART.KONTO_SAKO_ART_Bestandskonto;

            }
        }


    }
}
