/*
 * Writes a list of general ledger accounts to a semicolon-separated UTF-8 file in one of two
 * layouts: a seven-column BMD layout or a fifteen-column RZL layout, chosen by the buchhaltung
 * argument. The async entry method writes a header line and then one line per account. Each line
 * is built by SchreibeBMDExportzeile or SchreibeRZLExportzeile, which call small helpers that map
 * the account type and tax settings onto the target system's codes. The row builders share two
 * instance fields with the loop: fehlerhafteZeile tells it whether the line just built is data or
 * an error message, and protokolltext collects those messages for the caller. Several helpers load
 * joined records and write values such as UStSatz back onto the account, so later fields depend on
 * helpers that were called earlier.
 */
using QuavoLix;
using QuavoLix.Core;
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Threading.Tasks;

namespace PribeRel.ImportExport
{
    public sealed class cSachkontenExportFremdbuchhaltungAktion
    {
        /// <summary>
        /// Holds the line currently being built; the loop resets it before each account.
        /// </summary>
        private string exportzeile = string.Empty;
        /// <summary>
        /// Error messages of failed rows, appended one after another. It is not cleared between
        /// calls, so it collects messages over the life of the instance.
        /// </summary>
        private string protokolltext = string.Empty;
        /// <summary>
        /// Set by a row builder when its catch block ran; the loop reads it right after the call to
        /// decide between the file and the protocol.
        /// </summary>
        private bool fehlerhafteZeile = false;

        /// <summary>
        /// Runs the whole export on a thread-pool thread and returns the collected error messages,
        /// which are empty when every account was written. Each element of konten is cast to
        /// cSachkonto in the loop. An empty list yields a file with only the header line and no
        /// progress reports.
        /// </summary>
        public async Task<string> ExportSachkontenFremdbuchhaltungAsync(string dateiname, cBuchenFremdbuchhaltungAktion.enFremdbuchhaltung buchhaltung, List<cDatabaseObject> konten, IProgress<string> progress)
        {
            await Task.Run(() =>
            {
                // FileMode.Create replaces an existing file; FileShare.Read lets other processes
                // read the file while it is being written.
                using (FileStream fs = new FileStream(dateiname, FileMode.Create, FileAccess.ReadWrite, FileShare.Read))
                {
                    Encoding enc = new UTF8Encoding(true); // Preamble verhindert Verlust im letzten Buchstaben

                    int count = 1;
                    using (StreamWriter sr = new StreamWriter(fs, enc))
                    {
                        sr.Flush();

                        //Fixzeile schreiben
                        if (buchhaltung == cBuchenFremdbuchhaltungAktion.enFremdbuchhaltung.BMDNTCS) sr.WriteLine("Kontonummer;Kontobezeichnung;Kontoart;Kontoklasse;Steuercode;Steuersatz;ANBUKennzeichen");
                        else sr.WriteLine("Kontonummer;Kontenart;1. Textzeile;2. Textzeile;KER-Gliederung;RLG-Gliederung Soll;RLG-Gliederung Haben;USt-Land;USt-Code;USt-Sondercode;USt-Prozentsatz;OP-Verwaltung;Kennziffer E1a;Kennziffer K1; Kennziffer E6");

                        foreach (cSachkonto konto in konten)
                        {
                            fehlerhafteZeile = false;
                            exportzeile = string.Empty;
                            // The 3rd of 4 accounts reports 75.00 %; the number is formatted with
                            // the current thread's culture.
                            progress.Report($"Exportiere {count} Objekte von {konten.Count} ({string.Format("{0:n2}", ((double)count / (double)konten.Count * 100))} %)");

                            if (buchhaltung == cBuchenFremdbuchhaltungAktion.enFremdbuchhaltung.BMDNTCS) exportzeile = SchreibeBMDExportzeile(konto);
                            else exportzeile = SchreibeRZLExportzeile(konto);

                            // A failed account produces no line in the file; its message goes only
                            // into the protocol text.
                            if (!fehlerhafteZeile)
                                sr.WriteLine(exportzeile);
                            else
                                protokolltext += exportzeile;

                            count++;
                        }
                    }
                }
            });

            return protokolltext;
        }

        #region BMD
        /// <summary>
        /// Any exception from the helpers or the joined loads, including Substring on an empty
        /// account number, turns the result into an error message and sets fehlerhafteZeile.
        /// </summary>
        private string SchreibeBMDExportzeile(cSachkonto konto)
        {
            string zeigeByte;

            try
            {
                string kontoart = ermittleBMDKontoart(konto);
                // The account class is the first character of the account number, so 4400 gives 4.
                string klasse = konto.Kontonummer.Substring(0, 1);
                // Must run before the format call: it loads the tax record and stores its rate in
                // konto.UStSatz, which becomes the sixth field.
                string stc = ermittleBMDSteuercode(konto);
                string anbu = ermittleBMDANBUKennzeichen(konto);

                zeigeByte = string.Format("{0};{1};{2};{3};{4};{5};{6}", konto.Kontonummer, konto.Bezeichnung, kontoart, klasse, stc, konto.UStSatz, anbu);
            }
            catch (Exception ex)
            {
                fehlerhafteZeile = true;
                zeigeByte = "Fehler beim Exportieren des Kontos " + konto.Kontonummer + "! " + ex.Message;
            }

            return zeigeByte;
        }

        /// <summary>
        /// Maps the account type to BMD: 3 becomes 4 and 4 becomes 3. Every other value becomes 2
        /// when the linked debit classification is flagged Passiva, else 1. As a side effect it
        /// stores that classification's name in GKZSollBezeichnung.
        /// </summary>
        private string ermittleBMDKontoart(cSachkonto konto)
        {
            switch (konto.Sachkontoart)//Bei BMD bedeutet 3 Aufwand / 4 Ausgang. In exFiBu 3 Anlage / 4 ERM. Bei RZL 3 Anlage / 2 Aufwand
            {
                case 3:
                    return "4";
                case 4:
                    return "3";
                default://1 Soll
                    {
                        if (konto.Gliederungskennzahl_Soll.HasValue)
                        {
                            cGliederungskennzahlBilanz gkz = (cGliederungskennzahlBilanz)konto.LoadJoinedObject("Gliederungskennzahl_Soll", "Nr", typeof(cGliederungskennzahlBilanz));
                            konto.GKZSollBezeichnung = gkz.Bezeichnung;

                            if (gkz.Passiva) return "2";
                            else return "1";
                        }
                        else
                            return "1";
                    }
            }
        }
        /// <summary>
        /// Chooses the BMD tax code from konto.Typ, the type of the linked tax record (0 when none
        /// is linked) and further flags. For Typ 1, tax type 2 and Umsatzsteuerkennzahl 21, the
        /// result is 27, or 73 with Eigenverbrauch. Any Typ other than 0 or 1 gives 0.
        /// </summary>
        private string ermittleBMDSteuercode(cSachkonto konto)
        {
            string stCode;
            int ust_typ = 0;

            if (konto.USt.HasValue)
            {
                cUSt ust = (cUSt)konto.LoadJoinedObject("USt", "Nr", typeof(cUSt));
                konto.UStSatz = ust.Satz;
                ust_typ = ust.Typ;
            }

            switch (konto.Typ)
            {
                case 0:
                    {
                        switch (ust_typ)
                        {
                            //EGBauleistungen
                            case 1:
                            case 3:
                                // Tax types 1 and 3 both defer to the per-country lookup, which
                                // depends on the linked input tax account.
                                stCode = ermittleBMDSteuercodeVSTBauleistungenEG(konto);
                                break;
                            case 2://EGVerkaufLand
                                stCode = "80";
                                break;
                            default:
                                stCode = "2";
                                break;
                        }
                        break;
                    }
                case 1:
                    {
                        switch (ust_typ)
                        {
                            //USt20
                            case 1:
                                if (konto.Eigenverbrauch) stCode = "73";
                                else stCode = "7";
                                break;
                            //EGVerkaufLand
                            case 2:
                                switch (konto.Umsatzsteuerkennzahl)
                                {
                                    //Reverse-Charge-System (Verkauf von Elektro- und Elektronikschrott sowie Schrott aus Edelmetallen / Dentalemetallen)
                                    case 11:
                                        stCode = "5";
                                        break;
                                    case 21:
                                        if (konto.Eigenverbrauch) stCode = "73";
                                        else stCode = "27";
                                        break;
                                    default:
                                        stCode = "81";
                                        break;
                                }
                                break;
                            // For tax types other than 1 and 2, Umsatzsteuerkennzahl 21 selects 73
                            // or 27 depending on Eigenverbrauch; any other value gives 12 or 1.
                            default:
                                if (konto.Eigenverbrauch)
                                {
                                    if ((int?)konto.Umsatzsteuerkennzahl == 21) stCode = "73";
                                    else stCode = "12";
                                }
                                else
                                {
                                    if ((int?)konto.Umsatzsteuerkennzahl == 21) stCode = "27";
                                    else stCode = "1";
                                }
                                break;
                        }
                    }
                    break;
                default:
                    stCode = "0";
                    break;
            }

            return stCode;
        }

        /// <summary>
        /// Picks a pair of codes by Umsatzsteuerkennzahl and takes the first of the pair when the
        /// linked input tax account has Nicht_abziehbar_ReverseCharge set; code 8 always gives 9.
        /// An unlisted code returns an empty string, so the Steuercode field is left empty.
        /// </summary>
        private string ermittleBMDSteuercodeVSTBauleistungenEG(cSachkonto konto)
        {
            string stCode = string.Empty;

            cSachkonto vstKonto = (cSachkonto)konto.LoadJoinedObject("VSt_verbuchen_auf_Konto", "Nr", typeof(cSachkonto));

            switch (konto.Umsatzsteuerkennzahl)
            {
                case 48://AT 20%
                    if (vstKonto.Nicht_abziehbar_ReverseCharge) stCode = "28";
                    else stCode = "29";
                    break;
                case 44://DE 19%
                    if (vstKonto.Nicht_abziehbar_ReverseCharge) stCode = "22";
                    else stCode = "23";
                    break;
                case 57://FR 20%
                    if (vstKonto.Nicht_abziehbar_ReverseCharge) stCode = "18";
                    else stCode = "19";
                    break;
                case 32://IT 22% 
                    if (vstKonto.Nicht_abziehbar_ReverseCharge) stCode = "58";
                    else stCode = "59";
                    break;
                case 8://LUX 17% 
                    stCode = "9";
                    break;
                case 72://GR 24%
                case 73://CZ 21%
                case 75://LUX 17%
                case 88://DK 25%
                    if (vstKonto.Nicht_abziehbar_ReverseCharge) stCode = "8";
                    else stCode = "9";
                    break;
            }

            return stCode;
        }

        /// <summary>
        /// Writes 1 for accounts flagged AfaKonto, otherwise 0.
        /// </summary>
        private string ermittleBMDANBUKennzeichen(cSachkonto konto)
        {
            if (konto.AfaKonto) return "1";
            else return "0";
        }
        #endregion
        #region RZL

        /// <summary>
        /// Builds the fifteen RZL fields, each followed by a semicolon, so every line ends in one.
        /// The joined classification and tax records are loaded first and copied onto the account,
        /// because the helpers and format calls below read GKZKer, GKZSoll, GKZHaben and UStSatz
        /// from it. An absent link leaves the property as it was. Errors are handled as in the BMD
        /// builder.
        /// </summary>
        private string SchreibeRZLExportzeile(cSachkonto konto)
        {
            string zeigeByte;

            try
            {
                int ust_typ = 0;

                if (konto.Gliederungskennzahl_KER.HasValue)
                {
                    cGliederungskennzahlKER gkz = (cGliederungskennzahlKER)konto.LoadJoinedObject("Gliederungskennzahl_KER", "Nr", typeof(cGliederungskennzahlKER));
                    konto.GKZKer = gkz.GKZNr;
                }
                if (konto.Gliederungskennzahl_Soll.HasValue)
                {
                    cGliederungskennzahlBilanz gkz = (cGliederungskennzahlBilanz)konto.LoadJoinedObject("Gliederungskennzahl_Soll", "Nr", typeof(cGliederungskennzahlBilanz));
                    konto.GKZSoll = gkz.GKZNr;
                }
                if (konto.Gliederungskennzahl_Haben.HasValue)
                {
                    cGliederungskennzahlBilanz gkz = (cGliederungskennzahlBilanz)konto.LoadJoinedObject("Gliederungskennzahl_Haben", "Nr", typeof(cGliederungskennzahlBilanz));
                    konto.GKZHaben = gkz.GKZNr;
                }
                if (konto.USt.HasValue)
                {
                    cUSt ust = (cUSt)konto.LoadJoinedObject("USt", "Nr", typeof(cUSt));
                    konto.UStSatz = ust.Satz;
                    ust_typ = ust.Typ;
                }

                int kontoart = ermittleRZLKontoart(konto);
                int stCode = ermittleRZLUStCode(konto, ust_typ);
                string stProzent = ermittleRZLUStProzentsatz(konto);
                string stSondercode = ermittleRZLUStSondercode(konto, ust_typ);
                string textzeile2 = ermittleTextzeile2(konto);

                // The name is split into two text fields of at most 40 characters each, the second
                // coming from ermittleTextzeile2.
                zeigeByte = string.Format("{0};{1};{2};{3};", konto.Kontonummer, kontoart, konto.Bezeichnung.Length > 40 ? konto.Bezeichnung.Substring(0, 40) : konto.Bezeichnung, textzeile2);
                // The literal 1 fills the USt-Land column; the OP column is J for KrediSachkonto
                // accounts and empty otherwise.
                zeigeByte += string.Format("{0};{1};{2};1;{3};{4};{5};{6};", konto.GKZKer, konto.GKZSoll, konto.GKZHaben, stCode, stSondercode, stProzent, konto.KrediSachkonto ? "J" : "");
                zeigeByte += konto.GKZ_E1a + ";" + konto.GKZ_K1 + ";" + konto.GKZ_E6a + ";";
            }
            catch (Exception ex)
            {
                fehlerhafteZeile = true;
                zeigeByte = "Fehler beim Exportieren des Kontos " + konto.Kontonummer + "! " + ex.Message;
            }

            return zeigeByte;
        }
        /// <summary>
        /// Returns characters 40 to 79 of the name. A 55-character name gives its last 15; a
        /// 95-character name gives 40 characters and its last 15 are not exported. A name of 40
        /// characters or fewer gives an empty string.
        /// </summary>
        private string ermittleTextzeile2(cSachkonto konto)
        {
            if (konto.Bezeichnung.Length > 40)
            {
                if (konto.Bezeichnung.Length > 80) return konto.Bezeichnung.Substring(40, 40);
                else return konto.Bezeichnung.Substring(40, konto.Bezeichnung.Length - 40);
            }
            else return string.Empty;
        }
        /// <summary>
        /// Unlike the BMD mapping, every type other than 3 or 4 becomes 2, without looking at the
        /// balance classification.
        /// </summary>
        private int ermittleRZLKontoart(cSachkonto konto)
        {
            switch (konto.Sachkontoart)//Bei BMD bedeutet 3 Aufwand / 4 Ausgang. In exFiBu 3 Anlage / 4 ERM. Bei RZL 3 Anlage / 2 Aufwand
            {
                case 3:
                    return 4;
                case 4:
                    return 3;
                default://1 Soll
                    return 2;
            }
        }
        /// <summary>
        /// Maps Typ and the tax type to the RZL tax code; for Typ 0 with tax type 3, the linked
        /// input tax account decides between 4 and 5. Any Typ other than 0 or 1 gives 0.
        /// </summary>
        private int ermittleRZLUStCode(cSachkonto konto, int ustTyp)
        {
            switch (konto.Typ)
            {
                case 0:
                    {
                        switch (ustTyp)
                        {
                            //USt20
                            case 1:
                                return 3;
                            case 2://EGVerkaufLand
                                return 0;
                            case 3:
                                cSachkonto vstKonto = (cSachkonto)konto.LoadJoinedObject("VSt_verbuchen_auf_Konto", "Nr", typeof(cSachkonto));
                                if (vstKonto.Nicht_abziehbar_ReverseCharge) return 4;
                                return 5;
                            default:
                                return 1;
                        }
                    }
                case 1:
                    {
                        switch (ustTyp)
                        {
                            //USt20
                            case 1:
                                return 2;
                            //EGVerkaufLand
                            case 2:
                                if ((int?)konto.Umsatzsteuerkennzahl == 21) return 2;
                                else return 0;
                            default:
                                return 2;
                        }
                    }
                default:
                    return 0;
            }
        }
        /// <summary>
        /// Relies on UStSatz having been copied from the tax record beforehand. Only a rate of 20
        /// on a Typ 1 account whose USt link is 1 gives 02; otherwise the rate itself is written,
        /// so 10 gives 10.
        /// </summary>
        private string ermittleRZLUStProzentsatz(cSachkonto konto)
        {
            if (konto.UStSatz == 20 && konto.Typ == 1 && konto.USt == 1) return "02";
            else return konto.UStSatz.ToString();
        }
        /// <summary>
        /// Tax type 1 gives 03 only for Sachkontoart 3 when Dreiecksgeschaeft is set on the record
        /// loaded through the USt link. Tax type 3 maps Umsatzsteuerkennzahl 21 and 48 to 05 and 32
        /// to 13. Everything else gives 00.
        /// </summary>
        private string ermittleRZLUStSondercode(cSachkonto konto, int ustTyp)
        {
            switch (ustTyp)
            {
                //USt20
                case 1:
                    if (konto.Sachkontoart == 3)
                    {
                        if (((cKonten_Zusatzfelder)konto.LoadJoinedObject("USt", "Nr", typeof(cKonten_Zusatzfelder))).Dreiecksgeschaeft) return "03";
                        else return "00";
                    }
                    else return "00";
                case 3:
                    switch (konto.Umsatzsteuerkennzahl)
                    {
                        //Reverse-Charge-System (Beistellungen durch Subunternehmer im Baugewerbe) / Reverse-Charge-System (Verkauf von Elektro- und Elektronikschrott sowie Schrott aus Edelmetallen / Dentalemetallen)
                        case 21:
                        case 48:
                            return "05";
                        //Steuerschuldumkehr gemäß § 19 Abs 1a erster Satz UStG (= § 30a Abs. 1 Z 1 ErfohrV) – Lieferung land- und forstwirtschaftlicher Erzeugnisse an einen UStPauschalierten  
                        case 32:
                            return "13";
                        default:
                            return "00";
                    }
                default:
                    return "00";
            }
        }
        #endregion
    }
}
