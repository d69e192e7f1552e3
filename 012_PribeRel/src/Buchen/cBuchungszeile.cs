/*
 * Calculates and stores one line of a double-entry posting. Callers set the accounts, amount, rate
 * and flags, and each such setter re-runs BerechneBuchung unless BuchungNichtBerechnen is true.
 * BerechneBuchung reloads both account rows, chooses the tax target accounts, splits the amount
 * into debit, credit, input-tax and output-tax values, and raises events that tell the form which
 * inputs to show. The cached sollkonto and habenkonto rows then feed Validate, Buchungsinfo,
 * EingabespaltenPruefen and the save path. Speichern writes the line by Zeilentyp inside the
 * caller's transaction, then updates account balances, the daily rate and the document-number
 * series.
 */
using QuavoLix;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Text;
using System.Data;
using System.Data.Common;

using RalvaFen;
using static PribeRel.SMST_Win1AFiBu;

namespace PribeRel.Buchen
{
    /// <summary>
    /// Beschreibung der Klasse cBuchungszeile.
    /// </summary>
    public class cBuchungszeile : INotifyPropertyChanged
    {
        /// <summary>
        /// Raised with the exception message and a routine label when calculating, loading or
        /// saving fails. After raising it, the failing method stops: it returns false or null, or
        /// simply ends with the amounts in whatever state they had reached. Handlers get only the
        /// message text, not the exception.
        /// </summary>
        public event FehlerBuchungszeile FehlerBuchungszeileevent;
        /// <summary>
        /// Raised only through ausloesenpropertychanged, and only for Vorsteuer, Umsatzsteuer and
        /// Umsatzsteuersatz, each time a tax case in BerechneBuchung sets the amounts. Sollbetrag,
        /// Habenbetrag, the amount properties and the account numbers raise no change notification,
        /// so a bound view must refresh them by other means.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;
        /// <summary>
        /// Invoked near the end of BerechneBuchung, and only while BuchungsinfoBerechnen is true. A
        /// listener can then call Buchungsinfo to refresh the before/after balances, because the
        /// amounts and tax routing are final by that point.
        /// </summary>
        public event UpdateBuchungInfo UpdateBuchungInfoEvent;
        /// <summary>
        /// Carries whether the fixed-asset purchase option should be offered. Only EA lines raise
        /// it, from BerechneBuchung and from EingabespaltenPruefen, which decide it from the
        /// Sachkontoart of the two accounts.
        /// </summary>
        public event KaufEinerAnlageEinblenden KaufEinerAnlageEinblendenEvent;
        /// <summary>
        /// Carries whether the UID input should be visible. BerechneBuchung also applies the amount
        /// threshold of UIDNummerEingabeBetragZehntausend; EingabespaltenPruefen uses only the
        /// tax-type and key-figure rule.
        /// </summary>
        public event UIDEinblenden UIDEinblendenEvent;
        /// <summary>
        /// Carries whether the exchange-rate input should be visible, together with the line
        /// itself. berechneFremdwaehrung can raise it twice in one call when both accounts carry a
        /// currency number.
        /// </summary>
        public event KursEinblenden KursEinblendenEvent;
        /// <summary>
        /// Carries whether the open-item number input should be visible, together with the line. It
        /// is true whenever either side is a debtor or creditor account.
        /// </summary>
        public event OPNummerEinblenden OPNummerEinblendenEvent;

        #region " Variablen "
        #region " Private Variablen "
        // Variablen für das Buchen
        private int? _sollkontonr = null;
        /// <summary>
        /// Backing field of Habenkonto_Nr; like the debit field above it, Buchungsinfo passes it
        /// straight to the balance lookup instead of going through the property.
        /// </summary>
        private int? _habenkontonr = null;
        /// <summary>
        /// Home-currency amount, either as entered or derived as _fwbuchungsbetrag divided by
        /// _kurs. BerechneBuchung and berechneFremdwaehrung overwrite it from the foreign amount
        /// whenever the rate and the foreign amount are both nonzero.
        /// </summary>
        private double _buchungsbetrag = 0;
        /// <summary>
        /// Foreign-currency amount. Once a rate is set this is the leading value, because
        /// BerechneBuchung derives the home amount from it before any split. berechneFremdwaehrung
        /// also uses it directly as the second-currency value when debit and credit are equal.
        /// </summary>
        private double _fwbuchungsbetrag = 0;
        /// <summary>
        /// Exchange rate as foreign units per home unit: the home amount is multiplied by it to get
        /// the foreign amount, and the foreign amount divided by it to get back, e.g. 100.00 × 1.10
        /// = 110.00 and 110.00 / 1.10 = 100.00. Code everywhere tests its converted value against 0
        /// before dividing.
        /// </summary>
        private double? _kurs = null;
        /// <summary>
        /// Tax rate in percent, e.g. 20 for 20 %. BerechneBuchung writes this field directly in the
        /// manual input-tax cases and when tax is switched off, so the Umsatzsteuersatz setter and
        /// its recalculation are not re-entered during a calculation.
        /// </summary>
        private double _umsatzsteuersatz = 0;
        /// <summary>
        /// Cached debit account row, filled by BerechneBuchung or SollHabenkontodatenermitteln. It
        /// stays null until one of them ran with a debit account number, and it is not cleared when
        /// Sollkonto_Nr later becomes null, so the old row remains in use.
        /// </summary>
        private DataRow sollkonto = null;
        /// <summary>
        /// Cached credit account row, with the same lifecycle as sollkonto. Validate, Buchungsinfo,
        /// EingabespaltenPruefen, berechneFremdwaehrung, buchungspeichern and kursAktualisieren
        /// read columns from it directly.
        /// </summary>
        private DataRow habenkonto = null;
        /// <summary>
        /// Input-tax amount of the line. It is negative when the input-tax account sits on the
        /// credit side. BerechneBuchung writes this field, not the property, so storing a computed
        /// value never triggers another calculation.
        /// </summary>
        private double _vorsteuer = 0d;
        /// <summary>
        /// Starts empty. Validate refuses an empty series on non-EA lines, and
        /// belegkreisnummernAktualisieren skips the series update entirely when it is empty.
        /// </summary>
        private string _belegkreis = string.Empty;

        #endregion
        #region " Public Variablen "
        // Variablen für das Buchen

        public bool oesterreich { get; set; } = true;

        /// <summary>
        /// Each line gets a fresh BuchungGUID, which Buchungsinfo copies into its result;
        /// EARechnung stays false, so the full double-entry paths apply.
        /// </summary>
        public cBuchungszeile()
        {
            BuchungGUID = Guid.NewGuid();
        }

        /// <summary>
        /// Same as the parameterless constructor but sets EARechnung at once. This matters because
        /// kontodatenermitteln chooses its query shape from that flag, so it must be right before
        /// the first account number is assigned.
        /// </summary>
        public cBuchungszeile(bool earechnung)
        {
            BuchungGUID = Guid.NewGuid();
            EARechnung = earechnung;
        }

        // Variablen/Eigenschaften werden von außen gesetzt und im Konstruktor mit Startwerten belegt oder mit Startwerten belegt übergeben

        /// <summary>
        /// Transaktion für die Datenbankzugriffe
        /// </summary>
        public DbTransaction Transaction { get; set; }

        /// <summary>
        /// Wenn true dann wird die Buchung nicht berechnet
        /// </summary>
        public bool BuchungNichtBerechnen { get; set; }

        /// <summary>
        /// Wenn true dann werden die Buchungsinfos berechnet
        /// </summary>
        public bool BuchungsinfoBerechnen { get; set; }

        /// <summary>
        /// Wenn true werden keine USt/VSt-Konten übernommen
        /// </summary>
        public bool KeineSteuerberechnung { get; set; }

        /// <summary>
        /// Art des Buchungsverfahrens für ö. Steuer
        /// </summary>
        public bool Istversteuerung { get; set; }

        /// <summary>
        /// Neue Belegnummer
        /// </summary>
        public string Belegnummer { get; set; }

        /// <summary>
        /// Belegdatum für neue Buchung
        /// </summary>
        public DateTime Belegdatum { get; set; }

        /// <summary>
        /// Der Belegkreis für die Buchung
        /// </summary>
        public string Belegkreis
        {
            get => _belegkreis;
            set => _belegkreis = value;
        }

        /// <summary>
        /// Der Buchungstext 
        /// </summary>
        public string Buchungstext { get; set; }

        /// <summary>
        /// Die UID-Nummer
        /// </summary>
        public string UID { get; set; }

        /// <summary>
        /// Wert der eingegeben wurde
        /// </summary>
        public double Buchungsbetrag
        {
            get => _buchungsbetrag;
            set
            {
                // The home amount is stored first. The following BerechneBuchung derives the home
                // amount back from the foreign one, so with rate 1.10 an input of 100 becomes
                // foreign 110.00 and then home 100.00 again. Odd cents can shift by this round
                // trip.
                _buchungsbetrag = value;

                // On EA lines the foreign amount is never derived here. A foreign amount set
                // directly can still override the home amount at the next calculation.
                if (EARechnung == false)
                {
                    // With no usable rate the foreign amount keeps its previous value.
                    // BerechneBuchung only converts when the rate is nonzero, so it then keeps the
                    // newly entered home amount.
                    if (cHelper.VarToDbl(_kurs) != 0)
                    {
                        // Ermittle den Buchungsbetrag in Fremdwährung
                        _fwbuchungsbetrag = cHelper.Round(_buchungsbetrag * cHelper.VarToDbl(_kurs), 2);
                    }
                }
                // With BuchungNichtBerechnen true only the value is stored. This lets a caller
                // fill many properties, e.g. when loading a saved line, and then call
                // BerechneBuchung or SollHabenkontodatenermitteln once.
                if (BuchungNichtBerechnen == false)
                {
                    BerechneBuchung();
                }
            }
        }

        /// <summary>
        /// Wert der eingegeben wurde (in Fremdwährung)
        /// Hier wird der Buchungswert in Fremdwährung abgelegt 
        /// </summary>
        public double FWBuchungsbetrag
        {
            get => _fwbuchungsbetrag;
            set
            {
                // The foreign amount leads here: 110.00 at rate 1.10 gives a home amount of
                // 100.00. Without a rate both amounts are equal, so a plain home-currency line can
                // be entered through either property.
                _fwbuchungsbetrag = value;

                if (cHelper.VarToDbl(_kurs) != 0)
                {
                    // Rounded to two decimals, so 100.00 at rate 3 gives 33.33, and converting
                    // back gives 99.99, not the entered value.
                    _buchungsbetrag = cHelper.Round(_fwbuchungsbetrag / cHelper.VarToDbl(_kurs), 2);
                }
                else
                {
                    _buchungsbetrag = _fwbuchungsbetrag;
                }

                // The recalculation runs even on EA lines, unlike in the Kurs setter.
                if (BuchungNichtBerechnen == false)
                {
                    BerechneBuchung();
                }
            }
        }

        /// <summary>
        /// Umrechnungskurs
        /// </summary>
        public double? Kurs
        {
            get => _kurs;
            set
            {
                // Only the rate is stored. The home amount is re-derived by BerechneBuchung from
                // the unchanged foreign amount, so a new rate moves the home value, e.g. foreign
                // 110.00 at a new rate of 1.25 gives 88.00.
                _kurs = value;

                // On EA lines a rate change does not recalculate; the new rate takes effect at the
                // next recalculation started by another setter.
                if (EARechnung == false)
                {
                    if (BuchungNichtBerechnen == false)
                    {
                        BerechneBuchung();
                    }
                }
            }
        }

        /// <summary>
        /// wenn true, dann auf Habenkonto buchen, wenn false dann auf Sollkonto buchen
        /// </summary>
        public bool Habenbuchung { get; set; }

        /// <summary>
        /// Die OP-Nummer der Buchung
        /// </summary>
        public string OPNummer { get; set; }

        /// <summary>
        /// Wenn true wird UStID ermittelt
        /// </summary>
        public bool Dreiecksgeschaeft { get; set; }

        /// <summary>
        /// Vom Benutzer gesetzt, ob die Buchung in der ZM zu berücksichtigen ist
        /// </summary>
        public bool Auf_ZM_beruecksichtigen { get; set; }

        /// <summary>
        /// Wurde das Flag "auf_ZM_beruecksichtigen" vom Benutzer gesetzt?
        /// </summary>
        public bool Auf_ZM_beruecksichtigen_gesetzt { get; set; }

        /// <summary>
        /// Sonstige Leistung
        /// </summary>
        public bool SoLei { get; set; }

        /// <summary>
        /// Das Sollkonto der Buchung
        /// </summary>
        public int? Sollkonto_Nr
        {
            get => _sollkontonr;
            set
            {
                _sollkontonr = value;
                if (BuchungNichtBerechnen == false)
                {
                    // The new account pair first determines the tax rate. That assignment goes
                    // through the Umsatzsteuersatz setter, which already recalculates, so the line
                    // is calculated twice, the second time with the final rate and freshly
                    // reloaded rows.
                    ermittleSteuersatzZuBuchung();
                    BerechneBuchung();
                }
            }
        }

        /// <summary>
        /// Das Habenkonto der Buchung
        /// </summary>
        public int? Habenkonto_Nr
        {
            get => _habenkontonr;
            set
            {
                _habenkontonr = value;
                if (BuchungNichtBerechnen == false)
                {
                    // Same sequence as for the debit account. Each account change reads both
                    // account rows in ermittleSteuersatzZuBuchung and again in each
                    // BerechneBuchung.
                    ermittleSteuersatzZuBuchung();
                    BerechneBuchung();
                }
            }
        }

        /// <summary>
        /// Der Umsatzsteuersatz mit welchem die Buchung zu erfolgen hat
        /// </summary>
        public double Umsatzsteuersatz
        {
            get => _umsatzsteuersatz;
            set
            {
                // A rate set here feeds the percentage formulas in BerechneBuchung. In the manual
                // input-tax cases that method recomputes the rate from the entered tax and
                // overwrites this value.
                _umsatzsteuersatz = value;
                if (BuchungNichtBerechnen == false)
                {
                    BerechneBuchung();
                }
            }
        }

        /// <summary>
        /// Wenn true dann wird der Buchungswert als Nettobetrag interpretiert
        /// </summary>
        public bool Nettoeingabe { get; set; }

        /// <summary>
        /// Datenbank für Buchung
        /// </summary>
        public SMSDatenbank datenbank { get; set; }

        /// <summary>
        /// Zeilentyp der Buchung
        /// 0 = Normale Buchung
        /// 1 = Automatisch USt-Buchung
        /// 2 = Rundungsdifferenz
        /// 3 = Durchbuchung
        /// </summary>
        public int Zeilentyp { get; set; }

        /// <summary>
        /// Fortlaufende Nummer
        /// </summary>
        public int FortlaufendeNummer { get; set; }

        /// <summary>
        /// Wenn true dann storniert
        /// </summary>
        public bool Storniert { get; set; }

        /// <summary>
        /// Wenn true dann schon gebucht
        /// </summary>
        public bool Gebucht { get; set; }

        /// <summary>
        /// Satz Dokument vorhanden
        /// </summary>
        public bool Dokument_vorhanden { get; set; }

        /// <summary>
        /// Wenn eine Buchung ein EB-Buchung ist (bei OP-Faktura FK)
        /// </summary>
        public bool EBBuchung { get; set; }

        /// <summary>
        /// Wenn eine Buchung eine SB Buchung ist
        /// </summary>
        public bool SBBuchung { get; set; }

        /// <summary>
        /// Kauf einer Anlage
        /// </summary>
        public bool Kauf_einer_Anlage { get; set; }
        /// <summary>
        /// Switches the line into single-entry mode: a smaller account query, no currency, UID,
        /// open-item, payment-term or document-series handling, and the fixed-asset event instead.
        /// The EA account query lacks the columns those features read, which is why all of them are
        /// guarded by this flag.
        /// </summary>
        public bool EARechnung { get; set; }

        /// <summary>
        /// Satz Auf Web beruecksichtigen
        /// </summary>
        public bool Auf_Web_beruecksichtigen { get; set; }

        /// <summary>
        /// Nummer der AFA des Wirtschaftsgutes welches direkt aktiviert wurde
        /// </summary>
        public int AFANr { get; set; }

        // Kontodaten
        /// <summary>
        /// Sollkonto Kontotyp
        /// </summary>
        public EnumKONTO_TYP Sollkonto_Typ { get; set; }

        /// <summary>
        /// Sollkonto Sachkontoart
        /// </summary>
        public EnumKONTO_SAKO_ART? Sollkonto_Sachkontoart { get; set; }

        /// <summary>
        /// Sollkonto UmsatzsteuerTyp
        /// </summary>
        public int? SollUSt_Typ { get; set; }

        /// <summary>
        /// Sollkonto zu verbuchendes VSt-Konto
        /// </summary>
        public int? SollVSt_verbuchen_auf_Konto { get; set; }

        /// <summary>
        /// Sollkonto Sachkontoart für VSt-Konto
        /// </summary>
        public EnumKONTO_SAKO_ART? SollVSt_verbuchen_auf_Konto_Sachkontoart { get; set; }

        /// <summary>
        /// Sollkonto zu verbuchendes USt-Konto
        /// </summary>
        public int? SollUSt_verbuchen_auf_Konto { get; set; }

        /// <summary>
        /// Sollkonto Sachkontoart für USt-Konto
        /// </summary>
        public EnumKONTO_SAKO_ART? SollUSt_verbuchen_auf_Konto_Sachkontoart { get; set; }

        /// <summary>
        /// Sollkonto Umsatzsteuerkennziffer
        /// </summary>
        public int SollUStkennziffer { get; set; }

        /// <summary>
        /// Kreditrelevantes Sachkonto durch das Sollkonto
        /// </summary>
        public bool Sollkonto_KrediSachkonto { get; set; }

        /// <summary>
        /// Habenkonto Kontotyp
        /// </summary>
        public EnumKONTO_TYP Habenkonto_Typ { get; set; }

        /// <summary>
        /// Habenkonto Sachkontoart
        /// </summary>
        public EnumKONTO_SAKO_ART? Habenkonto_Sachkontoart { get; set; }

        /// <summary>
        /// Habenkonto UmsatzsteuerTyp
        /// </summary>
        public int? HabenUST_Typ { get; set; }

        /// <summary>
        /// Habenkonto zu verbuchendes VSt-Konto
        /// </summary>
        public int? HabenVSt_verbuchen_auf_Konto { get; set; }

        /// <summary>
        /// Habenkonto Sachkontoart für VSt-Konto
        /// </summary>
        public EnumKONTO_SAKO_ART? HabenVSt_verbuchen_auf_Konto_Sachkontoart { get; set; }

        /// <summary>
        /// Habenkonto zu verbuchendes USt-Konto
        /// </summary>
        public int? HabenUSt_verbuchen_auf_Konto { get; set; }

        /// <summary>
        /// Habenkonto Sachkontoart für USt-Konto
        /// </summary>
        public EnumKONTO_SAKO_ART? HabenUSt_verbuchen_auf_Konto_Sachkontoart { get; set; }

        /// <summary>
        /// Habenkonto Umsatzsteuerkennziffer
        /// </summary>
        public int HabenUStkennziffer { get; set; }

        /// <summary>
        /// Kreditrelevantes Sachkonto durch das Habenkonto
        /// </summary>
        public bool Habenkonto_KrediSachkonto { get; set; }

        /// <summary>
        /// Der im Soll zu buchende Betrag
        /// </summary>
        public double Sollbetrag { get; set; }

        /// <summary>
        /// Der im Soll zu buchende Betrag (in Zweitwährung)
        /// </summary>
        public double Sollbetrag_2 { get; set; }

        /// <summary>
        /// Der im Haben zu buchende Betrag
        /// </summary>
        public double Habenbetrag { get; set; }

        /// <summary>
        /// Der im Haben zu buchende Betrag (in Zweitwährung)
        /// </summary>
        public double Habenbetrag_2 { get; set; }

        /// <summary>
        /// Ist der Sollwert in der Zweitwährung?
        /// </summary>
        public bool Sollbetrag_in_Zweitwaehrung { get; set; }

        /// <summary>
        /// Ist der Habenwert in der Zweitwährung?
        /// </summary>
        public bool Habenbetrag_in_Zweitwaehrung { get; set; }

        /// <summary>
        /// Wenn true dann manuelle Vorsteuerberechnung
        /// </summary>
        public bool VorsteuerManuell { get; set; }

        /// <summary>
        /// Vorsteuer der Buchung
        /// </summary>
        public double Vorsteuer
        {
            get => _vorsteuer;
            set
            {
                _vorsteuer = value;
                // Recalculation only follows in manual mode. In automatic mode BerechneBuchung
                // computes the tax itself and overwrites _vorsteuer, so a value set here is
                // replaced at the next calculation.
                if (BuchungNichtBerechnen == false && VorsteuerManuell == true)
                {
                    BerechneBuchung();
                }
            }
        }

        /// <summary>
        /// Vorsteuer der Buchung in Zweitwährung
        /// </summary>
        public double Vorsteuer_2 { get; set; }

        /// <summary>
        /// Umsatzsteuer der Buchung
        /// </summary>
        public double Umsatzsteuer { get; set; }

        /// <summary>
        /// Umsatzsteuer der Buchung in Zweitwährung
        /// </summary>
        public double Umsatzsteuer_2 { get; set; }

        /// <summary>
        /// Wenn true, dann wird die Umsatzsteuer auf den SOLL-Konto angelegt
        /// </summary>
        public bool UmsatzsteuerlandSoll { get; set; }

        /// <summary>
        /// Der ISO Code für die Währung der Buchung
        /// </summary>
        public string WaehrungISOCode { get; set; }

        /// <summary>
        /// Das Valutadatum
        /// </summary>
        public DateTime? Valutadatum { get; set; }

        /// <summary>
        /// Tage Netto für die Zahlungsbedingung
        /// </summary>
        public int? Tage1 { get; set; }

        /// <summary>
        /// Skontosatz für die Zahlungsbedingung 1
        /// </summary>
        public double? Skonto1 { get; set; }

        /// <summary>
        /// Tage Netto für die Zahlungsbedingung 2
        /// </summary>
        public int? Tage2 { get; set; }

        /// <summary>
        /// Skontosatz für die Zahlungsbedingung 2
        /// </summary>
        public double? Skonto2 { get; set; }

        /// <summary>
        /// Anzahl der Tage bis Netto
        /// </summary>
        public int? TageNetto { get; set; }

        /// <summary>
        /// Zahlungszielnummer
        /// </summary>
        public int? Zahlungszielnr { get; set; }

        /// <summary>
        /// Wenn true dann angegebene Werte für das Zahlungsziel in Tabellen schreiben
        /// </summary>
        public bool ZZ_gesetzt { get; set; }

        /// <summary>
        /// Buchung Nr
        /// </summary>
        public int Nr { get; set; }

        /// <summary>
        /// Splitbuchungsnummer
        /// </summary>
        public int SplitNr { get; set; }

        /// <summary>
        /// Die eindeutige GUID der Buchung (bei Stapelkassenbuch---->Buchung zu zugehörigem Stapelwert)
        /// </summary>
        public Guid BuchungGUID { get; set; }

        /// <summary>
        /// Wenn true Anzahlung gegeben
        /// </summary>
        public bool Anzahlung { get; set; }

        /// <summary>
        /// Wenn true ist die Anzahlung fertig
        /// </summary>
        public bool AnzahlungFertig { get; set; }

        /// <summary>
        /// Der Steuersatz wenn Anzahlung gegeben ist
        /// </summary>
        public int? AnzahlungSteuersatz { get; set; }

        /// <summary>
        /// Wenn true, dann wird bei der UID-Nummer ein Betrag >= € 10.000,- verlangt
        /// ab 01.01.2020 gültig
        /// </summary>
        public bool UIDNummerEingabeBetragZehntausend { get; set; }
        #endregion
        #endregion

        #region " Eigene Methoden "
        /// <summary>
        /// Boolean, "Soll/Haben" ermitteln - sollte es nicht möglich sei auf Grund der "allgemeinen Logik" - default -> Soll.
        /// </summary>
        /// <returns></returns>
        private bool habenbuchung()
        {
            // Decides the side that the line is recorded on, by fixed precedence: no debit account
            // means credit; no credit account means debit; a non-taxable debit account means
            // debit; a non-taxable credit account means credit; anything else means credit.
            bool ergebnisbool = false;
            // Allgemeine Logik wie sollte hier gebucht werden...
            if (cHelper.VarToInt(Sollkonto_Nr) <= 0)
            {
                // Account numbers of 0 or below count as missing here, not only null ones.
                ergebnisbool = true;
            }
            else if (cHelper.VarToInt(Habenkonto_Nr) <= 0)
            {
                ergebnisbool = false;
            }
            else if (Sollkonto_Typ == EnumKONTO_TYP.KONTO_TYP_nicht_steuerbar)
            {
                ergebnisbool = false;
            }
            else if (Habenkonto_Typ == EnumKONTO_TYP.KONTO_TYP_nicht_steuerbar)
            {
                ergebnisbool = true;
            }
            else
            {
                ergebnisbool = true;   // wäre auch im default case so gesetzt.
            }

            return ergebnisbool;
        }

        /// <summary>
        /// Hier wird die Buchung berechnet - die Steuersätze geändert usw. (Bestandteil der eigentlichen FIBU)
        /// </summary>
        public void BerechneBuchung()
        {
            // The whole calculation runs in one try block. A failure at any step, such as reading
            // a missing account row, stops the remaining steps and is reported through
            // FehlerBuchungszeileevent. Amounts, flags and events may then be left partly updated
            // from this run.
            try
            {
                // skip records that a tax case has set the amounts. The later typed cases test it,
                // so only the first of them applies; the VSt-direct, EU and construction blocks do
                // not test it, so among those a later match overwrites an earlier one.
                bool skip = false;
                // Locals for the split of the current case: tax, net and gross amounts. They are
                // reset only here, once per calculation.
                double vst = 0;
                double nettobetrag = 0;
                double buchungsbetrag = 0;

                // The foreign amount leads: with a nonzero rate and a nonzero foreign amount the
                // home amount is re-derived before any split, e.g. 220.00 at 1.10 gives 200.00. A
                // zero foreign amount leaves the entered home amount alone.
                if (cHelper.VarToDbl(_kurs) != 0 && _fwbuchungsbetrag != 0)
                {
                    _buchungsbetrag = cHelper.Round(_fwbuchungsbetrag / cHelper.VarToDbl(_kurs), 2);
                }

                // Vorsteuerkontensteuerung aufheben
                // Umsatzsteuerkonten erst ermitteln danach neu anlegen
                SollVSt_verbuchen_auf_Konto = null;
                // All tax targets, key figures and creditor flags are cleared before the rows are
                // read. Values from a previous account pair therefore never survive; the blocks
                // below fill them only from the current rows.
                SollVSt_verbuchen_auf_Konto_Sachkontoart = null;
                HabenVSt_verbuchen_auf_Konto = null;
                HabenVSt_verbuchen_auf_Konto_Sachkontoart = null;
                SollUSt_verbuchen_auf_Konto = null;
                SollUSt_verbuchen_auf_Konto_Sachkontoart = null;
                HabenUSt_verbuchen_auf_Konto = null;
                HabenUSt_verbuchen_auf_Konto_Sachkontoart = null;
                SollUStkennziffer = 0;
                HabenUStkennziffer = 0;
                Sollkonto_KrediSachkonto = false;
                Habenkonto_KrediSachkonto = false;

                // Both rows are fetched anew on every calculation, under Transaction when one is
                // set, so changes to the account master become visible immediately.
                if (Sollkonto_Nr != null)
                {
                    sollkonto = kontodatenermitteln(cHelper.VarToInt(Sollkonto_Nr));
                }
                if (Habenkonto_Nr != null)
                {
                    habenkonto = kontodatenermitteln(cHelper.VarToInt(Habenkonto_Nr));
                }

                // If kontodatenermitteln returned null, reading a column of the row throws, and
                // the catch block ends the calculation with an error event.
                if (Sollkonto_Nr != null)
                {
                    // KontenTyp and Sachkontoart are stored as integers in the row and cast to the
                    // enums here; an unknown value becomes an enum value without a name.
                    Sollkonto_Typ = (EnumKONTO_TYP)cHelper.VarToInt(sollkonto["KontenTyp"]);
                    Sollkonto_Sachkontoart = (EnumKONTO_SAKO_ART)cHelper.VarToInt(sollkonto["Sachkontoart"]);
                    SollUStkennziffer = cHelper.VarToInt(sollkonto["Umsatzsteuerkennzahl"]);

                    // Wenn EA-Rechung, dann braucht nicht das Wirtschaftsjahr berücksichtigt werden
                    if (EARechnung == false)
                    {
                        // The EA query has no KrediSachkonto column, which is why this flag is
                        // only read for non-EA lines and stays false otherwise.
                        Sollkonto_KrediSachkonto = cHelper.VarToBool(sollkonto["KrediSachkonto"]);
                    }

                    // Nicht steuerbare Konten haben garkeine USt-Konten
                    if (Sollkonto_Typ != EnumKONTO_TYP.KONTO_TYP_nicht_steuerbar)
                    {
                        // Tax targets come from the account master: a DBNull column means no tax
                        // posting on that side. The Sachkontoart of each target account is looked
                        // up separately, because the tax cases below compare against it.
                        if (sollkonto["VSt_verbuchen_auf_Konto"] != DBNull.Value)
                        {
                            SollVSt_verbuchen_auf_Konto = cHelper.VarToInt(sollkonto["VSt_verbuchen_auf_Konto"]);
                            SollVSt_verbuchen_auf_Konto_Sachkontoart = cBuchenHelper.Sakoartermitteln(cHelper.VarToInt(sollkonto["VSt_verbuchen_auf_Konto"]), datenbank, Transaction);
                        }
                        else
                        {
                            SollVSt_verbuchen_auf_Konto = null;
                            SollVSt_verbuchen_auf_Konto_Sachkontoart = null;
                        }

                        if (sollkonto["USt_verbuchen_auf_Konto"] != DBNull.Value)
                        {
                            SollUSt_verbuchen_auf_Konto = cHelper.VarToInt(sollkonto["USt_verbuchen_auf_Konto"]);
                            SollUSt_verbuchen_auf_Konto_Sachkontoart = cBuchenHelper.Sakoartermitteln(cHelper.VarToInt(sollkonto["USt_verbuchen_auf_Konto"]), datenbank, Transaction);
                        }
                        else
                        {
                            SollUSt_verbuchen_auf_Konto = null;
                            SollUSt_verbuchen_auf_Konto_Sachkontoart = null;
                        }

                        // The tax type comes from the joined USt table. A non-taxable account ends
                        // with a null type, so two accounts without a type later meet the Equals
                        // test as equal and post without tax.
                        if (sollkonto["UStTyp"] != DBNull.Value)
                        {
                            SollUSt_Typ = cHelper.VarToInt(sollkonto["UStTyp"]);
                        }
                        else
                        {
                            SollUSt_Typ = null;
                        }
                    }
                    else
                    {
                        // Non-taxable accounts get no tax type; their targets stay null from the
                        // reset above.
                        SollUSt_Typ = null;
                    }
                }
                if (Habenkonto_Nr != null)
                {
                    // Mirror of the debit block for the credit account, reading the same columns
                    // from habenkonto.
                    Habenkonto_Typ = (EnumKONTO_TYP)cHelper.VarToInt(habenkonto["KontenTyp"]);
                    Habenkonto_Sachkontoart = (EnumKONTO_SAKO_ART)cHelper.VarToInt(habenkonto["Sachkontoart"]);
                    HabenUStkennziffer = cHelper.VarToInt(habenkonto["Umsatzsteuerkennzahl"]);

                    // Wenn EA-Rechung, dann braucht nicht das Wirtschaftsjahr berücksichtigt werden
                    if (EARechnung == false)
                    {
                        // Skipped on EA lines for the same reason as on the debit side.
                        Habenkonto_KrediSachkonto = cHelper.VarToBool(habenkonto["KrediSachkonto"]);
                    }
                    if (Habenkonto_Typ != EnumKONTO_TYP.KONTO_TYP_nicht_steuerbar)
                    {
                        if (habenkonto["VSt_verbuchen_auf_Konto"] != DBNull.Value)
                        {
                            HabenVSt_verbuchen_auf_Konto = cHelper.VarToInt(habenkonto["VSt_verbuchen_auf_Konto"]);
                            HabenVSt_verbuchen_auf_Konto_Sachkontoart = cBuchenHelper.Sakoartermitteln(cHelper.VarToInt(habenkonto["VSt_verbuchen_auf_Konto"]), datenbank, Transaction);
                        }
                        else
                        {
                            HabenVSt_verbuchen_auf_Konto = null;
                            HabenVSt_verbuchen_auf_Konto_Sachkontoart = null;
                        }

                        if (habenkonto["USt_verbuchen_auf_Konto"] != DBNull.Value)
                        {
                            HabenUSt_verbuchen_auf_Konto = cHelper.VarToInt(habenkonto["USt_verbuchen_auf_Konto"]);
                            HabenUSt_verbuchen_auf_Konto_Sachkontoart = cBuchenHelper.Sakoartermitteln(cHelper.VarToInt(habenkonto["USt_verbuchen_auf_Konto"]), datenbank, Transaction);
                        }
                        else
                        {
                            HabenUSt_verbuchen_auf_Konto = null;
                            HabenUSt_verbuchen_auf_Konto_Sachkontoart = null;
                        }

                        if (habenkonto["UStTyp"] != DBNull.Value)
                        {
                            HabenUST_Typ = cHelper.VarToInt(habenkonto["UStTyp"]);
                        }
                        else
                        {
                            HabenUST_Typ = null;
                        }
                    }
                    else
                    {
                        HabenUST_Typ = null;
                    }
                }

                // USt-Konten wechseln
                // Hier nicht im System eingestelle UStkonten verwenden, wird in Pflichtkonten definiert
                if (Istversteuerung && Zeilentyp == 0)
                {
                    // Under cash-based taxation, normal lines (Zeilentyp 0) redirect tax to the
                    // accounts that cPflichtkonten holds for tax not yet due. Those accounts are
                    // loaded on first use and kept for later lines.
                    if (!cPflichtkonten.PflichtkontenGeladen)
                    {
                        cPflichtkonten.PflichtkontenLaden(datenbank);
                    }
                    // Redirection needs both accounts; with only one account the master-data
                    // targets stay.
                    if (Sollkonto_Nr != null && Habenkonto_Nr != null)
                    {
                        // Purchase case: an expense or asset account with tax type 0 against a
                        // creditor sends its input tax to VorsteuerNichtFaellig, recorded with the
                        // asset Sachkontoart. The later EU and construction checks then no longer
                        // match this side.
                        if (cHelper.VarToInt(SollUSt_Typ) == 0 && (Sollkonto_Sachkontoart == EnumKONTO_SAKO_ART.KONTO_SAKO_ART_Aufwandskonto || Sollkonto_Sachkontoart == EnumKONTO_SAKO_ART.KONTO_SAKO_ART_Bestandskonto) && Habenkonto_Sachkontoart == EnumKONTO_SAKO_ART.KONTO_SAKO_ART_Kreditorenkonto)
                        {
                            SollVSt_verbuchen_auf_Konto = cPflichtkonten.VorsteuerNichtFaellig;
                            SollVSt_verbuchen_auf_Konto_Sachkontoart = EnumKONTO_SAKO_ART.KONTO_SAKO_ART_Bestandskonto;
                        }
                        // The same purchase case with sides swapped: the credit account is the
                        // expense or asset account and the debit account is the creditor.
                        if (cHelper.VarToInt(HabenUST_Typ) == 0 && (Habenkonto_Sachkontoart == EnumKONTO_SAKO_ART.KONTO_SAKO_ART_Aufwandskonto || Habenkonto_Sachkontoart == EnumKONTO_SAKO_ART.KONTO_SAKO_ART_Bestandskonto) && Sollkonto_Sachkontoart == EnumKONTO_SAKO_ART.KONTO_SAKO_ART_Kreditorenkonto)
                        {
                            HabenVSt_verbuchen_auf_Konto = cPflichtkonten.VorsteuerNichtFaellig;
                            HabenVSt_verbuchen_auf_Konto_Sachkontoart = EnumKONTO_SAKO_ART.KONTO_SAKO_ART_Bestandskonto;
                        }
                        // Sales case: a debtor against a revenue account with tax type 0 moves the
                        // output tax to UmsatzsteuerNichtFaellig, unless the current target
                        // account carries the MOSS flag in Konten_Zusatzfelder.
                        if (cHelper.VarToInt(HabenUST_Typ) == 0 && Sollkonto_Sachkontoart == EnumKONTO_SAKO_ART.KONTO_SAKO_ART_Debitorenkonto && Habenkonto_Sachkontoart == EnumKONTO_SAKO_ART.KONTO_SAKO_ART_Ertragskonto)
                        {
                            // Bei MOSS-Konten bleibt das USt-Konto erhalten
                            bool moss = false;
                            if (HabenUSt_verbuchen_auf_Konto != null)
                            {
                                // The MOSS lookup opens its own connection from the connection
                                // string, so it is not part of Transaction.
                                using (cConnection conn = new cConnection(datenbank.Conn.Provider, datenbank.Conn.Connection.ConnectionString))
                                {
                                    conn.Open();
                                    using (cCommand cmd = new cCommand("SELECT MOSS FROM Konten_Zusatzfelder WHERE KontoNr=@Nr", conn))
                                    {
                                        cmd.Parameters.Add(new cParameter("@Nr", HabenUSt_verbuchen_auf_Konto));
                                        moss = cHelper.VarToBool(cmd.ExecuteScalar());
                                    }
                                }
                            }
                            // Without a target account the flag stays false and the redirection
                            // always applies.
                            if (moss == false)
                            {
                                HabenUSt_verbuchen_auf_Konto = cPflichtkonten.UmsatzsteuerNichtFaellig;
                                HabenUSt_verbuchen_auf_Konto_Sachkontoart = EnumKONTO_SAKO_ART.KONTO_SAKO_ART_Bestandskonto;
                            }
                        }
                        // Mirror of the sales case with the revenue account on the debit side and
                        // the debtor on the credit side.
                        if (cHelper.VarToInt(SollUSt_Typ) == 0 && Sollkonto_Sachkontoart == EnumKONTO_SAKO_ART.KONTO_SAKO_ART_Ertragskonto && Habenkonto_Sachkontoart == EnumKONTO_SAKO_ART.KONTO_SAKO_ART_Debitorenkonto)
                        {
                            // Bei MOSS-Konten bleibt das USt-Konto erhalten
                            bool moss = false;
                            if (SollUSt_verbuchen_auf_Konto != null)
                            {
                                using (cConnection conn = new cConnection(datenbank.Conn.Provider, datenbank.Conn.Connection.ConnectionString))
                                {
                                    conn.Open();
                                    using (cCommand cmd = new cCommand("SELECT MOSS FROM Konten_Zusatzfelder WHERE KontoNr=@Nr", conn))
                                    {
                                        cmd.Parameters.Add(new cParameter("@Nr", SollUSt_verbuchen_auf_Konto));
                                        moss = cHelper.VarToBool(cmd.ExecuteScalar());
                                    }
                                }
                            }
                            if (moss == false)
                            {
                                SollUSt_verbuchen_auf_Konto = cPflichtkonten.UmsatzsteuerNichtFaellig;
                                SollUSt_verbuchen_auf_Konto_Sachkontoart = EnumKONTO_SAKO_ART.KONTO_SAKO_ART_Bestandskonto;
                            }
                        }
                    }
                }

                // Wenn Soll- und Habenkonto Aufwands-/Ertragskonten sind, dann gibt es keinen Steuerwechsel
                if ((Sollkonto_Sachkontoart == EnumKONTO_SAKO_ART.KONTO_SAKO_ART_Aufwandskonto
                    || Sollkonto_Sachkontoart == EnumKONTO_SAKO_ART.KONTO_SAKO_ART_Ertragskonto || Sollkonto_Sachkontoart == EnumKONTO_SAKO_ART.KONTO_SAKO_ART_Ertrags_Aufwandskonto)
                    && (Habenkonto_Sachkontoart == EnumKONTO_SAKO_ART.KONTO_SAKO_ART_Aufwandskonto
                    || Habenkonto_Sachkontoart == EnumKONTO_SAKO_ART.KONTO_SAKO_ART_Ertragskonto || Habenkonto_Sachkontoart == EnumKONTO_SAKO_ART.KONTO_SAKO_ART_Ertrags_Aufwandskonto))
                {
                    // Two profit-and-loss accounts against each other never carry tax: targets and
                    // tax types are cleared. This runs after the cash-basis redirection, so it
                    // overrides it.
                    SollVSt_verbuchen_auf_Konto = null;
                    SollVSt_verbuchen_auf_Konto_Sachkontoart = null;
                    SollUSt_verbuchen_auf_Konto = null;
                    SollUSt_verbuchen_auf_Konto = null;
                    HabenVSt_verbuchen_auf_Konto = null;
                    HabenVSt_verbuchen_auf_Konto_Sachkontoart = null;
                    HabenUSt_verbuchen_auf_Konto = null;
                    HabenUSt_verbuchen_auf_Konto_Sachkontoart = null;
                    SollUSt_Typ = null;
                    HabenUST_Typ = null;
                }

                // Auch wenn kein PP jedoch in beiden Typen dann gibt es keinen Steuerwechsel
                if (Sollkonto_Typ == Habenkonto_Typ)
                {
                    // Equal KontenTyp on both sides, e.g. two non-taxable accounts, also clears
                    // all tax routing and both tax types, whatever the Sachkontoart.
                    SollVSt_verbuchen_auf_Konto = null;
                    SollVSt_verbuchen_auf_Konto_Sachkontoart = null;
                    SollUSt_verbuchen_auf_Konto = null;
                    SollUSt_verbuchen_auf_Konto = null;
                    HabenVSt_verbuchen_auf_Konto = null;
                    HabenVSt_verbuchen_auf_Konto_Sachkontoart = null;
                    HabenUSt_verbuchen_auf_Konto = null;
                    HabenUSt_verbuchen_auf_Konto_Sachkontoart = null;
                    SollUSt_Typ = null;
                    HabenUST_Typ = null;
                }

                // Opening-balance lines and lines flagged KeineSteuerberechnung drop all tax, key
                // figures and the rate. The rate is written to the field, so its setter does not
                // start a nested calculation.
                if (EBBuchung || KeineSteuerberechnung)
                {
                    SollVSt_verbuchen_auf_Konto = null;
                    SollVSt_verbuchen_auf_Konto_Sachkontoart = null;
                    SollUSt_verbuchen_auf_Konto = null;
                    SollUSt_verbuchen_auf_Konto = null;
                    HabenVSt_verbuchen_auf_Konto = null;
                    HabenVSt_verbuchen_auf_Konto_Sachkontoart = null;
                    HabenUSt_verbuchen_auf_Konto = null;
                    HabenUSt_verbuchen_auf_Konto_Sachkontoart = null;
                    SollUSt_Typ = null;
                    HabenUST_Typ = null;
                    SollUStkennziffer = 0;
                    HabenUStkennziffer = 0;
                    _umsatzsteuersatz = 0;
                }

                // Only normal lines get their side from habenbuchung; tax, rounding and transfer
                // lines are always saved as debit-side lines.
                if (Zeilentyp == 0) Habenbuchung = habenbuchung(); else Habenbuchung = false;

                // Wenn umsatzsteuerrelevante Konten gegeben sind, dann Umsatzsteuer im Soll-Konto ausweisen
                if (Sollkonto_Nr != null)
                {
                    // The side that keeps a tax type is where output tax is shown. When both sides
                    // keep one, the credit check below wins; when neither does, the previous value
                    // of UmsatzsteuerlandSoll stays.
                    if (SollUSt_Typ != null)
                    {
                        UmsatzsteuerlandSoll = true;
                    }
                }
                if (Habenkonto_Nr != null)
                {
                    if (HabenUST_Typ != null)
                    {
                        UmsatzsteuerlandSoll = false;
                    }
                }

                // The tax split applies to normal lines only; lines of the other types keep the
                // Sollbetrag and Habenbetrag set by the caller and only get their second-currency
                // values copied further down.
                if (Zeilentyp == 0)
                {
                    // Vorsteuerblock immer vor der Buchung berechnen
                    /*******************************************/
                    /* Fall VST-Konto Soll/Habenverbuchung     */
                    /*******************************************/

                    #region " VST-Konto Soll/Habenverbuchung "
                    if (oesterreich)
                    {
                        // Direct input-tax posting with oesterreich set: a VSt or import-VSt debit
                        // account with key figure 60, 61 or 83 against a non-taxable account
                        // records the full amount as input tax, with debit and credit both equal
                        // to that amount.
                        if (Sollkonto_Sachkontoart == EnumKONTO_SAKO_ART.KONTO_SAKO_ART_VST_Konto
                            || Sollkonto_Sachkontoart == EnumKONTO_SAKO_ART.KONTO_SAKO_ART_EUST_Konto)
                        {
                            if ((SollUStkennziffer == 60 || SollUStkennziffer == 61 || SollUStkennziffer == 83) && Habenkonto_Typ == EnumKONTO_TYP.KONTO_TYP_nicht_steuerbar)
                            {
                                // When the credit row is flagged Zahllastkonto, no input tax is
                                // recorded, but debit and credit still carry the full amount.
                                bool MOSS = false;
                                if (Habenkonto_Nr != null)
                                {
                                    MOSS = cHelper.VarToBool(habenkonto["Zahllastkonto"]);
                                }

                                Sollbetrag = Buchungsbetrag;
                                Habenbetrag = Buchungsbetrag;
                                if (MOSS == false)
                                {
                                    _vorsteuer = Buchungsbetrag;
                                }
                                else
                                {
                                    _vorsteuer = 0;
                                }
                                Umsatzsteuer = 0;

                                // skip stops the later typed cases, though the EU and construction
                                // blocks below can still overwrite these values.
                                skip = true;
                                ausloesenpropertychanged();
                            }
                        }
                    }
                    else
                    {
                        // Without oesterreich the accepted key figures are 60 and 62 instead, and
                        // the non-taxable test on the other side is nested inside.
                        if (Sollkonto_Sachkontoart == EnumKONTO_SAKO_ART.KONTO_SAKO_ART_VST_Konto
                            || Sollkonto_Sachkontoart == EnumKONTO_SAKO_ART.KONTO_SAKO_ART_EUST_Konto)
                        {
                            if (SollUStkennziffer == 60 || SollUStkennziffer == 62)
                            {
                                if (Habenkonto_Typ == EnumKONTO_TYP.KONTO_TYP_nicht_steuerbar)
                                {
                                    bool MOSS = false;
                                    if (Habenkonto_Nr != null)
                                    {
                                        MOSS = cHelper.VarToBool(habenkonto["Zahllastkonto"]);
                                    }

                                    Sollbetrag = Buchungsbetrag;
                                    Habenbetrag = Buchungsbetrag;
                                    if (MOSS == false)
                                    {
                                        _vorsteuer = Buchungsbetrag;
                                    }
                                    else
                                    {
                                        _vorsteuer = 0;
                                    }
                                    Umsatzsteuer = 0;

                                    skip = true;
                                    ausloesenpropertychanged();
                                }
                            }
                        }

                    }

                    if (oesterreich)
                    {
                        // Credit-side mirror: a VSt or import-VSt credit account with the listed
                        // key figures against a non-taxable debit account records the amount as
                        // negative input tax.
                        if (Habenkonto_Sachkontoart == EnumKONTO_SAKO_ART.KONTO_SAKO_ART_VST_Konto
                            || Habenkonto_Sachkontoart == EnumKONTO_SAKO_ART.KONTO_SAKO_ART_EUST_Konto)
                        {
                            if ((HabenUStkennziffer == 60 || HabenUStkennziffer == 61 || HabenUStkennziffer == 83) && Sollkonto_Typ == EnumKONTO_TYP.KONTO_TYP_nicht_steuerbar)
                            {
                                // Wenn das Habenkonto Zahllast beim MOSS-Verfahren ist, dann ist keine VST fällig
                                bool MOSS = false;
                                if (Sollkonto_Nr != null)
                                {
                                    // Here the debit row's Zahllastkonto flag suppresses the input
                                    // tax.
                                    MOSS = cHelper.VarToBool(sollkonto["Zahllastkonto"]);
                                }

                                Sollbetrag = Buchungsbetrag;
                                Habenbetrag = Buchungsbetrag;
                                if (MOSS == false)
                                {
                                    // The sign marks input tax leaving the tax account, e.g. 50.00
                                    // becomes -50.00.
                                    _vorsteuer = (Buchungsbetrag * -1);
                                }
                                else
                                {
                                    _vorsteuer = 0;
                                }
                                Umsatzsteuer = 0;

                                skip = true;
                                ausloesenpropertychanged();
                            }
                        }
                    }
                    else
                    {
                        // Same credit-side case for the other key figures when oesterreich is
                        // false.
                        if (Habenkonto_Sachkontoart == EnumKONTO_SAKO_ART.KONTO_SAKO_ART_VST_Konto
                            || Habenkonto_Sachkontoart == EnumKONTO_SAKO_ART.KONTO_SAKO_ART_EUST_Konto)
                        {
                            if (HabenUStkennziffer == 60 || HabenUStkennziffer == 62)
                            {
                                if (Sollkonto_Typ == EnumKONTO_TYP.KONTO_TYP_nicht_steuerbar)
                                {
                                    // Wenn das Habenkonto Zahllast beim MOSS-Verfahren ist, dann ist keine VST fällig
                                    bool MOSS = false;
                                    if (Sollkonto_Nr != null)
                                    {
                                        MOSS = cHelper.VarToBool(sollkonto["Zahllastkonto"]);
                                    }

                                    Sollbetrag = Buchungsbetrag;
                                    Habenbetrag = Buchungsbetrag;
                                    if (MOSS == false)
                                    {
                                        _vorsteuer = (Buchungsbetrag * -1);
                                    }
                                    else
                                    {
                                        _vorsteuer = 0;
                                    }
                                    Umsatzsteuer = 0;

                                    skip = true;
                                    ausloesenpropertychanged();
                                }
                            }
                        }
                    }
                    #endregion

                    /*******************************************/
                    /* Fall USTEU-EG-Buchung Debitorenkonten   */
                    /*******************************************/

                    #region " USTEU-EG-Buchung Debitorenkonten "
                    if (HabenUSt_verbuchen_auf_Konto_Sachkontoart == EnumKONTO_SAKO_ART.KONTO_SAKO_ART_UST_Konto_EU
                        && HabenVSt_verbuchen_auf_Konto_Sachkontoart == EnumKONTO_SAKO_ART.KONTO_SAKO_ART_VST_Konto_EU
                        || SollUSt_verbuchen_auf_Konto_Sachkontoart == EnumKONTO_SAKO_ART.KONTO_SAKO_ART_UST_Konto_EU
                        && SollVSt_verbuchen_auf_Konto_Sachkontoart == EnumKONTO_SAKO_ART.KONTO_SAKO_ART_VST_Konto_EU)
                    {
                        // Reverse charge within the EU: when one side routes to an EU output-tax
                        // account and an EU input-tax account, both taxes are the rate applied to
                        // the amount as net, e.g. 1000 at 20 % gives 200.00 each. Debit and credit
                        // stay at the full amount. Because && binds tighter than ||, the condition
                        // reads as credit pair or debit pair.
                        Sollbetrag = Buchungsbetrag;
                        Habenbetrag = Buchungsbetrag;
                        _vorsteuer = cHelper.Round((Buchungsbetrag / 100 * Umsatzsteuersatz), 2);
                        Umsatzsteuer = cHelper.Round((Buchungsbetrag / 100 * Umsatzsteuersatz), 2);
                        skip = true;
                        ausloesenpropertychanged();
                    }

                    // Same split when the EU output-tax target is paired with an expense account
                    // as the input-tax target.
                    if (HabenUSt_verbuchen_auf_Konto_Sachkontoart == EnumKONTO_SAKO_ART.KONTO_SAKO_ART_UST_Konto_EU
                        && HabenVSt_verbuchen_auf_Konto_Sachkontoart == EnumKONTO_SAKO_ART.KONTO_SAKO_ART_Aufwandskonto
                        || SollUSt_verbuchen_auf_Konto_Sachkontoart == EnumKONTO_SAKO_ART.KONTO_SAKO_ART_UST_Konto_EU
                        && SollVSt_verbuchen_auf_Konto_Sachkontoart == EnumKONTO_SAKO_ART.KONTO_SAKO_ART_Aufwandskonto)
                    {
                        // The input-tax value is filled here as well, even though its target is an
                        // expense account.
                        Sollbetrag = Buchungsbetrag;
                        Habenbetrag = Buchungsbetrag;
                        _vorsteuer = cHelper.Round((Buchungsbetrag / 100 * Umsatzsteuersatz), 2);
                        Umsatzsteuer = cHelper.Round((Buchungsbetrag / 100 * Umsatzsteuersatz), 2);
                        skip = true;
                        ausloesenpropertychanged();
                    }
                    #endregion

                    /*******************************************/
                    /* Fall Bauleistungen                      */
                    /*******************************************/
                    #region " Bauleistungen "
                    if (HabenUSt_verbuchen_auf_Konto_Sachkontoart == EnumKONTO_SAKO_ART.KONTO_SAKO_ART_UST_Konto_Bauleistungen
                        && HabenVSt_verbuchen_auf_Konto_Sachkontoart == EnumKONTO_SAKO_ART.KONTO_SAKO_ART_VST_Konto_Bauleistungen
                        || SollUSt_verbuchen_auf_Konto_Sachkontoart == EnumKONTO_SAKO_ART.KONTO_SAKO_ART_UST_Konto_Bauleistungen
                        && SollVSt_verbuchen_auf_Konto_Sachkontoart == EnumKONTO_SAKO_ART.KONTO_SAKO_ART_VST_Konto_Bauleistungen)
                    {
                        // Construction services use the same net-based split as the EU case,
                        // matched on the construction tax account kinds.
                        Sollbetrag = Buchungsbetrag;
                        Habenbetrag = Buchungsbetrag;
                        _vorsteuer = cHelper.Round((Buchungsbetrag / 100 * Umsatzsteuersatz), 2);
                        Umsatzsteuer = cHelper.Round((Buchungsbetrag / 100 * Umsatzsteuersatz), 2);
                        skip = true;
                        ausloesenpropertychanged();
                    }

                    if (HabenUSt_verbuchen_auf_Konto_Sachkontoart == EnumKONTO_SAKO_ART.KONTO_SAKO_ART_UST_Konto_Bauleistungen
                        && HabenVSt_verbuchen_auf_Konto_Sachkontoart == EnumKONTO_SAKO_ART.KONTO_SAKO_ART_Aufwandskonto
                        || SollUSt_verbuchen_auf_Konto_Sachkontoart == EnumKONTO_SAKO_ART.KONTO_SAKO_ART_UST_Konto_Bauleistungen
                        && SollVSt_verbuchen_auf_Konto_Sachkontoart == EnumKONTO_SAKO_ART.KONTO_SAKO_ART_Aufwandskonto)
                    {
                        // Construction variant with an expense account as the input-tax target.
                        Sollbetrag = Buchungsbetrag;
                        Habenbetrag = Buchungsbetrag;
                        _vorsteuer = cHelper.Round((Buchungsbetrag / 100 * Umsatzsteuersatz), 2);
                        Umsatzsteuer = cHelper.Round((Buchungsbetrag / 100 * Umsatzsteuersatz), 2);
                        skip = true;
                        ausloesenpropertychanged();
                    }
                    #endregion

                    // Input-tax account against a non-taxable account: the entered amount is split
                    // into net and tax, unless an earlier case already set skip.
                    if (Sollkonto_Typ == EnumKONTO_TYP.KONTO_TYP_Vorsteuer
                        || Sollkonto_Typ == EnumKONTO_TYP.KONTO_TYP_Vorsteuer_teilabzugsfaehig)
                    {
                        if (Habenkonto_Typ == EnumKONTO_TYP.KONTO_TYP_nicht_steuerbar && skip == false)
                        {
                            // Automatic mode computes the tax from the rate; manual mode, further
                            // down, derives the rate from the entered tax.
                            if (VorsteuerManuell == false)
                            {
                                if (Nettoeingabe == true)
                                {
                                    // Net input: 100 at 20 % gives tax 20.00 and gross 120.00.
                                    vst = cHelper.Round(Buchungsbetrag / 100 * Umsatzsteuersatz, 2);
                                    nettobetrag = Buchungsbetrag;
                                    buchungsbetrag = cHelper.Round(Buchungsbetrag + vst, 2);
                                }
                                else
                                {
                                    // Gross input: 120 at 20 % gives 120 / 120 × 20 = 20.00 tax
                                    // and 100.00 net.
                                    vst = cHelper.Round(Buchungsbetrag / (100 + Umsatzsteuersatz) * Umsatzsteuersatz, 2);
                                    buchungsbetrag = Buchungsbetrag;
                                    nettobetrag = cHelper.Round(Buchungsbetrag - vst, 2);
                                }

                                // The credit side always carries the gross amount.
                                Habenbetrag = buchungsbetrag;

                                // Wenn Nettomethode in Einstellungen aktiviert worden ist, dann nicht die Umsatzsteuer auf dem Sollkonto buchen
                                if (datenbank.Nettomethode)
                                {
                                    // With Nettomethode the debit side carries only the net
                                    // amount, so debit and credit differ by the tax, e.g. 100.00
                                    // against 120.00; otherwise both carry 120.00.
                                    Sollbetrag = nettobetrag;
                                }
                                else
                                {
                                    Sollbetrag = cHelper.Round(nettobetrag + vst, 2);
                                }

                                // Input tax stays positive for an input-tax account on the debit
                                // side.
                                _vorsteuer = vst;
                                Umsatzsteuer = 0;
                            }
                            else
                            {
                                // Manual input tax: the rate is derived from the entered tax and
                                // kept to three decimals. Net 100 with tax 7 gives 7.000 %; gross
                                // 107 with tax 7 gives 7 / (107 − 7) × 100 = 7.000 %.
                                if (Nettoeingabe == true)
                                {
                                    _umsatzsteuersatz = cHelper.Round((Vorsteuer / Buchungsbetrag) * 100, 3);
                                    nettobetrag = Buchungsbetrag;
                                    buchungsbetrag = cHelper.Round(Buchungsbetrag + Vorsteuer, 2);
                                }
                                else
                                {
                                    // The gross formula subtracts the tax from the amount first,
                                    // so the rate refers to the net value.
                                    _umsatzsteuersatz = cHelper.Round((Vorsteuer / (Buchungsbetrag - Vorsteuer)) * 100, 3);
                                    buchungsbetrag = Buchungsbetrag;
                                    nettobetrag = cHelper.Round(Buchungsbetrag - Vorsteuer, 2);
                                }

                                Habenbetrag = buchungsbetrag;

                                // Nettomethode applies in the manual case exactly as in the
                                // automatic one.
                                if (datenbank.Nettomethode)
                                {
                                    Sollbetrag = nettobetrag;
                                }
                                else
                                {
                                    Sollbetrag = cHelper.Round(nettobetrag + Vorsteuer, 2);
                                }

                                Umsatzsteuer = 0;
                            }

                            skip = true;
                            ausloesenpropertychanged();
                        }
                    }

                    // Mirror for an input-tax account on the credit side: the debit side carries
                    // the gross amount and the input tax is stored as negative.
                    if (Habenkonto_Typ == EnumKONTO_TYP.KONTO_TYP_Vorsteuer
                                    || Habenkonto_Typ == EnumKONTO_TYP.KONTO_TYP_Vorsteuer_teilabzugsfaehig)
                    {
                        if (Sollkonto_Typ == EnumKONTO_TYP.KONTO_TYP_nicht_steuerbar && skip == false)
                        {
                            if (VorsteuerManuell == false)
                            {
                                if (Nettoeingabe == true)
                                {
                                    vst = cHelper.Round(Buchungsbetrag / 100 * Umsatzsteuersatz, 2);
                                    nettobetrag = Buchungsbetrag;
                                    buchungsbetrag = cHelper.Round(Buchungsbetrag + vst, 2);
                                }
                                else
                                {
                                    vst = cHelper.Round(Buchungsbetrag / (100 + Umsatzsteuersatz) * Umsatzsteuersatz, 2);
                                    buchungsbetrag = Buchungsbetrag;
                                    nettobetrag = cHelper.Round(Buchungsbetrag - vst, 2);
                                }

                                Sollbetrag = buchungsbetrag;
                                if (datenbank.Nettomethode)
                                {
                                    Habenbetrag = nettobetrag;
                                }
                                else
                                {
                                    Habenbetrag = cHelper.Round(nettobetrag + vst, 2);
                                }

                                // Negative input tax, e.g. -20.00 for a gross of 120.00 at 20 %.
                                _vorsteuer = vst * -1;
                                Umsatzsteuer = 0;
                            }
                            else
                            {
                                if (Nettoeingabe == true)
                                {
                                    // Manual values may arrive signed, so the absolute tax is used
                                    // for rate and amounts: net 100 with tax -20 gives 20.000 %
                                    // and gross 120.00.
                                    _umsatzsteuersatz = cHelper.Round((Math.Abs(Vorsteuer) / Buchungsbetrag) * 100, 3);
                                    nettobetrag = Buchungsbetrag;
                                    buchungsbetrag = cHelper.Round(Buchungsbetrag + Math.Abs(Vorsteuer), 2);
                                }
                                else
                                {
                                    // Gross 120 with tax -20 gives 20 / (120 − 20) × 100 = 20.000
                                    // % and net 100.00.
                                    _umsatzsteuersatz = cHelper.Round((Math.Abs(Vorsteuer) / (Buchungsbetrag - Math.Abs(Vorsteuer))) * 100, 3);
                                    buchungsbetrag = Buchungsbetrag;
                                    nettobetrag = cHelper.Round(Buchungsbetrag - Math.Abs(Vorsteuer), 2);
                                }

                                Sollbetrag = buchungsbetrag;
                                if (datenbank.Nettomethode)
                                {
                                    Habenbetrag = nettobetrag;
                                }
                                else
                                {
                                    Habenbetrag = cHelper.Round(nettobetrag + Math.Abs(Vorsteuer), 2);
                                }

                                Umsatzsteuer = 0;
                            }

                            skip = true;
                            ausloesenpropertychanged();

                        }
                    }

                    // Output-tax account on the debit side against a non-taxable account: same
                    // net/gross split, and the tax is stored as negative output tax, e.g. -20.00.
                    if (Sollkonto_Typ == EnumKONTO_TYP.KONTO_TYP_Umsatzsteuer && Habenkonto_Typ == EnumKONTO_TYP.KONTO_TYP_nicht_steuerbar && skip == false)
                    {
                        if (Nettoeingabe == true)
                        {
                            vst = cHelper.Round(Buchungsbetrag / 100 * Umsatzsteuersatz, 2);
                            nettobetrag = Buchungsbetrag;
                            buchungsbetrag = cHelper.Round(Buchungsbetrag + vst, 2);
                        }
                        else
                        {
                            vst = cHelper.Round(Buchungsbetrag / (100 + Umsatzsteuersatz) * Umsatzsteuersatz, 2);
                            buchungsbetrag = Buchungsbetrag;
                            nettobetrag = cHelper.Round(Buchungsbetrag - vst, 2);
                        }

                        // Nettomethode again puts only the net amount on the debit side.
                        if (datenbank.Nettomethode)
                        {
                            Sollbetrag = nettobetrag;
                        }
                        else
                        {
                            Sollbetrag = cHelper.Round(nettobetrag + vst, 2);
                        }

                        Habenbetrag = buchungsbetrag;
                        _vorsteuer = 0;
                        // No input tax in this case; the output tax carries the negative sign of
                        // the debit side.
                        Umsatzsteuer = vst * -1;

                        skip = true;
                        ausloesenpropertychanged();
                    }

                    // Output-tax account on the credit side: the debit side carries the gross
                    // amount, and the output tax is positive.
                    if (Habenkonto_Typ == EnumKONTO_TYP.KONTO_TYP_Umsatzsteuer && Sollkonto_Typ == EnumKONTO_TYP.KONTO_TYP_nicht_steuerbar && skip == false)
                    {
                        if (Nettoeingabe == true)
                        {
                            vst = cHelper.Round(Buchungsbetrag / 100 * Umsatzsteuersatz, 2);
                            nettobetrag = Buchungsbetrag;
                            buchungsbetrag = cHelper.Round(Buchungsbetrag + vst, 2);
                        }
                        else
                        {
                            vst = cHelper.Round(Buchungsbetrag / (100 + Umsatzsteuersatz) * Umsatzsteuersatz, 2);
                            buchungsbetrag = Buchungsbetrag;
                            nettobetrag = cHelper.Round(Buchungsbetrag - vst, 2);
                        }

                        // With Nettomethode the credit side carries only the net amount.
                        Sollbetrag = buchungsbetrag;
                        if (datenbank.Nettomethode)
                        {
                            Habenbetrag = nettobetrag;
                        }
                        else
                        {
                            Habenbetrag = cHelper.Round(nettobetrag + vst, 2);
                        }

                        _vorsteuer = 0;
                        Umsatzsteuer = vst;

                        skip = true;
                        ausloesenpropertychanged();
                    }

                    // Same tax type on both sides, including both null after the clearing blocks
                    // above, means a plain posting without tax; Nullable.Equals treats two nulls
                    // as equal.
                    if (SollUSt_Typ.Equals(HabenUST_Typ) && skip == false)
                    {
                        Sollbetrag = Buchungsbetrag;
                        Habenbetrag = Buchungsbetrag;
                        _vorsteuer = 0;
                        Umsatzsteuer = 0;

                        skip = true;
                        ausloesenpropertychanged();
                    }

                    // Fallback for any other pair: a nonzero amount is posted unchanged on both
                    // sides without tax. With an amount of 0 and no earlier case, the previous
                    // debit and credit values remain.
                    if (Buchungsbetrag != 0 && skip == false)
                    {
                        Sollbetrag = Buchungsbetrag;
                        Habenbetrag = Buchungsbetrag;
                        _vorsteuer = 0;
                        Umsatzsteuer = 0;

                        skip = true;
                        ausloesenpropertychanged();
                    }

                    // The ZM flag is derived only while the user has not set it. Once
                    // Auf_ZM_beruecksichtigen_gesetzt is true, the user's choice is kept across
                    // recalculations.
                    if (Auf_ZM_beruecksichtigen_gesetzt == false)
                    {
                        Auf_ZM_beruecksichtigen = false;
                        // A revenue account with tax type 1 on either side marks the line.
                        if (Sollkonto_Sachkontoart == EnumKONTO_SAKO_ART.KONTO_SAKO_ART_Ertragskonto && SollUSt_Typ == 1)
                        {
                            Auf_ZM_beruecksichtigen = true;
                        }
                        else if (Habenkonto_Sachkontoart == EnumKONTO_SAKO_ART.KONTO_SAKO_ART_Ertragskonto && HabenUST_Typ == 1)
                        {
                            Auf_ZM_beruecksichtigen = true;
                        }

                        // The key figure is read from the rows, not from SollUStkennziffer, so
                        // figure 21 also counts on lines where KeineSteuerberechnung zeroed the
                        // property.
                        if (sollkonto != null && cHelper.VarToInt(sollkonto["Umsatzsteuerkennzahl"]) == 21)
                        {
                            Auf_ZM_beruecksichtigen = true;
                        }
                        if (habenkonto != null && cHelper.VarToInt(habenkonto["Umsatzsteuerkennzahl"]) == 21)
                        {
                            Auf_ZM_beruecksichtigen = true;
                        }
                    }
                }

                // Non-EA normal lines get their second-currency values from berechneFremdwaehrung;
                // other non-EA line types keep the _2 values they already had.
                if (EARechnung == false)
                {
                    if (Zeilentyp == 0)
                    {
                        berechneFremdwaehrung();
                    }
                }
                else
                {
                    // EA lines copy the home values one to one, because EA account rows carry no
                    // currency.
                    Sollbetrag_2 = Sollbetrag;
                    Habenbetrag_2 = Habenbetrag;

                    Vorsteuer_2 = Vorsteuer;
                    Umsatzsteuer_2 = Umsatzsteuer;
                }

                // The WEB flag is reset on every calculation. It is set again only for an expense
                // account against bank, cash or creditor, using the expense account's own setting.
                Auf_Web_beruecksichtigen = false;
                if (Sollkonto_Sachkontoart != null)
                {
                    if (Habenkonto_Sachkontoart != null)
                    {
                        // Both Sachkontoart values must be known; a line with only one account
                        // never gets the flag.
                        if (Sollkonto_Sachkontoart == EnumKONTO_SAKO_ART.KONTO_SAKO_ART_Aufwandskonto
                            && (Habenkonto_Sachkontoart == EnumKONTO_SAKO_ART.KONTO_SAKO_ART_Bank
                            || Habenkonto_Sachkontoart == EnumKONTO_SAKO_ART.KONTO_SAKO_ART_Kasse
                            || Habenkonto_Sachkontoart == EnumKONTO_SAKO_ART.KONTO_SAKO_ART_Kreditorenkonto))
                        {
                            // sollkonto is the expense account in this branch, so its
                            // Auf_Web_beruecksichtigen column decides.
                            if (cHelper.VarToBool(sollkonto["Auf_Web_beruecksichtigen"]))
                            {
                                Auf_Web_beruecksichtigen = true;
                            }
                            else
                            {
                                Auf_Web_beruecksichtigen = false;
                            }
                        }
                        if (Habenkonto_Sachkontoart == EnumKONTO_SAKO_ART.KONTO_SAKO_ART_Aufwandskonto
                            && (Sollkonto_Sachkontoart == EnumKONTO_SAKO_ART.KONTO_SAKO_ART_Bank
                            || Sollkonto_Sachkontoart == EnumKONTO_SAKO_ART.KONTO_SAKO_ART_Kasse
                            || Sollkonto_Sachkontoart == EnumKONTO_SAKO_ART.KONTO_SAKO_ART_Kreditorenkonto))
                        {
                            // Mirror: the expense account is on the credit side here, so
                            // habenkonto decides.
                            if (cHelper.VarToBool(habenkonto["Auf_Web_beruecksichtigen"]))
                            {
                                Auf_Web_beruecksichtigen = true;
                            }
                            else
                            {
                                Auf_Web_beruecksichtigen = false;
                            }
                        }
                    }
                }

                // Fires after amounts and flags are final, but before the UID and open-item
                // events.
                if (BuchungsinfoBerechnen) UpdateBuchungInfoEvent?.Invoke();

                // Fixed-asset offer for EA lines. An asset account that is neither Zahllastkonto
                // nor Verrechnungskonto_FA qualifies, and the other side must then be a bank or
                // cash account.
                if (EARechnung)
                {
                    // AFA
                    bool Verbuchen = false;
                    bool KasseKz = false;
                    bool BankNr = false;

                    if (sollkonto != null)
                    {
                        // A debit-side asset account marks the cash direction.
                        if (Sollkonto_Sachkontoart == EnumKONTO_SAKO_ART.KONTO_SAKO_ART_Bestandskonto)
                        {
                            if (!(cHelper.VarToBool(sollkonto["Zahllastkonto"]) == true || cHelper.VarToBool(sollkonto["Verrechnungskonto_FA"]) == true))
                            {
                                KasseKz = true;
                                BankNr = false;
                                Verbuchen = true;
                            }
                        }
                    }

                    if (habenkonto != null)
                    {
                        // When both sides qualify, this credit-side result replaces the debit-side
                        // one, so the debit side must then be a bank or cash account.
                        if (Habenkonto_Sachkontoart == EnumKONTO_SAKO_ART.KONTO_SAKO_ART_Bestandskonto)
                        {
                            if (!(cHelper.VarToBool(habenkonto["Zahllastkonto"]) == true || cHelper.VarToBool(habenkonto["Verrechnungskonto_FA"]) == true))
                            {
                                KasseKz = false;
                                BankNr = true;
                                Verbuchen = true;
                            }
                        }
                    }


                    // Both rows are required; if either is missing the offer is withdrawn whatever
                    // the flags say.
                    if (sollkonto == null || habenkonto == null)
                    {
                        KasseKz = false;
                        BankNr = false;
                        Verbuchen = false;
                    }
                    else
                    {
                        // The counter-account test: a qualifying asset account must be posted
                        // against bank or cash, otherwise the offer is withdrawn.
                        if (Verbuchen == true)
                        {
                            if (KasseKz == true)
                            {
                                if (habenkonto != null)
                                {
                                    if (!(Habenkonto_Sachkontoart == EnumKONTO_SAKO_ART.KONTO_SAKO_ART_Bank || Habenkonto_Sachkontoart == EnumKONTO_SAKO_ART.KONTO_SAKO_ART_Kasse))
                                    {
                                        Verbuchen = false;
                                    }
                                }
                            }
                            else if (BankNr == true)
                            {
                                if (sollkonto != null)
                                {
                                    if (!(Sollkonto_Sachkontoart == EnumKONTO_SAKO_ART.KONTO_SAKO_ART_Bank || Sollkonto_Sachkontoart == EnumKONTO_SAKO_ART.KONTO_SAKO_ART_Kasse))
                                    {
                                        Verbuchen = false;
                                    }
                                }
                            }
                        }
                    }

                    // Raised once per calculation for EA lines with the final decision.
                    KaufEinerAnlageEinblendenEvent?.Invoke(Verbuchen);
                }

                // UID anzeigen und öffnen
                bool uid = false;
                // MOSS
                if (KeineSteuerberechnung == false)
                {
                    // With tax calculation active the tax-type properties are used. With
                    // KeineSteuerberechnung those were cleared above, so the else branch reads
                    // UStTyp from the rows instead.
                    if (sollkonto != null)
                    {
                        if (Sollkonto_Sachkontoart == EnumKONTO_SAKO_ART.KONTO_SAKO_ART_Ertragskonto && (SollUSt_Typ == 1 || cHelper.VarToInt(sollkonto["Umsatzsteuerkennzahl"]) == 21))
                        {
                            uid = true;
                        }
                    }
                    if (habenkonto != null)
                    {
                        if (Habenkonto_Sachkontoart == EnumKONTO_SAKO_ART.KONTO_SAKO_ART_Ertragskonto && (HabenUST_Typ == 1 || cHelper.VarToInt(habenkonto["Umsatzsteuerkennzahl"]) == 21))
                        {
                            uid = true;
                        }
                    }
                }
                else
                {
                    // Same rule as above, but on the row values, because the properties are null
                    // in this mode.
                    if (sollkonto != null)
                    {
                        if (Sollkonto_Sachkontoart == EnumKONTO_SAKO_ART.KONTO_SAKO_ART_Ertragskonto)
                        {
                            if (cHelper.VarToInt(sollkonto["UStTyp"]) == 1 || cHelper.VarToInt(sollkonto["Umsatzsteuerkennzahl"]) == 21)
                            {
                                uid = true;
                            }
                        }
                    }
                    if (habenkonto != null)
                    {
                        if (Habenkonto_Sachkontoart == EnumKONTO_SAKO_ART.KONTO_SAKO_ART_Ertragskonto)
                        {
                            if (cHelper.VarToInt(habenkonto["UStTyp"]) == 1 || cHelper.VarToInt(habenkonto["Umsatzsteuerkennzahl"]) == 21)
                            {
                                uid = true;
                            }
                        }
                    }
                }

                // With the threshold rule on, a debtor-against-revenue line of 10000 or more
                // always shows the UID: 10000.00 does, 9999.99 does not. The home amount is
                // compared, not the foreign one.
                if (UIDNummerEingabeBetragZehntausend && sollkonto != null && habenkonto != null)
                {
                    // Debitoren auf Erlöskonten ab einem Betrag von 10.000 immer UID einblenden
                    if (Sollkonto_Sachkontoart == EnumKONTO_SAKO_ART.KONTO_SAKO_ART_Debitorenkonto && Habenkonto_Sachkontoart == EnumKONTO_SAKO_ART.KONTO_SAKO_ART_Ertragskonto)
                    {
                        // Only this rule looks at the amount; the tax-type rule above does not.
                        if (Buchungsbetrag >= 10000)
                        {
                            uid = true;
                        }
                    }
                }

                // The event fires on every calculation, also with false, so the view can hide the
                // input again.
                UIDEinblendenEvent?.Invoke(uid);

                // The UID is only taken from the account master for non-EA lines, whose rows have
                // a UID column.
                if (EARechnung == false)
                {
                    if (uid)
                    {
                        string muid = string.Empty;
                        // The UID comes from the debit row when that side is a debtor or creditor,
                        // otherwise from the credit row.
                        if (Sollkonto_Sachkontoart == EnumKONTO_SAKO_ART.KONTO_SAKO_ART_Debitorenkonto || Sollkonto_Sachkontoart == EnumKONTO_SAKO_ART.KONTO_SAKO_ART_Kreditorenkonto)
                        {
                            if (sollkonto != null)
                            {
                                muid = cHelper.VarToString(sollkonto["UID"]);
                            }
                        }
                        else
                        {
                            if (habenkonto != null)
                            {
                                muid = cHelper.VarToString(habenkonto["UID"]);
                            }
                        }

                        // An empty master value leaves a UID the user entered in place.
                        if (!string.IsNullOrEmpty(muid)) UID = muid;
                    }
                    else
                    {
                        // A hidden UID input clears the value, so a stale UID is not saved.
                        UID = string.Empty;
                    }
                }

                // The open-item test requires the rows to be loaded, unlike in
                // EingabespaltenPruefen, which tests the Sachkontoart properties alone.
                if (EARechnung == false)
                {
                    // OP-Nummer anzeigen und öffnen
                    bool op = false;
                    if (sollkonto != null)
                    {
                        if (Sollkonto_Sachkontoart == EnumKONTO_SAKO_ART.KONTO_SAKO_ART_Debitorenkonto
                            || Sollkonto_Sachkontoart == EnumKONTO_SAKO_ART.KONTO_SAKO_ART_Kreditorenkonto)
                        {
                            op = true;
                        }
                    }
                    if (habenkonto != null)
                    {
                        if (Habenkonto_Sachkontoart == EnumKONTO_SAKO_ART.KONTO_SAKO_ART_Debitorenkonto
                            || Habenkonto_Sachkontoart == EnumKONTO_SAKO_ART.KONTO_SAKO_ART_Kreditorenkonto)
                        {
                            op = true;
                        }
                    }

                    // The line is passed along so the handler can read or set OPNummer.
                    OPNummerEinblendenEvent?.Invoke(op, this);
                }
            }
            catch (Exception ex)
            {
                // Only the message is passed on and the method ends normally, so the caller sees
                // no exception.
                FehlerBuchungszeileevent?.Invoke(ex.Message, "Berechne Buchung");
            }
        }

        /// <summary>
        /// Recomputes the show/hide events from the cached rows and properties without
        /// recalculating any amounts, so it fits a line loaded with BuchungNichtBerechnen after
        /// SollHabenkontodatenermitteln. Any exception is swallowed, so a failure simply leaves the
        /// inputs as they were.
        /// </summary>
        public void EingabespaltenPruefen()
        {
            try
            {
                // UID einblenden
                var uid = false;

                // Same UID rule as in BerechneBuchung, but without the amount threshold.
                if (KeineSteuerberechnung == false)
                {
                    if (sollkonto != null)
                    {
                        if (Sollkonto_Sachkontoart == EnumKONTO_SAKO_ART.KONTO_SAKO_ART_Ertragskonto && (SollUSt_Typ == 1 || cHelper.VarToInt(sollkonto["Umsatzsteuerkennzahl"]) == 21))
                        {
                            uid = true;
                        }
                    }
                    if (habenkonto != null)
                    {
                        if (Habenkonto_Sachkontoart == EnumKONTO_SAKO_ART.KONTO_SAKO_ART_Ertragskonto && (HabenUST_Typ == 1 || cHelper.VarToInt(habenkonto["Umsatzsteuerkennzahl"]) == 21))
                        {
                            uid = true;
                        }
                    }
                }
                else
                {
                    if (sollkonto != null)
                    {
                        if (Sollkonto_Sachkontoart == EnumKONTO_SAKO_ART.KONTO_SAKO_ART_Ertragskonto)
                        {
                            if (cHelper.VarToInt(sollkonto["UStTyp"]) == 1 || cHelper.VarToInt(sollkonto["Umsatzsteuerkennzahl"]) == 21)
                            {
                                uid = true;
                            }
                        }
                    }
                    if (habenkonto != null)
                    {
                        if (Habenkonto_Sachkontoart == EnumKONTO_SAKO_ART.KONTO_SAKO_ART_Ertragskonto)
                        {
                            if (cHelper.VarToInt(habenkonto["UStTyp"]) == 1 || cHelper.VarToInt(habenkonto["Umsatzsteuerkennzahl"]) == 21)
                            {
                                uid = true;
                            }
                        }
                    }
                }
                // The UID value itself is not touched here; only visibility is reported.
                UIDEinblendenEvent?.Invoke(uid);

                // Fixed-asset offer for EA lines. Unlike BerechneBuchung, both flags can be true
                // here; the debit-side flag is checked first, so the credit side must then be bank
                // or cash.
                if (EARechnung)
                {
                    // AFA
                    bool verbuchen = false;
                    bool kasseKz = false;
                    bool bankNr = false;

                    if (sollkonto != null)
                    {
                        if (Sollkonto_Sachkontoart == EnumKONTO_SAKO_ART.KONTO_SAKO_ART_Bestandskonto)
                        {
                            if (!(cHelper.VarToBool(sollkonto["Zahllastkonto"]) == true || cHelper.VarToBool(sollkonto["Verrechnungskonto_FA"]) == true))
                            {
                                kasseKz = true;
                                verbuchen = true;
                            }
                        }
                    }

                    if (habenkonto != null)
                    {
                        if (Habenkonto_Sachkontoart == EnumKONTO_SAKO_ART.KONTO_SAKO_ART_Bestandskonto)
                        {
                            if (!(cHelper.VarToBool(habenkonto["Zahllastkonto"]) == true || cHelper.VarToBool(habenkonto["Verrechnungskonto_FA"]) == true))
                            {
                                bankNr = true;
                                verbuchen = true;
                            }
                        }
                    }

                    // Only a qualifying asset account leads to the counter-account test.
                    if (verbuchen == true)
                    {
                        if (kasseKz)
                        {
                            if (!(Habenkonto_Sachkontoart == EnumKONTO_SAKO_ART.KONTO_SAKO_ART_Bank || Habenkonto_Sachkontoart == EnumKONTO_SAKO_ART.KONTO_SAKO_ART_Kasse))
                            {
                                verbuchen = false;
                            }
                        }
                        else if (bankNr)
                        {
                            if (!(Sollkonto_Sachkontoart == EnumKONTO_SAKO_ART.KONTO_SAKO_ART_Bank || Sollkonto_Sachkontoart == EnumKONTO_SAKO_ART.KONTO_SAKO_ART_Kasse))
                            {
                                verbuchen = false;
                            }
                        }
                    }

                    KaufEinerAnlageEinblendenEvent?.Invoke(verbuchen);
                }


                // The open-item input follows the Sachkontoart properties alone, so it works even
                // before the rows are loaded.
                var op = false;
                if (Sollkonto_Sachkontoart == EnumKONTO_SAKO_ART.KONTO_SAKO_ART_Debitorenkonto
                    || Sollkonto_Sachkontoart == EnumKONTO_SAKO_ART.KONTO_SAKO_ART_Kreditorenkonto
                    || Habenkonto_Sachkontoart == EnumKONTO_SAKO_ART.KONTO_SAKO_ART_Debitorenkonto
                    || Habenkonto_Sachkontoart == EnumKONTO_SAKO_ART.KONTO_SAKO_ART_Kreditorenkonto)
                {
                    op = true;
                }

                // Raised for EA lines as well, unlike the open-item event in BerechneBuchung.
                OPNummerEinblendenEvent?.Invoke(op, this);

                // Kurs anzeigen und erfassen
                if (EARechnung == false)
                {
                    // The rate input is shown when either row has a currency number other than 0,
                    // except for lines on the exchange-gain or exchange-loss accounts.
                    bool kurs = false;
                    if (sollkonto != null)
                    {
                        if (cHelper.VarToInt(sollkonto["Waehrungennr"]) != 0)
                        {
                            kurs = true;
                        }
                    }
                    if (habenkonto != null)
                    {
                        if (cHelper.VarToInt(habenkonto["Waehrungennr"]) != 0)
                        {
                            kurs = true;
                        }
                    }

                    // The exchange-account test only runs once cPflichtkonten has been loaded
                    // elsewhere; until then the input is shown.
                    if (kurs == true)
                    {
                        if (cPflichtkonten.PflichtkontenGeladen)
                        {
                            if (cHelper.VarToInt(Sollkonto_Nr) == cPflichtkonten.Kursgewinne
                                || cHelper.VarToInt(Sollkonto_Nr) == cPflichtkonten.Kursverluste
                                || cHelper.VarToInt(Habenkonto_Nr) == cPflichtkonten.Kursgewinne
                                || cHelper.VarToInt(Habenkonto_Nr) == cPflichtkonten.Kursverluste)
                            {
                                kurs = false;
                            }
                        }
                    }

                    // Raised only for non-EA lines; EA rows have no currency column.
                    KursEinblendenEvent?.Invoke(kurs, this);
                }
            }
            catch
            {
            }
        }

        /// <summary>
        /// Informationen über ein Kontostand vor und nach der Buchung
        /// </summary>
        /// <returns></returns>
        public List<cBuchenInformation> Buchungsinfo()
        {
            // Builds the preview list: one entry for the line with both accounts, amounts and
            // balances before and after, plus at most one tax entry. It uses the cached rows and
            // the amounts of the last calculation, so BerechneBuchung must have run first.
            StringBuilder sb = null;
            List<cBuchenInformation> collbuchungen1 = new List<cBuchenInformation>();
            cBuchenInformation bz1 = new cBuchenInformation();
            bz1.BuchungGuid = BuchungGUID;

            // With no debit row the entry has no debit fields, and no balance query runs for that
            // side.
            if (sollkonto != null)
            {
                sb = new StringBuilder();
                sb.Append(cHelper.VarToString(sollkonto["Kontonummer"]));
                sb.Append(" ");
                sb.Append(cHelper.VarToString(sollkonto["Kontenbezeichnung"]));

                // The label suffix depends on the tax type: 0 plain rate, 1 EG rate, 3 tax
                // liability under § 19, 2 zero rate; any other value adds nothing.
                if (sollkonto["UStTyp"] != DBNull.Value)
                {
                    switch (cHelper.VarToInt(sollkonto["UStTyp"]))
                    {
                        case 0:
                            sb.Append(" (Steuersatz ");
                            sb.Append(string.Format("{0:n2}", cHelper.VarToDbl(sollkonto["XUStSatz"])));
                            sb.Append("%)");
                            break;
                        case 3:
                            sb.Append(" (Steuerschuld gem. § 19 ");
                            sb.Append(string.Format("{0:n2}", cHelper.VarToDbl(sollkonto["XUStSatz"])));
                            sb.Append("%)");
                            break;
                        case 1:
                            sb.Append(" (EG-Steuersatz ");
                            sb.Append(string.Format("{0:n2}", cHelper.VarToDbl(sollkonto["XUStSatz"])));
                            sb.Append("%)");
                            break;
                        case 2:
                            sb.Append(" (Nullsteuersatz");
                            break;
                    }
                }
                bz1.Sollkonto = sb.ToString();
                // A second-currency debit amount is shown converted back to home currency: 110.00
                // at rate 1.10 shows as 100.00. Without a rate Sollbetrag is shown as is.
                if (Sollbetrag_in_Zweitwaehrung == false)
                {
                    bz1.Sollbetrag = Sollbetrag;
                }
                else
                {
                    if (cHelper.VarToDbl(Kurs) != 0)
                    {
                        bz1.Sollbetrag = cHelper.Round(cHelper.VarToDbl(Sollbetrag_2) / cHelper.VarToDbl(Kurs), 2);
                    }
                    else
                    {
                        bz1.Sollbetrag = Sollbetrag;
                    }
                }

                // The fiscal year is passed only for providers other than Access. Access
                // keeps balances on the Konten row, the others per year in Kontensalden (see
                // kontensaldenaktualisieren).
                double saldo = cBuchenHelper.AktuellerKontosaldo(datenbank.Conn, _sollkontonr, (datenbank.Conn.Provider != cConnection.enProvider.Access ? (int?)datenbank.Wirtschaftsjahr : null));

                // Balances are printed as the absolute value with two decimals in the current
                // culture, plus the side: positive gives S, zero or negative gives H, e.g. -250
                // prints as 250 with two decimals and H.
                bz1.SollSaldoAktuell = string.Format("{0:n2}", Math.Abs(saldo)) + (saldo > 0 ? " S" : " H");

                // The debit amount raises the balance: 300 S plus 50 gives 350 S.
                double NeuerSollSaldo = cHelper.Round(saldo + Sollbetrag, 2);
                bz1.SollSaldoNeu = string.Format("{0:n2}", Math.Abs(NeuerSollSaldo)) + (NeuerSollSaldo > 0 ? " S" : " H");
            }

            // The credit side is built the same way from habenkonto.
            if (habenkonto != null)
            {
                sb = new StringBuilder();
                sb.Append(cHelper.VarToString(habenkonto["Kontonummer"]));
                sb.Append(" ");
                sb.Append(cHelper.VarToString(habenkonto["Kontenbezeichnung"]));

                if (habenkonto["UStTyp"] != DBNull.Value)
                {
                    switch (cHelper.VarToInt(habenkonto["UStTyp"]))
                    {
                        case 0:
                            sb.Append(" (Steuersatz ");
                            sb.Append(string.Format("{0:n2}", cHelper.VarToDbl(habenkonto["XUStSatz"])));
                            sb.Append("%)");
                            break;
                        case 3:
                            sb.Append(" (Steuerschuld gem. § 19 ");
                            sb.Append(string.Format("{0:n2}", cHelper.VarToDbl(habenkonto["XUStSatz"])));
                            sb.Append("%)");
                            break;
                        case 1:
                            sb.Append(" (EG-Steuersatz ");
                            sb.Append(string.Format("{0:n2}", cHelper.VarToDbl(habenkonto["XUStSatz"])));
                            sb.Append("%)");
                            break;
                        case 2:
                            sb.Append(" (Nullsteuersatz");
                            break;
                    }
                }
                bz1.Habenkonto = sb.ToString();
                // Conversion back to home currency works as on the debit side.
                if (Habenbetrag_in_Zweitwaehrung == false)
                {
                    bz1.Habenbetrag = Habenbetrag;
                }
                else
                {
                    if (cHelper.VarToDbl(Kurs) != 0)
                    {
                        bz1.Habenbetrag = cHelper.Round(cHelper.VarToDbl(Habenbetrag_2) / cHelper.VarToDbl(Kurs), 2);
                    }
                    else
                    {
                        bz1.Habenbetrag = Habenbetrag;
                    }
                }

                // Same balance lookup as for the debit side, with the fiscal year passed only for
                // non-Access providers.
                double saldo = cBuchenHelper.AktuellerKontosaldo(datenbank.Conn, _habenkontonr, (datenbank.Conn.Provider != cConnection.enProvider.Access ? (int?)datenbank.Wirtschaftsjahr : null));

                bz1.HabenSaldoAktuell = string.Format("{0:n2}", Math.Abs(saldo)) + (saldo > 0 ? " S" : " H");
                // The credit amount lowers the balance: 300 S minus 350 gives 50 H.
                double neuerHabenSaldo = cHelper.Round((saldo - Habenbetrag), 2);
                bz1.HabenSaldoNeu = string.Format("{0:n2}", Math.Abs(neuerHabenSaldo)) + (neuerHabenSaldo > 0 ? " S" : " H");
            }

            // The rate shown is the line's current rate, which the manual cases may have derived.
            bz1.Steuersatz = string.Format("{0:n2}", Umsatzsteuersatz) + " %";
            collbuchungen1.Add(bz1);

            // A tax entry is added only when the line routes tax to at least one account.
            if (SollVSt_verbuchen_auf_Konto != null
                || HabenVSt_verbuchen_auf_Konto != null
                || SollUSt_verbuchen_auf_Konto != null
                || HabenUSt_verbuchen_auf_Konto != null)
            {
                // When the debit side has both targets, one entry combines the input-tax account
                // as debit and the output-tax account as credit, using the raw signed tax values.
                if (SollVSt_verbuchen_auf_Konto != null && SollUSt_verbuchen_auf_Konto != null)
                {
                    var dr1 = steuerkontoinformation(cHelper.VarToInt(SollVSt_verbuchen_auf_Konto), true, true, false);
                    var dr2 = steuerkontoinformation(cHelper.VarToInt(SollUSt_verbuchen_auf_Konto), false, false, false);

                    collbuchungen1.Add(new cBuchenInformation()
                    {
                        Habenbetrag = dr2.Habenbetrag,
                        Sollbetrag = dr1.Sollbetrag,
                        HabenSaldoAktuell = dr2.HabenSaldoAktuell,
                        SollSaldoAktuell = dr1.SollSaldoAktuell,
                        Habenkonto = dr2.Habenkonto,
                        Sollkonto = dr1.Sollkonto,
                        HabenSaldoNeu = dr2.HabenSaldoNeu,
                        SollSaldoNeu = dr1.SollSaldoNeu,
                        Steuerzeile = true
                    });
                }
                else if (HabenVSt_verbuchen_auf_Konto != null && HabenUSt_verbuchen_auf_Konto != null)
                {
                    // Credit-side pair: the output-tax account is shown as debit and the input-tax
                    // account as credit.
                    var dr1 = steuerkontoinformation(cHelper.VarToInt(HabenUSt_verbuchen_auf_Konto), true, false, false);
                    var dr2 = steuerkontoinformation(cHelper.VarToInt(HabenVSt_verbuchen_auf_Konto), false, true, false);
                    collbuchungen1.Add(new cBuchenInformation()
                    {
                        Habenbetrag = dr2.Habenbetrag,
                        Sollbetrag = dr1.Sollbetrag,
                        HabenSaldoAktuell = dr2.HabenSaldoAktuell,
                        SollSaldoAktuell = dr1.SollSaldoAktuell,
                        Habenkonto = dr2.Habenkonto,
                        Sollkonto = dr1.Sollkonto,
                        HabenSaldoNeu = dr2.HabenSaldoNeu,
                        SollSaldoNeu = dr1.SollSaldoNeu,
                        Steuerzeile = true
                    });
                }
                else if (SollVSt_verbuchen_auf_Konto != null && SollUSt_verbuchen_auf_Konto == null)
                {
                    // With a single target, the tax account appears on the line's own side.
                    collbuchungen1.Add(steuerkontoinformation(cHelper.VarToInt(SollVSt_verbuchen_auf_Konto), true, true, false));
                }
                else if (SollUSt_verbuchen_auf_Konto != null && SollVSt_verbuchen_auf_Konto == null)
                {
                    // A debit-side output-tax account and a credit-side input-tax account pass
                    // true as the last argument to flip the sign, e.g. an output tax of -20.00
                    // appears as 20.00.
                    collbuchungen1.Add(steuerkontoinformation(cHelper.VarToInt(SollUSt_verbuchen_auf_Konto), true, false, true));
                }
                else if (HabenVSt_verbuchen_auf_Konto != null && HabenUSt_verbuchen_auf_Konto == null)
                {
                    // Sign flipped, as for the debit output-tax case.
                    collbuchungen1.Add(steuerkontoinformation(cHelper.VarToInt(HabenVSt_verbuchen_auf_Konto), false, true, true));
                }
                else if (HabenUSt_verbuchen_auf_Konto != null && HabenVSt_verbuchen_auf_Konto == null)
                {
                    // Credit-side output tax keeps its stored sign.
                    collbuchungen1.Add(steuerkontoinformation(cHelper.VarToInt(HabenUSt_verbuchen_auf_Konto), false, false, false));
                }
            }

            return collbuchungen1;
        }

        /// <summary>
        /// Informationen über ein Steuerkonto im Kontenbuchungsprotokoll
        /// </summary>
        /// <param name="kontonr"></param>
        /// <param name="sollseite"></param>
        /// <param name="vorsteuer"></param>
        /// <param name="abswert"></param>
        /// <returns></returns>
        private cBuchenInformation steuerkontoinformation(int kontonr, bool sollseite, bool vorsteuer, bool abswert)
        {
            // Reads one tax account's opening, posted and batch totals and returns a preview entry
            // for one side with the line's input or output tax, negated when abswert is true. If
            // no row is found the entry carries only Steuerzeile.
            double saldo;

            cBuchenInformation bz = new cBuchenInformation();
            bz.Steuerzeile = true;

            double wert = 0;

            string sqlstr = string.Empty;

            // Access keeps the totals on Konten. Other providers join Kontensalden for the open
            // fiscal year; comparing COALESCE with the year itself keeps accounts without a
            // balance row in the result.
            if (datenbank.Conn.Provider == cConnection.enProvider.Access)
            {
                sqlstr = "SELECT Kontonummer, Bezeichnung, Anfangssoll, Anfangshaben, Soll, Haben, Stapelbuchung_Soll, Stapelbuchung_Haben FROM Konten WHERE Nr=@Nr";
            }
            else
            {
                sqlstr = "SELECT Kontonummer, Bezeichnung, Anfangssoll, Anfangshaben, Soll, Haben, Stapelbuchung_Soll, Stapelbuchung_Haben FROM Konten " +
                    "LEFT JOIN Kontensalden ON Konten.Nr = Kontensalden.KontoNr WHERE Konten.Nr=@Nr AND COALESCE(Kontensalden.Wirtschaftsjahr, " + datenbank.Wirtschaftsjahr.ToString() + ")=@Wirtschaftsjahr";
            }

            using (cCommand cmd = new cCommand(sqlstr, datenbank.Conn))
            {
                cmd.Parameters.Add(new cParameter("@Nr", kontonr));
                // Only the SQL Server provider binds @Wirtschaftsjahr as a parameter.
                if (datenbank.Conn.Provider == cConnection.enProvider.SQLServer)
                {
                    cmd.Parameters.Add(new cParameter("@Wirtschaftsjahr", datenbank.Wirtschaftsjahr));
                }
                // The reader runs on datenbank.Conn without a transaction.
                DbDataReader dr = cmd.ExecuteReader();
                if (dr.HasRows)
                {
                    dr.Read();
                    // sollseite chooses which half of the entry is filled; the other half stays
                    // empty.
                    if (sollseite == true)
                    {
                        bz.Sollkonto = cHelper.VarToString(dr["Kontonummer"]) + " " + cHelper.VarToString(dr["Bezeichnung"]);

                        if (vorsteuer == true)
                        {
                            wert = Vorsteuer;
                        }
                        else
                        {
                            wert = Umsatzsteuer;
                        }

                        // abswert negates the chosen tax, e.g. -20.00 becomes 20.00.
                        if (abswert)
                        {
                            wert = (wert * -1);
                        }

                        bz.Sollbetrag = wert;

                        // Balance = opening + posted + batch debit minus the same three credit
                        // totals: 100 + 500 + 0 − (0 + 200 + 50) = 350, printed as 350 S.
                        saldo = cHelper.Round(
                            cHelper.VarToDbl(dr["Anfangssoll"])
                            + cHelper.VarToDbl(dr["Soll"])
                            + cHelper.VarToDbl(dr["Stapelbuchung_Soll"])
                            - (cHelper.VarToDbl(dr["Anfangshaben"])
                            + cHelper.VarToDbl(dr["Haben"])
                            + cHelper.VarToDbl(dr["Stapelbuchung_Haben"])),
                            2);
                        bz.SollSaldoAktuell = string.Format("{0:n2}", Math.Abs(saldo)) + (saldo > 0 ? " S" : " H");

                        // As for the line itself, a debit amount is added to the balance.
                        double NeuerSollSaldo = cHelper.Round(saldo + bz.Sollbetrag, 2);
                        bz.SollSaldoNeu = string.Format("{0:n2}", Math.Abs(NeuerSollSaldo)) + (NeuerSollSaldo > 0 ? " S" : " H");
                    }
                    else
                    {
                        bz.Habenkonto = cHelper.VarToString(dr["Kontonummer"]) + " " + cHelper.VarToString(dr["Bezeichnung"]);

                        if (vorsteuer == true)
                        {
                            wert = Vorsteuer;
                        }
                        else
                        {
                            wert = Umsatzsteuer;
                        }

                        if (abswert)
                        {
                            wert = (wert * -1);
                        }

                        bz.Habenbetrag = wert;

                        saldo = cHelper.Round(
                            cHelper.VarToDbl(dr["Anfangssoll"])
                            + cHelper.VarToDbl(dr["Soll"])
                            + cHelper.VarToDbl(dr["Stapelbuchung_Soll"])
                            - (cHelper.VarToDbl(dr["Anfangshaben"])
                            + cHelper.VarToDbl(dr["Haben"])
                            + cHelper.VarToDbl(dr["Stapelbuchung_Haben"])),
                            2);
                        bz.HabenSaldoAktuell = string.Format("{0:n2}", Math.Abs(saldo)) + (saldo > 0 ? " S" : " H");

                        // A credit amount is subtracted: 350 − 20 = 330 S.
                        double NeuerHabenSaldo = cHelper.Round(saldo - bz.Habenbetrag, 2);
                        bz.HabenSaldoNeu = string.Format("{0:n2}", Math.Abs(NeuerHabenSaldo)) + (NeuerHabenSaldo > 0 ? " S" : " H");
                    }
                }
                dr.Close();
            }

            return bz;
        }


        /// <summary>
        /// OnPropertyChanged - Erzeugt ein PropertyChanged-Ereignis
        /// </summary>
        /// <param name="propertyName">Name der Eigenschaft, bei der ein Wert geändert wurde</param>
        protected virtual void OnPropertyChanged(string propertyName)
        {
            // Virtual, so a subclass can hook the three tax notifications.
            if (PropertyChanged != null)
            {
                PropertyChanged.Invoke(this, new PropertyChangedEventArgs(propertyName));
            }
        }

        /// <summary>
        /// Auslösen der PropertyChanged-Ereignisse 
        /// </summary>
        private void ausloesenpropertychanged()
        {
            // Notifies only the three tax values that a tax case may change.
            OnPropertyChanged("Vorsteuer");
            OnPropertyChanged("Umsatzsteuer");
            OnPropertyChanged("Umsatzsteuersatz");
        }

        /// <summary>
        /// berechnet die Feremdwährungsbuchung und erstellt die Kontensaldenwerte
        /// </summary>
        public void berechneFremdwaehrung()
        {
            // The code defaults to EUR and is replaced by the ISO code of an account currency;
            // when both accounts carry one, the credit account's code wins.
            WaehrungISOCode = "EUR";


            // Lines on the exchange-gain or exchange-loss accounts carry no second-currency values
            // at all. The method then returns before the currency flags and the rate event are
            // touched, and the ISO code stays EUR.
            if (cPflichtkonten.PflichtkontenGeladen)
            {
                if (cHelper.VarToInt(Sollkonto_Nr) == cPflichtkonten.Kursgewinne
                    || cHelper.VarToInt(Sollkonto_Nr) == cPflichtkonten.Kursverluste
                    || cHelper.VarToInt(Habenkonto_Nr) == cPflichtkonten.Kursgewinne
                    || cHelper.VarToInt(Habenkonto_Nr) == cPflichtkonten.Kursverluste)
                {
                    Sollbetrag_2 = 0;
                    Habenbetrag_2 = 0;
                    Umsatzsteuer_2 = 0;
                    Vorsteuer_2 = 0;
                    return;
                }
            }

            // The currency number 0 means the account has no foreign currency.
            if (sollkonto != null)
            {
                if (cHelper.VarToInt(sollkonto["Waehrungennr"]) != 0)
                {
                    WaehrungISOCode = ermittleWaehrungenISOCode(cHelper.VarToInt(sollkonto["Waehrungennr"]));
                }
            }
            // Read after the debit side, so it overrides the debit code.
            if (habenkonto != null)
            {
                if (cHelper.VarToInt(habenkonto["Waehrungennr"]) != 0)
                {
                    WaehrungISOCode = ermittleWaehrungenISOCode(cHelper.VarToInt(habenkonto["Waehrungennr"]));
                }
            }

            // The rate event fires false when neither row has a currency, and true once per row
            // that has one.
            if (sollkonto != null || habenkonto != null)
            {
                if (cHelper.VarToInt(sollkonto?["Waehrungennr"]) == 0 && cHelper.VarToInt(habenkonto?["Waehrungennr"]) == 0)
                {
                    KursEinblendenEvent?.Invoke(false, this);
                }
                else
                {
                    if (cHelper.VarToInt(sollkonto?["Waehrungennr"]) != 0)
                    {
                        KursEinblendenEvent?.Invoke(true, this);
                    }
                    if (cHelper.VarToInt(habenkonto?["Waehrungennr"]) != 0)
                    {
                        KursEinblendenEvent?.Invoke(true, this);
                    }
                }
            }

            // Second-currency values need both rows; with either missing, the home values are
            // copied and nothing is flagged.
            if (sollkonto != null && habenkonto != null)
            {
                if (cHelper.VarToInt(sollkonto["Waehrungennr"]) != 0 || cHelper.VarToInt(habenkonto["Waehrungennr"]) != 0)
                {
                    // FIBU-Kurswert erfasst?
                    if (cHelper.VarToDbl(Kurs) != 0)
                    {
                        // When tax makes the sides differ, each side is converted separately:
                        // 100.00 and 120.00 at rate 1.10 give 110.00 and 132.00.
                        if (cHelper.Round(Sollbetrag - Habenbetrag, 2) != 0)
                        {
                            Sollbetrag_2 = cHelper.Round(Sollbetrag * cHelper.VarToDbl(Kurs), 2);
                            Habenbetrag_2 = cHelper.Round(Habenbetrag * cHelper.VarToDbl(Kurs), 2);
                        }
                        else
                        {
                            // Equal sides take the entered foreign amount directly, so they match
                            // it exactly.
                            Sollbetrag_2 = _fwbuchungsbetrag;
                            Habenbetrag_2 = _fwbuchungsbetrag;
                        }

                        // Nachträgliche Rundung auf den eingegebenen Fremdwährungswert auf 2 Nachkommastellen
                        if (Math.Abs(cHelper.Round(Sollbetrag_2 - _fwbuchungsbetrag, 2)) == 0.01)
                        {
                            // A conversion that misses the entered foreign amount by exactly one
                            // cent is set to that amount, e.g. 132.00 becomes 132.01 when 132.01
                            // was entered. Larger differences stay.
                            Sollbetrag_2 = _fwbuchungsbetrag;
                        }
                        if (Math.Abs(cHelper.Round(Habenbetrag_2 - _fwbuchungsbetrag, 2)) == 0.01)
                        {
                            Habenbetrag_2 = _fwbuchungsbetrag;
                        }

                        // Taxes are converted with the same rate and rounded separately.
                        Umsatzsteuer_2 = cHelper.Round(Umsatzsteuer * cHelper.VarToDbl(Kurs), 2);
                        Vorsteuer_2 = cHelper.Round(Vorsteuer * cHelper.VarToDbl(Kurs), 2);
                        // Only the side whose account has a currency is flagged as second
                        // currency; Buchungsinfo, buchungspeichern and kursAktualisieren read
                        // these flags.
                        Sollbetrag_in_Zweitwaehrung = cHelper.VarToInt(sollkonto["Waehrungennr"]) == 0 ? false : true;
                        Habenbetrag_in_Zweitwaehrung = cHelper.VarToInt(habenkonto["Waehrungennr"]) == 0 ? false : true;

                        // Buchungsbetrag wird genau auf 2 Nachkommastellen gerundet!
                        _buchungsbetrag = cHelper.Round(_fwbuchungsbetrag / cHelper.VarToDbl(_kurs), 2);

                    }
                    else
                    {
                        // A foreign account without a rate gets the home values, and neither side
                        // is flagged.
                        Sollbetrag_2 = Sollbetrag;
                        Habenbetrag_2 = Habenbetrag;

                        Umsatzsteuer_2 = Umsatzsteuer;
                        Vorsteuer_2 = Vorsteuer;

                        Sollbetrag_in_Zweitwaehrung = false;
                        Habenbetrag_in_Zweitwaehrung = false;
                    }
                }
                else
                {
                    // Two home-currency accounts: the second-currency values equal the home
                    // values.
                    Sollbetrag_2 = Sollbetrag;
                    Habenbetrag_2 = Habenbetrag;

                    Umsatzsteuer_2 = Umsatzsteuer;
                    Vorsteuer_2 = Vorsteuer;

                    Sollbetrag_in_Zweitwaehrung = false;
                    Habenbetrag_in_Zweitwaehrung = false;
                }
            }
            else
            {
                // Only one row is loaded: the home values are copied.
                Sollbetrag_2 = Sollbetrag;
                Habenbetrag_2 = Habenbetrag;

                Umsatzsteuer_2 = Umsatzsteuer;
                Vorsteuer_2 = Vorsteuer;

                Sollbetrag_in_Zweitwaehrung = false;
                Habenbetrag_in_Zweitwaehrung = false;
            }
        }

        /// <summary>
        /// Buchen in der Datenbank durchführen
        /// </summary>
        /// <param name="buchungnr"></param>
        /// <param name="splitnr"></param>
        /// <param name="systembenutzer"></param>
        /// <param name="fortlaufendenummer"></param>
        /// <param name="trans"></param>
        /// <param name="geaendert_am"></param>
        /// <returns></returns>
        public bool Speichern(int buchungnr, int splitnr, string systembenutzer, int fortlaufendenummer, DbTransaction trans, DateTime geaendert_am, bool aktualisieren, bool stapel = false, int stapelnr = -1)
        {
            // Dispatches on Zeilentyp: 0 normal, 1 tax, 3 transfer, 2 rounding. Any other type
            // writes nothing and returns false. All writes use trans, which the caller commits.
            bool ok = false;

            // Wenn Zeilentyp USt-Buchung ist, dann anderen Speichersatz
            if (Zeilentyp == 0)
            {
                // The normal line is written with the amounts of the last calculation.
                ok = buchungspeichern(buchungnr, splitnr, systembenutzer, fortlaufendenummer, trans, geaendert_am, stapel, stapelnr);

                // A rate is stored only when berechneFremdwaehrung flagged a side as second
                // currency. Its failures are swallowed and do not change ok.
                if (EARechnung == false)
                {
                    if (Sollbetrag_in_Zweitwaehrung == true || Habenbetrag_in_Zweitwaehrung == true)
                    {
                        kursAktualisieren(systembenutzer, trans);
                    }
                }
            }

            // The helpers for types 1, 2 and 3 roll back and dispose trans on error, while
            // buchungspeichern leaves trans to the caller.
            if (Zeilentyp == 1)
            {
                ok = steuerbuchungspeichern(buchungnr, splitnr, systembenutzer, fortlaufendenummer, trans, geaendert_am, stapel, stapelnr);
            }
            if (Zeilentyp == 3)
            {
                ok = durchbuchungspeichern(buchungnr, splitnr, systembenutzer, fortlaufendenummer, trans, geaendert_am, stapel, stapelnr);
            }
            if (Zeilentyp == 2)
            {
                ok = rundungsdifferenzspeichern(buchungnr, splitnr, systembenutzer, fortlaufendenummer, trans, geaendert_am, stapel, stapelnr);
            }

            // The series counter is updated only for new non-EA normal lines that saved;
            // aktualisieren true skips it, and a failure there turns the result false.
            if (EARechnung == false)
            {
                if (ok)
                {
                    if (Zeilentyp == 0)
                    {
                        if (aktualisieren == false)
                        {
                            ok = belegkreisnummernAktualisieren(trans);
                        }
                    }
                }
            }

            return ok;
        }

        /// <summary>
        /// Otional - Belegkreis-Nummern aktualisieren.
        /// </summary>
        /// <param name="trans"></param>
        /// <returns></returns>
        private bool belegkreisnummernAktualisieren(DbTransaction trans)
        {
            // Wenn Belegkreis leer, dann nichts aktualisieren
            if (string.IsNullOrEmpty(Belegkreis)) return true;
            try
            {
                // Stores the last used document number, and the last OP number if one is present,
                // per Belegkreis. On Access the series is per Belegkreis only; SQL Server keeps
                // it per Mandant and fiscal year. The series is read by count and then
                // inserted or updated inside trans.
                int anzahl = 0;
                if (datenbank.Conn.Provider == cConnection.enProvider.Access)
                {
                    using (cCommand cmd = new cCommand("SELECT COUNT(Belegkreis) FROM Belegkreis_Nummern WHERE Belegkreis=@Belegkreis", datenbank.Conn, trans))
                    {
                        cmd.Parameters.Add(new cParameter("@Belegkreis", Belegkreis));
                        // A count of zero means the series has no row yet, so one is inserted with
                        // the current numbers.
                        anzahl = cHelper.VarToInt(cmd.ExecuteScalar());
                    }

                    if (anzahl == 0)
                    {
                        using (cCommand cmd = new cCommand(@"INSERT INTO Belegkreis_Nummern (Belegkreis, 
                                                                                      letzte_Belegnummer, 
                                                                                      letzte_OPNummer) VALUES 
                                                                                     (@Belegkreis, 
                                                                                      @Belegnummer, 
                                                                                      @OPNummer)", datenbank.Conn, trans))
                        {
                            cmd.Parameters.Add(new cParameter("@Belegkreis", Belegkreis));
                            cmd.Parameters.Add(new cParameter("@Belegnummer", Belegnummer));
                            cmd.Parameters.Add(new cParameter("@OPNummer", cHelper.VarToString(OPNummer)));
                            cmd.ExecuteNonQuery();
                        }
                    }
                    else
                    {
                        // Without an open-item number only the document number is updated, and the
                        // stored last OP number keeps its value.
                        if (string.IsNullOrEmpty(OPNummer))
                        {
                            using (cCommand cmd = new cCommand(@"UPDATE Belegkreis_Nummern SET 
                                                                                     letzte_Belegnummer=@Belegnummer
                                                                                    WHERE Belegkreis=@Belegkreis", datenbank.Conn, trans))
                            {
                                cmd.Parameters.Add(new cParameter("@Belegnummer", Belegnummer));
                                cmd.Parameters.Add(new cParameter("@Belegkreis", Belegkreis));
                                cmd.ExecuteNonQuery();
                            }
                        }
                        else
                        {
                            using (cCommand cmd = new cCommand(@"UPDATE Belegkreis_Nummern SET 
                                                                                     letzte_Belegnummer=@Belegnummer,
                                                                                     letzte_OPNummer=@OPNummer
                                                                                    WHERE Belegkreis=@Belegkreis", datenbank.Conn, trans))
                            {
                                cmd.Parameters.Add(new cParameter("@Belegnummer", Belegnummer));
                                cmd.Parameters.Add(new cParameter("@OPNummer", cHelper.VarToString(OPNummer)));
                                cmd.Parameters.Add(new cParameter("@Belegkreis", Belegkreis));
                                cmd.ExecuteNonQuery();
                            }
                        }
                    }
                }
                else
                {
                    // Non-Access providers scope the series to Mandant and fiscal year as well.
                    using (cCommand cmd = new cCommand("SELECT COUNT(Belegkreis) FROM Belegkreis_Nummern WHERE Belegkreis=@Belegkreis AND Mandant=@Mandant AND Wirtschaftsjahr=@Wirtschaftsjahr", datenbank.Conn, trans))
                    {
                        cmd.Parameters.Add(new cParameter("@Belegkreis", Belegkreis));
                        cmd.Parameters.Add(new cParameter("@Mandant", datenbank.Mandant));
                        cmd.Parameters.Add(new cParameter("@Wirtschaftsjahr", datenbank.Wirtschaftsjahr));
                        anzahl = cHelper.VarToInt(cmd.ExecuteScalar());
                    }

                    if (anzahl == 0)
                    {
                        using (cCommand cmd = new cCommand(@"INSERT INTO Belegkreis_Nummern (Belegkreis, 
                                                                                      letzte_Belegnummer, 
                                                                                      letzte_OPNummer,
                                                                                      Mandant,
                                                                                      Wirtschaftsjahr) VALUES 
                                                                                     (@Belegkreis, 
                                                                                      @Belegnummer, 
                                                                                      @OPNummer,
                                                                                      @Mandant,
                                                                                      @Wirtschaftsjahr)", datenbank.Conn, trans))
                        {
                            cmd.Parameters.Add(new cParameter("@Belegkreis", Belegkreis));
                            cmd.Parameters.Add(new cParameter("@Belegnummer", Belegnummer));
                            cmd.Parameters.Add(new cParameter("@OPNummer", cHelper.VarToString(OPNummer)));
                            cmd.Parameters.Add(new cParameter("@Mandant", datenbank.Mandant));
                            cmd.Parameters.Add(new cParameter("@Wirtschaftsjahr", datenbank.Wirtschaftsjahr));
                            cmd.ExecuteNonQuery();
                        }
                    }
                    else
                    {
                        if (string.IsNullOrEmpty(OPNummer))
                        {
                            using (cCommand cmd = new cCommand(@"UPDATE Belegkreis_Nummern SET 
                                                                                     letzte_Belegnummer=@Belegnummer
                                                                                    WHERE Belegkreis=@Belegkreis
                                                                                    AND Mandant=@Mandant
                                                                                    AND Wirtschaftsjahr=@Wirtschaftsjahr", datenbank.Conn, trans))
                            {
                                cmd.Parameters.Add(new cParameter("@Belegnummer", Belegnummer));
                                cmd.Parameters.Add(new cParameter("@Belegkreis", Belegkreis));
                                cmd.Parameters.Add(new cParameter("@Mandant", datenbank.Mandant));
                                cmd.Parameters.Add(new cParameter("@Wirtschaftsjahr", datenbank.Wirtschaftsjahr));
                                cmd.ExecuteNonQuery();
                            }
                        }
                        else
                        {
                            using (cCommand cmd = new cCommand(@"UPDATE Belegkreis_Nummern SET 
                                                                                     letzte_Belegnummer=@Belegnummer,
                                                                                     letzte_OPNummer=@OPNummer
                                                                                    WHERE Belegkreis=@Belegkreis
                                                                                    AND Mandant=@Mandant
                                                                                    AND Wirtschaftsjahr=@Wirtschaftsjahr", datenbank.Conn, trans))
                            {
                                cmd.Parameters.Add(new cParameter("@Belegnummer", Belegnummer));
                                cmd.Parameters.Add(new cParameter("@OPNummer", cHelper.VarToString(OPNummer)));
                                cmd.Parameters.Add(new cParameter("@Belegkreis", Belegkreis));
                                cmd.Parameters.Add(new cParameter("@Mandant", datenbank.Mandant));
                                cmd.Parameters.Add(new cParameter("@Wirtschaftsjahr", datenbank.Wirtschaftsjahr));
                                cmd.ExecuteNonQuery();
                            }
                        }
                    }

                }

                // Reached only when every command ran.
                return true;
            }
            catch
            {
                // Any error yields false without an event, and Speichern passes that on as its
                // result.
                return false;
            }
        }

        /// <summary>
        /// Diese Methode übernimmt die Speicherung von Durchbuchungen in die FIBU-Tabellen
        /// Aufbau der letztendlichen Buchung: VON-Konto / BIS-Konto
        /// </summary>
        /// <param name="buchungnr"></param>
        /// <param name="splitnr"></param>
        /// <param name="systembenutzer"></param>
        /// <param name="fortlaufendenummer"></param>
        /// <param name="trans"></param>
        /// <param name="geaendert_am"></param>
        /// <returns></returns>
        private bool durchbuchungspeichern(int buchungnr, int splitnr, string systembenutzer, int fortlaufendenummer, DbTransaction trans, DateTime geaendert_am, bool stapel = false, int stapelnr = -1)
        {
            // Saves a transfer line. Fill supplies the table's columns; a matching existing row
            // stays unchanged, and only the added row is written when the adapter updates through
            // the command builder. Afterwards both account balances are increased.
            try
            {
                // The table is Stapel_Buchungen for batch lines and Buchungen otherwise; only
                // these two names can enter the SQL text.
                using (cCommand cmd = new cCommand("SELECT TOP 1 * FROM " + (stapel ? "Stapel_Buchungen" : "Buchungen") + " WHERE Belegdatum=@Belegdatum AND Nr=@Nr AND SplitNr=@SplitNr", datenbank.Conn, trans))
                {
                    cmd.Parameters.Add(new cParameter("@Belegdatum", Belegdatum, cParameter.enDataType.Date));
                    cmd.Parameters.Add(new cParameter("@Nr", buchungnr, cParameter.enDataType.Number));
                    cmd.Parameters.Add(new cParameter("@SplitNr", splitnr, cParameter.enDataType.Number));
                    using (cDataAdapter adp = new cDataAdapter(cmd))
                    {
                        using (cCommandBuilder cb = new cCommandBuilder(adp))
                        {
                            using (DataSet ds = new DataSet())
                            {
                                adp.Fill(ds);
                                DataRow dr = null;
                                dr = ds.Tables[0].NewRow();
                                dr["geaendert_am"] = geaendert_am;
                                dr["geaendert_von"] = systembenutzer;

                                // On EA lines EBBuchung, Belegkreis and SBBuchung stay unset.
                                if (EARechnung == false)
                                {
                                    dr["EBBuchung"] = EBBuchung;
                                }

                                // Batch rows get Stapelnr instead of a running posting number.
                                if (stapel == false && EARechnung == false)
                                {
                                    dr["Buchungsnummer"] = fortlaufendenummer;
                                }
                                // The date is stored as its short-date string in the current
                                // culture.
                                dr["Belegdatum"] = Belegdatum.ToShortDateString();
                                dr["Nr"] = buchungnr;
                                dr["Splitnr"] = splitnr;
                                dr["Zeilentyp"] = Zeilentyp;
                                dr["Storniert"] = Storniert;
                                dr["Gebucht"] = Gebucht;
                                dr["Belegnummer"] = Belegnummer;
                                dr["Buchungstext"] = Buchungstext;
                                if (EARechnung == false)
                                {
                                    dr["Belegkreis"] = Belegkreis;
                                }

                                // A missing account is stored as NULL, not 0.
                                if (Sollkonto_Nr != null)
                                {
                                    dr["Sollkonto"] = Sollkonto_Nr;
                                }
                                else
                                {
                                    dr["Sollkonto"] = DBNull.Value;
                                }
                                dr["Sollbetrag"] = Sollbetrag;
                                dr["Sollbetrag_2"] = Sollbetrag_2;

                                if (Habenkonto_Nr != null)
                                {
                                    dr["Habenkonto"] = Habenkonto_Nr;
                                }
                                else
                                {
                                    dr["Habenkonto"] = DBNull.Value;
                                }
                                dr["Habenbetrag"] = Habenbetrag;
                                dr["Habenbetrag_2"] = Habenbetrag_2;

                                if (EARechnung == false)
                                {
                                    dr["SBBuchung"] = SBBuchung;
                                }
                                if (stapel)
                                {
                                    dr["Stapelnr"] = stapelnr;
                                }

                                // The SQL Server schema keeps Mandant and fiscal year on each row, and
                                // the Habenbuchung column has to be filled there.
                                if (datenbank.Conn.Provider == cConnection.enProvider.SQLServer)
                                {
                                    // Transfer lines are stored as debit-side lines.
                                    dr["Habenbuchung"] = false;
                                    dr["Mandant"] = datenbank.Mandant;
                                    dr["Wirtschaftsjahr"] = datenbank.Wirtschaftsjahr;
                                }
                                ds.Tables[0].Rows.Add(dr);
                                // The row is written before the balances, in the same transaction.
                                adp.Update(ds);

                                // Balance updates follow only for accounts that are set.
                                if (Sollkonto_Nr != null)
                                {
                                    kontensaldenaktualisieren(cHelper.VarToInt(Sollkonto_Nr), true, stapel, ref trans);
                                }
                                if (Habenkonto_Nr != null)
                                {
                                    kontensaldenaktualisieren(cHelper.VarToInt(Habenkonto_Nr), false, stapel, ref trans);
                                }
                            }

                        }
                    }
                }
                return true;
            }
            catch (Exception ex)
            {
                // On error the caller's transaction is rolled back and disposed here, so the
                // caller must not use it afterwards; the result is false.
                trans.Rollback();
                trans.Dispose();
                FehlerBuchungszeileevent?.Invoke(ex.Message,"Speichern Durchbuchung");
                return false;
            }
        }

        /// <summary>
        /// Diese Methode übernimmt die Speicherung der Rundungsdifferenzen in die FIBU-Tabellen
        /// Aufbau der letztendlichen Buchung: VON-Konto / BIS-Konto
        /// </summary>
        /// <param name="buchungnr"></param>
        /// <param name="splitnr"></param>
        /// <param name="systembenutzer"></param>
        /// <param name="fortlaufendenummer"></param>
        /// <param name="trans"></param>
        /// <param name="geaendert_am"></param>
        /// <returns></returns>
        private bool rundungsdifferenzspeichern(int buchungnr, int splitnr, string systembenutzer, int fortlaufendenummer, DbTransaction trans, DateTime geaendert_am, bool stapel = false, int stapelnr = -1)
        {
            // Same write sequence as durchbuchungspeichern, for rounding-difference lines, with
            // its own routine label in error reports.
            try
            {
                using (cCommand cmd = new cCommand("SELECT TOP 1 * FROM " + (stapel ? "Stapel_Buchungen" : "Buchungen") + " WHERE Belegdatum=@Belegdatum AND Nr=@Nr AND SplitNr=@SplitNr", datenbank.Conn, trans))
                {
                    cmd.Parameters.Add(new cParameter("@Belegdatum", Belegdatum, cParameter.enDataType.Date));
                    cmd.Parameters.Add(new cParameter("@Nr", buchungnr, cParameter.enDataType.Number));
                    cmd.Parameters.Add(new cParameter("@SplitNr", splitnr, cParameter.enDataType.Number));
                    using (cDataAdapter adp = new cDataAdapter(cmd))
                    {
                        using (cCommandBuilder cb = new cCommandBuilder(adp))
                        {
                            using (DataSet ds = new DataSet())
                            {
                                adp.Fill(ds);
                                DataRow dr = null;
                                dr = ds.Tables[0].NewRow();
                                dr["geaendert_am"] = geaendert_am;
                                dr["geaendert_von"] = systembenutzer;

                                if (EARechnung == false)
                                {
                                    dr["EBBuchung"] = EBBuchung;
                                }

                                if (stapel == false && EARechnung == false)
                                {
                                    dr["Buchungsnummer"] = fortlaufendenummer;
                                }
                                dr["Belegdatum"] = Belegdatum.ToShortDateString();
                                dr["Nr"] = buchungnr;
                                dr["Splitnr"] = splitnr;
                                dr["Zeilentyp"] = Zeilentyp;
                                dr["Storniert"] = Storniert;
                                dr["Gebucht"] = Gebucht;
                                dr["Belegnummer"] = Belegnummer;
                                dr["Buchungstext"] = Buchungstext;
                                if (EARechnung == false)
                                {
                                    dr["Belegkreis"] = Belegkreis;
                                }

                                if (Sollkonto_Nr != null)
                                {
                                    dr["Sollkonto"] = Sollkonto_Nr;
                                }
                                else
                                {
                                    dr["Sollkonto"] = DBNull.Value;
                                }
                                dr["Sollbetrag"] = Sollbetrag;
                                dr["Sollbetrag_2"] = Sollbetrag_2;
                                if (Habenkonto_Nr != null)
                                {
                                    dr["Habenkonto"] = Habenkonto_Nr;
                                }
                                else
                                {
                                    dr["Habenkonto"] = DBNull.Value;
                                }
                                dr["Habenbetrag"] = Habenbetrag;
                                dr["Habenbetrag_2"] = Habenbetrag_2;

                                if (EARechnung == false)
                                {
                                    dr["SBBuchung"] = SBBuchung;
                                }
                                if (stapel)
                                {
                                    dr["Stapelnr"] = stapelnr;
                                }

                                // Rounding lines are likewise stored as debit-side lines on SQL
                                // Server.
                                if (datenbank.Conn.Provider == cConnection.enProvider.SQLServer)
                                {
                                    dr["Habenbuchung"] = false;
                                    dr["Mandant"] = datenbank.Mandant;
                                    dr["Wirtschaftsjahr"] = datenbank.Wirtschaftsjahr;
                                }
                                ds.Tables[0].Rows.Add(dr);
                                adp.Update(ds);

                                if (Sollkonto_Nr != null)
                                {
                                    kontensaldenaktualisieren(cHelper.VarToInt(Sollkonto_Nr), true, stapel, ref trans);
                                }
                                if (Habenkonto_Nr != null)
                                {
                                    kontensaldenaktualisieren(cHelper.VarToInt(Habenkonto_Nr), false, stapel, ref trans);
                                }
                            }

                        }
                    }
                }
                return true;
            }
            catch (Exception ex)
            {
                // The transaction ends here on error, as in the transfer path.
                trans.Rollback();
                trans.Dispose();
                FehlerBuchungszeileevent?.Invoke(ex.Message,"Speichern Rundungsdifferenz");
                return false;
            }
        }

        /// <summary>
        /// Diese Methode übernimmt die Speicherung der Steuerbuchungen in die FIBU-Tabellen
        /// Aufbau der letztendlichen USt-Buchung: VOR-Konto / NACH-Konto
        /// Aufbau der letztendlichen VSt-Buchung: NACH-Konto / VOR-Konto
        /// </summary>
        /// <param name="buchungnr"></param>
        /// <param name="splitnr"></param>
        /// <param name="systembenutzer"></param>
        /// <param name="fortlaufendenummer"></param>
        /// <param name="trans"></param>
        /// <param name="geaendert_am"></param>
        /// <returns></returns>
        private bool steuerbuchungspeichern(int buchungnr, int splitnr, string systembenutzer, int fortlaufendenummer, DbTransaction trans, DateTime geaendert_am, bool stapel = false, int stapelnr = -1)
        {
            // Same write sequence for generated tax lines, except that no Buchungstext is written.
            try
            {
                using (cCommand cmd = new cCommand("SELECT TOP 1 * FROM " + (stapel ? "Stapel_Buchungen" : "Buchungen") + " WHERE Belegdatum=@Belegdatum AND Nr=@Nr AND SplitNr=@SplitNr", datenbank.Conn, trans))
                {
                    cmd.Parameters.Add(new cParameter("@Belegdatum", Belegdatum, cParameter.enDataType.Date));
                    cmd.Parameters.Add(new cParameter("@Nr", buchungnr, cParameter.enDataType.Number));
                    cmd.Parameters.Add(new cParameter("@SplitNr", splitnr, cParameter.enDataType.Number));
                    using (cDataAdapter adp = new cDataAdapter(cmd))
                    {
                        using (cCommandBuilder cb = new cCommandBuilder(adp))
                        {
                            using (DataSet ds = new DataSet())
                            {
                                adp.Fill(ds);
                                DataRow dr = null;
                                dr = ds.Tables[0].NewRow();
                                dr["geaendert_am"] = geaendert_am;
                                dr["geaendert_von"] = systembenutzer;
                                if (EARechnung == false)
                                {
                                    dr["EBBuchung"] = EBBuchung;
                                }
                                if (stapel == false && EARechnung == false)
                                {
                                    dr["Buchungsnummer"] = fortlaufendenummer;
                                }
                                dr["Belegdatum"] = Belegdatum.ToShortDateString();
                                dr["Nr"] = buchungnr;
                                dr["Splitnr"] = splitnr;
                                dr["Zeilentyp"] = Zeilentyp;
                                dr["Storniert"] = Storniert;
                                dr["Gebucht"] = Gebucht;
                                dr["Belegnummer"] = Belegnummer;
                                // The tax line takes the series of its parent posting.
                                if (EARechnung == false)
                                {
                                    dr["Belegkreis"] = Belegkreis;
                                }

                                if (Sollkonto_Nr != null)
                                {
                                    dr["Sollkonto"] = Sollkonto_Nr;
                                }
                                else
                                {
                                    dr["Sollkonto"] = DBNull.Value;
                                }
                                dr["Sollbetrag"] = Sollbetrag;
                                dr["Sollbetrag_2"] = Sollbetrag_2;

                                if (Habenkonto_Nr != null)
                                {
                                    dr["Habenkonto"] = Habenkonto_Nr;
                                }
                                else
                                {
                                    dr["Habenkonto"] = DBNull.Value;
                                }
                                dr["Habenbetrag"] = Habenbetrag;
                                dr["Habenbetrag_2"] = Habenbetrag_2;

                                if (EARechnung == false)
                                {
                                    dr["SBBuchung"] = SBBuchung;
                                }
                                if (stapel)
                                {
                                    dr["Stapelnr"] = stapelnr;
                                }

                                if (datenbank.Conn.Provider == cConnection.enProvider.SQLServer)
                                {
                                    dr["Habenbuchung"] = false;
                                    dr["Mandant"] = datenbank.Mandant;
                                    dr["Wirtschaftsjahr"] = datenbank.Wirtschaftsjahr;
                                }
                                ds.Tables[0].Rows.Add(dr);
                                adp.Update(ds);

                                if (Sollkonto_Nr != null)
                                {
                                    kontensaldenaktualisieren(cHelper.VarToInt(Sollkonto_Nr), true, stapel, ref trans);
                                }
                                if (Habenkonto_Nr != null)
                                {
                                    kontensaldenaktualisieren(cHelper.VarToInt(Habenkonto_Nr), false, stapel, ref trans);
                                }
                            }

                        }
                    }
                }
                return true;
            }
            catch (Exception ex)
            {
                // As in the other helpers, the transaction is rolled back and disposed on error.
                trans.Rollback();
                trans.Dispose();
                FehlerBuchungszeileevent?.Invoke(ex.Message,"Speichern USt Buchung");
                return false;
            }

        }

        /// <summary>
        /// Diese Methode übernimmt die Speicherung der Buchung in die FIBU-Tabellen
        /// Aufbau der letztendlichen Buchung: VON-Konto / BIS-Konto
        /// </summary>
        /// <param name="buchungnr"></param>
        /// <param name="splitnr"></param>
        /// <param name="systembenutzer"></param>
        /// <param name="fortlaufendenummer"></param>
        /// <param name="trans"></param>
        /// <param name="geaendert_am"></param>
        /// <returns></returns>
        private bool buchungspeichern(int buchungnr, int splitnr, string systembenutzer, int fortlaufendenummer, DbTransaction trans, DateTime geaendert_am, bool stapel = false, int stapelnr = -1)
        {
            // Writes a normal line with tax routing, tax values, currency, open-item, payment-term
            // and flag columns. It then increases both account balances and stores the final
            // numbers back on the line. On error it reports through FehlerBuchungszeileevent and
            // returns false without touching trans.
            try
            {
                using (cCommand cmd = new cCommand("SELECT TOP 1 * FROM " + (stapel ? "Stapel_Buchungen" : "Buchungen") + " WHERE Belegdatum=@Belegdatum AND Nr=@Nr AND SplitNr=@SplitNr", datenbank.Conn, trans))
                {
                    cmd.Parameters.Add(new cParameter("@Belegdatum", Belegdatum, cParameter.enDataType.Date));
                    cmd.Parameters.Add(new cParameter("@Nr", buchungnr, cParameter.enDataType.Number));
                    cmd.Parameters.Add(new cParameter("@SplitNr", splitnr, cParameter.enDataType.Number));
                    using (cDataAdapter adp = new cDataAdapter(cmd))
                    {
                        using (cCommandBuilder cb = new cCommandBuilder(adp))
                        {
                            using (DataSet ds = new DataSet())
                            {
                                // Fill supplies the column layout for the new row.
                                adp.Fill(ds);
                                DataRow dr = null;
                                dr = ds.Tables[0].NewRow();
                                dr["Belegdatum"] = Belegdatum.ToShortDateString();
                                dr["Nr"] = buchungnr;
                                dr["SplitNr"] = splitnr;
                                if (EARechnung == false)
                                {
                                    dr["Belegkreis"] = Belegkreis;
                                }
                                dr["Zeilentyp"] = Zeilentyp;
                                // A new normal line is always saved as not cancelled, whatever
                                // Storniert holds.
                                dr["Storniert"] = false;
                                dr["Gebucht"] = Gebucht;
                                dr["Belegnummer"] = Belegnummer;
                                dr["Buchungstext"] = Buchungstext;
                                // The side computed by BerechneBuchung via habenbuchung.
                                dr["Habenbuchung"] = Habenbuchung;

                                if (Sollkonto_Nr != null)
                                {
                                    dr["Sollkonto"] = Sollkonto_Nr;
                                }
                                else
                                {
                                    dr["Sollkonto"] = DBNull.Value;
                                }
                                dr["Sollbetrag"] = Sollbetrag;
                                dr["Sollbetrag_2"] = Sollbetrag_2;
                                // The second-currency flags come from berechneFremdwaehrung.
                                dr["Sollbetrag_in_Zweitwaehrung"] = Sollbetrag_in_Zweitwaehrung;

                                dr["Sollkonto_Typ"] = Sollkonto_Typ;
                                if (Sollkonto_Sachkontoart != null) dr["Sollkonto_Sachkontoart"] = Sollkonto_Sachkontoart; else dr["Sollkonto_Sachkontoart"] = DBNull.Value;
                                dr["SollUSt_Typ"] = cHelper.VarToInt(SollUSt_Typ);

                                if (SollVSt_verbuchen_auf_Konto != null)
                                {
                                    dr["SollVSt_verbuchen_auf_Konto"] = SollVSt_verbuchen_auf_Konto;
                                }
                                else
                                {
                                    dr["SollVSt_verbuchen_auf_Konto"] = DBNull.Value;
                                }

                                if (SollUSt_verbuchen_auf_Konto != null)
                                {
                                    dr["SollUSt_verbuchen_auf_Konto"] = SollUSt_verbuchen_auf_Konto;
                                }
                                else
                                {
                                    dr["SollUSt_verbuchen_auf_Konto"] = DBNull.Value;
                                }

                                if (Habenkonto_Nr != null)
                                {
                                    dr["Habenkonto"] = Habenkonto_Nr;
                                }
                                else
                                {
                                    dr["Habenkonto"] = DBNull.Value;
                                }
                                dr["Habenbetrag"] = Habenbetrag;
                                dr["Habenbetrag_2"] = Habenbetrag_2;
                                dr["Habenbetrag_In_Zweitwaehrung"] = Habenbetrag_in_Zweitwaehrung;

                                dr["Habenkonto_Typ"] = Habenkonto_Typ;
                                if (Habenkonto_Sachkontoart != null) dr["Habenkonto_Sachkontoart"] = Habenkonto_Sachkontoart; else dr["Habenkonto_Sachkontoart"] = DBNull.Value;
                                dr["HabenUSt_Typ"] = cHelper.VarToInt(HabenUST_Typ);


                                if (HabenVSt_verbuchen_auf_Konto != null)
                                {
                                    dr["HabenVSt_verbuchen_auf_Konto"] = HabenVSt_verbuchen_auf_Konto;
                                }
                                else
                                {
                                    dr["HabenVSt_verbuchen_auf_Konto"] = DBNull.Value;
                                }

                                if (HabenUSt_verbuchen_auf_Konto != null)
                                {
                                    dr["HabenUSt_verbuchen_auf_Konto"] = HabenUSt_verbuchen_auf_Konto;
                                }
                                else
                                {
                                    dr["HabenUSt_verbuchen_auf_Konto"] = DBNull.Value;
                                }

                                // The rate saved is the final one, which the manual input-tax
                                // cases may have derived from the entered tax.
                                dr["Umsatzsteuersatz"] = Umsatzsteuersatz;

                                // Signed values as calculated: negative input tax for a
                                // credit-side input-tax account, negative output tax for a
                                // debit-side output-tax account.
                                dr["Vorsteuer"] = Vorsteuer;
                                dr["Vorsteuer_2"] = Vorsteuer_2;
                                dr["Umsatzsteuer"] = Umsatzsteuer;
                                dr["Umsatzsteuer_2"] = Umsatzsteuer_2;

                                // Tells which side the output tax was shown on.
                                dr["UmsatzsteuerlandSoll"] = UmsatzsteuerlandSoll;

                                // An empty UID is stored as NULL.
                                if (string.IsNullOrEmpty(UID))
                                {
                                    dr["UID"] = DBNull.Value;
                                }
                                else
                                {
                                    dr["UID"] = UID;
                                }

                                // Handelt es sich um eine Debitoren/Kreditorenbuchung?
                                // Wenn ja, "merker" die OP-Nummer
                                if (EARechnung == false)
                                {
                                    // For debtor or creditor lines a missing open-item number
                                    // defaults to the document number.
                                    if (Sollkonto_Sachkontoart == EnumKONTO_SAKO_ART.KONTO_SAKO_ART_Kreditorenkonto
                                        || Sollkonto_Sachkontoart == EnumKONTO_SAKO_ART.KONTO_SAKO_ART_Debitorenkonto
                                        || Habenkonto_Sachkontoart == EnumKONTO_SAKO_ART.KONTO_SAKO_ART_Kreditorenkonto
                                        || Habenkonto_Sachkontoart == EnumKONTO_SAKO_ART.KONTO_SAKO_ART_Debitorenkonto)
                                    {
                                        // Only a null value is replaced, not an empty string. This
                                        // also changes OPNummer on the line, which
                                        // belegkreisnummernAktualisieren reads afterwards.
                                        if (OPNummer == null) OPNummer = Belegnummer;
                                    }
                                    if (string.IsNullOrEmpty(OPNummer))
                                    {
                                        dr["OPNummer"] = DBNull.Value;
                                    }
                                    else
                                    {
                                        dr["OPNummer"] = OPNummer;
                                    }
                                }

                                if (EARechnung == false)
                                {
                                    // Fremdwährungswerte
                                    dr["Fremdwaehrungskurs"] = cHelper.VarToDbl(Kurs);
                                    // The currency number comes from the debit row when that side
                                    // is second currency, otherwise from the credit row, which
                                    // must then be loaded.
                                    if (Sollbetrag_in_Zweitwaehrung == true)
                                    {
                                        if (sollkonto["Waehrungennr"] != DBNull.Value)
                                        {
                                            dr["FremdwaehrungsNr"] = cHelper.VarToInt(sollkonto["WaehrungenNr"]);
                                        }
                                        else
                                        {
                                            dr["FremdwaehrungsNr"] = DBNull.Value;
                                        }
                                    }
                                    else
                                    {
                                        // Also used for home-currency lines; a missing currency is
                                        // stored as NULL.
                                        if (habenkonto["WaehrungenNr"] != DBNull.Value)
                                        {
                                            dr["FremdwaehrungsNr"] = cHelper.VarToInt(habenkonto["WaehrungenNr"]);
                                        }
                                        else
                                        {
                                            dr["FremdwaehrungsNr"] = DBNull.Value;
                                        }
                                    }
                                }
                                // Stored as set by the caller; this method derives nothing for it.
                                dr["Dreiecksgeschaeft"] = Dreiecksgeschaeft;

                                // The value derived in BerechneBuchung, or the user's own choice.
                                dr["auf_ZM_beruecksichtigen"] = Auf_ZM_beruecksichtigen;

                                if (EARechnung == false)
                                {
                                    dr["EBBuchung"] = EBBuchung;
                                }

                                if (EARechnung == false)
                                {
                                    // Non-batch lines get the running number, batch lines the
                                    // batch number.
                                    if (stapel == false)
                                    {
                                        dr["Buchungsnummer"] = fortlaufendenummer;
                                    }
                                    else
                                    {
                                        dr["Stapelnr"] = stapelnr;
                                    }
                                }
                                else
                                {
                                    // EA lines get no running number, only the batch number when
                                    // batched.
                                    if (stapel)
                                    {
                                        dr["Stapelnr"] = stapelnr;
                                    }
                                }

                                // EA-Rechnung
                                if (EARechnung)
                                {
                                    // Only EA lines store the fixed-asset flag.
                                    dr["Kauf_einer_Anlage"] = Kauf_einer_Anlage;
                                }

                                // Geänderte Datensätze anzeigen in WEB
                                dr["geaendert_am"] = geaendert_am;
                                // The change timestamp and user are set for every line type.
                                dr["geaendert_von"] = systembenutzer;

                                if (EARechnung == false)
                                {
                                    // The down-payment rate is stored only while Anzahlung is set;
                                    // otherwise it is NULL.
                                    dr["Anzahlung"] = Anzahlung;
                                    if (Anzahlung)
                                    {
                                        dr["AnzahlungSteuersatz"] = AnzahlungSteuersatz;
                                    }
                                    else
                                    {
                                        dr["AnzahlungSteuersatz"] = DBNull.Value;
                                    }
                                    dr["AnzahlungFertig"] = AnzahlungFertig;
                                }
                                dr["Dokument_vorhanden"] = Dokument_vorhanden;

                                if (EARechnung == false)
                                {

                                    // Value date and payment terms are stored only for non-EA
                                    // lines, each as NULL when missing.
                                    if (Valutadatum != null)
                                    {
                                        dr["Valutadatum"] = Valutadatum;
                                    }
                                    else
                                    {
                                        dr["Valutadatum"] = DBNull.Value;
                                    }

                                    if (Zahlungszielnr != null)
                                    {
                                        dr["Zahlungszielnr"] = Zahlungszielnr;
                                    }
                                    else
                                    {
                                        dr["Zahlungszielnr"] = DBNull.Value;
                                    }

                                    // Both payment-term pairs are stored independently.
                                    if (Tage1 != null) dr["Tage1"] = Tage1; else dr["Tage1"] = DBNull.Value;
                                    if (Skonto1 != null) dr["Skonto1"] = Skonto1; else dr["Skonto1"] = DBNull.Value;

                                    if (Tage2 != null) dr["Tage2"] = Tage2; else dr["Tage2"] = DBNull.Value;
                                    if (Skonto2 != null) dr["Skonto2"] = Skonto2; else dr["Skonto2"] = DBNull.Value;

                                    if (TageNetto != null)
                                    {
                                        dr["TageNetto"] = TageNetto;
                                    }
                                    else
                                    {
                                        dr["TageNetto"] = DBNull.Value;
                                    }

                                    // Tells readers of the row whether the payment-term values
                                    // were set explicitly.
                                    dr["ZZ_Gesetzt"] = ZZ_gesetzt;

                                    dr["SBBuchung"] = SBBuchung;
                                }
                                // Stored for every line type.
                                dr["SoLei"] = SoLei;
                                if (datenbank.Conn.Provider == cConnection.enProvider.SQLServer)
                                {
                                    dr["Mandant"] = datenbank.Mandant;
                                    dr["Wirtschaftsjahr"] = datenbank.Wirtschaftsjahr;
                                }
                                // The new row goes into the table and is written by the command
                                // builder.
                                ds.Tables[0].Rows.Add(dr);
                                adp.Update(ds);
                                // Balances are increased only after the row is written, in the
                                // same transaction.
                                if (Sollkonto_Nr != null)
                                {
                                    kontensaldenaktualisieren(cHelper.VarToInt(Sollkonto_Nr), true, stapel, ref trans);
                                }
                                if (Habenkonto_Nr != null)
                                {
                                    kontensaldenaktualisieren(cHelper.VarToInt(Habenkonto_Nr), false, stapel, ref trans);
                                }

                                // Korrekte Nr
                                Nr = buchungnr;
                                // Nr, SplitNr and the running number are copied back only after
                                // success. SplitzeileLoeschen and the open-item methods use them
                                // to find the saved line.
                                SplitNr = splitnr;
                                if (stapel == false)
                                {
                                    FortlaufendeNummer = fortlaufendenummer;
                                }
                            }

                        }
                    }
                }
                return true;
            }
            catch (Exception ex)
            {
                // The caller receives false, and the transaction is left for it to roll back.
                FehlerBuchungszeileevent?.Invoke(ex.Message,"Speichern");
                return false;
            }
        }

        /// <summary>
        /// Kontensalden aktualisieren
        /// </summary>
        /// <param name="kontonr"></param>
        /// <param name="sollsaldo"></param>
        /// <param name="stapel"></param>
        /// <param name="trans"></param>
        private void kontensaldenaktualisieren(int kontonr, bool sollsaldo, bool stapel, ref DbTransaction trans)
        {
            // Chooses the balance columns: batch lines go to Stapelbuchung_Soll/Haben,
            // opening-balance lines to Anfangssoll/Anfangshaben, all others to Soll/Haben, each
            // with its _2 column for second-currency values.
            double betrag = 0;
            double betrag_2 = 0;

            string feld = string.Empty;
            string feld_2 = string.Empty;
            // Batch lines are stored apart from the posted totals, even for opening-balance lines.
            if (stapel == true)
            {
                if (sollsaldo == true)
                {
                    feld = "Stapelbuchung_Soll";
                    feld_2 = "Stapelbuchung_Soll_2";
                    betrag = Sollbetrag;
                    betrag_2 = Sollbetrag_2;
                }
                else
                {
                    feld = "Stapelbuchung_Haben";
                    feld_2 = "Stapelbuchung_Haben_2";
                    betrag = Habenbetrag;
                    betrag_2 = Habenbetrag_2;
                }
            }
            else
            {
                if (sollsaldo == true)
                {
                    // Opening-balance lines feed the opening columns.
                    if (EBBuchung == false)
                    {
                        feld = "Soll";
                        feld_2 = "Soll_2";
                    }
                    else
                    {
                        // Eröffnungsbilanz
                        feld = "Anfangssoll";
                        feld_2 = "Anfangssoll_2";
                    }

                    betrag = Sollbetrag;
                    betrag_2 = Sollbetrag_2;
                }
                else
                {
                    if (EBBuchung == false)
                    {
                        feld = "Haben";
                        feld_2 = "Haben_2";
                    }
                    else
                    {
                        // Eröffnungsbilanz
                        feld = "Anfangshaben";
                        feld_2 = "Anfangshaben_2";
                    }

                    betrag = Habenbetrag;
                    betrag_2 = Habenbetrag_2;
                }
            }

            // The column names go into the SQL text; they come only from the fixed choices above.
            if (datenbank.Conn.Provider == cConnection.enProvider.Access)
            {
                using (cCommand cmd = new cCommand("SELECT Nr, " + feld + ", " + feld_2 + " FROM Konten WHERE Nr=@Nr", datenbank.Conn, trans))
                {
                    cmd.Parameters.Add(new cParameter("@Nr", kontonr, cParameter.enDataType.Number));
                    using (cDataAdapter adp = new cDataAdapter(cmd))
                    {
                        using (cCommandBuilder cb = new cCommandBuilder(adp))
                        {
                            using (DataSet ds = new DataSet())
                            {
                                //Call the Fill method of the data adapter object to populate 
                                //the DataSet
                                adp.Fill(ds);
                                // On Access the balances live on the Konten row, so the
                                // account must exist, otherwise Rows[0] throws. The add is rounded
                                // to 2 decimals: 1200.50 + 99.50 = 1300.00.
                                DataRow dr = ds.Tables[0].Rows[0];
                                // Each total is increased by the line's amount and rounded to two
                                // decimals.
                                dr[feld] = cHelper.Round(cHelper.VarToDbl(dr[feld]) + betrag, 2);
                                dr[feld_2] = cHelper.Round(cHelper.VarToDbl(dr[feld_2]) + betrag_2, 2);
                                adp.Update(ds);
                            }
                        }
                    }
                }
            }
            else
            {
                using (cCommand cmd = new cCommand(@"SELECT Nr, 
                                                            Wirtschaftsjahr, 
                                                            KontoNr, 
                                                            " + feld + ", " + feld_2 + @" 
                                                        FROM Kontensalden 
                                                        WHERE KontoNr=@Nr
                                                        AND Wirtschaftsjahr=@Wirtschaftsjahr", datenbank.Conn, trans))
                {
                    cmd.Parameters.Add(new cParameter("@Nr", kontonr, cParameter.enDataType.Number));
                    // The fiscal year is part of the key of the balance row.
                    cmd.Parameters.Add(new cParameter("@Wirtschaftsjahr", datenbank.Wirtschaftsjahr));
                    using (cDataAdapter adp = new cDataAdapter(cmd))
                    {
                        using (cCommandBuilder cb = new cCommandBuilder(adp))
                        {
                            using (DataSet ds = new DataSet())
                            {
                                DataRow dr = null;
                                adp.Fill(ds);
                                // SQL Server keeps balances per account and fiscal year; the
                                // first posting of a year creates the Kontensalden row.
                                if (ds.Tables[0].Rows.Count == 0)
                                {
                                    dr = ds.Tables[0].NewRow();
                                }
                                else
                                {
                                    dr = ds.Tables[0].Rows[0];
                                }
                                // Key columns are set on new and existing rows alike.
                                dr["KontoNr"] = kontonr;
                                // A new row's totals start from its empty value before the amount
                                // is added.
                                dr[feld] = cHelper.Round(cHelper.VarToDbl(dr[feld]) + betrag, 2);
                                dr[feld_2] = cHelper.Round(cHelper.VarToDbl(dr[feld_2]) + betrag_2, 2);
                                dr["Wirtschaftsjahr"] = datenbank.Wirtschaftsjahr;
                                // A new row is added only after its values are set, so the update
                                // inserts it; an existing row is updated in place.
                                if (ds.Tables[0].Rows.Count == 0)
                                {
                                    ds.Tables[0].Rows.Add(dr);
                                }
                                adp.Update(ds);
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Kontodaten über die Kontonummer ermitteln
        /// </summary>
        /// <param name="kontonr"></param>
        /// <returns></returns>
        private DataRow kontodatenermitteln(int kontonr)
        {
            try
            {
                // Loads one account row, with tax type, rate, currency, flags and current
                // balances, in one of three shapes: non-EA on Access, non-EA on other
                // providers, and EA. Returns null when there is no row or on error; the error is
                // reported.
                DataRow dr = null;

                string sqlstr = string.Empty;

                if (EARechnung == false)
                {
                    if (datenbank.Conn.Provider == cConnection.enProvider.Access)
                    {
                        sqlstr = @"SELECT Konten.Kontonummer, 
                                          Konten.Bezeichnung AS Kontenbezeichnung, 
                                          Konten.Buchungssperre, 
                                          Konten.Typ AS Kontentyp, 
                                          Konten.Umsatzsteuerkennzahl, 
                                          Konten.Sachkontoart, 
                                          Konten.VSt_verbuchen_auf_Konto,
                                          Konten.USt_verbuchen_auf_Konto, 
                                          Konten.Waehrungennr,
                                          Konten.Zahllastkonto,
                                          Konten.Verrechnungskonto_FA,
                                          Konten.Anfangssoll,
                                          Konten.Anfangshaben,
                                          Konten.Soll,
                                          Konten.Haben,
                                          Konten.Stapelbuchung_Soll,
                                          Konten.Stapelbuchung_Haben,
                                          Konten.Gemeinkostenart, 
                                          Konten.UID,
                                          Konten.KrediSachkonto,
                                          USt.Typ AS UStTyp, 
                                          USt.Satz AS XUStSatz,
                                          Konten_Zusatzfelder.Auf_WEB_beruecksichtigen 
                                          FROM (Konten LEFT JOIN USt ON Konten.USt = USt.NR) 
                                                       LEFT JOIN Konten_Zusatzfelder ON Konten.Nr = Konten_Zusatzfelder.KontoNr
                                          WHERE Konten.Nr=@Kontonr";
                    }
                    else
                    {
                        // On other providers the balances come from Kontensalden through
                        // per-column subqueries for the open fiscal year, so an account without a
                        // balance row gets nulls there.
                        System.Text.StringBuilder sb = new StringBuilder();
                        sb.Append(@"SELECT Konten.Kontonummer, 
                                    Konten.Bezeichnung AS Kontenbezeichnung, 
                                    Konten.Buchungssperre, 
                                    Konten.Typ AS Kontentyp, 
                                    Konten.Umsatzsteuerkennzahl, 
                                    Konten.Sachkontoart, 
                                    Konten.VSt_verbuchen_auf_Konto, 
                                    Konten.USt_verbuchen_auf_Konto,
                                    Konten.Waehrungennr,
                                    Konten.Zahllastkonto,
                                    Konten.Verrechnungskonto_FA,
                                    Konten.Gemeinkostenart, 
                                    Konten.UID,
                                    Konten.KrediSachkonto,
                                    USt.Typ AS UStTyp, 
                                    USt.Satz AS XUStSatz,
                                    Konten_Zusatzfelder.Auf_WEB_beruecksichtigen, ");
                        sb.Append("(SELECT Kontensalden.Anfangssoll FROM Kontensalden WHERE KontoNr=@KontoNr AND Wirtschaftsjahr=@Wirtschaftsjahr) AS Anfangssoll,");
                        sb.Append("(SELECT Kontensalden.Anfangshaben FROM Kontensalden WHERE KontoNr=@KontoNr AND Wirtschaftsjahr=@Wirtschaftsjahr) AS Anfangshaben,");
                        sb.Append("(SELECT Kontensalden.Soll FROM Kontensalden WHERE KontoNr=@KontoNr AND Wirtschaftsjahr=@Wirtschaftsjahr) AS Soll,");
                        sb.Append("(SELECT Kontensalden.Haben FROM Kontensalden WHERE KontoNr=@KontoNr AND Wirtschaftsjahr=@Wirtschaftsjahr) AS Haben,");
                        sb.Append("(SELECT Kontensalden.Stapelbuchung_Soll FROM Kontensalden WHERE KontoNr=@KontoNr AND Wirtschaftsjahr=@Wirtschaftsjahr) AS Stapelbuchung_Soll,");
                        sb.Append("(SELECT Kontensalden.Stapelbuchung_Haben FROM Kontensalden WHERE KontoNr=@KontoNr AND Wirtschaftsjahr=@Wirtschaftsjahr) AS Stapelbuchung_Haben ");
                        // The outer join on Kontensalden can return one row per stored year; only
                        // the first row is used.
                        sb.Append("FROM Konten LEFT JOIN USt ON Konten.USt = USt.Nr LEFT JOIN Konten_Zusatzfelder ON Konten.Nr = Konten_Zusatzfelder.KontoNr LEFT JOIN Kontensalden ON Konten.Nr = Kontensalden.KontoNr WHERE Konten.Nr=@Kontonr");
                        sqlstr = sb.ToString();
                    }
                }
                else
                {
                    // The EA shape has no Waehrungennr, UID, KrediSachkonto or Gemeinkostenart
                    // columns and reads Auf_WEB_beruecksichtigen from Konten itself.
                    sqlstr = @"SELECT Konten.Kontonummer, 
                               Konten.Bezeichnung AS Kontenbezeichnung, 
                               Konten.Buchungssperre, 
                               Konten.Typ, 
                               Konten.Umsatzsteuerkennzahl, 
                               Konten.Sachkontoart, 
                               Konten.VSt_verbuchen_auf_Konto, 
                               Konten.USt_verbuchen_auf_Konto,
                               Konten.Zahllastkonto,
                               Konten.Verrechnungskonto_FA,
                               Konten.Anfangssoll,
                               Konten.Anfangshaben,
                               Konten.Soll,
                               Konten.Haben,
                               Konten.Stapelbuchung_Soll,
                               Konten.Stapelbuchung_Haben,
                               Konten.Auf_WEB_beruecksichtigen,
                               USt.Typ AS UStTyp, 
                               USt.Satz AS XUStSatz 
                               FROM Konten LEFT JOIN USt ON Konten.USt = USt.NR WHERE Konten.Nr=@Kontonr";
                }

                using (cCommand cmd = new cCommand(sqlstr, datenbank.Conn))
                {
                    // The lookup joins Transaction when set, so rows written earlier in that
                    // transaction are visible.
                    if (Transaction != null)
                    {
                        cmd.Transaction = Transaction;
                    }
                    cmd.Parameters.Add(new cParameter("@KontoNr", kontonr));
                    // Only the SQL Server provider binds the fiscal year.
                    if (datenbank.Conn.Provider == cConnection.enProvider.SQLServer)
                    {
                        cmd.Parameters.Add(new cParameter("@Wirtschaftsjahr", datenbank.Wirtschaftsjahr));
                    }

                    DbDataReader drkonto = cmd.ExecuteReader();

                    DataTable tb = new DataTable();
                    // The reader is loaded into a DataTable and closed, so the returned row stays
                    // readable after the command is disposed.
                    tb.Load(drkonto);

                    drkonto.Close();
                    if (tb.Rows.Count > 0)
                    {
                        dr = tb.Rows[0];
                    }
                    // null when the account number does not exist.
                    return dr;
                }
            }
            catch (Exception ex)
            {
                // The error is reported and null is returned; callers that index the row then fail
                // on their own.
                FehlerBuchungszeileevent?.Invoke(ex.Message,"Kontodaten ermitteln");
                return null;
            }
        }

        /// <summary>
        /// Ermitteln ob ein Konto mit Umsatzsteuer behaftet ist
        /// </summary>
        private void ermittleSteuersatzZuBuchung()
        {
            // Local rows shadow the cached fields, so this lookup does not refresh sollkonto or
            // habenkonto; the next BerechneBuchung reloads them.
            DataRow sollkonto = null;
            DataRow habenkonto = null;

            if (Sollkonto_Nr != null)
            {
                sollkonto = kontodatenermitteln(cHelper.VarToInt(Sollkonto_Nr));
            }
            if (Habenkonto_Nr != null)
            {
                habenkonto = kontodatenermitteln(cHelper.VarToInt(Habenkonto_Nr));
            }

            // With one account only, that account's rate is taken.
            if (sollkonto != null && habenkonto == null)
            {
                Umsatzsteuersatz = cHelper.VarToDbl(sollkonto["XUStSatz"]);
            }
            else if (sollkonto == null && habenkonto != null)
            {
                // Each assignment goes through the setter and triggers a recalculation.
                Umsatzsteuersatz = cHelper.VarToDbl(habenkonto["XUStSatz"]);
            }
            else if (sollkonto != null && habenkonto != null)
            {
                // With both accounts, KontenTyp 2 decides: a type-2 side never supplies the rate,
                // and if neither side is type 2 the credit rate wins.
                if (cHelper.VarToInt(sollkonto["KontenTyp"]) != 2 && cHelper.VarToInt(habenkonto["KontenTyp"]) != 2)
                {
                    // Die Umsatzsteuer kommt auf der Haben-Seite, wenn das Sollkonto und Habenkonto beides steuerbare Konten sind!
                    // Wird häufig bei Anlagen im System falsch eingestellt!
                    Umsatzsteuersatz = (cHelper.VarToDbl(habenkonto["XUStSatz"]));
                }
                else if (cHelper.VarToInt(sollkonto["KontenTyp"]) != 2 && cHelper.VarToInt(habenkonto["KontenTyp"]) == 2)
                {
                    // Die Umsatzsteuer kommt auf der Soll- wenn das Sollkonto steuerbar und das Habenkonto Nettofähig ist!
                    Umsatzsteuersatz = (cHelper.VarToDbl(sollkonto["XUStSatz"]));
                }
                else if (cHelper.VarToInt(sollkonto["KontenTyp"]) == 2 && cHelper.VarToInt(habenkonto["KontenTyp"]) != 2)
                {
                    // Die Umsatzsteuer kommt auf der Haben- wenn das Sollkonto Nettofähig und das Habenkonto steuerbar ist!
                    Umsatzsteuersatz = (cHelper.VarToDbl(habenkonto["XUStSatz"]));
                }
                else if (cHelper.VarToInt(sollkonto["KontenTyp"]) == 2 && cHelper.VarToInt(habenkonto["KontenTyp"]) == 2)
                {
                    // Keine Umsatzsteuer, wenn Sollkonto und Habenkonto beides netofähige Konten sind!
                    Umsatzsteuersatz = 0;
                }
            }
        }

        /// <summary>
        /// Validate - Prüft die Gültigkeit des Buchungsvorganges 
        /// </summary>
        public enBuchungszeileFehlermeldungen Validate(ref string msg, bool negativenkassenaldoerlauben = false)

        {
            // Ist das Buchungsdatum innerhalb der WJ-Grenzen
            if (!datenbank.DatumInnerhalbWirtschaftsjahr(Belegdatum))
            {
                // First of a fixed series of checks: each failing check fills msg and returns its
                // code, so only the first failure is reported, and msg is untouched on OK. Later
                // checks read the cached rows and tax routing, so a calculation must have run.
                msg = "Das Belegdatum befindet sich nicht im aktuell geöffneten Wirtschaftsjahr!";
                return enBuchungszeileFehlermeldungen.AusserhalbWirtschaftsjahr;
            }

            // Ist ein Sollkonto gegeben
            if (Sollkonto_Nr == null)
            {
                msg = "Es muss ein Sollkonto angegeben werden!";
                return enBuchungszeileFehlermeldungen.KeinSollkonto;
            }

            // Ist ein Habenkonto gegeben
            if (Habenkonto_Nr == null)
            {
                msg = "Es muss ein Habenkonto angegeben werden!";
                return enBuchungszeileFehlermeldungen.KeinHabenkonto;
            }

            // Both numbers are known to be set at this point; equal values are refused.
            if (Sollkonto_Nr == Habenkonto_Nr)
            {
                msg = "Eine Buchung auf das gleiche Habenkonto ist nicht zulässig!";
                return enBuchungszeileFehlermeldungen.SollkontoIstGleichHabenkonto;
            }

            // Ist ein Belegkreis gegeben
            if (EARechnung == false)
            {
                // The document series is mandatory only for non-EA lines.
                if (string.IsNullOrEmpty(Belegkreis))
                {
                    msg = "Es muss ein Belegkreis angegeben werden!";
                    return enBuchungszeileFehlermeldungen.KeinBelegkreis;
                }
            }

            // Ist eine Belegnummer gegeben
            if (string.IsNullOrEmpty(Belegnummer))
            {
                // A document number is mandatory for every line type.
                msg = "Es muss eine Belegnummer angegeben werden!";
                return enBuchungszeileFehlermeldungen.KeineBelegnummer;
            }

            // Ist ein Buchungsbetrag gegeben
            if (Buchungsbetrag == 0)
            {
                // Compared exactly; any nonzero home amount passes.
                msg = "Eine Buchung mit dem Buchungsbetrag von 0 ist nicht zulässig!";
                return enBuchungszeileFehlermeldungen.BuchungsbetragNull;
            }

            // Wenn eines der Konten ein Kassenkonto ist, prüfen ob der Kassenbestand negativ wird
            if (negativenkassenaldoerlauben == false)
            {
                // The cash check uses the cached row's totals. When both sides are cash accounts,
                // only the debit side is checked.
                if (Sollkonto_Sachkontoart == EnumKONTO_SAKO_ART.KONTO_SAKO_ART_Kasse || Habenkonto_Sachkontoart == EnumKONTO_SAKO_ART.KONTO_SAKO_ART_Kasse)
                {
                    DataRow kassenkonto = null;
                    if (Sollkonto_Sachkontoart == EnumKONTO_SAKO_ART.KONTO_SAKO_ART_Kasse)
                    {
                        kassenkonto = sollkonto;
                    }
                    else
                    {
                        kassenkonto = habenkonto;
                    }

                    double bestand = 0;
                    // Current cash = 200 opening + 300 debit − 450 credit = 50; a credit posting
                    // of 80 would give −30 and is refused.
                    bestand = cHelper.Round(cHelper.VarToDbl(kassenkonto["Anfangssoll"])
                                          + cHelper.VarToDbl(kassenkonto["Soll"])
                                          + cHelper.VarToDbl(kassenkonto["Stapelbuchung_Soll"])
                                          - cHelper.VarToDbl(kassenkonto["Anfangshaben"])
                                          - cHelper.VarToDbl(kassenkonto["Haben"])
                                          - cHelper.VarToDbl(kassenkonto["Stapelbuchung_Haben"]), 2);

                    double neuerkassenbestand = 0;
                    if (Sollkonto_Sachkontoart == EnumKONTO_SAKO_ART.KONTO_SAKO_ART_Kasse)
                    {
                        neuerkassenbestand = cHelper.Round(bestand + Sollbetrag, 2);
                    }
                    else
                    {
                        neuerkassenbestand = cHelper.Round(bestand - Habenbetrag, 2);
                    }

                    // A result of exactly 0 is allowed.
                    if (neuerkassenbestand < 0)
                    {
                        msg = "Ein negativer Kassensaldo ist nicht möglich!" + System.Environment.NewLine + "aktueller Kassensaldo: " + string.Format("{0:n2}", bestand);
                        return enBuchungszeileFehlermeldungen.NegativerKassensaldo;
                    }
                }
            }

            // Ist ein Konto ein Vorsteuerkonto und ein Konto ein Umsatzsteuerkonto
            if (Sollkonto_Typ == EnumKONTO_TYP.KONTO_TYP_Vorsteuer
                || Sollkonto_Typ == EnumKONTO_TYP.KONTO_TYP_Vorsteuer_teilabzugsfaehig)
            {
                // Input tax against output tax is only refused while a rate applies; at rate 0
                // such a transfer passes.
                if (Habenkonto_Typ == EnumKONTO_TYP.KONTO_TYP_Umsatzsteuer && Umsatzsteuersatz != 0)
                {
                    msg = "Ein Vorsteuerkonto kann nicht gegen ein Umsatzsteuerkonto gebucht werden!";
                    return enBuchungszeileFehlermeldungen.VStGegenUSt;
                }
            }

            if (Habenkonto_Typ == EnumKONTO_TYP.KONTO_TYP_Vorsteuer
                || Habenkonto_Typ == EnumKONTO_TYP.KONTO_TYP_Vorsteuer_teilabzugsfaehig)
            {
                if (Sollkonto_Typ == EnumKONTO_TYP.KONTO_TYP_Umsatzsteuer && Umsatzsteuersatz != 0)
                {
                    msg = "Ein Umsatzsteuerkonto kann nicht gegen ein Vorsteuerkonto gebucht werden!";
                    return enBuchungszeileFehlermeldungen.VStGegenUSt;
                }
            }

            if (EARechnung == false)
            {
                // Pflichtkonten laden
                if (!cPflichtkonten.PflichtkontenGeladen)
                {
                    // The pflicht accounts are loaded on first use.
                    cPflichtkonten.PflichtkontenLaden(datenbank);
                }

                // Carry-forward and profit/loss accounts from cPflichtkonten cannot be posted to
                // directly.
                if (Sollkonto_Nr == cPflichtkonten.Saldovortrag_Bestandskonten || Sollkonto_Nr == cPflichtkonten.Saldovortrag_Debitorenkonten || Sollkonto_Nr == cPflichtkonten.Saldovortrag_Kreditorenkonten || Sollkonto_Nr == cPflichtkonten.JahresgewinnVerlust)
                {
                    msg = "Sie verwenden ein nicht bebuchbares Konto als Sollkonto!";
                    return enBuchungszeileFehlermeldungen.SollPflichtkontobebucht;
                }

                if (Habenkonto_Nr == cPflichtkonten.Saldovortrag_Bestandskonten || Habenkonto_Nr == cPflichtkonten.Saldovortrag_Debitorenkonten || Habenkonto_Nr == cPflichtkonten.Saldovortrag_Kreditorenkonten || Habenkonto_Nr == cPflichtkonten.JahresgewinnVerlust)
                {
                    msg = "Sie verwenden ein nicht bebuchbares Konto als Habenkonto!";
                    return enBuchungszeileFehlermeldungen.HabenPflichtkontobebucht;
                }

                if (Sollkonto_Sachkontoart == EnumKONTO_SAKO_ART.KONTO_SAKO_ART_Debitorensammelkonto || Habenkonto_Sachkontoart == EnumKONTO_SAKO_ART.KONTO_SAKO_ART_Debitorensammelkonto || Sollkonto_Sachkontoart == EnumKONTO_SAKO_ART.KONTO_SAKO_ART_Kreditorensammelkonto || Habenkonto_Sachkontoart == EnumKONTO_SAKO_ART.KONTO_SAKO_ART_Kreditorensammelkonto)
                {
                    // A collective account is allowed only when both sides have the same
                    // Sachkontoart.
                    if (Sollkonto_Sachkontoart != Habenkonto_Sachkontoart)
                    {
                        msg = "Sie verwenden ein Sammelkonto im Buchungssatz. Sammelkonten können nicht direkt bebucht werden!";
                        return enBuchungszeileFehlermeldungen.SammelkontoDirektBebucht;
                    }
                }

                if (Valutadatum != null)
                {
                    // A value date on the document date is allowed.
                    if (cHelper.VarToDate(Valutadatum) < Belegdatum)
                    {
                        msg = "Das Valutadatum kann nicht kleiner als das Belegdatum sein!";
                        return enBuchungszeileFehlermeldungen.ValutadatumKleinerBelegdatum;
                    }
                }

                if ((Sollkonto_Sachkontoart == EnumKONTO_SAKO_ART.KONTO_SAKO_ART_Debitorenkonto || Sollkonto_Sachkontoart == EnumKONTO_SAKO_ART.KONTO_SAKO_ART_Kreditorenkonto)
                    && (Habenkonto_Sachkontoart == EnumKONTO_SAKO_ART.KONTO_SAKO_ART_Debitorenkonto || Habenkonto_Sachkontoart == EnumKONTO_SAKO_ART.KONTO_SAKO_ART_Kreditorenkonto))
                {
                    // Between debtor and creditor accounts the currency numbers must match
                    // exactly, home currency (0) included.
                    if (cHelper.VarToInt(sollkonto["Waehrungennr"]) != cHelper.VarToInt(habenkonto["Waehrungennr"]))
                    {
                        msg = "Umbuchungen zwischen Personenkonten, welche in unterschiedlicher Währung geführt werden, sind nicht möglich!";
                        return enBuchungszeileFehlermeldungen.UmbuchungMELDETRAUnterschiedlicheWaehrung;
                    }
                }

                // Two foreign-currency accounts must share the currency; a foreign account against
                // a home-currency account passes here.
                if (cHelper.VarToInt(sollkonto["Waehrungennr"]) != 0 && cHelper.VarToInt(habenkonto["Waehrungennr"]) != 0)
                {
                    // Zwischenkonto soll zur Umbuchungen verwendet werden
                    if (cHelper.VarToInt(sollkonto["Waehrungennr"]) != cHelper.VarToInt(habenkonto["Waehrungennr"]))
                    {
                        msg = "Buchungen zwischen Femdwährungskonten in unterschiedlicher Währung sind nicht möglich. Benutzen Sie eine Hilfsbuchung über ein Zwischenkonto!";
                        return enBuchungszeileFehlermeldungen.BuchungenZwischenZweiUnterschiedlichenFremdwaehrungen;
                    }
                }

                // Ein Fremdwährungsbankkonto darf nicht gegen ein steuerbehaftetes Gegenkonto gebucht werden
                if (Sollkonto_Sachkontoart == EnumKONTO_SAKO_ART.KONTO_SAKO_ART_Bank && cHelper.VarToInt(sollkonto["Waehrungennr"]) != 0)
                {
                    // A foreign-currency bank account may not be posted against a side that routes
                    // tax; the routing reflects the last calculation.
                    if (HabenUSt_verbuchen_auf_Konto != null || HabenVSt_verbuchen_auf_Konto != null)
                    {
                        msg = "Ein Fremdwährungsbankkonto kann nicht gegen ein steuerbehaftetes Gegenkonto gebucht werden!";
                        return enBuchungszeileFehlermeldungen.FremdwaehrungsBankkontoGegenSteuerbehaftet;
                    }
                }

                if (Habenkonto_Sachkontoart == EnumKONTO_SAKO_ART.KONTO_SAKO_ART_Bank && cHelper.VarToInt(habenkonto["Waehrungennr"]) != 0)
                {
                    if (SollUSt_verbuchen_auf_Konto != null || SollVSt_verbuchen_auf_Konto != null)
                    {
                        msg = "Ein Fremdwährungsbankkonto kann nicht gegen ein steuerbehaftetes Gegenkonto gebucht werden!";
                        return enBuchungszeileFehlermeldungen.FremdwaehrungsBankkontoGegenSteuerbehaftet;
                    }
                }


                // Extra rules for cash-based taxation on non-EA lines.
                if (Istversteuerung == true)
                {
                    if (Sollkonto_Typ == EnumKONTO_TYP.KONTO_TYP_nicht_steuerbar)
                    {
                        if (Sollkonto_Sachkontoart == EnumKONTO_SAKO_ART.KONTO_SAKO_ART_Bestandskonto)
                        {
                            if (Habenkonto_Sachkontoart == EnumKONTO_SAKO_ART.KONTO_SAKO_ART_Debitorenkonto
                                || Habenkonto_Sachkontoart == EnumKONTO_SAKO_ART.KONTO_SAKO_ART_Kreditorenkonto)
                            {
                                msg = "In der ISTVERSTEUERUNG ist es nicht möglich, ein nicht steuerpflichtiges Bestandskonto gegen ein Personenkonto zu buchen!";
                                return enBuchungszeileFehlermeldungen.IstversteuerungNichtSteuerpflichtigesBestandskonto;
                            }
                        }
                    }
                    if (Habenkonto_Typ == EnumKONTO_TYP.KONTO_TYP_nicht_steuerbar)
                    {
                        if (Habenkonto_Sachkontoart == EnumKONTO_SAKO_ART.KONTO_SAKO_ART_Bestandskonto)
                        {
                            if (Sollkonto_Sachkontoart == EnumKONTO_SAKO_ART.KONTO_SAKO_ART_Debitorenkonto
                                || Sollkonto_Sachkontoart == EnumKONTO_SAKO_ART.KONTO_SAKO_ART_Kreditorenkonto)
                            {
                                msg = "In der ISTVERSTEUERUNG ist es nicht möglich, ein nicht steuerpflichtiges Bestandskonto gegen ein Personenkonto zu buchen!";
                                return enBuchungszeileFehlermeldungen.IstversteuerungNichtSteuerpflichtigesBestandskonto;
                            }
                        }
                    }
                    // Any debtor or creditor account against any debtor or creditor account is
                    // refused here.
                    if (Sollkonto_Sachkontoart == EnumKONTO_SAKO_ART.KONTO_SAKO_ART_Debitorenkonto
                        && Habenkonto_Sachkontoart == EnumKONTO_SAKO_ART.KONTO_SAKO_ART_Debitorenkonto
                        || Sollkonto_Sachkontoart == EnumKONTO_SAKO_ART.KONTO_SAKO_ART_Kreditorenkonto
                        && Habenkonto_Sachkontoart == EnumKONTO_SAKO_ART.KONTO_SAKO_ART_Kreditorenkonto
                        || Sollkonto_Sachkontoart == EnumKONTO_SAKO_ART.KONTO_SAKO_ART_Kreditorenkonto
                        && Habenkonto_Sachkontoart == EnumKONTO_SAKO_ART.KONTO_SAKO_ART_Debitorenkonto
                        || Sollkonto_Sachkontoart == EnumKONTO_SAKO_ART.KONTO_SAKO_ART_Debitorenkonto
                        && Habenkonto_Sachkontoart == EnumKONTO_SAKO_ART.KONTO_SAKO_ART_Kreditorenkonto)
                    {
                        msg = "In der ISTVERSTEUERUNG ist es nicht möglich, Umbuchungen zwischen Personenkonten zu buchen!" + System.Environment.NewLine + System.Environment.NewLine + "Verwenden Sie für diese Buchungen ein Zwischenkonto mit dem korrekten Steuersatz, um die Abgrenzung der Umsatzsteuer zu erhalten!";
                        return enBuchungszeileFehlermeldungen.IstversteuerungUmbuchungPersonenkonto;
                    }

                    // Negative credit notes are refused; they must be entered with sides swapped
                    // and a positive amount.
                    if (Sollkonto_Sachkontoart == EnumKONTO_SAKO_ART.KONTO_SAKO_ART_Debitorenkonto
                        && Habenkonto_Sachkontoart == EnumKONTO_SAKO_ART.KONTO_SAKO_ART_Ertragskonto)
                    {
                        if (Buchungsbetrag < 0)
                        {
                            msg = "In der ISTVERSTEUERUNG ist es nicht möglich, eine Gutschrift mit einem Negativbetrag einzugeben!" + System.Environment.NewLine + System.Environment.NewLine + "Erfassen Sie die Buchung Erlöskonto / Debitorenkonto mit einem positiven Betrag!";
                            return enBuchungszeileFehlermeldungen.IstversteuerungNegativeGutschriftDebitor;
                        }
                    }
                    // Same rule for an expense or asset account against a creditor.
                    if (Habenkonto_Sachkontoart == EnumKONTO_SAKO_ART.KONTO_SAKO_ART_Kreditorenkonto)
                    {
                        if (Sollkonto_Sachkontoart == EnumKONTO_SAKO_ART.KONTO_SAKO_ART_Aufwandskonto || Sollkonto_Sachkontoart == EnumKONTO_SAKO_ART.KONTO_SAKO_ART_Bestandskonto)
                        {
                            if (Buchungsbetrag < 0)
                            {
                                msg = "In der ISTVERSTEUERUNG ist es nicht möglich, eine Gutschrift mit einem Negativbetrag einzugeben!" + System.Environment.NewLine + System.Environment.NewLine + "Erfassen Sie die Buchung Kreditorenkonto / Aufwand- oder Bestandskonto mit einem positiven Betrag!";
                                return enBuchungszeileFehlermeldungen.IstversteuerungNegativeGutschriftKreditor;
                            }
                        }
                    }
                }

                // A down payment needs its own tax rate.
                if (Anzahlung)
                {
                    if (AnzahlungSteuersatz == null)
                    {
                        msg = "Es muss ein Steuersatz für die Anzahlungsbuchung hinterlegt werden!";
                        return enBuchungszeileFehlermeldungen.AnzahlungOhneSteuersatz;
                    }
                }
            }

            // Ist ein Steuersatz mehrfach einsetzbar
            if (cHelper.VarToDbl(sollkonto["XUStSatz"]) != 0 && cHelper.VarToDbl(habenkonto["XUStSatz"]) != 0 && cHelper.VarToDbl(sollkonto["XUStSatz"]) != cHelper.VarToDbl(habenkonto["XUStSatz"]))
            {
                // Two nonzero rates must be equal; a zero rate on either side passes. Both rows
                // must be loaded for this check.
                msg = "Eine Buchung mit 2 verschiedenen Umsatzsteuersätzen ist nicht möglich!";
                return enBuchungszeileFehlermeldungen.ZweiUStSaetze;
            }

            // Rules for direct input-tax postings when taxation is not cash based.
            if (!Istversteuerung)
            {
                if (Sollkonto_Sachkontoart == EnumKONTO_SAKO_ART.KONTO_SAKO_ART_VST_Konto)
                {
                    // A VSt account without a key figure may only be posted against a
                    // Zahllastkonto or Verrechnungskonto_FA.
                    if (sollkonto != null && cHelper.VarToInt(sollkonto["Umsatzsteuerkennzahl"]) == 0)
                    {
                        if (!(cHelper.VarToBool(habenkonto["Zahllastkonto"]) == true || cHelper.VarToBool(habenkonto["Verrechnungskonto_FA"]) == true))
                        {
                            msg = "Bei einer Vorsteuerdirektbuchung muss das Vorsteuerkonto mit einer Umsatzsteuerkennzahl behaftet sein!";
                            return enBuchungszeileFehlermeldungen.VorsteuerdirektOhneUStKZ;
                        }
                    }
                }
                if (Habenkonto_Sachkontoart == EnumKONTO_SAKO_ART.KONTO_SAKO_ART_VST_Konto)
                {
                    if (habenkonto != null && cHelper.VarToInt(habenkonto["Umsatzsteuerkennzahl"]) == 0)
                    {
                        if (!(cHelper.VarToBool(sollkonto["Zahllastkonto"]) == true || cHelper.VarToBool(sollkonto["Verrechnungskonto_FA"]) == true))
                        {
                            msg = "Bei einer Vorsteuerdirektbuchung muss das Vorsteuerkonto mit einer Umsatzsteuerkennzahl behaftet sein!";
                            return enBuchungszeileFehlermeldungen.VorsteuerdirektOhneUStKZ;
                        }
                    }
                }
            }

            // Ist ein Sollkonto nicht buchungsgesperrt
            if (sollkonto != null && cHelper.VarToBool(sollkonto["Buchungssperre"]))
            {
                // Posting locks are checked last, after all content rules.
                msg = "Das Sollkonto hat eine Buchungssperre hinterlegt und kann daher nicht bebucht werden!";
                return enBuchungszeileFehlermeldungen.SollkontoBuchungssperre;
            }

            if (habenkonto != null && cHelper.VarToBool(habenkonto["Buchungssperre"]))
            {
                msg = "Das Habenkonto hat eine Buchungssperre hinterlegt und kann daher nicht bebucht werden!";
                return enBuchungszeileFehlermeldungen.HabenkontoBuchungssperre;
            }

            // Reached only when every check passed.
            return enBuchungszeileFehlermeldungen.OK;
        }

        /// <summary>
        /// Prüft, ob die Buchungsspalten für Vorsteuerkonten aktivierbar sind
        /// </summary>
        /// <returns></returns>
        public bool VorsteuerAenderbar()
        {
            // Tells whether the input-tax column may be edited: an expense or asset side whose
            // input-tax target is a VSt, EU VSt or construction VSt account. It reads the routing
            // of the last calculation.
            bool aenderbar = false;

            if (Istversteuerung == false)
            {
                if (Sollkonto_Sachkontoart != null)
                {
                    if (Sollkonto_Sachkontoart == EnumKONTO_SAKO_ART.KONTO_SAKO_ART_Aufwandskonto
                        || Sollkonto_Sachkontoart == EnumKONTO_SAKO_ART.KONTO_SAKO_ART_Bestandskonto)
                    {
                        if (SollVSt_verbuchen_auf_Konto_Sachkontoart == EnumKONTO_SAKO_ART.KONTO_SAKO_ART_VST_Konto
                            || SollVSt_verbuchen_auf_Konto_Sachkontoart == EnumKONTO_SAKO_ART.KONTO_SAKO_ART_VST_Konto_EU
                            || SollVSt_verbuchen_auf_Konto_Sachkontoart == EnumKONTO_SAKO_ART.KONTO_SAKO_ART_VST_Konto_Bauleistungen)
                        {
                            aenderbar = true;
                        }
                    }
                }
                if (Habenkonto_Sachkontoart != null)
                {
                    if (Habenkonto_Sachkontoart == EnumKONTO_SAKO_ART.KONTO_SAKO_ART_Aufwandskonto
                        || Habenkonto_Sachkontoart == EnumKONTO_SAKO_ART.KONTO_SAKO_ART_Bestandskonto)
                    {
                        if (HabenVSt_verbuchen_auf_Konto_Sachkontoart == EnumKONTO_SAKO_ART.KONTO_SAKO_ART_VST_Konto
                            || HabenVSt_verbuchen_auf_Konto_Sachkontoart == EnumKONTO_SAKO_ART.KONTO_SAKO_ART_VST_Konto_EU
                            || HabenVSt_verbuchen_auf_Konto_Sachkontoart == EnumKONTO_SAKO_ART.KONTO_SAKO_ART_VST_Konto_Bauleistungen)
                        {
                            aenderbar = true;
                        }
                    }
                }
            }
            else
            {
                // Under cash-based taxation the counter-account must not also be a creditor;
                // against a creditor, BerechneBuchung has moved the target to the not-yet-due
                // account.
                if (Sollkonto_Sachkontoart != null)
                {
                    if (Sollkonto_Sachkontoart == EnumKONTO_SAKO_ART.KONTO_SAKO_ART_Aufwandskonto
                        || Sollkonto_Sachkontoart == EnumKONTO_SAKO_ART.KONTO_SAKO_ART_Bestandskonto)
                    {
                        if (SollVSt_verbuchen_auf_Konto_Sachkontoart == EnumKONTO_SAKO_ART.KONTO_SAKO_ART_VST_Konto
                            || SollVSt_verbuchen_auf_Konto_Sachkontoart == EnumKONTO_SAKO_ART.KONTO_SAKO_ART_VST_Konto_EU
                            || SollVSt_verbuchen_auf_Konto_Sachkontoart == EnumKONTO_SAKO_ART.KONTO_SAKO_ART_VST_Konto_Bauleistungen)
                        {
                            if (Habenkonto_Sachkontoart != EnumKONTO_SAKO_ART.KONTO_SAKO_ART_Kreditorenkonto)
                            {
                                aenderbar = true;
                            }
                        }
                    }
                }
                if (Habenkonto_Sachkontoart != null)
                {
                    if (Habenkonto_Sachkontoart == EnumKONTO_SAKO_ART.KONTO_SAKO_ART_Aufwandskonto
                        || Habenkonto_Sachkontoart == EnumKONTO_SAKO_ART.KONTO_SAKO_ART_Bestandskonto)
                    {
                        if (HabenVSt_verbuchen_auf_Konto_Sachkontoart == EnumKONTO_SAKO_ART.KONTO_SAKO_ART_VST_Konto
                            || HabenVSt_verbuchen_auf_Konto_Sachkontoart == EnumKONTO_SAKO_ART.KONTO_SAKO_ART_VST_Konto_EU
                            || HabenVSt_verbuchen_auf_Konto_Sachkontoart == EnumKONTO_SAKO_ART.KONTO_SAKO_ART_VST_Konto_Bauleistungen)
                        {
                            if (Sollkonto_Sachkontoart != EnumKONTO_SAKO_ART.KONTO_SAKO_ART_Kreditorenkonto)
                            {
                                aenderbar = true;
                            }
                        }
                    }
                }

            }

            // false when no side matches or no Sachkontoart is known.
            return aenderbar;
        }

        /// <summary>
        /// Kontodaten ermitteln 
        /// </summary>
        public void SollHabenkontodatenermitteln()
        {
            // Refreshes the cached rows that Validate, Buchungsinfo and EingabespaltenPruefen
            // read, without any calculation; a null number leaves the old row in place.
            if (Sollkonto_Nr != null)
            {
                sollkonto = kontodatenermitteln(cHelper.VarToInt(Sollkonto_Nr));
            }

            if (Habenkonto_Nr != null)
            {
                habenkonto = kontodatenermitteln(cHelper.VarToInt(Habenkonto_Nr));
            }
        }

        /// <summary>
        /// Löscht die zur gespeicherten Buchungszeile gehörenden Zusatzdaten (AFA, WEB, Kostenrechnung)
        /// </summary>
        /// <param name="err"></param>
        /// <returns></returns>
        public bool SplitzeileLoeschen(ref string err, SMSDatenbank datenbank, bool stapel)
        {
            // Deletes dependent rows of the saved line, keyed by Belegdatum, Nr, SplitNr and the
            // batch flag. The datenbank parameter, not the property, supplies the connections. No
            // transaction is used, so each delete stands alone, and the first error stops the rest
            // and is returned in err.
            try
            {
                // AFAs löschen
                if (EARechnung)
                {
                    // Fixed-asset rows exist only for EA lines.
                    using (cCommand cmd = new cCommand("DELETE FROM AFA WHERE Belegdatum=@Belegdatum AND Nr=@Nr AND SplitNr=@SplitNr AND Stapel=@Stapel", datenbank.Conn))
                    {
                        cmd.Parameters.Add(new cParameter("@Belegdatum", Belegdatum));
                        cmd.Parameters.Add(new cParameter("@Nr", Nr));
                        cmd.Parameters.Add(new cParameter("@SplitNr", SplitNr));
                        cmd.Parameters.Add(new cParameter("@Stapel", stapel));
                        cmd.ExecuteNonQuery();
                    }
                }

                // WEB rows are deleted only while the line is flagged for them.
                if (Auf_Web_beruecksichtigen)
                {
                    using (cCommand cmd = new cCommand("DELETE FROM WEB WHERE Belegdatum=@Belegdatum AND Nr=@Nr AND SplitNr=@SplitNr AND Stapel=@Stapel", datenbank.Conn))
                    {
                        cmd.Parameters.Add(new cParameter("@Belegdatum", Belegdatum));
                        cmd.Parameters.Add(new cParameter("@Nr", Nr));
                        cmd.Parameters.Add(new cParameter("@SplitNr", SplitNr));
                        cmd.Parameters.Add(new cParameter("@Stapel", stapel));
                        cmd.ExecuteNonQuery();
                    }
                }

                if (EARechnung == false)
                {
                    // Cost postings live in a separate database and are skipped when it has no
                    // connection.
                    if (datenbank.KoreConn != null)
                    {
                        using (cCommand cmd = new cCommand("DELETE FROM Kosten_Buchungen WHERE BuchungNr=@BuchungNr AND SplitNr=@SplitNr AND Belegdatum=@Belegdatum AND Stapel=@Stapel", datenbank.KoreConn))
                        {
                            cmd.Parameters.Add(new cParameter("@BuchungNr", Nr));
                            cmd.Parameters.Add(new cParameter("@SplitNr", SplitNr));
                            cmd.Parameters.Add(new cParameter("@Belegdatum", Belegdatum));
                            cmd.Parameters.Add(new cParameter("@Stapel", stapel));
                            cmd.ExecuteNonQuery();
                        }
                    }
                }
                // err is cleared on success, so a caller can reuse it.
                err = string.Empty;
                return true;
            }
            catch (Exception ex)
            {
                // Deletes that already ran are not undone.
                err = ex.Message;
                return false;
            }
        }

        /// <summary>
        /// KORE-Maske einblenden? 
        /// </summary>
        /// <returns></returns>
        public bool InKoreBeruecksichtigen()
        {
            // Cost accounting applies when exactly one side is an expense or revenue account; both
            // rows must be loaded. The combined Ertrags_Aufwandskonto kind counts as neither.
            bool ergebnis = false;

            try
            {
                // Without both rows the answer is always false.
                if (sollkonto == null || habenkonto == null)
                {
                    ergebnis = false;
                }
                else
                {
                    // Nur wenn genau eines der Konten ein Aufwands-/Ertragskonto ist
                    if ((Sollkonto_Sachkontoart == EnumKONTO_SAKO_ART.KONTO_SAKO_ART_Aufwandskonto || Sollkonto_Sachkontoart == EnumKONTO_SAKO_ART.KONTO_SAKO_ART_Ertragskonto)
                        && !(Habenkonto_Sachkontoart == EnumKONTO_SAKO_ART.KONTO_SAKO_ART_Aufwandskonto || Habenkonto_Sachkontoart == EnumKONTO_SAKO_ART.KONTO_SAKO_ART_Ertragskonto))
                    {
                        // Debit side is the cost or revenue side here.
                        ergebnis = true;
                    }
                    else if ((Habenkonto_Sachkontoart == EnumKONTO_SAKO_ART.KONTO_SAKO_ART_Aufwandskonto || Habenkonto_Sachkontoart == EnumKONTO_SAKO_ART.KONTO_SAKO_ART_Ertragskonto)
                        && !(Sollkonto_Sachkontoart == EnumKONTO_SAKO_ART.KONTO_SAKO_ART_Aufwandskonto || Sollkonto_Sachkontoart == EnumKONTO_SAKO_ART.KONTO_SAKO_ART_Ertragskonto))
                    {
                        ergebnis = true;
                    }
                    // Nicht drin...Buchung muß in die FIBU, Buchung muß Aufwand-/Ertragsbuchung sein...
                    else if (Sollkonto_Sachkontoart == EnumKONTO_SAKO_ART.KONTO_SAKO_ART_Aufwandskonto && Habenkonto_Sachkontoart == EnumKONTO_SAKO_ART.KONTO_SAKO_ART_Aufwandskonto)
                    {
                        ergebnis = false;
                    }
                    else if (Sollkonto_Sachkontoart == EnumKONTO_SAKO_ART.KONTO_SAKO_ART_Ertragskonto && Habenkonto_Sachkontoart == EnumKONTO_SAKO_ART.KONTO_SAKO_ART_Ertragskonto)
                    {
                        ergebnis = false;
                    }
                    else
                    {
                        // Any other pair, e.g. two balance-sheet accounts, is not cost relevant.
                        ergebnis = false;
                    }
                }
            }
            catch
            {
                ergebnis = false;
            }

            return ergebnis;
        }

        /// <summary>
        /// Ermittle die Währungs-ISOCode
        /// </summary>
        /// <returns></returns>
        private string ermittleWaehrungenISOCode(int waehrungennr)
        {
            // Looks up the ISO code for a currency number, inside Transaction when one is set.
            using (cCommand cmd = new cCommand("SELECT ISOCode FROM Waehrungen WHERE Nr=@Nr", datenbank.Conn))
            {
                if (Transaction != null)
                {
                    cmd.Transaction = Transaction;
                }
                cmd.Parameters.Add(new cParameter("@Nr", waehrungennr));
                return cHelper.VarToString(cmd.ExecuteScalar());
            }
        }

        /// <summary>
        /// Aktualisiere den Tageskurs 
        /// </summary>
        /// <param name="systembenutzer"></param>
        /// <param name="trans"></param>
        private void kursAktualisieren(string systembenutzer, DbTransaction trans)
        {
            // Nothing is stored without a rate.
            if (cHelper.VarToDbl(Kurs) == 0)
            {
                return;
            }

            try
            {

                // The currency comes from the debit row when the debit side is second currency,
                // otherwise from the credit row.
                int waehrungennr = Sollbetrag_in_Zweitwaehrung ? cHelper.VarToInt(sollkonto["Waehrungennr"]) : cHelper.VarToInt(habenkonto["Waehrungennr"]);
                int anzahl = 0;

                // One rate per currency and Belegdatum: inserted if missing, overwritten
                // otherwise, so the last saved line of a day sets that day's rate.
                if (waehrungennr != 0)
                {
                    using (cCommand cmd = new cCommand("SELECT COUNT(Waehrungennr) AS myCounter FROM Waehrungen_Kurse WHERE gueltig_ab=@gueltigab AND Waehrungennr=@Waehrungennr", datenbank.Conn, trans))
                    {
                        cmd.Parameters.Add(new cParameter("@gueltigab", Belegdatum));
                        cmd.Parameters.Add(new cParameter("@Waehrungennr", waehrungennr));
                        anzahl = cHelper.VarToInt(cmd.ExecuteScalar());
                    }

                    if (anzahl == 0)
                    {
                        using (cCommand cmd = new cCommand("INSERT INTO Waehrungen_Kurse (Waehrungennr, gueltig_ab, Kurs) VALUES (@Waehrungennr, @gueltig_ab, @Kurs)", datenbank.Conn, trans))
                        {
                            cmd.Parameters.Add(new cParameter("@Waehrungennr", waehrungennr));
                            cmd.Parameters.Add(new cParameter("@gueltig_ab", Belegdatum));
                            cmd.Parameters.Add(new cParameter("@Kurs", cHelper.VarToDbl(Kurs)));
                            cmd.ExecuteNonQuery();
                        }
                    }
                    else
                    {
                        using (cCommand cmd = new cCommand("UPDATE Waehrungen_Kurse SET Kurs=@Kurs WHERE Waehrungennr=@Waehrungennr AND gueltig_ab=@gueltig_ab", datenbank.Conn, trans))
                        {
                            cmd.Parameters.Add(new cParameter("@Kurs", cHelper.VarToDbl(Kurs)));
                            cmd.Parameters.Add(new cParameter("@Waehrungennr", waehrungennr));
                            cmd.Parameters.Add(new cParameter("@gueltig_ab", Belegdatum));
                            cmd.ExecuteNonQuery();
                        }
                    }
                }
            }
            catch 
            {
            }
        }


        /// <summary>
        /// Wenn ein EB-Buchung geändert wird, dann das OP aktualisieren
        /// </summary>
        public void OPAnpassungEBBuchungErstellen(EnumKONTO_SAKO_ART sachkontoart, int? ustNr, int meldetra, DateTime? opBelegdatum)
        {
            // Nur für EB-Buchungen gültig
            if (EBBuchung == false) return;

            // Picks the debtor or creditor open-item tables; any kind other than Debitorenkonto is
            // treated as creditor.
            var tabkey = string.Empty;
            var tabkey2 = string.Empty;
            var tabkey3 = string.Empty;

            if (sachkontoart == EnumKONTO_SAKO_ART.KONTO_SAKO_ART_Debitorenkonto)
            {
                tabkey = "Debitoren_OP";
                tabkey2 = "Debitoren_OP_Historie";
                tabkey3 = "Debitoren_OP_Steuersaetze";
            }
            else
            {
                tabkey = "Kreditoren_OP";
                tabkey2 = "Kreditoren_OP_Historie";
                tabkey3 = "Kreditoren_OP_Steuersaetze";
            }

            // OP-Nr. ermitteln
            int op = 0;

            // The open item is found through its history entry for this posting's Nr and
            // Belegdatum, so Nr must hold the saved posting number.
            using (cCommand cmd = new cCommand("SELECT OPNr FROM " + tabkey2 + " WHERE Buchung_Nummer=@Buchungnummer AND Buchung_Datum=@Buchungdatum", datenbank.Conn))
            {
                cmd.Parameters.Add(new cParameter("@Buchungnummer", Nr));
                cmd.Parameters.Add(new cParameter("@Buchungdatum", Belegdatum));
                op = cHelper.VarToInt(cmd.ExecuteScalar());
            }

            // Wenn der OP schon beim ändern der Buchung gelöscht wurde, dann kann abgebrochen werden...
            if (op == 0) return;

            // 1. Für Netto-Buchungen (Steuer) den Eintrag Debitoren_OP_Steuersaetze erzeugen/aktualisieren
            if (ustNr != null)
            {
                // Step 1 creates a tax-rate row only if the open item has none yet.
                using (cCommand cmd = new cCommand("SELECT * FROM " + tabkey3 + " WHERE OPNummer=@OPNummer", datenbank.Conn))
                {
                    cmd.Parameters.Add(new cParameter("@OPNummer", op, cParameter.enDataType.Number));
                    using (cDataAdapter adp = new cDataAdapter(cmd))
                    {
                        using (cCommandBuilder cb = new cCommandBuilder(adp))
                        {
                            using (DataSet ds = new DataSet())
                            {
                                adp.Fill(ds);

                                // Wenn ein Datensatz besteht, dann soll es die Änderung in den OP-Stammdaten reichen!
                                if (ds.Tables[0].Rows.Count > 0) return;

                                // The early return above also skips the date update of step 2
                                // whenever a tax-rate row already exists.
                                DataRow dr = ds.Tables[0].NewRow();
                                // The new key is the table's current maximum plus one, e.g. 41
                                // after 40, read outside any transaction.
                                dr["Nr"] = cHelper.ErmittleMaxNrZuTabelle(datenbank.Conn, tabkey3, "Nr") + 1;
                                dr["OPNummer"] = op;
                                dr["UStNummer"] = ustNr;
                                // The base comes from the side whose Sachkontoart matches the
                                // given kind, otherwise from the credit amount.
                                dr["Bemessungsgrundlage"] = (Sollkonto_Sachkontoart == sachkontoart ? Sollbetrag : Habenbetrag);
                                ds.Tables[0].Rows.Add(dr);
                                adp.Update(ds);
                            }
                        }
                    }
                }
            }

            // 2. Für alle Buchungen das Belegdatum aktualisieren
            if (opBelegdatum != null)
            {
                // Belegdatum and due date of the open item move together; the due date comes from
                // the payment terms of account meldetra.
                using (cCommand cmd = new cCommand("UPDATE " + tabkey + " SET Belegdatum=@Belegdatum, Faelligkeit=@Faelligkeit WHERE Nr=@Nr", datenbank.Conn))
                {
                    cmd.Parameters.Add(new cParameter("@Belegdatum", opBelegdatum.Value));
                    cmd.Parameters.Add(new cParameter("@Faelligkeit", OPAnpassungEBBuchungFaelligkeitErrechnen(opBelegdatum.Value, meldetra)));
                    cmd.Parameters.Add(new cParameter("@Nr", op));
                    cmd.ExecuteNonQuery();
                }
                // History position 1 gets the new date as its change date.
                using (cCommand cmd = new cCommand("UPDATE " + tabkey2 + " SET Aenderung_Datum=@AenderungDatum WHERE OPNr=@Nr AND [Position]=@Pos", datenbank.Conn))
                {
                    cmd.Parameters.Add(new cParameter("@AenderungDatum", opBelegdatum.Value));
                    cmd.Parameters.Add(new cParameter("@Nr", op));
                    cmd.Parameters.Add(new cParameter("@Pos", 1));
                    cmd.ExecuteNonQuery();
                }
            }
        }

        /// <summary>
        /// Due date = document date plus net days: those of the account's payment term when
        /// nonzero, otherwise the account's own TageNetto, e.g. a term with 30 days gives the
        /// document date plus 30. No row or any error returns the document date unchanged.
        /// </summary>
        private DateTime OPAnpassungEBBuchungFaelligkeitErrechnen(DateTime belegdatum, int meldetra)
        {
            try
            {
                int nettoTage = 0;
                using (cCommand cmd = new cCommand("SELECT Konten.TageNetto AS MeldetraTageNetto, Zahlungsziele.TageNetto AS ZZTageNetto FROM Konten LEFT JOIN Zahlungsziele ON Konten.Zahlungszielnr = Zahlungsziele.Nr WHERE Konten.Nr=@Nr", datenbank.Conn))
                {
                    cmd.Parameters.Add(new cParameter("@Nr", meldetra));

                    DbDataReader dr = cmd.ExecuteReader();
                    if (dr.HasRows)
                    {
                        dr.Read();
                        // A payment term with 0 net days falls back to the account's own value.
                        if (cHelper.VarToInt(dr["ZZTageNetto"]) != 0)
                        {
                            nettoTage = cHelper.VarToInt(dr["ZZTageNetto"]);
                        }
                        else
                        {
                            nettoTage = cHelper.VarToInt(dr["MeldetraTageNetto"]);
                        }
                    }
                    dr.Close();
                }
                return belegdatum.AddDays(nettoTage);
            }
            catch
            {
                return belegdatum;
            }
        }


        /// <summary>
        /// Manuelle EB-Buchung --> Konto im OP anpassen
        /// </summary>
        /// <param name="sachkontoart"></param>
        public void OPGegenkontoFuerManuelleEBBuchungAktualisieren(EnumKONTO_SAKO_ART sachkontoart, int kontonr)
        {
            // Nur bei Istversteuerung...
            if (!Istversteuerung)
            {
                return;
            }

            // Nur für EB-Buchungen...
            if (EBBuchung == false) return;

            // OP-Nr. ermitteln
            int op = 0;

            // Only for opening-balance lines under cash-based taxation: the open item's history
            // entries are moved to the given account.
            string tabkey2 = string.Empty;

            if (sachkontoart == EnumKONTO_SAKO_ART.KONTO_SAKO_ART_Debitorenkonto)
            {
                tabkey2 = "Debitoren_OP_Historie";
            }
            else
            {
                tabkey2 = "Kreditoren_OP_Historie";
            }

            // OP-Nr. ermitteln
            using (cCommand cmd = new cCommand("SELECT OPNr FROM " + tabkey2 + " WHERE Buchung_Nummer=@Buchungnummer AND Buchung_Datum=@Buchungdatum", datenbank.Conn))
            {
                // The open item is found as in OPAnpassungEBBuchungErstellen, through Nr and
                // Belegdatum.
                cmd.Parameters.Add(new cParameter("@Buchungnummer", Nr));
                cmd.Parameters.Add(new cParameter("@Buchungdatum", Belegdatum));
                op = cHelper.VarToInt(cmd.ExecuteScalar());
            }

            // Wenn der OP schon beim ändern der Buchung gelöscht wurde, dann kann abgebrochen werden...
            if (op == 0) return;

            // Every history row of the open item gets the new account, not only the first
            // position.
            using (cCommand cmd = new cCommand("UPDATE " + tabkey2 + " SET KontoNr=@KontoNr WHERE OPNr=@OPNr", datenbank.Conn))
            {
                cmd.Parameters.Add(new cParameter("@Kontonr", kontonr));
                cmd.Parameters.Add(new cParameter("@OPNr", op));
                cmd.ExecuteNonQuery();
            }
        }

        #endregion

        #region Delegates
        /// <summary>
        /// Signatures of the events declared at the top; the rate and open-item handlers also
        /// receive the line itself.
        /// </summary>
        public delegate void FehlerBuchungszeile(string msg, string routine);
        public delegate void UpdateBuchungInfo();
        public delegate void KaufEinerAnlageEinblenden(bool einblenden);
        public delegate void UIDEinblenden(bool einblenden);
        public delegate void KursEinblenden(bool einblenden, cBuchungszeile buchungszeile);
        public delegate void OPNummerEinblenden(bool einblenden, cBuchungszeile buchungszeile);
        #endregion

        /// <summary>
        /// Result codes of Validate: OK is 0, and each failing check returns its own code together
        /// with a message.
        /// </summary>
        public enum enBuchungszeileFehlermeldungen
        {
            OK = 0,
            KeinSollkonto = 1,
            KeinHabenkonto = 2,
            SollkontoIstGleichHabenkonto = 3,
            KeinBelegkreis = 4,
            KeineBelegnummer = 5,
            BuchungsbetragNull = 6,
            NegativerKassensaldo = 7,
            VStGegenUSt = 8,
            SollPflichtkontobebucht = 9,
            HabenPflichtkontobebucht = 10,
            ZweiUStSaetze = 11,
            UStDirektbebuchtSoll = 12,
            UStDirektbebuchtHaben = 13,
            SollkontoBuchungssperre = 14,
            HabenkontoBuchungssperre = 15,
            SammelkontoDirektBebucht = 16,
            ValutadatumKleinerBelegdatum = 17,
            UmbuchungMELDETRAUnterschiedlicheWaehrung = 18,
            IstversteuerungNichtSteuerpflichtigesBestandskonto = 19,
            IstversteuerungUmbuchungPersonenkonto = 20,
            IstversteuerungNegativeGutschriftDebitor = 21,
            IstversteuerungNegativeGutschriftKreditor = 22,
            AusserhalbWirtschaftsjahr = 23,
            BuchungenZwischenZweiUnterschiedlichenFremdwaehrungen = 24,
            AnzahlungOhneSteuersatz = 25,
            FremdwaehrungsBankkontoGegenSteuerbehaftet = 26,
            VorsteuerdirektOhneUStKZ = 27,
        }
    }
}
