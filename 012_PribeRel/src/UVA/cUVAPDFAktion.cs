/*
 * Fills the Austrian U30 and German USt 1 A VAT return PDFs and writes a German ELSTER XML, using
 * client, tax office and representative data together with a shared list of numbered Kennziffer
 * entries. The caller first sets the properties and then calls one of the form or XML methods. The
 * prepayment methods compute tax from the base amounts at fixed rates and write the results back
 * into the shared entries. The form methods call them and then read those results.
 * UVAFormularErstellen_AT also appends entries to the list, so the list changes with every call.
 * The PDF is written to the temp directory through the ZalsaNix form classes and its name is
 * returned; a failure throws an exception.
 */
using QuavoLix;
using System;
using System.Collections.Generic;

namespace PribeRel.UVA
{
    /// <summary>
    /// PDF Formulare für UVA
    /// <para>Klasse wird bei UVA mit dem Formular "U30" verwendet</para>
    /// <para>Klasse wird bei UVA mit dem Formular "UStVa" benutzt</para>
    /// </summary>
    public class cUVAPDFAktion
    {
        /// <summary>
        /// Formularverzeichnis mit den Formularen
        /// </summary>
        public string FormularVerzeichnis { get; set; }

        /// <summary>
        /// Holds the Kennziffer entries that every method reads by number through kennziffer(). The
        /// prepayment methods overwrite Steuer on existing entries, and UVAFormularErstellen_AT
        /// appends new entries. Every number read here must already be present: a missing entry
        /// makes kennziffer return null, and the next member access then throws.
        /// </summary>
        public List<cUVAKennziffer> Kennziffern { get; set; }

        /// <summary>
        /// Supplies the address blocks and the tax number for both forms and the XML. Each method
        /// uses it without a null check, so it must be assigned before any of them runs.
        /// </summary>
        public cMandant Mandant { get; set; }

        #region Var's
        /// <summary>
        /// The tax representative fields are copied unchanged onto the forms and into the ELSTER
        /// object. Only the AT form joins PLZ and Ort into one line, separated by a space.
        /// </summary>
        public string SteuerlicheVertretungFirmenname { get; set; }
        public string SteuerlicheVertretungZusatz { get; set; }
        public string SteuerlicheVertretungStrasse { get; set; }
        public string SteuerlicheVertretungLand { get; set; }
        public string SteuerlicheVertretungPLZ { get; set; }
        public string SteuerlicheVertretungOrt { get; set; }
        /// <summary>
        /// Start and end of the return period. UVAZRBis alone decides the year-based branches: 2015
        /// and earlier, the 1.7.2020 to 31.12.2021 window, and the XML format before or after 2020.
        /// The pair together decides whether the DE form and the XML treat the period as a month or
        /// a quarter.
        /// </summary>
        public DateTime UVAZRVon { get; set; }
        public DateTime UVAZRBis { get; set; }
        public bool SteuernummerNichtVorhanden { get; set; }
        public bool BerichtigteUVA { get; set; }
        public bool Rechnungskopien { get; set; }
        public bool FormularAusblenden { get; set; }
        /// <summary>
        /// Copied to the DE form as Steuerliche_Vertretung_Datenlieferant and into the ELSTER
        /// object as SteuerlicheVertretungVerwenden.
        /// </summary>
        public bool ElsterDatenlieferantSteuerlicheVertretung { get; set; }
        /// <summary>
        /// These three DE flags go to the form fields KZ_29, KZ_26 and KZ_23. In the XML they are
        /// written under the same numbers as 1 for true and 0 for false.
        /// </summary>
        public bool VerrechnungErstattungsbetragDE { get; set; }
        public bool EinzugsermaechtigungWiederrufenDE { get; set; }
        public bool WeitereAngabenDE { get; set; }
        /// <summary>
        /// Used only by the AT form, where Convert.ToInt32 turns it into Formular_gueltig: true
        /// gives 1 and false gives 0.
        /// </summary>
        public bool StapelbuchungenVorhanden { get; set; }
        /// <summary>
        /// Finanzamt
        /// </summary>
        public cFinanzamt Finanzamt { get; set; }
        /// <summary>
        /// Placed unchanged in the AT form field ZifferABS6_txt, with no formatting or check.
        /// </summary>
        public string ZifferKZ020 { get; set; }
        /// <summary>
        /// Supplements for the AT form: the U31 list of levy types, the transfer request and the
        /// repayment request. The constructor creates it from the connection data.
        /// </summary>
        public cUVABeilagen UVABeilagen { get; set; }
        /// <summary>
        /// Ziffer 039 nur DE
        /// </summary>
        public double Ziffer039DE { get; set; }
        #endregion


        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="connectionstring">Connectionstring</param>
        /// <param name="provider">Datenbankprovider</param>
        public cUVAPDFAktion(string connectionstring, RalvaFen.cConnection.enProvider provider)
        {
            // Only UVABeilagen is created here. All other properties keep their defaults until the
            // caller assigns them, and the form and XML methods need Finanzamt, Mandant and
            // Kennziffern to be set.
            UVABeilagen = new cUVABeilagen(connectionstring, provider);
        }

        #region UVAFormulare

        /// <summary>
        /// UVA-Formular erstellen Österreich
        /// </summary>
        /// <returns></returns>
        public string UVAFormularErstellen_AT()
        {
            #region PDF Datei Var's

            // The AT method fills this form object field by field and computes the running sums
            // and the prepayment along the way. At the end it asks the object to write the PDF.
            ZalsaNix.clsU30_AT c = new ZalsaNix.clsU30_AT();

            // Convert.ToInt32 on a bool gives 1 for true and 0 for false.
            c.Formular_gueltig = Convert.ToInt32(StapelbuchungenVorhanden);
            c.U30_verwenden = true;
            // FamtGrossbetrieb false maps to 0 and true maps to 1. This selects which tax office
            // option the form marks.
            c.FinanzamtAuswahl = Convert.ToInt16(Finanzamt.FamtGrossbetrieb == false ? 0 : 1);

            c.FinanzamtZeile1 = Finanzamt.Finanzamt;
            c.FinanzamtZeile2 = Finanzamt.Strasse;
            // C# string concatenation treats a null Plz or Ort as empty, so the line still
            // contains the separating space.
            c.FinanzamtZeile3 = Finanzamt.Plz + " " + Finanzamt.Ort;

            //Steuernummer nicht vorhanden ankreuzen
            c.Steuernummer_NichtVorhanden = SteuernummerNichtVorhanden;

            c.UVA_Berichtigt = BerichtigteUVA;
            c.Datum_VON = UVAZRVon;
            c.Datum_BIS = UVAZRBis;
            c.Rechnung_Uebermitteln = Rechnungskopien;

            //Unternehmer
            c.Steuernummer = Mandant.SteuernummerKomplettOhneSonderzeichen();
            c.UnternehmerAdresse_Zeile1 = Mandant.Firmenname;
            c.UnternehmerAdresse_Zeile2 = Mandant.Strasse;
            c.UnternehmerAdresse_Zeile3 = Mandant.PLZ + " " + Mandant.Ort;

            //ELSTER
            c.Unternehmer_Bezeichnung = Mandant.Firmenname;
            // The ELSTER block repeats the client data in separate fields. It adds house number,
            // stair and door number, which the address block above does not carry.
            c.Unternehmer_Land = Mandant.Land;
            c.Unternehmer_Ort = Mandant.Ort;
            c.Unternehmer_PLZ = Mandant.PLZ;
            c.Unternehmer_Telefonnummer = Mandant.Telefon;
            c.Unternehmer_Strasse = Mandant.Strasse;
            c.Hausnummer = Mandant.Hausnummer;
            c.Stiege = Mandant.Stiege;
            c.Tuernummer = Mandant.Tuernummer;

            #region Kennziffer 000
            //Kennziffer 000 = Kz 21 - Kz 1 + Kz 11+12+15+17+18+19+16+20+22+29+6+37+52+7 (+25+38 bis 2015) (+9 von 1.7.20 bis 31.12.2021)    
            double Ziffer000 = cHelper.Round(kennziffer(21).Betrag - kennziffer(1).Betrag + kennziffer(11).Betrag + kennziffer(12).Betrag + kennziffer(15).Betrag + kennziffer(17).Betrag + kennziffer(18).Betrag + kennziffer(19).Betrag + kennziffer(16).Betrag + kennziffer(20).Betrag + kennziffer(22).Betrag + kennziffer(29).Betrag + kennziffer(6).Betrag + kennziffer(37).Betrag + kennziffer(52).Betrag + kennziffer(7).Betrag, 2);

            // Ziffer000 was summed just above from KZ 21 minus KZ 1 plus the listed base amounts,
            // rounded to two decimals. For periods ending in 2015 or earlier, KZ 25 and 38 are
            // added here. Example: KZ 1 = 10000, KZ 11 = 2000, KZ 22 = 8000 and all others 0 give
            // -10000 + 2000 + 8000 = 0.
            if (UVAZRBis.Year <= 2015)
            {
                Ziffer000 = cHelper.Round(Ziffer000 + kennziffer(25).Betrag + kennziffer(38).Betrag, 2);
            }

            // The test compares full DateTime values against midnight of both boundary dates. It
            // is true for a UVAZRBis from 1.7.2020 up to 31.12.2021 00:00. The same test gates KZ
            // 9 and KZ 10 further down and in UStVAVorauszahlung_AT.
            if (UVAZRBis >= new DateTime(2020, 7, 1) && UVAZRBis <= new DateTime(2021, 12, 31))
            {
                Ziffer000 = cHelper.Round(Ziffer000 + kennziffer(9).Betrag, 2);
            }

            // A zero or negative result is printed as 0.00 and stored as 0, but the local
            // Ziffer000 keeps its unclamped value for the sum below. The entry appended here has
            // only Betrag set and no Kennziffer number.
            if (Ziffer000 <= 0)
            {
                Kennziffern.Add(new cUVAKennziffer { Betrag = 0 });
                c.KZ000_txt = formatN2(0);
            }
            else
            {
                Kennziffern.Add(new cUVAKennziffer { Betrag = Ziffer000 });
                c.KZ000_txt = formatN2(Ziffer000);
            }
            #endregion

            #region Kennziffer 001
            // An entry flagged Minuswert always prints 0.00, whatever its amount. Otherwise a zero
            // amount leaves the field blank and any other amount is formatted. The later Minuswert
            // checks follow the same pattern.
            if (kennziffer(1).Minuswert == true)
                c.KZ001_txt = formatN2(0);
            else
                c.KZ001_txt = kennziffer(1).Betrag == 0 ? "" : formatN2(kennziffer(1).Betrag);
            #endregion

            #region Kennziffer 021
            if (kennziffer(21).Minuswert == true)
                c.KZ021_txt = formatN2(0);
            else
                c.KZ021_txt = kennziffer(21).Betrag == 0 ? "" : formatN2(kennziffer(21).Betrag);
            #endregion

            #region Kennziffer 000
            // This uses the unclamped Ziffer000. In the example above, 0 + 10000 - 0 gives 10000.
            // A result at or below zero is printed as 0.00.
            double Ziffer000_SUMME = cHelper.Round(Ziffer000 + kennziffer(1).Betrag - kennziffer(21).Betrag, 2);

            if (Ziffer000_SUMME <= 0)
            {
                c.Summe_txt = formatN2(0d);
            }
            else
            {
                c.Summe_txt = formatN2(Ziffer000_SUMME);
            }
            #endregion

            #region Kz 11
            // Plain amount field: zero leaves the text empty, and any other value, including a
            // negative one, goes through formatN2 without a Minuswert check.
            c.KZ011_txt = kennziffer(11).Betrag == 0 ? "" : formatN2(kennziffer(11).Betrag);
            #endregion

            #region Kz 12
            c.KZ012_txt = kennziffer(12).Betrag == 0 ? "" : formatN2(kennziffer(12).Betrag);
            #endregion

            #region Kz 15
            c.KZ015_txt = kennziffer(15).Betrag == 0 ? "" : formatN2(kennziffer(15).Betrag);
            #endregion

            #region Kz 17
            c.KZ017_txt = kennziffer(17).Betrag == 0 ? "" : formatN2(kennziffer(17).Betrag);
            #endregion

            #region Kz 18
            c.KZ018_txt = kennziffer(18).Betrag == 0 ? "" : formatN2(kennziffer(18).Betrag);
            #endregion

            #region Kz 19
            c.KZ019_txt = kennziffer(19).Betrag == 0 ? "" : formatN2(kennziffer(19).Betrag);
            #endregion

            #region Kz 16
            c.KZ016_txt = kennziffer(16).Betrag == 0 ? "" : formatN2(kennziffer(16).Betrag);
            #endregion

            #region Kz 20
            c.KZ020_txt = kennziffer(20).Betrag == 0 ? "" : formatN2(kennziffer(20).Betrag);
            #endregion

            #region Ziffer lfd. 6 (ABS)
            c.ZifferABS6_txt = this.ZifferKZ020;
            #endregion

            #region Gesamtbetrag = Ziffer Summe (Zeile 1.1) - Kz 11 - 12 - 15 - 17 - 18 - 19 - 20 - 16               
            // Subtracts KZ 11, 12, 15, 16, 17, 18, 19 and 20 from the running sum. Continuing the
            // example, 10000 - 2000 gives 8000. A result at or below zero is printed as 0.00.
            double Gesamtbetrag = cHelper.Round(Ziffer000_SUMME - kennziffer(11).Betrag - kennziffer(12).Betrag - kennziffer(15).Betrag - kennziffer(17).Betrag - kennziffer(18).Betrag - kennziffer(19).Betrag - kennziffer(16).Betrag - kennziffer(20).Betrag, 2);

            if (Gesamtbetrag <= 0)
            {
                c.Gesamtbetrag_txt = formatN2(0);
            }
            else
            {
                c.Gesamtbetrag_txt = formatN2(Gesamtbetrag);
            }
            #endregion

            #region Kz 22
            // BMG fields show the base amount and UST fields show the Steuer already stored on the
            // entry. These Steuer values are read before UStVAVorauszahlung_AT runs further down
            // and recomputes them from Betrag.
            c.KZ022BMG_txt = kennziffer(22).Betrag == 0 ? "" : formatN2(kennziffer(22).Betrag);
            c.KZ022UST_txt = kennziffer(22).Steuer == 0 ? "" : formatN2(kennziffer(22).Steuer);
            #endregion

            #region KZ 29
            c.KZ029BMG_txt = kennziffer(29).Betrag == 0 ? "" : formatN2(kennziffer(29).Betrag);
            c.KZ029UST_txt = kennziffer(29).Steuer == 0 ? "" : formatN2(kennziffer(29).Steuer);
            #endregion

            #region KZ 25 und 38
            //KZ 25 und 38 nur für Jahre 2015 und früher
            if (UVAZRBis.Year <= 2015)
            {
                // Written only for periods ending in 2015 or earlier. For later periods these four
                // fields are never assigned on the form object.
                c.KZ025BMG_txt = kennziffer(25).Betrag == 0 ? "" : formatN2(kennziffer(25).Betrag);
                c.KZ025UST_txt = kennziffer(25).Steuer == 0 ? "" : formatN2(kennziffer(25).Steuer);
                c.KZ038BMG_txt = kennziffer(38).Betrag == 0 ? "" : formatN2(kennziffer(38).Betrag);
                c.KZ038UST_txt = kennziffer(38).Steuer == 0 ? "" : formatN2(kennziffer(38).Steuer);
            }
            #endregion

            #region KZ 6
            c.KZ006BMG_txt = kennziffer(6).Betrag == 0 ? "" : formatN2(kennziffer(6).Betrag);
            c.KZ006UST_txt = kennziffer(6).Steuer == 0 ? "" : formatN2(kennziffer(6).Steuer);
            #endregion

            #region KZ 37
            c.KZ037BMG_txt = kennziffer(37).Betrag == 0 ? "" : formatN2(kennziffer(37).Betrag);
            c.KZ037UST_txt = kennziffer(37).Steuer == 0 ? "" : formatN2(kennziffer(37).Steuer);
            #endregion

            #region KZ 52
            c.KZ052BMG_txt = kennziffer(52).Betrag == 0 ? "" : formatN2(kennziffer(52).Betrag);
            c.KZ052UST_txt = kennziffer(52).Steuer == 0 ? "" : formatN2(kennziffer(52).Steuer);
            #endregion

            #region KZ 7
            c.KZ007BMG_txt = kennziffer(7).Betrag == 0 ? "" : formatN2(kennziffer(7).Betrag);
            c.KZ007UST_txt = kennziffer(7).Steuer == 0 ? "" : formatN2(kennziffer(7).Steuer);
            #endregion

            #region KZ 9
            if (UVAZRBis >= new DateTime(2020, 7, 1) && UVAZRBis <= new DateTime(2021, 12, 31))
            {
                // Written only inside the 2020 to 2021 window; outside it, KZ 9 stays unassigned
                // on the form.
                c.KZ009BMG_txt = kennziffer(9).Betrag == 0 ? "" : formatN2(kennziffer(9).Betrag);
                c.KZ009UST_txt = kennziffer(9).Steuer == 0 ? "" : formatN2(kennziffer(9).Steuer);
            }
            #endregion

            #region Übertrag            
            double UBERTRAG = cHelper.Round(kennziffer(22).Steuer + kennziffer(29).Steuer + kennziffer(6).Steuer + kennziffer(37).Steuer + kennziffer(52).Steuer + kennziffer(7).Steuer + ((UVAZRBis >= new DateTime(2020, 7, 1) && UVAZRBis <= new DateTime(2021, 12, 31)) ? kennziffer(9).Steuer : 0) + kennziffer(56).Steuer + kennziffer(57).Steuer, 2);
            c.Übertrag_txt = formatN2(UBERTRAG);
            #endregion

            #region Kennziffer 56
            c.KZ056_txt = kennziffer(56).Steuer == 0 ? "" : formatN2(kennziffer(56).Steuer);
            #endregion

            #region Kennziffer 57
            c.KZ057_txt = kennziffer(57).Steuer == 0 ? "" : formatN2(kennziffer(57).Steuer);
            #endregion

            #region Kennziffer 44
            c.KZ044_txt = kennziffer(44).Steuer == 0 ? "" : formatN2(kennziffer(44).Steuer);
            #endregion

            #region Kennziffer 32
            c.KZ032_txt = kennziffer(32).Steuer == 0 ? "" : formatN2(kennziffer(32).Steuer);
            #endregion

            #region Kennziffer 48
            c.KZ048_txt = kennziffer(48).Steuer == 0 ? "" : formatN2(kennziffer(48).Steuer);
            #endregion

            #region Kennziffer "Innergemeinschaftliche Erwerbe"

            #region KZ 71
            // KZ 71 is shown without a Minuswert check, although its flag does count for the KZ 70
            // total below.
            c.KZ071_txt = kennziffer(71).Betrag == 0 ? "" : formatN2(kennziffer(71).Betrag);
            #endregion

            #region KZ 70
            // Rounds the sum of 71, 72, 73, 8 and 88 to two decimals, then adds KZ 10 unrounded
            // when inside the window. The result is also appended to Kennziffern as entry 70. A
            // later kennziffer(70) finds the first entry with that number, which may come from the
            // input or from an earlier call.
            double KZ070 = cHelper.Round(kennziffer(71).Betrag + kennziffer(72).Betrag + kennziffer(73).Betrag + kennziffer(8).Betrag + kennziffer(88).Betrag, 2) + ((UVAZRBis >= new DateTime(2020, 7, 1) && UVAZRBis <= new DateTime(2021, 12, 31)) ? kennziffer(10).Betrag : 0);

            if (KZ070 == 0)
            {
                // A zero total prints 0.00 when any contributing entry is flagged Minuswert, and
                // stays blank otherwise. The KZ 10 flag is checked here even outside the window.
                if (kennziffer(71).Minuswert == true || kennziffer(72).Minuswert == true || kennziffer(73).Minuswert == true || kennziffer(8).Minuswert == true || kennziffer(88).Minuswert == true || kennziffer(10).Minuswert == true)
                {
                    c.KZ070_txt = formatN2(0);
                    Kennziffern.Add(new cUVAKennziffer { Kennziffer = 70, Betrag = 0 });
                }
                else
                {
                    // This branch is reached only with KZ070 equal to 0, so the text is always
                    // empty here.
                    c.KZ070_txt = KZ070 == 0 ? "" : formatN2(KZ070);
                    Kennziffern.Add(new cUVAKennziffer { Kennziffer = 70, Betrag = KZ070 });
                }
            }
            else
            {
                c.KZ070_txt = KZ070 == 0 ? "" : formatN2(KZ070);
                Kennziffern.Add(new cUVAKennziffer { Kennziffer = 70, Betrag = KZ070 });
            }
            #endregion

            #region Ziffer Gesamtbetrag, inner. Erwerbe
            // Same total as KZ 70 but without KZ 71. Here KZ 10 is added inside the rounding.
            double Ziffer_Gesamtbetrag_INNERG_ERWERBE = cHelper.Round(kennziffer(72).Betrag + kennziffer(73).Betrag + kennziffer(8).Betrag + kennziffer(88).Betrag + ((UVAZRBis >= new DateTime(2020, 7, 1) && UVAZRBis <= new DateTime(2021, 12, 31)) ? kennziffer(10).Betrag : 0), 2);
            if (Ziffer_Gesamtbetrag_INNERG_ERWERBE == 0)
            {
                if (kennziffer(72).Minuswert == true || kennziffer(73).Minuswert == true || kennziffer(8).Minuswert == true || kennziffer(88).Minuswert == true || kennziffer(10).Minuswert == true)
                    c.Gesamtbetrag_INNERG_ERWERBE_txt = formatN2(0);
                else
                    c.Gesamtbetrag_INNERG_ERWERBE_txt = Ziffer_Gesamtbetrag_INNERG_ERWERBE == 0 ? "" : formatN2(Ziffer_Gesamtbetrag_INNERG_ERWERBE);
            }
            else
                c.Gesamtbetrag_INNERG_ERWERBE_txt = Ziffer_Gesamtbetrag_INNERG_ERWERBE == 0 ? "" : formatN2(Ziffer_Gesamtbetrag_INNERG_ERWERBE);
            #endregion

            #region KZ 72
            // For a flagged entry, both base and tax show 0.00; otherwise each is blank at zero
            // and formatted otherwise.
            if (kennziffer(72).Minuswert == true)
            {
                c.KZ072BMG_txt = formatN2(0);
                c.KZ072UST_txt = formatN2(0);
            }
            else
            {
                c.KZ072BMG_txt = kennziffer(72).Betrag == 0 ? "" : formatN2(kennziffer(72).Betrag);
                c.KZ072UST_txt = kennziffer(72).Steuer == 0 ? "" : formatN2(kennziffer(72).Steuer);
            }
            #endregion

            #region KZ 73
            if (kennziffer(73).Minuswert == true)
            {
                c.KZ073BMG_txt = formatN2(0);
                c.KZ073UST_txt = formatN2(0);
            }
            else
            {
                c.KZ073BMG_txt = kennziffer(73).Betrag == 0 ? "" : formatN2(kennziffer(73).Betrag);
                c.KZ073UST_txt = kennziffer(73).Steuer == 0 ? "" : formatN2(kennziffer(73).Steuer);
            }
            #endregion

            #region KZ 8
            if (kennziffer(8).Minuswert == true)
            {
                c.KZ008BMG_txt = formatN2(0);
                c.KZ008UST_txt = formatN2(0);
            }
            else
            {
                c.KZ008BMG_txt = kennziffer(8).Betrag == 0 ? "" : formatN2(kennziffer(8).Betrag);
                c.KZ008UST_txt = kennziffer(8).Steuer == 0 ? "" : formatN2(kennziffer(8).Steuer);
            }
            #endregion

            #region KZ 88
            if (kennziffer(88).Minuswert == true)
            {
                c.KZ088BMG_txt = formatN2(0);
                c.KZ088UST_txt = formatN2(0);
            }
            else
            {
                c.KZ088BMG_txt = kennziffer(88).Betrag == 0 ? "" : formatN2(kennziffer(88).Betrag);
                c.KZ088UST_txt = kennziffer(88).Steuer == 0 ? "" : formatN2(kennziffer(88).Steuer);
            }
            #endregion

            #region KZ 10
            if (UVAZRBis >= new DateTime(2020, 7, 1) && UVAZRBis <= new DateTime(2021, 12, 31))
            {
                // The KZ 10 fields are filled only inside the window, with the same Minuswert rule
                // as KZ 72 to 88.
                if (kennziffer(10).Minuswert == true)
                {
                    c.KZ010BMG_txt = formatN2(0);
                    c.KZ010UST_txt = formatN2(0);
                }
                else
                {
                    c.KZ010BMG_txt = kennziffer(10).Betrag == 0 ? "" : formatN2(kennziffer(10).Betrag);
                    c.KZ010UST_txt = kennziffer(10).Steuer == 0 ? "" : formatN2(kennziffer(10).Steuer);
                }
            }
            #endregion
            #endregion

            #region KZ 76
            // Same Minuswert pattern as KZ 001: a flagged entry prints 0.00, an unflagged zero
            // stays blank.
            if (kennziffer(76).Minuswert == true)
                c.KZ076_txt = formatN2(0);
            else
                c.KZ076_txt = kennziffer(76).Betrag == 0 ? "" : formatN2(kennziffer(76).Betrag);
            #endregion

            #region KZ 77
            if (kennziffer(77).Minuswert == true)
                c.KZ077_txt = formatN2(0);
            else
                c.KZ077_txt = kennziffer(77).Betrag == 0 ? "" : formatN2(kennziffer(77).Betrag);
            #endregion

            #region KZ 60
            if (kennziffer(60).Minuswert == true)
                c.KZ060_txt = formatN2(0);
            else
                c.KZ060_txt = kennziffer(60).Betrag == 0 ? "" : formatN2(kennziffer(60).Betrag);
            #endregion

            #region KZ 83
            if (kennziffer(83).Minuswert == true)
                c.KZ083_txt = formatN2(0);
            else
                c.KZ083_txt = kennziffer(83).Betrag == 0 ? "" : formatN2(kennziffer(83).Betrag);
            #endregion

            #region KZ 61
            if (kennziffer(61).Minuswert == true)
                c.KZ061_txt = formatN2(0);
            else
                c.KZ061_txt = kennziffer(61).Betrag == 0 ? "" : formatN2(kennziffer(61).Betrag);
            #endregion

            #region KZ 65
            // KZ 65, 66, 82, 87, 89, 63 and 67 have no Minuswert check; only zero versus non-zero
            // decides between a blank and a formatted amount.
            c.KZ065_txt = kennziffer(65).Betrag == 0 ? "" : formatN2(kennziffer(65).Betrag);
            #endregion

            #region KZ 66
            c.KZ066_txt = kennziffer(66).Betrag == 0 ? "" : formatN2(kennziffer(66).Betrag);
            #endregion

            #region KZ 82
            c.KZ082_txt = kennziffer(82).Betrag == 0 ? "" : formatN2(kennziffer(82).Betrag);
            #endregion

            #region KZ 87
            c.KZ087_txt = kennziffer(87).Betrag == 0 ? "" : formatN2(kennziffer(87).Betrag);
            #endregion

            #region KZ 89
            c.KZ089_txt = kennziffer(89).Betrag == 0 ? "" : formatN2(kennziffer(89).Betrag);
            #endregion

            #region KZ 64
            if (kennziffer(64).Minuswert == true)
                c.KZ064_txt = formatN2(0);
            else
                c.KZ064_txt = kennziffer(64).Betrag == 0 ? "" : formatN2(kennziffer(64).Betrag);
            #endregion

            #region KZ 62
            if (kennziffer(62).Minuswert == true)
                c.KZ062_txt = formatN2(0);
            else
                c.KZ062_txt = kennziffer(62).Betrag == 0 ? "" : formatN2(kennziffer(62).Betrag);
            #endregion

            #region KZ 63
            c.KZ063_txt = kennziffer(63).Betrag == 0 ? "" : formatN2(kennziffer(63).Betrag);
            #endregion

            #region KZ 67
            c.KZ067_txt = kennziffer(67).Betrag == 0 ? "" : formatN2(kennziffer(67).Betrag);
            #endregion

            #region GESAMTBETRAG abziehbare Vorsteuer
            //GESAMTBETRAG = 0 - Ziffer 60 - 61 - 83 - 65 - 66 - 82 - 87 - 89 - 64 + 62 + 63 + 67
            double GESAMTBETRAG = cHelper.Round(0 - kennziffer(60).Betrag - kennziffer(61).Betrag - kennziffer(83).Betrag - kennziffer(65).Betrag - kennziffer(66).Betrag - kennziffer(82).Betrag - kennziffer(87).Betrag - kennziffer(89).Betrag - kennziffer(64).Betrag + kennziffer(62).Betrag + kennziffer(63).Betrag + kennziffer(67).Betrag, 2);
            // GESAMTBETRAG starts at 0, subtracts 60, 61, 83, 65, 66, 82, 87, 89 and 64, and adds
            // 62, 63 and 67. Deductions therefore show as negative numbers: KZ 60 = 500 and KZ 62
            // = 100 give -400.00. This field is printed even when the total is zero.
            c.Gesamtbetrag_abziehbarer_VST_txt = formatN2(GESAMTBETRAG);
            #endregion

            #region KZ 90
            // KZ 90 is taken from Steuer, not from Betrag.
            c.KZ090_txt = kennziffer(90).Steuer == 0 ? "" : formatN2(kennziffer(90).Steuer);
            #endregion

            #region KZ 95 - UVA Vorauszahlung
            // The prepayment is computed here, after the fields above have been filled. As a side
            // effect, the call overwrites Steuer on the rate lines in Kennziffern.
            double UVA_Vorauszahlung = UStVAVorauszahlung_AT();
            c.KZ095_txt = formatN2(UVA_Vorauszahlung);
            #endregion

            #region Steuerliche Vertretung
            c.Steuerliche_Vertretung_Zeile1 = SteuerlicheVertretungFirmenname;
            c.Steuerliche_Vertretung_Zeile2 = SteuerlicheVertretungZusatz;
            c.Steuerliche_Vertretung_Zeile3 = SteuerlicheVertretungStrasse;
            // Joins PLZ and Ort with a space into the fourth representative line, the same way the
            // address blocks above do.
            c.Steuerliche_Vertretung_Zeile4 = SteuerlicheVertretungPLZ + " " + SteuerlicheVertretungOrt;
            #endregion

            #region Formular nicht anzeigen in der PDF
            c.Formulare_nicht_anzeigen = FormularAusblenden;
            #endregion

            #region Formular U31
            // The U31 block is filled only when the supplement requests it, and it uses the same
            // period as the main form.
            if (UVABeilagen.AS30FormularVerwenden == true)
            {
                c.U31_verwenden = true;
                c.U31_Datum_VON = UVAZRVon;
                c.U31_Datum_BIS = UVAZRBis;
                // Copies at most the first five entries of the levy list into the numbered slots.
                // The count check skips slots beyond the list length, so a list of two fills slots
                // 1 and 2 and leaves slots 3 to 5 unassigned.
                for (int intZaehler = 0; intZaehler < 5; intZaehler++)
                {
                    if ((UVABeilagen.AS30Abgabenartenliste.Count - 1) >= intZaehler)
                    {
                        switch (intZaehler)
                        {
                            case 0:
                                c.U31_AA_1 = UVABeilagen.AS30Abgabenartenliste[intZaehler].Kuerzel;
                                c.U31_AA_ZR_1 = UVABeilagen.AS30Abgabenartenliste[intZaehler].Zeitraum;
                                c.U31_AA_Betrag_1 = UVABeilagen.AS30Abgabenartenliste[intZaehler].Betrag;
                                break;
                            case 1:
                                c.U31_AA_2 = UVABeilagen.AS30Abgabenartenliste[intZaehler].Kuerzel;
                                c.U31_AA_ZR_2 = UVABeilagen.AS30Abgabenartenliste[intZaehler].Zeitraum;
                                c.U31_AA_Betrag_2 = UVABeilagen.AS30Abgabenartenliste[intZaehler].Betrag;
                                break;
                            case 2:
                                c.U31_AA_3 = UVABeilagen.AS30Abgabenartenliste[intZaehler].Kuerzel;
                                c.U31_AA_ZR_3 = UVABeilagen.AS30Abgabenartenliste[intZaehler].Zeitraum;
                                c.U31_AA_Betrag_3 = UVABeilagen.AS30Abgabenartenliste[intZaehler].Betrag;
                                break;
                            case 3:
                                c.U31_AA_4 = UVABeilagen.AS30Abgabenartenliste[intZaehler].Kuerzel;
                                c.U31_AA_ZR_4 = UVABeilagen.AS30Abgabenartenliste[intZaehler].Zeitraum;
                                c.U31_AA_Betrag_4 = UVABeilagen.AS30Abgabenartenliste[intZaehler].Betrag;
                                break;
                            case 4:
                                c.U31_AA_5 = UVABeilagen.AS30Abgabenartenliste[intZaehler].Kuerzel;
                                c.U31_AA_ZR_5 = UVABeilagen.AS30Abgabenartenliste[intZaehler].Zeitraum;
                                c.U31_AA_Betrag_5 = UVABeilagen.AS30Abgabenartenliste[intZaehler].Betrag;
                                break;
                            case 5:
                                c.U31_AA_6 = UVABeilagen.AS30Abgabenartenliste[intZaehler].Kuerzel;
                                c.U31_AA_ZR_6 = UVABeilagen.AS30Abgabenartenliste[intZaehler].Zeitraum;
                                c.U31_AA_Betrag_6 = UVABeilagen.AS30Abgabenartenliste[intZaehler].Betrag;
                                break;
                            case 6:
                                c.U31_AA_7 = UVABeilagen.AS30Abgabenartenliste[intZaehler].Kuerzel;
                                c.U31_AA_ZR_7 = UVABeilagen.AS30Abgabenartenliste[intZaehler].Zeitraum;
                                c.U31_AA_Betrag_7 = UVABeilagen.AS30Abgabenartenliste[intZaehler].Betrag;
                                break;
                        }
                    }
                }

                // Month and quarter of the U31 supplement are passed through cHelper.VarToString
                // before being placed on the form.
                c.AS30Kalendermonat = cHelper.VarToString(UVABeilagen.AS30Monat);
                c.AS30Kalendervierteljahr = cHelper.VarToString(UVABeilagen.AS30Quartal);
            }
            #endregion

            #region Übertragung                
            // The transfer request copies amount, target tax number, target tax office, month and
            // quarter only when the supplement asks for it.
            if (UVABeilagen.AS31AntragUebertragung == true)
            {
                c.UEBERTRAGUNG_Antrag_stellen = true;
                c.AS31Betrag = UVABeilagen.AS31Betrag;
                c.AS31Steuernummer = UVABeilagen.AS31UebertragenAufSteuernummer;
                c.AS31BezeichnungFAMT = UVABeilagen.AS31UebertragenAufFinanzamt;
                c.AS31Kalendermonat = UVABeilagen.AS31Monat;
                c.AS31Kalendervierteljahr = UVABeilagen.AS31Quartal;
            }
            #endregion

            #region Rückzahlung
            if (UVABeilagen.AS32AntragRueckzahlung == true)
            {
                // A repayment request always sets slot 1 as cashless and fills in amount, BIC,
                // IBAN and account name from the supplement.
                c.RUECKZAHLUNG_Antrag_stellen = true;
                c.AS32Betrag_1 = UVABeilagen.AS32Betrag;
                c.AS32Unbar_1 = true;
                c.AS32BIC_1 = UVABeilagen.AS32BIC;
                c.AS32IBAN_1 = UVABeilagen.AS32IBAN;
                c.AS32Kontowortlaut_1 = UVABeilagen.AS32Bankbezeichnung;
                // Without a credit note, the repayment is marked as coming from the return and
                // carries month and quarter. With a credit note, it is marked as coming from the
                // credit note and both period fields are set to empty strings.
                if (UVABeilagen.AS32Gutschrift == false)
                {
                    c.AS32BetragAusUVA = true;
                    c.AS32BetragAusGS = false;
                    c.AS32Monat = UVABeilagen.AS32Monat;
                    c.AS32Quartal = UVABeilagen.AS32Quartal;
                }
                else
                {
                    c.AS32BetragAusUVA = false;
                    c.AS32BetragAusGS = true;
                    c.AS32Monat = string.Empty;
                    c.AS32Quartal = string.Empty;
                }

            }
            #endregion

            c.UnlockKey = "<U30_AT_UNLOCK_KEY>";
            // Settings for the form library: the form directory comes from FormularVerzeichnis,
            // and output goes to the user's temp directory.
            c.Verzeichnis_Basis_Pdf = FormularVerzeichnis;
            c.Verzeichnis_Erstelltes_PDf = System.IO.Path.GetTempPath();
            // A new GUID name gives each call its own file in the temp directory. Nothing in this
            // class removes these files.
            c.Datei_Erstelltes_PDF = Guid.NewGuid().ToString() + ".pdf";
            c.Programm_FiBu = true;

            string pdfdateiname = string.Empty;
            // Create_Pdf fills pdfdateiname through ref. Any non-zero return code raises an
            // exception, so the caller gets either the name or an exception.
            if (c.Create_Pdf(ref pdfdateiname, false, 0) != 0)
                throw new Exception("Fehler beim Erstellen der U30 PDF Datei!");
            return pdfdateiname;

            #endregion
        }

        /// <summary>
        /// UVA-Formular erstellen Deutschland
        /// </summary>
        /// <returns></returns>
        public string UVAFormularErstellen_DE()
        {
            #region PDF Datei Var's
            // The DE method fills this form object with client and tax office data, the period,
            // the truncated base amounts and the tax values set by UStVAVorauszahlung_DE, then
            // writes the PDF.
            ZalsaNix.clsUSt1A_DE c = new ZalsaNix.clsUSt1A_DE();

            c.Steuernummer = Mandant.SteuernummerKomplettOhneSonderzeichen();

            c.Finanzamt_Name = Finanzamt.Finanzamt;
            c.Finanzamt_Strasse = Finanzamt.Strasse;
            c.Finanzamt_PLZ = Finanzamt.Plz;
            c.Finanzamt_Ort = Finanzamt.Ort;
            c.Finanzamtsnummer = Finanzamt.Nummer;

            c.Unternehmer_Name = Mandant.Firmenname; //z.B. Vor- und Zuname
            // Joins street, house number, stair and door with single spaces. TrimEnd drops the
            // trailing spaces left by empty trailing parts, so "Hauptstraße", "5", "" and ""
            // become "Hauptstraße 5". Gaps in the middle remain.
            c.Unternehmer_Strasse = (Mandant.Strasse + " " + Mandant.Hausnummer + " " + Mandant.Stiege + " " + Mandant.Tuernummer).TrimEnd(); //Straße, Hausnummer...
            c.Unternehmer_PLZ = Mandant.PLZ;
            c.Unternehmer_Ort = Mandant.Ort;
            c.Unternehmer_Telefon = Mandant.Telefon;


            #region Für Abgabejahr und Abgabemonat bzw. Abgabequartal
            // The year always comes from the end date.
            c.AbgabeJahr = UVAZRBis.Year;

            // Equal months are treated as a monthly return. Otherwise, only the four exact
            // calendar quarters set AbgabeQuartal, and any other range sets neither field.
            if (UVAZRVon.Month == UVAZRBis.Month)
            {
                //Abgabemonat
                c.AbgabeMonat = cHelper.VarToShort(UVAZRVon.Month);
            }
            else
            {
                if (UVAZRVon.Month == 1 && UVAZRVon.Day == 1 &&
                    UVAZRBis.Month == 3 && UVAZRBis.Day == 31)
                {
                    //1. Quartal (01.01 - 31.03)
                    c.AbgabeQuartal = 1;
                }
                else if (UVAZRVon.Month == 4 && UVAZRVon.Day == 1 &&
                         UVAZRBis.Month == 6 && UVAZRBis.Day == 30)
                {
                    //2. Quartal (01.04 - 30.06)
                    c.AbgabeQuartal = 2;
                }
                else if (UVAZRVon.Month == 7 && UVAZRVon.Day == 1 &&
                         UVAZRBis.Month == 9 && UVAZRBis.Day == 30)
                {
                    //3. Quartal (01.07 - 30.09)
                    c.AbgabeQuartal = 3;
                }
                else if (UVAZRVon.Month == 10 && UVAZRVon.Day == 1 &&
                         UVAZRBis.Month == 12 && UVAZRBis.Day == 31)
                {
                    //4. Quartal (01.10 - 31.12)
                    c.AbgabeQuartal = 4;
                }
            }
            #endregion

            #region KZ 39 DE
            // Must run before the prepayment call below, which subtracts kennziffer(39).Steuer.
            // The same value is later written to the form as Steuer_39.
            kennziffer(39).Steuer = this.Ziffer039DE;

            #endregion

            #region U30 Vorauszahlung
            // Computes the tax on KZ 81, 51, 86, 89, 97, 93 and 46 and the sums 61 and 67, writing
            // all of them into Kennziffern. The Steuer fields read afterwards, such as Steuer_81,
            // Steuer_61 and Steuer_67, depend on this call having run first.
            double UVA_Vorauszahlung = this.UStVAVorauszahlung_DE();
            c.GesamtSumme1 = UVA_Vorauszahlung;
            #endregion

            c.Berichtigte_Anmeldung = BerichtigteUVA;

            #region Kz 41
            // Math.Truncate drops the cents toward zero: 1234.99 becomes 1234 and -5.70 becomes
            // -5. All KZ_ base fields below are truncated the same way, while the Steuer_ fields
            // keep their cents.
            c.KZ_41 = Math.Truncate(kennziffer(41).Betrag);
            #endregion

            #region Kz 44
            c.KZ_44 = Math.Truncate(kennziffer(44).Betrag);
            #endregion

            #region Kz 49
            c.KZ_49 = Math.Truncate(kennziffer(49).Betrag);
            #endregion

            #region Kz 43
            c.KZ_43 = Math.Truncate(kennziffer(43).Betrag);
            #endregion

            #region Kz 48
            c.KZ_48 = Math.Truncate(kennziffer(48).Betrag);
            #endregion

            #region Kz 81
            c.KZ_81 = Math.Truncate(kennziffer(81).Betrag);
            #endregion

            #region Steuer 81
            // Reads the value UStVAVorauszahlung_DE has just set, passed on without truncation.
            c.Steuer_81 = kennziffer(81).Steuer;
            #endregion

            #region Kz 86
            c.KZ_86 = Math.Truncate(kennziffer(86).Betrag);
            #endregion

            #region Steuer 86
            c.Steuer_86 = kennziffer(86).Steuer;
            #endregion

            #region Kz 87
            c.KZ_87 = Math.Truncate(kennziffer(87).Betrag);
            #endregion

            #region Kz 35
            c.KZ_35 = Math.Truncate(kennziffer(35).Betrag);
            #endregion

            #region Steuer 36
            c.Steuer_36 = kennziffer(36).Steuer;
            #endregion

            #region Kz 77
            c.KZ_77 = Math.Truncate(kennziffer(77).Betrag);
            #endregion

            #region Kz 76
            c.KZ_76 = Math.Truncate(kennziffer(76).Betrag);
            #endregion

            #region Steuer 80
            c.Steuer_80 = kennziffer(80).Steuer;
            #endregion

            #region Kz 91
            c.KZ_91 = Math.Truncate(kennziffer(91).Betrag);
            #endregion

            #region Kz 89
            c.KZ_89 = Math.Truncate(kennziffer(89).Betrag);
            #endregion

            #region Steuer 89
            c.Steuer_89 = kennziffer(89).Steuer;
            #endregion

            #region Kz 93
            c.KZ_93 = Math.Truncate(kennziffer(93).Betrag);
            #endregion

            #region Steuer 93
            c.Steuer_93 = kennziffer(93).Steuer;
            #endregion

            #region Kz 90
            c.KZ_90 = Math.Truncate(kennziffer(90).Betrag);
            #endregion

            #region Kz 95
            c.KZ_95 = Math.Truncate(kennziffer(95).Betrag);
            #endregion

            #region Steuer 98
            c.Steuer_98 = kennziffer(98).Steuer;
            #endregion

            #region Kz 94
            c.KZ_94 = Math.Truncate(kennziffer(94).Betrag);
            #endregion

            #region Steuer 96
            c.Steuer_96 = kennziffer(96).Steuer;
            #endregion

            #region Kz 42
            c.KZ_42 = Math.Truncate(kennziffer(42).Betrag);
            #endregion

            #region Kz 60
            c.KZ_60 = Math.Truncate(kennziffer(60).Betrag);
            #endregion

            #region Kz 21
            c.KZ_21 = Math.Truncate(kennziffer(21).Betrag);
            #endregion

            #region Kz 45
            c.KZ_45 = Math.Truncate(kennziffer(45).Betrag);
            #endregion

            #region Kz 46
            c.KZ_46 = Math.Truncate(kennziffer(46).Betrag);
            #endregion

            #region Steuer 47
            // The form field Steuer_47 takes the Steuer of entry 46, which UStVAVorauszahlung_DE
            // set to 19 % of the whole-euro base of KZ 46.
            c.Steuer_47 = kennziffer(46).Steuer;
            #endregion

            #region Kz 73
            c.KZ_73 = Math.Truncate(kennziffer(73).Betrag);
            #endregion

            #region Steuer 74
            c.Steuer_74 = kennziffer(74).Steuer;
            #endregion

            #region Kz 84
            c.KZ_84 = Math.Truncate(kennziffer(84).Betrag);
            #endregion

            #region Steuer 85
            c.Steuer_85 = kennziffer(85).Steuer;
            #endregion

            #region Steuer 66
            c.Steuer_66 = kennziffer(66).Steuer;
            #endregion

            #region Steuer 61
            c.Steuer_61 = kennziffer(61).Steuer;
            #endregion

            #region Steuer 62
            c.Steuer_62 = kennziffer(62).Steuer;
            #endregion

            #region Steuer 67
            c.Steuer_67 = kennziffer(67).Steuer;
            #endregion

            #region Steuer 63
            c.Steuer_63 = kennziffer(63).Steuer;
            #endregion

            #region Steuer 64
            c.Steuer_64 = kennziffer(64).Steuer;
            #endregion

            #region Steuer 59
            c.Steuer_59 = kennziffer(59).Steuer;
            #endregion

            #region Steuer 65
            c.Steuer_65 = kennziffer(65).Steuer;
            #endregion

            #region Steuer 69
            c.Steuer_69 = kennziffer(69).Steuer;
            #endregion

            #region Steuer 39 DE
            c.Steuer_39 = kennziffer(39).Steuer;
            #endregion

            #region Steuer 83
            // The prepayment appears twice on the form, here and in GesamtSumme1.
            c.Steuer_83 = UVA_Vorauszahlung;
            #endregion

            #region Kz 29
            c.KZ_29 = this.VerrechnungErstattungsbetragDE;
            #endregion

            #region Kz 26
            c.KZ_26 = this.EinzugsermaechtigungWiederrufenDE;
            #endregion

            #region Kz 23
            c.KZ_23 = this.WeitereAngabenDE;
            #endregion

            #region Steuerliche Vertretung
            c.Steuerliche_Vertretung_Datenlieferant = this.ElsterDatenlieferantSteuerlicheVertretung;
            c.Steuerliche_Vertretung_Vor_Zuname = this.SteuerlicheVertretungFirmenname; //z.B. Vor- und Zuname
            c.Steuerliche_Vertretung_Zusatz = this.SteuerlicheVertretungZusatz; //z.B. Zusatz zu Firmenname
            c.Steuerliche_Vertretung_StrasseNr = this.SteuerlicheVertretungStrasse; //Straße, Hausnummer...
            c.Steuerliche_Vertretung_PLZ = this.SteuerlicheVertretungPLZ;
            c.Steuerliche_Vertretung_Ort = this.SteuerlicheVertretungOrt;
            #endregion

            // Takes the current system date and time when the form is built.
            c.Datum_UST = DateTime.Now; //für Textfeld "An Änderung offensichtlicher Unrichtigkeiten kann...

            c.UnlockKey = "<USt1A_DE_UNLOCK_KEY>";
            c.Verzeichnis_Basis_Pdf = FormularVerzeichnis;
            c.Verzeichnis_Erstelltes_PDf = System.IO.Path.GetTempPath();
            // A fixed file name, so every DE form is written under the same name in the temp
            // directory.
            c.Datei_Erstelltes_PDF = "tmpU30DE.pdf";

            string pdfdateiname = string.Empty;
            // Same success check as for the AT form: a non-zero return from Create_Pdf raises an
            // exception.
            if (c.Create_Pdf(ref pdfdateiname, true, 0) != 0)
                throw new Exception("Fehler beim Erstellen der PDF Datei!");
            return pdfdateiname;

            #endregion
        }

        /// <summary>
        /// Deutschland: Vorauszahlung für Zeitraum
        /// </summary>
        /// <returns></returns>
        public double UStVAVorauszahlung_DE()
        {
            // Each base is truncated to whole euros before the rate is applied, and the result is
            // rounded to two decimals. For example, 1234.99 in KZ 81 becomes 1234 * 0.19 = 234.46.
            kennziffer(81).Steuer = cHelper.Round(Math.Truncate(kennziffer(81).Betrag) * 0.19, 2);
            kennziffer(51).Steuer = cHelper.Round(Math.Truncate(kennziffer(51).Betrag) * 0.16, 2);
            kennziffer(86).Steuer = cHelper.Round(Math.Truncate(kennziffer(86).Betrag) * 0.07, 2);
            kennziffer(89).Steuer = cHelper.Round(Math.Truncate(kennziffer(89).Betrag) * 0.19, 2);
            kennziffer(97).Steuer = cHelper.Round(Math.Truncate(kennziffer(97).Betrag) * 0.16, 2);
            kennziffer(93).Steuer = cHelper.Round(Math.Truncate(kennziffer(93).Betrag) * 0.07, 2);
            kennziffer(46).Steuer = cHelper.Round(Math.Truncate(kennziffer(46).Betrag) * 0.19, 2);
            // KZ 61 collects the tax of 89, 93, 98 and 96, and KZ 67 collects that of 74, 85 and
            // 46. Both sums must come after the lines above that set 89, 93 and 46.
            kennziffer(61).Steuer = cHelper.Round(kennziffer(89).Steuer + kennziffer(93).Steuer + kennziffer(98).Steuer + kennziffer(96).Steuer, 2);
            kennziffer(67).Steuer = cHelper.Round(kennziffer(74).Steuer + kennziffer(85).Steuer + kennziffer(46).Steuer, 2);

            // Adds the taxes of 81, 86, 36, 80, 89, 93, 98 and 96 and KZ 69, and subtracts 66, 61,
            // 62, 63, 64, 59 and KZ 39. For example, a KZ 81 tax of 234.46 with a KZ 66 tax of 100
            // and everything else zero gives 134.46.
            double Ergebnis = cHelper.Round(kennziffer(81).Steuer + kennziffer(86).Steuer + kennziffer(36).Steuer + kennziffer(80).Steuer + kennziffer(89).Steuer + kennziffer(93).Steuer + kennziffer(98).Steuer + kennziffer(96).Steuer - kennziffer(66).Steuer - kennziffer(61).Steuer - kennziffer(62).Steuer - kennziffer(63).Steuer - kennziffer(64).Steuer - kennziffer(59).Steuer + kennziffer(69).Steuer - kennziffer(39).Steuer, 2);
            return Ergebnis;
        }

        /// <summary>
        /// Österreich: Vorauszahlung für Zeitraum
        /// </summary>
        /// <returns></returns>
        public double UStVAVorauszahlung_AT()
        {
            // Negating 62, 63 and 67 here and subtracting the copies in the sum below adds their
            // amounts. For example, KZ 62 = 50 gives -50, and minus -50 is +50.
            double Kennziffer62 = kennziffer(62).Betrag * -1;
            double Kennziffer63 = kennziffer(63).Betrag * -1;
            double Kennziffer67 = kennziffer(67).Betrag * -1;

            // Tax per line is base times rate, rounded to two decimals; 1000 in KZ 22 gives
            // 200.00. Unlike the DE calculation, the bases are not truncated. These assignments
            // overwrite any Steuer the entries held before.
            kennziffer(22).Steuer = cHelper.Round(kennziffer(22).Betrag * 0.20, 2);
            kennziffer(29).Steuer = cHelper.Round(kennziffer(29).Betrag * 0.10, 2);
            kennziffer(6).Steuer = cHelper.Round(kennziffer(6).Betrag * 0.13, 2);
            kennziffer(37).Steuer = cHelper.Round(kennziffer(37).Betrag * 0.19, 2);
            kennziffer(52).Steuer = cHelper.Round(kennziffer(52).Betrag * 0.10, 2);
            kennziffer(7).Steuer = cHelper.Round(kennziffer(7).Betrag * 0.07, 2);

            kennziffer(72).Steuer = cHelper.Round(kennziffer(72).Betrag * 0.20, 2);
            kennziffer(73).Steuer = cHelper.Round(kennziffer(73).Betrag * 0.10, 2);
            kennziffer(8).Steuer = cHelper.Round(kennziffer(8).Betrag * 0.13, 2);
            kennziffer(88).Steuer = cHelper.Round(kennziffer(88).Betrag * 0.19, 2);

            if (UVAZRBis.Year <= 2015)
            {
                // KZ 25 and 38 get their tax only for periods ending in 2015 or earlier, and only
                // then are they added to the result below.
                kennziffer(25).Steuer = cHelper.Round(kennziffer(25).Betrag * 0.12, 2);
                kennziffer(38).Steuer = cHelper.Round(kennziffer(38).Betrag * 0.08, 2);
            }

            if (UVAZRBis >= new DateTime(2020, 7, 1) && UVAZRBis <= new DateTime(2021, 12, 31))
            {
                // KZ 9 and 10 are taxed at 5 % only inside the 2020 to 2021 window.
                kennziffer(9).Steuer = cHelper.Round(kennziffer(9).Betrag * 0.05, 2);
                kennziffer(10).Steuer = cHelper.Round(kennziffer(10).Betrag * 0.05, 2);
            }

            // Adds the tax of all rate lines plus KZ 56, 57, 48, 44, 32 and 90. Subtracts 60, 61,
            // 83, 65, 66, 82, 87, 64 and 89 by their Betrag. KZ 62, 63 and 67 enter with a
            // positive sign through the negated copies. For example, KZ 22 = 1000 (tax 200) and KZ
            // 60 = 150 give 50.00.
            double Ergebnis = cHelper.Round(kennziffer(22).Steuer + kennziffer(29).Steuer + kennziffer(6).Steuer + kennziffer(37).Steuer + kennziffer(52).Steuer + kennziffer(7).Steuer + kennziffer(56).Steuer + kennziffer(57).Steuer + kennziffer(48).Steuer + kennziffer(44).Steuer + kennziffer(32).Steuer + kennziffer(72).Steuer + kennziffer(73).Steuer + kennziffer(8).Steuer + kennziffer(88).Steuer - kennziffer(60).Betrag - kennziffer(61).Betrag - kennziffer(83).Betrag - kennziffer(65).Betrag - kennziffer(66).Betrag - kennziffer(82).Betrag - kennziffer(87).Betrag - kennziffer(64).Betrag - kennziffer(89).Betrag - Kennziffer62 - Kennziffer63 - Kennziffer67 + kennziffer(90).Steuer, 2);
            if (UVAZRBis.Year <= 2015)
            {
                Ergebnis = cHelper.Round(Ergebnis + kennziffer(25).Steuer + kennziffer(38).Steuer, 2);
            }

            if (UVAZRBis >= new DateTime(2020, 7, 1) && UVAZRBis <= new DateTime(2021, 12, 31))
            {
                Ergebnis = cHelper.Round(Ergebnis + kennziffer(9).Steuer + kennziffer(10).Steuer, 2);
            }

            return Ergebnis;
        }

        /// <summary>
        /// Formatieren in Landeswährung
        /// </summary>
        /// <param name="wert"></param>
        /// <returns></returns>
        private string formatN2(double wert)
        {
            // The "n2" format uses the current culture's separators and always shows two decimals:
            // 1234.5 becomes "1.234,50" under a German culture.
            return String.Format("{0:n2}", wert);
        }

        private cUVAKennziffer kennziffer(int kzNummer)
        {
            // List.Find returns the first entry with the number, or null if there is none. Entries
            // appended later with the same number are therefore never found while an earlier one
            // exists.
            return Kennziffern.Find(x => x.Kennziffer == kzNummer);
        }

        /// <summary>
        /// eine UVA im XML für HERSTELLERPROGRAMME Version 22
        /// </summary>
        /// <param name="xmldatei">XML-Datei</param>
        /// <param name="produktname">Produktname</param>
        /// <param name="produktversion">Produktversion</param>
        /// <param name="softwareherstellerid">Software Hersteller-ID</param>
        public void ElsterXMLErstellen(string xmldatei, string produktname, string softwareherstellerid, string produktversion, bool webportal)
        {
            // Builds the ELSTER object from client, tax office and representative data. The
            // transmission is never marked as a test and the representative phone is always empty.
            cUVAElsterAktion c = new cUVAElsterAktion
            {
                Testuebermittlung = false,
                Jahr = (UVAZRBis.Year).ToString(),
                SoftwareHerstellerID = softwareherstellerid,
                Produktname = produktname,
                Produktversion = produktversion,
                FinanzamtKuerzel = (Finanzamt.Nummer).ToString(),
                MandantName = Mandant.Firmenname,
                MandantStrasse = Mandant.Strasse,
                MandantPLZ = Mandant.PLZ,
                MandantOrt = Mandant.Ort,
                MandantTelefon = Mandant.Telefon,
                MandantEMail = Mandant.EMailadresse,
                MandantHausnummer = Mandant.Hausnummer,
                SteuerlicheVertretungName = this.SteuerlicheVertretungFirmenname,
                SteuerlicheVertretungStrasse = this.SteuerlicheVertretungStrasse,
                SteuerlicheVertretungOrt = this.SteuerlicheVertretungOrt,
                SteuerlicheVertretungTelefon = string.Empty,
                SteuerlicheVertretungVerwenden = this.ElsterDatenlieferantSteuerlicheVertretung,
                Steuernummer = Mandant.SteuernummerKomplettOhneSonderzeichen()
            };

            // The "{0:0#}" format pads the month to two digits, so March gives "03". Exact
            // calendar quarters map to "41" to "44", and any other range leaves Zeitraum unset.
            if ((UVAZRVon.Month).Equals(UVAZRBis.Month))
                c.Zeitraum = string.Format("{0:0#}", UVAZRBis.Month);
            else
            {
                if (UVAZRVon.Month == 1 && UVAZRVon.Day == 1 && UVAZRBis.Month == 3 && UVAZRBis.Day == 31)
                {
                    //1. Quartal (01.01 - 31.03)
                    c.Zeitraum = "41";
                }
                else if (UVAZRVon.Month == 4 && UVAZRVon.Day == 1 && UVAZRBis.Month == 6 && UVAZRBis.Day == 30)
                {
                    //2. Quartal (01.04 - 30.06)
                    c.Zeitraum = "42";
                }
                else if (UVAZRVon.Month == 7 && UVAZRVon.Day == 1 && UVAZRBis.Month == 9 && UVAZRBis.Day == 30)
                {
                    //3. Quartal (01.07 - 30.09)
                    c.Zeitraum = "43";
                }
                else if (UVAZRVon.Month == 10 && UVAZRVon.Day == 1 && UVAZRBis.Month == 12 && UVAZRBis.Day == 31)
                {
                    //4. Quartal (01.10 - 31.12)
                    c.Zeitraum = "44";
                }
            }

            // The boolean flags are written as 1 for true and 0 for false.
            c.AddKZ(10, this.BerichtigteUVA == false ? 0 : 1);
            c.AddKZ(21, Math.Truncate(kennziffer(21).Betrag));
            c.AddKZ(23, this.WeitereAngabenDE == false ? 0 : 1);
            c.AddKZ(26, this.EinzugsermaechtigungWiederrufenDE == false ? 0 : 1);
            c.AddKZ(29, this.VerrechnungErstattungsbetragDE == false ? 0 : 1);
            c.AddKZ(35, kennziffer(35).Betrag);
            // Some XML numbers take their value from another entry: 36 from the Steuer of entry 35
            // (truncated), 47 from 46, 74 from 73, 80 from 76, 85 from 84, 96 from 94 and 98 from
            // 95.
            c.AddKZ(36, Math.Truncate(kennziffer(35).Steuer));
            c.AddKZ(39, kennziffer(39).Steuer);
            c.AddKZ(41, Math.Truncate(kennziffer(41).Betrag));
            c.AddKZ(42, Math.Truncate(kennziffer(42).Betrag));
            c.AddKZ(43, Math.Truncate(kennziffer(43).Betrag));
            c.AddKZ(44, Math.Truncate(kennziffer(44).Betrag));
            c.AddKZ(45, Math.Truncate(kennziffer(45).Betrag));
            c.AddKZ(46, Math.Truncate(kennziffer(46).Betrag));
            c.AddKZ(47, kennziffer(46).Steuer);
            c.AddKZ(48, Math.Truncate(kennziffer(48).Betrag));
            c.AddKZ(49, Math.Truncate(kennziffer(49).Betrag));
            c.AddKZ(59, kennziffer(59).Steuer);
            c.AddKZ(60, Math.Truncate(kennziffer(60).Betrag));
            c.AddKZ(61, kennziffer(61).Steuer);
            c.AddKZ(62, kennziffer(62).Steuer);
            c.AddKZ(63, kennziffer(63).Steuer);
            c.AddKZ(64, kennziffer(64).Steuer);
            c.AddKZ(65, kennziffer(65).Steuer);
            c.AddKZ(66, kennziffer(66).Steuer);
            c.AddKZ(67, kennziffer(67).Steuer);
            c.AddKZ(69, kennziffer(69).Steuer);
            c.AddKZ(73, Math.Truncate(kennziffer(73).Betrag));
            c.AddKZ(74, kennziffer(73).Steuer);
            c.AddKZ(76, Math.Truncate(kennziffer(76).Betrag));
            c.AddKZ(77, Math.Truncate(kennziffer(77).Betrag));
            c.AddKZ(80, kennziffer(76).Steuer);
            c.AddKZ(81, Math.Truncate(kennziffer(81).Betrag));
            // The prepayment is computed only at this point. It rewrites Steuer on entries
            // including 46, 61 and 67, whose values were already added to the XML above as they
            // stood before this call.
            c.AddKZ(83, this.UStVAVorauszahlung_DE());
            c.AddKZ(84, Math.Truncate(kennziffer(84).Betrag));
            c.AddKZ(85, kennziffer(84).Steuer);
            c.AddKZ(86, Math.Truncate(kennziffer(86).Betrag));
            c.AddKZ(87, Math.Truncate(kennziffer(87).Betrag));
            c.AddKZ(89, Math.Truncate(kennziffer(89).Betrag));
            c.AddKZ(90, Math.Truncate(kennziffer(90).Betrag));
            c.AddKZ(91, Math.Truncate(kennziffer(91).Betrag));
            c.AddKZ(93, Math.Truncate(kennziffer(93).Betrag));
            c.AddKZ(94, Math.Truncate(kennziffer(94).Betrag));
            c.AddKZ(95, Math.Truncate(kennziffer(95).Betrag));
            c.AddKZ(96, kennziffer(94).Steuer);
            c.AddKZ(98, kennziffer(95).Steuer);
            // Periods ending after 2020 use the newer XML writer, which also takes the webportal
            // flag. Earlier periods use the older writer, and the flag is not passed on.
            if (UVAZRBis.Year > 2020)
                c.UVAElsterXML_ab2021(xmldatei, webportal);
            else
                c.UVAElsterXML_bis2020(xmldatei);
        }
        #endregion
    }
}
