/*
 * Records one imported row as a single financial posting and, if enabled, a matching cost
 * accounting booking. ImportierteDatenSpeichern opens the database with the row's Mandant,
 * Wirtschaftsjahr and KoReConnectionstring, then builds a cBuchung with one cBuchungszeile from
 * the row's values. Along the way it resolves the debit and credit account numbers through
 * ermittleKontonummer and, when no Kurs is given, a currency rate through fwBuchung. It validates
 * and posts the line, then hands it to koreVerbuchen when cost accounting applies. Every outcome
 * is reported as a message string; exceptions are turned into a message and set FehlerAufgetreten.
 */
using QuavoLix;
using PribeRel.Buchen;
using static PribeRel.SMST_Win1AFiBu;
using System;
using System.Collections.Generic;
using System.Collections.Specialized;

namespace PribeRel.FlexiblerImport
{
    /// <summary>
    /// One instance carries the values of one imported row, and ImportierteDatenSpeichern turns it
    /// into one posting with exactly one booking line.
    /// </summary>
    public class cFlexiblerImportBuchungen : cFlexiblerImport
    {
        /// <summary>
        /// Must be non-empty when saving; together with Belegnummer it forms the prefix of every
        /// result message, e.g. "AR" + "1001" gives "AR1001 wurde erfolgreich verbucht".
        /// </summary>
        [IsPflichtfeld(true)]
        [MaxLengthOfText(5)]
        public string Belegkreis { get; set; }
        [IsPflichtfeld(true)]
        public DateTime Belegdatum { get; set; }
        [IsPflichtfeld(true)]
        [MaxLengthOfText(20)]
        public string Belegnummer { get; set; }
        /// <summary>
        /// Account number as text; it is resolved to the account's internal Nr before posting, and
        /// an unknown number aborts the row.
        /// </summary>
        [IsPflichtfeld(true)]
        [MaxLengthOfText(8)]
        public string Sollkonto { get; set; }
        [IsPflichtfeld(true)]
        [MaxLengthOfText(8)]
        public string Habenkonto { get; set; }
        /// <summary>
        /// Zero is rejected when saving. The amount goes to Buchungsbetrag for a domestic posting,
        /// or to FWBuchungsbetrag when a currency rate applies.
        /// </summary>
        [IsPflichtfeld(true)]
        public double Betrag { get; set; }
        [MaxLengthOfText(255)]
        public string Buchungstext { get; set; }
        [MaxLengthOfText(20)]
        [System.ComponentModel.Description("OP-Nummer")]
        public string OPNummer { get; set; }
        /// <summary>
        /// Applied only when this column is mapped, the value differs from the line's rate, the
        /// debit side posts tax to an input tax account and there is no credit-side output tax
        /// account.
        /// </summary>
        public double Steuersatz { get; set; }
        [MaxLengthOfText(3)]
        [System.ComponentModel.Description("Währung ISO Code")]
        public string Waehrung { get; set; }
        /// <summary>
        /// A value of 0 means "not given"; the rate is then looked up from the currency of the
        /// debit or credit account.
        /// </summary>
        public double Kurs { get; set; }
        [MaxLengthOfText(14)]
        [System.ComponentModel.Description("UID-Nummer")]
        public string UID { get; set; }
        /// <summary>
        /// The five payment-term values are copied only when at least one of Tage1, Tage2 or
        /// TageNetto is non-zero.
        /// </summary>
        [System.ComponentModel.Description("Skonto Tage 1")]
        public int Tage1 { get; set; }
        [System.ComponentModel.Description("Skonto 1")]
        public double Skonto1 { get; set; }
        [System.ComponentModel.Description("Skonto Tage 2")]
        public int Tage2 { get; set; }
        [System.ComponentModel.Description("Skonto 2")]
        public double Skonto2 { get; set; }
        [System.ComponentModel.Description("Tage Netto")]
        public int TageNetto { get; set; }
        [System.ComponentModel.Description("Auf ZM berücksichtigen")]
        public bool AufZMBeruecksichtigen { get; set; }
        [System.ComponentModel.Description("Dreiecksgeschäft")]
        public bool Dreiecksgeschaeft { get; set; }
        [System.ComponentModel.Description("Sonstige Leistungen")]
        public bool SonstigeLeistungen { get; set; }
        [System.ComponentModel.Description("Eröffnungsbuchung")]
        public bool Eroeffnungsbuchung { get; set; }
        [System.ComponentModel.Description("Kostenstelle")]
        [MaxLengthOfText(10)]
        public string Kostenstelle { get; set; }
        [System.ComponentModel.Description("Kostenträger")]
        [MaxLengthOfText(10)]
        public string Kostentraeger { get; set; }

        /// <summary>
        /// The properties from here on are not filled from import columns by this class but are
        /// read by the save logic as context. Stapel becomes the batch number of the posting.
        /// </summary>
        [SpalteAusblenden(true)]
        public int Stapel { get; set; }
        [SpalteAusblenden(true)]
        public bool OesterreichischerMandant { get; set; }
        [SpalteAusblenden(true)]
        public bool Kleinunternehmer { get; set; }
        /// <summary>
        /// Passed to the database preparation and used as a filter in account, cost centre and cost
        /// unit lookups when the provider is SQL Server.
        /// </summary>
        [SpalteAusblenden(true)]
        public int? Mandant { get; set; }
        [SpalteAusblenden(true)]
        public int? Wirtschaftsjahr { get; set; }
        [SpalteAusblenden(true)]
        public bool KoreAktiv { get; set; }
        [SpalteAusblenden(true)]
        public bool KoreEinstellungFix { get; set; }
        /// <summary>
        /// Copied to Nettoeingabe of the booking line.
        /// </summary>
        [SpalteAusblenden(true)]
        public bool Nettoimport { get; set; }

        /// <summary>
        /// Passed to the database preparation; koreVerbuchen later reaches that connection through
        /// buchung.Datenbank.KoreConn.
        /// </summary>
        [SpalteAusblenden(true)]
        public string KoReConnectionstring { get; set; }

        /// <summary>
        /// Returns a result message instead of throwing. Validation codes come back as
        /// "&lt;Belegkreis&gt;&lt;Belegnummer&gt;, …" without setting FehlerAufgetreten. Any
        /// exception is caught, sets FehlerAufgetreten and yields a message prefixed only with
        /// Belegnummer.
        /// </summary>
        public override string ImportierteDatenSpeichern(RalvaFen.cConnection conn, string benutzer, int mandant)
        {
            try
            {
                // The cost accounting step uses this database's KoRe connection, so it has to run
                // inside this using block, before the database is disposed.
                using (var datenbank = SMSDatenbank.AktuelleDBVorbereiten(conn.Connection.ConnectionString, KoReConnectionstring, conn.Provider, Mandant, Wirtschaftsjahr, true))
                {
                    var buchung = new PribeRel.Buchen.cBuchung(datenbank);
                    buchung.Istversteuerung = false;
                    buchung.Oesterreich = OesterreichischerMandant;
                    buchung.Belegdatum = Belegdatum;
                    buchung.Buchungszeilen = new List<PribeRel.Buchen.cBuchungszeile>();
                    buchung.Systembenutzer = benutzer;
                    buchung.Stapelbuchung = true;
                    buchung.Stapelnummer = Stapel;

                    // The line is added to the list before its fields are set; since it is the
                    // same object, the later assignments are still seen by Validate and Verbuchen,
                    // and koreVerbuchen reads it back as element 0.
                    var buchungszeile = new PribeRel.Buchen.cBuchungszeile();
                    buchung.Buchungszeilen.Add(buchungszeile);
                    buchungszeile.datenbank = datenbank;
                    buchungszeile.oesterreich = OesterreichischerMandant;
                    buchungszeile.KeineSteuerberechnung = this.Kleinunternehmer;
                    buchungszeile.Istversteuerung = false;
                    buchungszeile.Belegdatum = this.Belegdatum;
                    buchungszeile.Nettoeingabe = Nettoimport;

                    // Thrown exceptions here and below end up in the catch block and become the
                    // row's error message.
                    if (string.IsNullOrEmpty(this.Belegkreis))
                        throw new Exception("Es wurde kein Belegkreis angegeben");
                    buchungszeile.Belegkreis = this.Belegkreis;
                    if (string.IsNullOrEmpty(this.Belegnummer))
                        throw new Exception("Es wurde keine Belegnummer angegeben");
                    buchungszeile.Belegnummer = this.Belegnummer;

                    buchungszeile.OPNummer = cHelper.VarToString(this.OPNummer);
                    buchungszeile.Buchungstext = cHelper.VarToString(this.Buchungstext);

                    // Lookups use the prepared database connection; a null result means no account
                    // matches, so the row is rejected with the text the file contained.
                    var soll = ermittleKontonummer(this.Sollkonto, datenbank.Conn);
                    if (soll != null)
                        buchungszeile.Sollkonto_Nr = soll;
                    else
                        throw new Exception("Das Konto mit der Kontonummer '" + this.Sollkonto + "' ist nicht vorhanden");
                    var haben = ermittleKontonummer(this.Habenkonto, datenbank.Conn);
                    if (haben != null)
                        buchungszeile.Habenkonto_Nr = haben;
                    else
                        throw new Exception("Das Konto mit der Kontonummer '" + this.Habenkonto + "' ist nicht vorhanden");

                    // This check runs after both account lookups, so an unknown account is
                    // reported before a zero amount.
                    if (this.Betrag == 0)
                        throw new Exception("Eine Buchung mit einem Betrag von 0 ist unzulässig");

                    // An explicit rate wins. Otherwise fwBuchung looks for a currency on the debit
                    // account, then on the credit account. Example: Kurs 0 and a debit account
                    // whose newest stored rate is 1.08 give Kurs 1.08. A currency with a stored
                    // rate of 0 aborts the row.
                    if (Kurs != 0)
                        buchungszeile.Kurs = Kurs;
                    else
                    {
                        var kurs = 0.0;
                        if (fwBuchung(soll, haben, conn, out kurs))
                        {
                            if (kurs == 0)
                                throw new Exception("Fremdwährungsbuchung mit Kurs 0!");
                            buchungszeile.Kurs = kurs;
                        }
                    }
                    // Kurs is nullable on the line; null or 0 means a domestic posting, so Betrag
                    // is the booking amount. Any other value makes Betrag the foreign currency
                    // amount.
                    if (buchungszeile.Kurs == 0 || buchungszeile.Kurs == null)
                        buchungszeile.Buchungsbetrag = this.Betrag;
                    else
                        buchungszeile.FWBuchungsbetrag = this.Betrag;

                    // UID is only set when present, so an empty column leaves the line's own value
                    // untouched.
                    if (string.IsNullOrEmpty(UID) == false)
                        buchungszeile.UID = cHelper.VarToString(UID);
                    // Example: Tage1 0, Tage2 0, TageNetto 30 marks terms as set and copies all
                    // five values, including the zero ones.
                    if (this.Tage1 != 0 || this.Tage2 != 0 || this.TageNetto != 0)
                    {
                        buchungszeile.ZZ_gesetzt = true;
                        buchungszeile.Tage1 = Tage1;
                        buchungszeile.Tage2 = Tage2;
                        buchungszeile.Skonto1 = Skonto1;
                        buchungszeile.Skonto2 = Skonto2;
                        buchungszeile.TageNetto = TageNetto;
                    }
                    buchungszeile.EBBuchung = Eroeffnungsbuchung;
                    // Finds the column mapping for Steuersatz; a null SpaltenPosition means the
                    // column was not mapped, so the rate derived from the accounts is kept.
                    var skSpalte = Spaltenzuweisungen.Find(x => x.Propertyname.Equals(nameof(Steuersatz))).SpaltenPosition;
                    if (skSpalte != null && buchungszeile.Umsatzsteuersatz != Steuersatz)
                    {
                        if (buchungszeile.SollVSt_verbuchen_auf_Konto_Sachkontoart != null &&
                            buchungszeile.SollVSt_verbuchen_auf_Konto_Sachkontoart == EnumKONTO_SAKO_ART.KONTO_SAKO_ART_VST_Konto &&
                            buchungszeile.HabenUSt_verbuchen_auf_Konto == null)
                        {
                            buchungszeile.Umsatzsteuersatz = Steuersatz;
                            buchungszeile.VorsteuerManuell = true;
                        }
                    }

                    // The same error text is passed by ref to Validate and then to Verbuchen.
                    var fehler = string.Empty;
                    foreach (var bz in buchung.Buchungszeilen)
                    {
                        // Each listed code returns a readable message and ends the method before
                        // anything is posted; any other result falls through to posting. With one
                        // line the loop runs once.
                        switch (bz.Validate(ref fehler, true))
                        {
                            case cBuchungszeile.enBuchungszeileFehlermeldungen.KeinSollkonto:
                                return Belegkreis + Belegnummer + ", es wurde kein Sollkonto angegeben";
                            case cBuchungszeile.enBuchungszeileFehlermeldungen.KeinHabenkonto:
                                return Belegkreis + Belegnummer + ", es wurde kein Habenkonto angegeben";
                            case cBuchungszeile.enBuchungszeileFehlermeldungen.SollkontoIstGleichHabenkonto:
                                return Belegkreis + Belegnummer + ", Soll- und Habenkonto stimmen überein";
                            case cBuchungszeile.enBuchungszeileFehlermeldungen.BuchungsbetragNull:
                                return Belegkreis + Belegnummer + ", der Buchungsbetrag beträgt 0";
                            case cBuchungszeile.enBuchungszeileFehlermeldungen.VStGegenUSt:
                                return Belegkreis + Belegnummer + ", ein Vorsteuerbehaftetes Konto kann nicht gegen ein Umsatzsteuerbehaftetes Konto gebucht werden";
                            case cBuchungszeile.enBuchungszeileFehlermeldungen.SollPflichtkontobebucht:
                                return Belegkreis + Belegnummer + ", es wird ein nicht bebuchbares Pflichtkonto auf der Sollseite bebucht";
                            case cBuchungszeile.enBuchungszeileFehlermeldungen.HabenPflichtkontobebucht:
                                return Belegkreis + Belegnummer + ", es wird ein nicht bebuchbares Pflichtkonto auf der Habenseite bebucht";
                            case cBuchungszeile.enBuchungszeileFehlermeldungen.ZweiUStSaetze:
                                return Belegkreis + Belegnummer + ", eine Buchung zwischen Konten mit unterschiedlichen Steuersätzen ist nicht möglich";
                            case cBuchungszeile.enBuchungszeileFehlermeldungen.SollkontoBuchungssperre:
                                return Belegkreis + Belegnummer + ", das Sollkonto ist mit einer Buchungssperre versehen";
                            case cBuchungszeile.enBuchungszeileFehlermeldungen.HabenkontoBuchungssperre:
                                return Belegkreis + Belegnummer + ", das Habenkonto ist mit einer Buchungssperre versehen";
                            case cBuchungszeile.enBuchungszeileFehlermeldungen.SammelkontoDirektBebucht:
                                return Belegkreis + Belegnummer + ", das direkte Bebuchen eines Sammelkontos ist nicht möglich";
                            case cBuchungszeile.enBuchungszeileFehlermeldungen.UmbuchungMELDETRAUnterschiedlicheWaehrung:
                                return Belegkreis + Belegnummer + ", eine Umbuchung zwischen Personenkonten in unterschiedlicher Währung ist nicht möglich";
                            case cBuchungszeile.enBuchungszeileFehlermeldungen.AusserhalbWirtschaftsjahr:
                                return Belegkreis + Belegnummer + ", das Belegdatum befindet sich außerhalb des aktuell geöffneten Wirtschaftsjahres";
                            case cBuchungszeile.enBuchungszeileFehlermeldungen.FremdwaehrungsBankkontoGegenSteuerbehaftet:
                                return Belegkreis + Belegnummer + ", ein Fremdwährungsbankkonto kann nicht gegen ein steuerbehaftetes Gegenkonto gebucht werden";
                        }
                    }
                    // A failed posting throws with the returned error text, which the catch below
                    // turns into the row's message.
                    if (buchung.Verbuchen(true, false, ref fehler) == false)
                        throw new Exception("Fehler beim Erstellen der Buchung!\n\n" + fehler);

                    var meldung = Belegkreis + Belegnummer + " wurde erfolgreich verbucht";

                    // The financial posting already exists here. koreVerbuchen reports problems
                    // only through its return value, so they are appended to the success message
                    // rather than failing the row.
                    if (this.KoreAktiv)
                    {
                        if (string.IsNullOrEmpty(this.Kostenstelle) == false || string.IsNullOrEmpty(this.Kostentraeger) == false)
                        {
                            var korresult = koreVerbuchen(buchung);
                            if (string.IsNullOrEmpty(korresult) == false)
                                meldung += ", " + korresult;
                        }
                    }

                    return meldung;
                }
            }
            catch (Exception ex)
            {
                // Only this path sets FehlerAufgetreten; validation messages returned above leave
                // it unchanged.
                FehlerAufgetreten = true;
                return this.Belegnummer + " Fehler beim Import der Daten: " + ex.Message;
            }
        }

        /// <summary>
        /// Builds one cost booking with a single position from the posted line. Returns an empty
        /// string on success or when InKoreBeruecksichtigen says the line is not relevant, and an
        /// error text otherwise.
        /// </summary>
        private string koreVerbuchen(PribeRel.Buchen.cBuchung buchung)
        {
            try
            {
                var buchungszeile = buchung.Buchungszeilen[0];
                //bebuchte kontoklasse ermitteln -> bei Aufwand und Ertrag kostenrelevant
                if (buchungszeile.InKoreBeruecksichtigen())
                {
                    // The cost amount comes from the debit side when the debit account is an
                    // expense or revenue account, otherwise from the credit side.
                    double betrag = 0;
                    if (buchung.Buchungszeilen[0].Sollkonto_Sachkontoart == EnumKONTO_SAKO_ART.KONTO_SAKO_ART_Aufwandskonto ||
                        buchung.Buchungszeilen[0].Sollkonto_Sachkontoart == EnumKONTO_SAKO_ART.KONTO_SAKO_ART_Ertragskonto)
                        betrag = buchung.Buchungszeilen[0].Sollbetrag;
                    else
                        betrag = buchung.Buchungszeilen[0].Habenbetrag;

                    var kostenbuchung = new PribeRel.KoRe.cKostenBuchung(buchung.Datenbank.KoreConn.Connection.ConnectionString, buchung.Datenbank.KoreConn.Provider);
                    var dummyProgressBar = false;
                    // Creates the header from the already posted line, using the KoRe connection
                    // of the posting's database.
                    kostenbuchung.AusBuchungszeileErstellen(buchungszeile, buchung.Systembenutzer, buchung.Stapelbuchung, ref dummyProgressBar);

                    kostenbuchung.Geaendert_am = DateTime.Now;
                    kostenbuchung.Geaendert_von = buchung.Systembenutzer;

                    //Kostenpositionen sollten leer sein, aber zur Sicherheit wird neu erstellt
                    kostenbuchung.Positionen.Clear();
                    // Exactly one position, numbered 1, receives the full amount; Fix comes from
                    // KoreEinstellungFix.
                    var korePosition = new PribeRel.KoRe.cKostenBuchungPosition(buchung.Datenbank.KoreConn.Connection.ConnectionString, buchung.Datenbank.KoreConn.Provider);
                    korePosition.PositionNr = 1;
                    korePosition.Fix = KoreEinstellungFix;
                    korePosition.Betrag = betrag;
                    //Kostenstelle
                    if (string.IsNullOrEmpty(this.Kostenstelle) == false)
                    {
                        // Looks the cost centre up by its number; on SQL Server Mandant.Value is
                        // required, and a null Mandant throws InvalidOperationException, which the
                        // catch turns into an error text.
                        var koSt = new PribeRel.KoRe.cKostenstelle(buchung.Datenbank.KoreConn.Connection.ConnectionString, buchung.Datenbank.KoreConn.Provider);
                        var parameter = new ListDictionary();
                        parameter.Add("Nummer", Kostenstelle);
                        if (buchung.Datenbank.KoreConn.Provider == RalvaFen.cConnection.enProvider.SQLServer)
                            parameter.Add("Mandant", Mandant.Value);
                        using (var dt = koSt.ErmittleTabellenWerte(parameter, new string[] { "Nr" }))
                        {
                            if (dt.Rows.Count > 0)
                            {
                                // The first matching row supplies the internal Nr; with no match
                                // the cost centre stays unset.
                                korePosition.KostenstelleNr = cHelper.VartoIntNull(dt.Rows[0]["Nr"]);
                            }
                        }
                    }

                    //Kostenträger
                    if (!string.IsNullOrEmpty(this.Kostentraeger))
                    {
                        var koRe = new PribeRel.KoRe.cKostentraeger(buchung.Datenbank.KoreConn.Connection.ConnectionString, buchung.Datenbank.KoreConn.Provider);
                        var parameter = new ListDictionary();
                        parameter.Add("Nummer", Kostentraeger);
                        if (buchung.Datenbank.KoreConn.Provider == RalvaFen.cConnection.enProvider.SQLServer)
                            parameter.Add("Mandant", Mandant.Value);
                        using (var dt = koRe.ErmittleTabellenWerte(parameter, new string[] { "Nr" }))
                        {
                            if (dt.Rows.Count > 0)
                            {
                                korePosition.KostentraegerNr = cHelper.VartoIntNull(dt.Rows[0]["Nr"]);
                            }
                        }
                    }

                    // Nothing is saved when neither number resolved; when only one resolved, the
                    // position is saved with the other left null.
                    if (korePosition.KostenstelleNr == null && korePosition.KostentraegerNr == null)
                        return "Fehler beim Erstellen der Kostenbuchung - keine Kostenstelle/Kostenträger zu den Angaben in der Importdatei gefunden";

                    kostenbuchung.Positionen.Add(korePosition);

                    //verbuchen - die Positionen
                    kostenbuchung.SaveToDB(null, null, null);
                }
            }
            catch (Exception ex)
            {
                return "Fehler beim Erstellen der Kostenbuchung - " + ex.Message;
            }
            return string.Empty;
        }
        /// <summary>
        /// Reports whether the posting is in a foreign currency. It reads the currency of the debit
        /// account, and only if that has none, the one of the credit account. When a currency is
        /// found it returns true with its newest rate in kurs. Any exception, including an account
        /// with no row, gives false with kurs 0.
        /// </summary>
        private bool fwBuchung(int? sollkonto, int? habenkonto, RalvaFen.cConnection conn, out double kurs)
        {
            kurs = 0;

            try
            {
                var wkz = (int?)null;
                System.Collections.Specialized.ListDictionary parameter = null;

                if (sollkonto != null)
                {
                    var sk = new cSachkonto(conn.Connection.ConnectionString, conn.Provider);
                    parameter = new ListDictionary();
                    parameter.Add("Nr", sollkonto.Value);
                    using (var tbl = sk.ErmittleTabellenWerte(parameter, new string[] { "Waehrungennr" }))
                        wkz = cHelper.VartoIntNull(tbl.Rows[0]["Waehrungennr"]);
                }

                if (wkz == null && habenkonto != null)
                {
                    var sk = new cSachkonto(conn.Connection.ConnectionString, conn.Provider);
                    parameter = new ListDictionary();
                    parameter.Add("Nr", habenkonto.Value);
                    using (var tbl = sk.ErmittleTabellenWerte(parameter, new string[] { "Waehrungennr" }))
                        wkz = cHelper.VartoIntNull(tbl.Rows[0]["Waehrungennr"]);
                }

                if (wkz != null)
                {
                    // TOP 1 with ORDER BY gueltig_ab DESC takes the most recently valid rate of
                    // that currency, independent of the Belegdatum.
                    using (var comm = new RalvaFen.cCommand("SELECT TOP 1 Kurs FROM Waehrungen_Kurse WHERE Waehrungennr=@Waehrung ORDER BY gueltig_ab DESC", conn))
                    {
                        comm.Parameters.Add(new RalvaFen.cParameter("@Waehrung", wkz));
                        kurs = cHelper.VarToDbl(comm.ExecuteScalar());
                    }

                    // True is returned even when the query yields 0; the caller treats that as an
                    // error.
                    return true;
                }
            }
            catch (Exception)
            { }
            return false;
        }
        /// <summary>
        /// Returns the internal Nr of the first account whose Kontonummer matches, or null if none
        /// does; on SQL Server the search is also filtered by Mandant.
        /// </summary>
        private int? ermittleKontonummer(string kontonummer, RalvaFen.cConnection conn)
        {
            var klasse = new cSachkonto(conn.Connection.ConnectionString, conn.Provider);
            var parameter = new ListDictionary();
            parameter.Add("Kontonummer", kontonummer);
            if (conn.Provider == RalvaFen.cConnection.enProvider.SQLServer)
                parameter.Add("Mandant", Mandant);
            var dt = klasse.ErmittleTabellenWerte(parameter, new string[] { "Nr" });

            if (dt.Rows.Count > 0)
                return cHelper.VartoIntNull(dt.Rows[0]["Nr"]);
            else
                return null;
        }
    }
}
