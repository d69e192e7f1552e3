using QuavoLix;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using RalvaFen;

namespace PribeRel.Buchen
{
    /// <summary>
    /// Settles one open item of a customer or supplier account. State from OPAusgleich carries over
    /// into the tax and discount methods, so one instance serves one item in order.
    /// </summary>
    public class cOPAusgleich : INotifyPropertyChanged
    {
        #region Klassenkonstruktoren

        public cOPAusgleich()
        {
        }

        #endregion

        #region Klassenvariablen

        private bool _verbuchen;
        private double? _zahlbetrag;
        private bool? _skontobuchen;
        private double? _skontobetrag;
        private double? _ausstandneu;
        /// <summary>
        /// Taken once at construction. Every update from this instance carries that time, not the
        /// time of the write.
        /// </summary>
        private DateTime geaendertam = cHelper.NowOLEDBCompliant();
        // Speicherung für Daten zur Umbuchung der Vorsteuer (im Falle einer Istversteuerung)
        private int istversteuerungKontoNr = 0;
        private double istversteuerungSatz = 0;
        private int istversteuerungSteuerkonto = 0;

        #endregion

        #region Klassenevents

        public event PropertyChangedEventHandler PropertyChanged;

        protected virtual void OnPropertyChanged(PropertyChangedEventArgs e)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, e);
            }
        }

        #endregion

        #region Klassenproperties


        public bool Verbuchen
        {
            get
            {
                return _verbuchen;
            }
            set
            {
                _verbuchen = value;
            }
        }

        public enOPAusgleichTyp OPAusgleichTyp { get; set; }

        public double Ausstand { get; set; }

        public double Kurs { get; set; }

        public string AusstandWaehrung { get; set; }

        public string ZahlbetragWaehrung { get; set; }

        public string ZahlungsmittelkontoWaehrung { get; set; }

        public double AusstandAlt { get; set; }

        /// <summary>
        /// Raises PropertyChanged on every set, even when the value is unchanged.
        /// </summary>
        public double? AusstandNeu 
        {
            get
            {
                return _ausstandneu;
            }
            set
            {
                _ausstandneu = value;
                OnPropertyChanged(new PropertyChangedEventArgs("AusstandNeu"));
            }        
        }

        /// <summary>
        /// Regelt der Benutzer den Zahlbetrag. Nur wenn die Property nicht null ist, wird die Wertanpassung im OPAusgleich der Fremdwährungsbuchung beachtet, alles andere errechnet das Programm.
        /// Dies ist der Zahlbetrag in der Fremdwährung. Ist ein Kurs gesetzt, so bedeutet dies, dass später in die Währung "Zahlungsmittel Währ" die Exact-Euro Daten zu setzen sind.
        /// </summary>
        public double? Zahlbetrag 
        {
            get
            {
                return _zahlbetrag;
            }
            set
            {
                _zahlbetrag = value;
                OnPropertyChanged(new PropertyChangedEventArgs("Zahlbetrag"));
            }        
        }

        public double? UrsprungsZahlbetrag { get; set; }

        public string AusstandNeuWaehrung { get; set; }

        public bool? SkontoBuchen 
        {
            get
            {
                return _skontobuchen;
            }
            set
            {
                _skontobuchen = value;
                OnPropertyChanged(new PropertyChangedEventArgs("SkontoBuchen"));
            }        
        }

        public double? Skontobetrag 
        {
            get
            {
                return _skontobetrag; ;
            }
            set
            {
                _skontobetrag = value;
                OnPropertyChanged(new PropertyChangedEventArgs("Skontobetrag"));
            }        
        }

        public double? ErrechneteSkontoInProzent { get; set; }

        public string SkontobetragWaehrung { get; set; }

        /// <summary>
        /// Der Steuerbetrag aus dem auf den Beleg zu ermittelnden Skonto. 
        /// Wenn der Skontosteuerbetrag von 0 abweicht, wird er wieder vom eigentlichen Steuer-Betrag für die Steuer abgezogen.
        /// Ist der Ermittelte Steuersatz anders als der berechnete Kann eine erweiterte Buchung erstellt werden.
        /// </summary>
        public double SkontoSteuerbetrag { get; set; }

        public int OPNr { get; set; }

        public int Position { get; set; }

        public bool Stapelbuchung { get; set; }

        public DateTime Belegdatum { get; set; }

        public int BuchungNr { get; set; }

        public DateTime BuchungBelegdatum { get; set; }

        public string OPNummer { get; set; }

        public string Buchungstext { get; set; }

        public string Belegkreis { get; set; }

        public string Belegnummer { get; set; }

        public string Firmenname { get; set; }

        public string Strasse { get; set; }

        public string PLZ { get; set; }

        public string Ort { get; set; }

        public string Zusatz { get; set; }

        public string Land { get; set; }

        public string Kontonummer { get; set; }

        public DateTime NettoZZ { get; set; }

        public DateTime? ZZ1 { get; set; }

        public DateTime? ZZ2 { get; set; }

        public double Skonto1 { get; set; }

        public double Skonto2 { get; set; }

        public string SystembenutzerBezeichnung { get; set; }

        /// <summary>
        /// Wenn der Zahlbetrag verändert wurde, werden die Wechselkursdifferenzen auf die Durchbuchungen umgerechnet und die bisher nicht aufgelaufenen Wechselkursdifferenzen auf den Zahlbetrag aufgerechnet.
        /// </summary>
        public bool ZahlbetragVeraendert { get; set; }

        public int Personenkonto { get; set; }

        public cBuchung Buchung { get; set; }

        public bool Zahlungssperre { get; set; }

        /// <summary>
        /// Alle nötigen Buchungen, die für den OP-Ausgleich nötig sind
        /// </summary>
        /// <param name="db">Die aktuelle Datenbank, in der die Daten angepasst werden sollen</param>
        /// <param name="trans">Die aktuelle Datenbanktransaktion, unter der diese Funktion stattfinden soll</param>
        /// <param name="errmessage">Die geworfene Fehlermeldung (wenn ein Fehler aufgetreten ist)</param>
        /// <returns>true wenn kein Fehler aufgetreten ist, sonst false</returns>
        public bool OPAusgleich(SMSDatenbank db, System.Data.Common.DbTransaction trans, ref string errmessage)
        {
            // Alle vorhandenen Beträge im OP aktualisieren
            string ausgleichoptabellehistorie = string.Empty;
            string ausgleichoptabelle = string.Empty;

            // Any type other than Kreditoren uses the customer tables.
            switch (OPAusgleichTyp)
            {
                case enOPAusgleichTyp.Debitoren:
                    ausgleichoptabellehistorie = "Debitoren_OP_Historie";
                    ausgleichoptabelle = "Debitoren_OP";
                    break;
                case enOPAusgleichTyp.Kreditoren:
                    ausgleichoptabellehistorie = "Kreditoren_OP_Historie";
                    ausgleichoptabelle = "Kreditoren_OP";
                    break;
                default:
                    ausgleichoptabellehistorie = "Debitoren_OP_Historie";
                    ausgleichoptabelle = "Debitoren_OP";
                    break;
            }

            try
            {
                using (cCommand opanpassung = new cCommand("UPDATE " + ausgleichoptabelle + " SET Ausstand=@Ausstand, geaendert_am=@geaendertam, geaendert_von=@geaendertvon WHERE Nr=@Nr", db.Conn, trans))
                {
                    opanpassung.Parameters.Add(new cParameter("@Ausstand", cHelper.VarToDbl(AusstandNeu), cParameter.enDataType.FloatingPointNumber));
                    opanpassung.Parameters.Add(new cParameter("@geaendertam", this.geaendertam, cParameter.enDataType.DateTime));
                    opanpassung.Parameters.Add(new cParameter("@geaendertvon", SystembenutzerBezeichnung));
                    opanpassung.Parameters.Add(new cParameter("@Nr", OPNr, cParameter.enDataType.Number));
                    opanpassung.ExecuteNonQuery();
                }

                // HISTORIE 1 hinzufügen, sofern keine Istversteuerung
                if (!this.Buchung.Istversteuerung)
                {
                    using (cCommand historie = new cCommand("INSERT INTO " + ausgleichoptabellehistorie + "(OPNr, [Position], Stapelbuchung, " +
                        "Buchung_Nummer, Buchung_Datum, Aenderung_Ausstand, Aenderung_Datum, Bezeichnung) VALUES " +
                        "(@OPNr, @OPPos, @Stapelbuchung, @Buchung_Nummer, @Buchung_Datum, @Aenderung_Ausstand, @Aenderung_Datum, @Bezeichnung)", db.Conn, trans))
                    {
                        historie.Parameters.Add(new cParameter("@OPNr", OPNr));
                        // Next free position for this item, read inside the same transaction so
                        // rows written earlier in it are counted.
                        historie.Parameters.Add(new cParameter("@OPPos", hoechstePositionHistorie(db, ausgleichoptabellehistorie, trans)));
                        historie.Parameters.Add(new cParameter("@Stapelbuchung", Stapelbuchung));
                        historie.Parameters.Add(new cParameter("@Buchung_Nummer", BuchungNr));
                        historie.Parameters.Add(new cParameter("@Buchung_Datum", BuchungBelegdatum.ToShortDateString(), cParameter.enDataType.Date));
                        // Signed change of the outstanding amount. Example: 119.00 down to 0 gives
                        // -119.00.
                        historie.Parameters.Add(new cParameter("@Aenderung_Ausstand", cHelper.Round(cHelper.VarToDbl(AusstandNeu) - cHelper.VarToDbl(AusstandAlt),2), cParameter.enDataType.FloatingPointNumber));
                        historie.Parameters.Add(new cParameter("@Aenderung_Datum", BuchungBelegdatum.ToShortDateString(), cParameter.enDataType.Date));
                        if (Stapelbuchung)
                        {
                            historie.Parameters.Add(new cParameter("@Bezeichnung", "Stapelbuchung"));
                        }
                        else
                        {
                            historie.Parameters.Add(new cParameter("@Bezeichnung", "Buchung"));
                        }
                        historie.ExecuteNonQuery();
                    }

                    errmessage = String.Empty;
                    return true;
                }

                // Wenn das Personenkonto gespeicherten Istversteuerungsdaten hat und Ist-Version gebucht wurde wird die Umsatzsteuer nach dem Zahlbetrag ermittelt und gebucht
                using (cCommand opkontoversteuerung = new cCommand("SELECT KontoNr FROM " + 
                    (OPAusgleichTyp == enOPAusgleichTyp.Debitoren ? "Debitoren_OP_Historie" : "Kreditoren_OP_Historie") + 
                    " WHERE OPNR=@OPNR AND [Position]=@Position", Buchung.Datenbank.Conn, trans))
                {
                    opkontoversteuerung.Parameters.Add(new cParameter("@OPNR", OPNr));
                    opkontoversteuerung.Parameters.Add(new cParameter("@Position", 1));
                    istversteuerungKontoNr = cHelper.VarToInt(opkontoversteuerung.ExecuteScalar());
                }

                // Wenn die OpHistorie einen verweis auf ein Personenkonto hatte
                if (istversteuerungKontoNr != 0)
                {
                    using (cCommand opkontoversteuerung = new cCommand("SELECT Konten.VSt_verbuchen_auf_Konto, Konten.USt_verbuchen_auf_Konto, USt.Satz, USt.Typ AS UStTyp FROM USt INNER JOIN " +
                        "Konten ON USt.Nr = Konten.USt WHERE Konten.Nr=@KontoNr", Buchung.Datenbank.Conn, trans))
                    {
                        opkontoversteuerung.Parameters.Add(new cParameter("@KontoNr", istversteuerungKontoNr));

                        var dr = opkontoversteuerung.ExecuteReader();
                        // The rate is always taken when the account is found. The tax account is
                        // set only for USt type 0: the USt account for customers and the VSt
                        // account for suppliers. Every other type leaves 0.
                        if (dr.HasRows)
                        {
                            dr.Read();
                            istversteuerungSatz = cHelper.VarToDbl(dr["Satz"]);
                            if (OPAusgleichTyp == enOPAusgleichTyp.Debitoren)
                            {
                                if (cHelper.VarToInt(dr["UStTyp"]) == 0)
                                {
                                    istversteuerungSteuerkonto = cHelper.VarToInt(dr["USt_verbuchen_auf_Konto"]);
                                }
                                else
                                {
                                    istversteuerungSteuerkonto = 0;
                                }
                            }
                            else
                            {
                                if (cHelper.VarToInt(dr["UStTyp"]) == 0)
                                {
                                    istversteuerungSteuerkonto = cHelper.VarToInt(dr["VSt_verbuchen_auf_Konto"]);
                                }
                                else
                                {
                                    istversteuerungSteuerkonto = 0;
                                }
                            }
                        }
                        // The reader is closed before any further command runs on the connection.
                        dr.Close();
                    }
                }

                // MOSS prüfen
                if (istversteuerungSteuerkonto != 0 && OPAusgleichTyp == enOPAusgleichTyp.Debitoren)
                {
                    using (cCommand mosspruefen = new cCommand("SELECT MOSS FROM Konten_Zusatzfelder WHERE KontoNr=@Nr", Buchung.Datenbank.Conn, trans))
                    {
                        mosspruefen.Parameters.Add(new cParameter("@Nr", istversteuerungSteuerkonto));

                        if (cHelper.VarToBool(mosspruefen.ExecuteScalar()))
                        {
                            istversteuerungSteuerkonto = 0;
                        }
                    }
                }

                // HISTORIE 2 hinzufügen, sofern eine Istversteuerung vorhanden ist
                if (this.Buchung.Istversteuerung)
                {
                    using (cCommand historie = new cCommand("INSERT INTO " + ausgleichoptabellehistorie + "(OPNr, [Position], Stapelbuchung, " +
                        "Buchung_Nummer, Buchung_Datum, Aenderung_Ausstand, Aenderung_Datum, Bezeichnung, KontoNr, " + 
                        "Nettobetrag, Steuerbetrag, Skontobetrag, Umsatzsteuersatz, Zahlung) VALUES " +
                        "(@OPNr, @OPPos, @Stapelbuchung, @Buchung_Nummer, @Buchung_Datum, @Aenderung_Ausstand, @Aenderung_Datum, @Bezeichnung, @KontoNr, " +
                        "@Nettobetrag, @Steuerbetrag, @Skontobetrag, @Umsatzsteuersatz, @Zahlung)", db.Conn, trans))
                    {
                        historie.Parameters.Add(new cParameter("@OPNr", OPNr));
                        historie.Parameters.Add(new cParameter("@OPPos", hoechstePositionHistorie(db, ausgleichoptabellehistorie, trans)));
                        historie.Parameters.Add(new cParameter("@Stapelbuchung", Stapelbuchung));
                        historie.Parameters.Add(new cParameter("@Buchung_Nummer", BuchungNr));
                        historie.Parameters.Add(new cParameter("@Buchung_Datum", BuchungBelegdatum.ToShortDateString(), cParameter.enDataType.Date));
                        historie.Parameters.Add(new cParameter("@Aenderung_Ausstand", cHelper.Round(cHelper.VarToDbl(AusstandNeu) - cHelper.VarToDbl(AusstandAlt), 2), cParameter.enDataType.FloatingPointNumber));
                        historie.Parameters.Add(new cParameter("@Aenderung_Datum", BuchungBelegdatum.ToShortDateString(), cParameter.enDataType.Date));
                        if (Stapelbuchung)
                        {
                            historie.Parameters.Add(new cParameter("@Bezeichnung", "Stapelbuchung"));
                        }
                        else
                        {
                            historie.Parameters.Add(new cParameter("@Bezeichnung", "Buchung"));
                        }
                        historie.Parameters.Add(new cParameter("@KontoNr", istversteuerungKontoNr));
                        // Beträge sofern, die Steuerbeträge auflaufen? (normalerweise sind die Beträge bis auf den Zahlbetrag um 0, weil es noch 0 Beträge sind) 
                        historie.Parameters.Add(new cParameter("@Nettobetrag", cHelper.Round(cHelper.VarToDbl(Zahlbetrag) / (1 + istversteuerungSatz / 100) * -1, 2)));
                        historie.Parameters.Add(new cParameter("@Steuerbetrag", cHelper.Round((cHelper.VarToDbl(Zahlbetrag) - cHelper.VarToDbl(Zahlbetrag) / (1 + istversteuerungSatz / 100)) * -1, 2)));
                        historie.Parameters.Add(new cParameter("@Skontobetrag", cHelper.VarToDbl(Skontobetrag)));
                        historie.Parameters.Add(new cParameter("@Umsatzsteuersatz", istversteuerungSatz));
                        historie.Parameters.Add(new cParameter("@Zahlung", true));
                        historie.ExecuteNonQuery();
                    }
                }

                errmessage = String.Empty;
                return true;
            }
            catch (Exception ex)
            {
                errmessage = ex.Message;
                return false;
            }
        }

        /// <summary>
        /// Works only on the tax fields that OPAusgleich fills in, so it must run after OPAusgleich
        /// on the same instance. It only appends a line to Buchung.Buchungszeilen and writes
        /// nothing itself. It needs at least one existing line, whose document data and text it
        /// copies. Errors come back as false with the message.
        /// </summary>
        public bool IstversteuerungSteuerUmbuchungErstellen(System.Data.Common.DbTransaction trans, ref string msg)
        {
            try
            {
                // Wenn Satz oder Konto auf 0 stehen ist nichts zu tun
                if (istversteuerungSatz == 0 || istversteuerungSteuerkonto == 0)
                {
                    msg = string.Empty;
                    return true;
                }

                cBuchungszeile bu = new cBuchungszeile();
                bu.Transaction = trans;
                bu.oesterreich = Buchung.Oesterreich;
                // Das Belegdatum der ersten Buchung verwenden
                bu.Belegdatum = Buchung.Buchungszeilen[0].Belegdatum;
                bu.Belegkreis = Buchung.Buchungszeilen[0].Belegkreis;
                bu.Belegnummer = Buchung.Buchungszeilen[0].Belegnummer;
                // Der Betrag ergibt sich aus dem Zahlbetrag abzüglich der Nettobuchungszeile
                bu.Buchungsbetrag = cHelper.Round(cHelper.VarToDbl(Zahlbetrag) - (cHelper.VarToDbl(Zahlbetrag) / (1 + istversteuerungSatz / 100)), 2);
                string txt = string.Empty;
                if (OPAusgleichTyp == enOPAusgleichTyp.Debitoren)
                {
                    txt = "Umbuchung USt";
                }
                else
                {
                    txt = "Umbuchung VSt";
                }
                if (!string.IsNullOrEmpty(Buchung.Buchungszeilen[0].Buchungstext))
                {
                    txt += " " + Buchung.Buchungszeilen[0].Buchungstext;
                }
                // Text capped at 255 characters, the same limit as the discount text.
                if (txt.Length > 255)
                {
                    txt = txt.Substring(0, 255);
                }
                bu.Buchungstext = txt;
                bu.datenbank = Buchung.Datenbank;
                bu.EARechnung = false;
                bu.EBBuchung = false;
                // Customers move the tax from UmsatzsteuerNichtFaellig on the debit side to the
                // rate's tax account on the credit side. Suppliers use the mirror image with
                // VorsteuerNichtFaellig.
                if (OPAusgleichTyp == enOPAusgleichTyp.Debitoren)
                {
                    bu.Sollkonto_Nr = cPflichtkonten.UmsatzsteuerNichtFaellig;
                    bu.Habenkonto_Nr = istversteuerungSteuerkonto;
                }
                else
                {
                    bu.Sollkonto_Nr = istversteuerungSteuerkonto;
                    bu.Habenkonto_Nr = cPflichtkonten.VorsteuerNichtFaellig;
                }
                Buchung.Buchungszeilen.Add(bu);

                msg = string.Empty;
                return true;
            }
            catch (Exception ex)
            {
                msg = ex.Message;
                return false;
            }
        }

        /// <summary>
        /// Bei der SKonto-Buchung ist die Problematik, dass der Skonto-Betrag als Brutto-Betrag zu buchen ist und somit zuerst die Bruttowerte zu ermitteln und zu buchen sind. 
        /// Der Brutto-Betrag ist im DebitorOP verzeichnet. Hier kann der Steuersatz ermittelt werden.
        /// Visual FoxPro prüft hier auf eine Besonderheit bei der Skonto-Buchung:
        /// IF thisform.tbl_Debitorenkonto_OP_Historie.UmsatzsteuerErmitteln=2 AND tbl_Debitorenkonto_OP.Steuersaetze=1
        /// hier wird geprüft, ob der OP mehr als einen Steuersatz bei der Rechnung hat. Wenn das der Fall ist, wird erst mal kein Skonto gebucht.
        /// Bei Debitorenskonten ist hier der UmsatzsteuerErmitteln-Wert entscheidend vom Typ enumUmsatzsteuerErmitteln (siehe cDebitorenkonto.vb).
        /// Hier die möglichen Werte:
        ///    0: Eingabe der Nettobeträge, wird beim Beleg für jede Position wird die Umsatzsteuer des Kontos verwendet
        ///    1: Eingabe der Bruttobeträge bei jeder Position wird die Umsatzsteuer des Kontos verwendet
        ///    2: Eingabe der Bruttobeträge, die im Beleg angegebenen Umsatzsteuersätze werden berücksichtigt
        /// Für Kreditoren-Konten ist die Frage, wie sie innerhalb der Skontobuchung berücksichtigt werden, da es dort keinen UmsatzsteuerErmitteln-Wert gibt.
        /// Beim Berechnen des Skontos muss dafür gesorgt werden, dass das Skonto aufgerechnet oder verrechnet wird. 
        /// Sind es verschiedene Steuersätze in der Rechnung, werden diese im Beleg auch so gebucht, die ausgeglichenen Beträge werden jedoch subtrahiert oder addiert.
        /// Am besten berechnet man den  Betrag für jede Steuerzeile inkl. der Steuer und teilt den Gesamt-Skont-Betrag auf. 
        /// Dann kann für jede Steuerzeile das jeweilige Skonto-Konto verwendet werden.
        /// </summary>
        /// <param name="trans">Die Transaktion</param>
        /// <param name="kurs">Der Wechselkurs</param>
        /// <param name="waehrungennr">in welcher Währung wird gebucht? wenn NULL, dann in Euro</param>
        /// <param name="msg">Mögliche Fehlermeldung</param>
        /// <returns>Auf true, wenn alle Skontobuchungen erstellt werden konnten</returns>
        public bool SkontobuchungErstellen(System.Data.Common.DbTransaction trans, double kurs, int? waehrungennr, ref string msg)
        {
            try { 
                // Skonto im OP hinzufügen
                List<cBuchungszeile> skontobuchungen = new List<cBuchungszeile>();
                // Brutto-Gesamtsumme
                double brutto_gesamt = 0d;
                // Summe der einzelnen Brutto-Beträge aller Steuersätze
                double skontobrutto_summe = 0d;
                string zusatzsql = string.Empty;
                if (OPAusgleichTyp == enOPAusgleichTyp.Debitoren)
                {
                    zusatzsql = "SELECT Debitoren_OP_Steuersaetze.UStNummer, USt.Typ, USt.Satz, USt.ErhalteneSkonti, USt.GewaehrteSkonti, Debitoren_OP_Steuersaetze.Bemessungsgrundlage FROM Debitoren_OP_Steuersaetze LEFT JOIN USt ON Debitoren_OP_Steuersaetze.UStNummer = USt.Nr WHERE OPNummer=@OPNummer"; 

                }
                else
                {
                    zusatzsql = "SELECT Kreditoren_OP_Steuersaetze.UStNummer, USt.Typ, USt.Satz, USt.ErhalteneSkonti, USt.GewaehrteSkonti, Kreditoren_OP_Steuersaetze.Bemessungsgrundlage FROM Kreditoren_OP_Steuersaetze LEFT JOIN USt ON Kreditoren_OP_Steuersaetze.UStNummer = USt.Nr WHERE OPNummer=@OPNummer";
                }
                using (cCommand bruttoermitteln = new cCommand(zusatzsql, Buchung.Datenbank.Conn, trans))
                {
                    bruttoermitteln.Parameters.Add(new cParameter("@OPNummer", OPNr));

                    using (cDataAdapter ad = new cDataAdapter(bruttoermitteln))
                    {
                        using (System.Data.DataSet ds = new System.Data.DataSet())
                        {
                            ad.Fill(ds);
                            // Without tax rows there is no gross to split, so the discount is
                            // refused and the method returns false.
                            if (ds.Tables[0].Rows.Count == 0)
                            {
                                throw new Exception("Skonto kann nicht gebucht werden, da beim OP keine Bemessungsgrundlage zur Steuer vorhanden ist!");
                            }
                            // Zur Ermitttlung des Brutto-Gesamtbetrages rechnen und runden wir immer in den Steuersatz rein
                            foreach (System.Data.DataRow dr in ds.Tables[0].Rows)
                            {
                                if (cHelper.VarToInt(dr["Typ"]) == 1 || cHelper.VarToInt(dr["Typ"]) == 3)
                                {
                                    brutto_gesamt = cHelper.Round(brutto_gesamt + cHelper.VarToDbl(dr["Bemessungsgrundlage"]), 2);
                                }
                                else
                                {
                                    // Der Bruttobetrag errechnet sich aus dem Nettobetrag (Bemessungsgrundlage) inkl der USt
                                    brutto_gesamt = cHelper.Round(brutto_gesamt + cHelper.Round(cHelper.VarToDbl(dr["Bemessungsgrundlage"]) * (1 + cHelper.VarToDbl(dr["Satz"]) / 100), 2), 2);
                                }
                            }
                            // Jetzt erstellen wir die Skonto-Buchungszeilen, ab hier mit den einzelnen Beträgen pro USt-Satz
                            foreach (System.Data.DataRow dr in ds.Tables[0].Rows)
                            {
                                double skontobrutto = 0;

                                if (cHelper.VarToInt(dr["Typ"]) == 1 || cHelper.VarToInt(dr["Typ"]) == 3)
                                {
                                    skontobrutto = cHelper.VarToDbl(dr["Bemessungsgrundlage"]);
                                }
                                else
                                {
                                    skontobrutto = cHelper.Round(cHelper.VarToDbl(dr["Bemessungsgrundlage"]) * (1 + cHelper.VarToDbl(dr["Satz"]) / 100), 2);
                                }
                                // Der auf diesen Steuersatz fallende Brutto-Skontobetrag: Größe des Steuersatzbetrages am Gesamtbetrag * Gesamtskontobetrag auf 2 Stellen runden
                                double skontobetrag = cHelper.Round(skontobrutto / brutto_gesamt * cHelper.VarToDbl(Skontobetrag), 2);
                                // Summe der Brutto-Skontobeträge mitführen
                                skontobrutto_summe = cHelper.Round(skontobrutto_summe + skontobetrag, 2);
                                // Skontokonto ermitteln (GewaehrteSkonti für Debitoren)
                                int skontokonto = -1;
                                if(OPAusgleichTyp == enOPAusgleichTyp.Debitoren)
                                {
                                    skontokonto = cHelper.VarToInt(dr["GewaehrteSkonti"]);
                                }
                                else
                                {
                                    skontokonto = cHelper.VarToInt(dr["ErhalteneSkonti"]);
                                }
                                // Wenn im USt-Satz kein Skontokonto hinterlegt ist wird eine Fehlermeldung gezeigt
                                if (skontokonto == 0)
                                {
                                    throw new Exception("Für die Skontoautomatikbuchung wird das Pflichtkonto '" +
                                        (OPAusgleichTyp == enOPAusgleichTyp.Debitoren ?  "Gewährte Skonti" : "Erhaltene Skonti") + "' in der USt-Definition benötigt.");
                                }

                                cBuchungszeile bu = new cBuchungszeile();
                                bu.Transaction = trans;
                                bu.Istversteuerung = Buchung.Istversteuerung;
                                bu.KeineSteuerberechnung = Buchung.Buchungszeilen[0].KeineSteuerberechnung;
                                bu.oesterreich = Buchung.Oesterreich;
                                bu.Belegdatum = Buchung.Buchungszeilen[0].Belegdatum;
                                bu.Belegkreis = Buchung.Buchungszeilen[0].Belegkreis;
                                bu.Belegnummer = Buchung.Buchungszeilen[0].Belegnummer;
                                // In a foreign currency with a rate, the share is booked as the
                                // foreign amount. The rounding correction below changes only
                                // Buchungsbetrag.
                                if (cHelper.VarToInt(waehrungennr) != 0 && kurs != 0)
                                {
                                    bu.FWBuchungsbetrag = skontobetrag;
                                    bu.Kurs = kurs;
                                }
                                else
                                {
                                    bu.Buchungsbetrag = skontobetrag;
                                }
                                string buchungstext = Buchung.Buchungszeilen[0].Buchungstext;
                                if (!string.IsNullOrEmpty(buchungstext))
                                {
                                    buchungstext = "Skonto " + buchungstext;
                                }
                                else
                                {
                                    buchungstext = "Skonto";
                                }
                                if (buchungstext.Length > 255)
                                {
                                    buchungstext = buchungstext.Substring(0, 255);
                                }
                                bu.Buchungstext = buchungstext;
                                bu.datenbank = Buchung.Datenbank;
                                bu.EARechnung = false;
                                bu.EBBuchung = false;
                                // For customers the discount is debited to the skonto account and
                                // credited to the personal account, which lowers the receivable.
                                // Suppliers use the reverse sides.
                                if (OPAusgleichTyp == enOPAusgleichTyp.Debitoren)
                                {
                                    bu.Sollkonto_Nr = skontokonto;
                                    bu.Habenkonto_Nr = Personenkonto;
                                }
                                else
                                {
                                    bu.Sollkonto_Nr = Personenkonto;
                                    bu.Habenkonto_Nr = skontokonto;
                                }

                                skontobuchungen.Add(bu);
                            }
                        }
                    }
                }

                // Sollte die Summe der Skontobuchungszeilen von dem Skontobetrag abweichen, wird die Differenz beim Sollbetrag ausgeglichen
                if (cHelper.Round(skontobrutto_summe - cHelper.VarToDbl(Skontobetrag), 2) != 0)
                {
                    if (skontobrutto_summe > cHelper.VarToDbl(Skontobetrag))
                    {
                        skontobuchungen[0].Buchungsbetrag = cHelper.Round(skontobuchungen[0].Buchungsbetrag - Math.Abs(cHelper.Round(skontobrutto_summe - cHelper.VarToDbl(Skontobetrag), 2)), 2);
                    }
                    else
                    {
                        skontobuchungen[0].Buchungsbetrag = cHelper.Round(skontobuchungen[0].Buchungsbetrag + Math.Abs(cHelper.Round(skontobrutto_summe - cHelper.VarToDbl(Skontobetrag), 2)), 2);
                    }
                }

                // Lines enter Buchung only after every tax row has passed. A throw in the loop
                // therefore leaves Buchungszeilen unchanged. Tax postings are then built per
                // discount line.
                Buchung.Buchungszeilen.AddRange(skontobuchungen);
                foreach(var skontozeile in skontobuchungen)
                {
                    Buchung.ErstelleSteuerBuchung(skontozeile, trans);

                    // Only the first pass-through posting is adjusted, and only when the tax step
                    // above left at least one. The branch depends on Sollkonto_Sachkontoart being
                    // set on the discount line by this point. Each rounded amount goes into the
                    // base column and, multiplied by kurs, into the _2 column.
                    if (Buchung.Durchbuchungen.Count > 0)
                    {
                        // Wir prüfen, ob es sich beim Sollkonto um ein Kreditoren- oder Debitorenkonto handelt
                        if(skontozeile.Sollkonto_Sachkontoart == SMST_Win1AFiBu.EnumKONTO_SAKO_ART.KONTO_SAKO_ART_Kreditorenkonto ||
                            skontozeile.Sollkonto_Sachkontoart == SMST_Win1AFiBu.EnumKONTO_SAKO_ART.KONTO_SAKO_ART_Debitorenkonto)
                        {
                            if (Buchung.Durchbuchungen[0].Sollkonto_Nr.HasValue)
                            {
                                Buchung.Durchbuchungen[0].Sollbetrag = Buchung.Durchbuchungen[0].Sollbetrag + cHelper.Round(cHelper.VarToDbl(skontozeile.Buchungsbetrag), 2);
                                Buchung.Durchbuchungen[0].Sollbetrag_2 = Buchung.Durchbuchungen[0].Sollbetrag_2 + cHelper.Round(cHelper.VarToDbl(skontozeile.Buchungsbetrag) * kurs, 2);
                            }
                            else
                            {
                                Buchung.Durchbuchungen[0].Habenbetrag = Buchung.Durchbuchungen[0].Habenbetrag - cHelper.Round(cHelper.VarToDbl(skontozeile.Buchungsbetrag), 2);
                                Buchung.Durchbuchungen[0].Habenbetrag_2 = Buchung.Durchbuchungen[0].Habenbetrag_2 + cHelper.Round(cHelper.VarToDbl(skontozeile.Buchungsbetrag) * kurs, 2);
                            }
                            continue;
                        }

                        // Reached for customer discount lines, where the skonto account is
                        // debited. The posting's credit amount grows if it has a credit account;
                        // otherwise its debit amount shrinks by the same rounded value.
                        if (Buchung.Durchbuchungen[0].Habenkonto_Nr.HasValue)
                        {
                            // das Skonto-Konto ist nicht im Haben, diese Position auch nicht, also der Betrag im Haben muss zunehmen
                            Buchung.Durchbuchungen[0].Habenbetrag = Buchung.Durchbuchungen[0].Habenbetrag +
                                cHelper.Round(cHelper.VarToDbl(skontozeile.Buchungsbetrag), 2);
                            Buchung.Durchbuchungen[0].Habenbetrag_2 = Buchung.Durchbuchungen[0].Habenbetrag_2 +
                                        cHelper.Round(cHelper.VarToDbl(skontozeile.Buchungsbetrag) * kurs, 2);
                        }
                        else
                        {
                            // das Skonto-Konto ist nicht im Soll, diese Position auch nicht, also der Betrag im Soll muss abnehmen
                            Buchung.Durchbuchungen[0].Sollbetrag = Buchung.Durchbuchungen[0].Sollbetrag - 
                                        cHelper.Round(cHelper.VarToDbl(skontozeile.Buchungsbetrag), 2);
                            Buchung.Durchbuchungen[0].Sollbetrag_2 = Buchung.Durchbuchungen[0].Sollbetrag_2 -
                                        cHelper.Round(cHelper.VarToDbl(skontozeile.Buchungsbetrag) * kurs, 2);
                        }
                    }
                }

                msg = string.Empty;
                return true;
            }
            catch(Exception ex)
            {
                msg = ex.Message;
                return false;
            }
        }

        /// <summary>
        /// Returns one past the highest history position of this item. It runs on the caller's
        /// connection and transaction.
        /// </summary>
        private int hoechstePositionHistorie(SMSDatenbank db, string historietabelle, System.Data.Common.DbTransaction trans)
        {
            using (cCommand hpos = new cCommand("SELECT MAX([Position])+1 FROM " + historietabelle + " WHERE OPNr=@OPNr", db.Conn, trans))
            {
                hpos.Parameters.Add(new cParameter("@OPNr", OPNr));
                return cHelper.VarToInt(hpos.ExecuteScalar());
            }
        }
        #endregion
        /// <summary>
        /// Values are used only to choose tables, accounts and posting sides.
        /// </summary>
        public enum enOPAusgleichTyp { Debitoren = 0, Kreditoren = 1 }
    }
}
