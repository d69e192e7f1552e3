/*
 * Writes two XML files in the ERKLAERUNGS_UEBERMITTLUNG layout: an application file (ERKLAERUNG
 * art VAT) with one KAUF block per purchase row, and a closing file (art VATAB) with contact and
 * bank data, yes/no answers, totals and an optional embedded PDF. Both export methods build a
 * fresh XmlDocument, add the same INFO_DATEN header, fill ALLGEMEINE_DATEN and save to the given
 * path at the very end. The closing export first loads an application file through
 * antragdateiAuslesen and takes its period, country, purchase count and summed BMG_K amounts from
 * it, so that file has to exist before the closing file can be made. No state is kept between
 * calls.
 */
using QuavoLix;
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using System.Xml;

namespace PribeRel.VAT
{
    /// <summary>
    /// Holds no fields; every method works only on its parameters and on the files it reads or
    /// writes, so one instance can serve any number of exports.
    /// </summary>
    public sealed class cVATFinanzOnlineAktion
    {
        /// <summary>
        /// Builds the application document top-down and writes it only in the single Save at the
        /// end, so an exception in any step (for example a null land, sprache or vatZeilen) means
        /// this call writes no file. Every row of vatZeilen becomes one KAUF element; an empty list
        /// gives a file with only the header and ALLGEMEINE_DATEN.
        /// </summary>
        public void ExportAntrag(string dateiname, string paketnummer, string steuernummer, string steuernummerUebermittler, int monatVon, int monatBis, int jahr, cVATLand land, cVATSprache sprache, string antragsnummer, List<cVAT_Stammdaten> vatZeilen)
        {
            System.Xml.XmlDocument domDoc = new XmlDocument();
            System.Xml.XmlDeclaration xmldecl;
            // The declaration names iso-8859-1, and XmlDocument.Save takes the output encoding
            // from this declaration when it writes the file.
            xmldecl = domDoc.CreateXmlDeclaration("1.0", "iso-8859-1", null);
            domDoc.AppendChild(xmldecl);
            XmlNode mainNode = domDoc.CreateNode(XmlNodeType.Element, "ERKLAERUNGS_UEBERMITTLUNG", "");
            domDoc.AppendChild(mainNode);
            domDoc.DocumentElement.SetAttribute("xmlns:xsi", "http://www.w3.org/2001/XMLSchema-instance");

            XmlNode xNode = null;
            XmlAttribute newAttribut = null;

            // INFO_DATEN is filled completely before it is appended to the root, and it is
            // appended before ERKLAERUNG, so it ends up as the root's first child.
            XmlNode xnInfoDaten = domDoc.CreateNode(XmlNodeType.Element, "INFO_DATEN", "");

            //PAKET_NR (15)
            //DATUM_ERSTELLUNG (yyyymmdd) ISO 8601
            //UHRZEIT_ERSTELLUNG (hhmmssmm -> mm = Hundertelsekunden) ISO 8601 + 1/100 Sekunden

            xNode = domDoc.CreateNode(XmlNodeType.Element, "ART_IDENTIFIKATIONSBEGRIFF", "");
            xNode.InnerText = "FASTNR";
            xnInfoDaten.AppendChild(xNode);

            xNode = domDoc.CreateNode(XmlNodeType.Element, "IDENTIFIKATIONSBEGRIFF", "");
            xNode.InnerText = steuernummerUebermittler;
            xnInfoDaten.AppendChild(xNode);

            xNode = domDoc.CreateNode(XmlNodeType.Element, "PAKET_NR", "");
            xNode.InnerText = paketnummer;
            xnInfoDaten.AppendChild(xNode);

            xNode = domDoc.CreateNode(XmlNodeType.Element, "DATUM_ERSTELLUNG", "");
            newAttribut = domDoc.CreateAttribute("type");
            newAttribut.InnerText = "datum";
            xNode.Attributes.Append(newAttribut);
            // Uses a custom pattern with a four-digit year, two-digit month and two-digit day
            // joined by hyphens, taken from the local clock.
            xNode.InnerText = string.Format("{0:yyyy-MM-dd}", DateTime.Now);
            xnInfoDaten.AppendChild(xNode);

            xNode = domDoc.CreateNode(XmlNodeType.Element, "UHRZEIT_ERSTELLUNG", "");
            // The standard T specifier uses the current culture's long time pattern, so
            // separators, 12- or 24-hour form and any AM/PM marker depend on the culture the
            // process runs under.
            xNode.InnerText = string.Format("{0:T}", DateTime.Now);
            newAttribut = domDoc.CreateAttribute("type");
            newAttribut.InnerText = "uhrzeit";
            xNode.Attributes.Append(newAttribut);
            xnInfoDaten.AppendChild(xNode);

            // Fixed at 1 because each file carries exactly one ERKLAERUNG element.
            xNode = domDoc.CreateNode(XmlNodeType.Element, "ANZAHL_ERKLAERUNGEN", "");
            xNode.InnerText = "1";
            xnInfoDaten.AppendChild(xNode);

            mainNode.AppendChild(xnInfoDaten);

            // The art attribute VAT marks the file as an application; antragdateiAuslesen later
            // rejects any file whose ERKLAERUNG has a different first attribute value.
            XmlNode xnErklaerung = domDoc.CreateNode(XmlNodeType.Element, "ERKLAERUNG", "");
            newAttribut = domDoc.CreateAttribute("art");
            newAttribut.InnerText = "VAT";
            xnErklaerung.Attributes.Append(newAttribut);
            mainNode.AppendChild(xnErklaerung);

            //SATZNR (18) Beginnend mit 1 in jaufender Reihenfolge
            xNode = domDoc.CreateNode(XmlNodeType.Element, "SATZNR", "");
            xNode.InnerText = "1";
            xnErklaerung.AppendChild(xNode);

            //Allgemeine Daten
            XmlNode xnAllgemeineDaten = domDoc.CreateNode(XmlNodeType.Element, "ALLGEMEINE_DATEN", "");
            xnErklaerung.AppendChild(xnAllgemeineDaten);

            xNode = domDoc.CreateNode(XmlNodeType.Element, "ANBRINGEN", "");
            xNode.InnerText = "VAT";
            xnAllgemeineDaten.AppendChild(xNode);

            // ANTRAGNR is only written when an application number is given; null or an empty
            // string omits the element entirely.
            if (!string.IsNullOrEmpty(antragsnummer))
            {
                xNode = domDoc.CreateNode(XmlNodeType.Element, "ANTRAGNR", "");
                xNode.InnerText = antragsnummer;
                xnAllgemeineDaten.AppendChild(xNode);
            }

            xNode = domDoc.CreateNode(XmlNodeType.Element, "ZRVON", "");
            newAttribut = domDoc.CreateAttribute("type");
            newAttribut.Value = "jahrmonat";
            xNode.Attributes.Append(newAttribut);
            // Period start as year plus zero-padded month: jahr 2024 with monatVon 3 gives
            // 2024-03, monatVon 11 gives 2024-11. Both ends of the period use the same jahr, and
            // the months are not range-checked.
            xNode.InnerText = jahr.ToString() + "-" + string.Format("{0:0#}", monatVon);
            xnAllgemeineDaten.AppendChild(xNode);

            xNode = domDoc.CreateNode(XmlNodeType.Element, "ZRBIS", "");
            newAttribut = domDoc.CreateAttribute("type");
            newAttribut.Value = "jahrmonat";
            xNode.Attributes.Append(newAttribut);
            xNode.InnerText = jahr.ToString() + "-" + string.Format("{0:0#}", monatBis);
            xnAllgemeineDaten.AppendChild(xNode);

            xNode = domDoc.CreateNode(XmlNodeType.Element, "FASTNR", "");
            xNode.InnerText = steuernummer;
            xnAllgemeineDaten.AppendChild(xNode);

            xNode = domDoc.CreateNode(XmlNodeType.Element, "KUNDENINFO", "");
            xNode.InnerText = "VAT";
            xnAllgemeineDaten.AppendChild(xNode);

            xNode = domDoc.CreateNode(XmlNodeType.Element, "EU_LAND", "");
            // EU_LAND holds the country code that antragdateiAuslesen reads back for the closing
            // file.
            xNode.InnerText = land.Kuerzel;
            xnAllgemeineDaten.AppendChild(xNode);

            xNode = domDoc.CreateNode(XmlNodeType.Element, "SPRACHE", "");
            xNode.InnerText = sprache.Kuerzel;
            xnAllgemeineDaten.AppendChild(xNode);

            // Starts at 0 and is incremented before use, so SEQNR_K runs 1, 2, 3 in the order of
            // vatZeilen.
            int seqNr = 0;
            foreach (cVAT_Stammdaten zeile in vatZeilen)
            {
                seqNr++;

                // Each KAUF is attached to ERKLAERUNG straight away, after ALLGEMEINE_DATEN, and
                // its children are appended afterwards; the order of the appends below is the
                // element order in the file.
                XmlNode xnKauf = domDoc.CreateNode(XmlNodeType.Element, "KAUF", "");
                xnErklaerung.AppendChild(xnKauf);
                //SEQNR_K (18) beginnend mit 1, in fortlaufender Reihenfolge
                xNode = domDoc.CreateNode(XmlNodeType.Element, "SEQNR_K", "");
                xNode.InnerText = seqNr.ToString();
                xnKauf.AppendChild(xNode);
                
                xNode = domDoc.CreateNode(XmlNodeType.Element, "BEZNR_K", "");
                xNode.InnerText = zeile.Bezugnummer;
                xnKauf.AppendChild(xNode);
                
                xNode = domDoc.CreateNode(XmlNodeType.Element, "DATUM_K", "");
                xNode.InnerText = string.Format("{0:yyyy-MM-dd}", zeile.BuchungDatum);
                newAttribut = domDoc.CreateAttribute("type");
                newAttribut.Value = "datum";
                xNode.Attributes.Append(newAttribut);
                xnKauf.AppendChild(xNode);

                xNode = domDoc.CreateNode(XmlNodeType.Element, "KLEINBETR_K", "");
                // The boolean is written as J for true and N for false.
                xNode.InnerText = zeile.Kleinbetrag ? "J" : "N";
                xnKauf.AppendChild(xNode);

                xNode = domDoc.CreateNode(XmlNodeType.Element, "UID_K", "");
                xNode.InnerText = zeile.UIDNummer;
                xnKauf.AppendChild(xNode);

                xNode = domDoc.CreateNode(XmlNodeType.Element, "STNR_K", "");
                xNode.InnerText = zeile.Steuernummer;
                xnKauf.AppendChild(xNode);

                xNode = domDoc.CreateNode(XmlNodeType.Element, "NAME_K", "");
                xNode.InnerText = zeile.Name;
                xnKauf.AppendChild(xNode);

                xNode = domDoc.CreateNode(XmlNodeType.Element, "ADR_K", "");
                xNode.InnerText = zeile.Adresse;
                xnKauf.AppendChild(xNode);

                xNode = domDoc.CreateNode(XmlNodeType.Element, "PLZ_K", "");
                xNode.InnerText = zeile.PLZ;
                xnKauf.AppendChild(xNode);

                xNode = domDoc.CreateNode(XmlNodeType.Element, "STADT_K", "");
                xNode.InnerText = zeile.Stadt;
                xnKauf.AppendChild(xNode);

                xNode = domDoc.CreateNode(XmlNodeType.Element, "LAND_K", "");
                // LAND_K takes the country of the whole application rather than a value from the
                // row, so every KAUF in one file has the same LAND_K.
                xNode.InnerText = land.Kuerzel;
                xnKauf.AppendChild(xNode);

                // Zero or more GEGENSTAND blocks per purchase; an empty Gegenstaende collection
                // writes none, while CODE_K is written even when Code is empty.
                foreach (cVAT_Gegenstand g in zeile.Gegenstaende)
                {
                    //Gegenstand (0..n)
                    XmlNode xnGegenstand = domDoc.CreateNode(XmlNodeType.Element, "GEGENSTAND", "");
                    xnKauf.AppendChild(xnGegenstand);
                    //CODE_K (1..1)
                    xNode = domDoc.CreateNode(XmlNodeType.Element, "CODE_K", "");
                    xNode.InnerText = g.Code;
                    xnGegenstand.AppendChild(xNode);
                    //SUBCODE_K (0..1)
                    if (!string.IsNullOrEmpty(g.Subcode))
                    {
                        // Subcode and description are optional: null or empty values leave the
                        // element out instead of writing an empty tag.
                        xNode = domDoc.CreateNode(XmlNodeType.Element, "SUBCODE_K", "");
                        xNode.InnerText = g.Subcode;
                        xnGegenstand.AppendChild(xNode);
                    }
                    //BESCHREIBUNG_K (0..1)
                    if (!string.IsNullOrEmpty(g.Beschreibung))
                    {
                        xNode = domDoc.CreateNode(XmlNodeType.Element, "BESCHREIBUNG_K", "");
                        xNode.InnerText = g.Beschreibung;
                        xnGegenstand.AppendChild(xNode);
                    }
                }

                //GRUNDLAGEN (1..1)
                XmlNode xnGrundlage = domDoc.CreateNode(XmlNodeType.Element, "GRUNDLAGEN", "");
                xnKauf.AppendChild(xnGrundlage);

                //WAEHR_K (1..1)
                xNode = domDoc.CreateNode(XmlNodeType.Element, "WAEHR_K", "");
                // The currency code is derived from the application's country code and is looked
                // up again for every row with the same input.
                xNode.InnerText = cVATWertevorrat.WaehrungskuerzelZuLand(land.Kuerzel);
                xnGrundlage.AppendChild(xNode);

                //BMG_K (1..1)
                xNode = domDoc.CreateNode(XmlNodeType.Element, "BMG_K", "");
                // The custom pattern has no group separator and always two decimals, so the only
                // culture-dependent character is the decimal separator. Replacing a comma with a
                // point gives, under a comma culture, 1234.5 → "1234,50" → "1234.50", and 0 →
                // "0.00".
                xNode.InnerText = string.Format("{0:###########0.00}", zeile.Bemessungsgrundlage).Replace(",", ".");
                xnGrundlage.AppendChild(xNode);

                //VST_K (1..1)
                xNode = domDoc.CreateNode(XmlNodeType.Element, "VST_K", "");
                xNode.InnerText = string.Format("{0:###########0.00}", zeile.Vorsteuer).Replace(",", ".");
                xnGrundlage.AppendChild(xNode);

                //ABVST_K (1..1)
                xNode = domDoc.CreateNode(XmlNodeType.Element, "ABVST_K", "");
                xNode.InnerText = string.Format("{0:###########0.00}", zeile.Vorsteuer).Replace(",", ".");
                xnGrundlage.AppendChild(xNode);
            }
            // Save creates the file or overwrites an existing one at dateiname.
            domDoc.Save(dateiname);
        }

        /// <summary>
        /// Reads the application file first, so a missing or unsuitable antragdatei throws before
        /// any document is built or saved. Period, country, purchase count and the BMG total are
        /// not passed in but taken from that file, so the closing file always reflects the
        /// application it refers to.
        /// </summary>
        public void ExportAbschluss(string dateiname, string paketnummer, string steuernummer, string steuernummerUebermittler, string antragdatei, string email, string emailVertreter, string nace, string kontoinhaber, string kontoinhabertyp, string iban, string bic, bool frage1, bool frage2, bool frage3, bool frage4, bool frage5, string pdfDatei)
        {
            string zrVon = string.Empty;
            string zrBis = string.Empty;
            string land = string.Empty;
            int gesamtKauf = 0;
            double gesamtBmgKauf = 0.0;
            // On success antragdateiAuslesen sets all five out values, replacing the initial
            // values above.
            antragdateiAuslesen(antragdatei,out zrVon, out zrBis, out land, out gesamtKauf, out gesamtBmgKauf);

            System.Xml.XmlDocument domDoc = new XmlDocument();
            System.Xml.XmlDeclaration xmldecl;
            xmldecl = domDoc.CreateXmlDeclaration("1.0", "iso-8859-1", null);
            domDoc.AppendChild(xmldecl);
            XmlNode mainNode = domDoc.CreateNode(XmlNodeType.Element, "ERKLAERUNGS_UEBERMITTLUNG", "");
            domDoc.AppendChild(mainNode);
            domDoc.DocumentElement.SetAttribute("xmlns:xsi", "http://www.w3.org/2001/XMLSchema-instance");

            XmlNode xNode = null;
            XmlAttribute newAttribut = null;

            XmlNode xnInfoDaten = domDoc.CreateNode(XmlNodeType.Element, "INFO_DATEN", "");

            //PAKET_NR (15)
            //DATUM_ERSTELLUNG (yyyymmdd) ISO 8601
            //UHRZEIT_ERSTELLUNG (hhmmssmm -> mm = Hundertelsekunden) ISO 8601 + 1/100 Sekunden

            xNode = domDoc.CreateNode(XmlNodeType.Element, "ART_IDENTIFIKATIONSBEGRIFF", "");
            xNode.InnerText = "FASTNR";
            xnInfoDaten.AppendChild(xNode);

            xNode = domDoc.CreateNode(XmlNodeType.Element, "IDENTIFIKATIONSBEGRIFF", "");
            xNode.InnerText = steuernummerUebermittler;
            xnInfoDaten.AppendChild(xNode);

            xNode = domDoc.CreateNode(XmlNodeType.Element, "PAKET_NR", "");
            xNode.InnerText = paketnummer;
            xnInfoDaten.AppendChild(xNode);

            xNode = domDoc.CreateNode(XmlNodeType.Element, "DATUM_ERSTELLUNG", "");
            newAttribut = domDoc.CreateAttribute("type");
            newAttribut.InnerText = "datum";
            xNode.Attributes.Append(newAttribut);
            xNode.InnerText = string.Format("{0:yyyy-MM-dd}", DateTime.Now);
            xnInfoDaten.AppendChild(xNode);

            xNode = domDoc.CreateNode(XmlNodeType.Element, "UHRZEIT_ERSTELLUNG", "");
            xNode.InnerText = string.Format("{0:T}", DateTime.Now);
            newAttribut = domDoc.CreateAttribute("type");
            newAttribut.InnerText = "uhrzeit";
            xNode.Attributes.Append(newAttribut);
            xnInfoDaten.AppendChild(xNode);

            xNode = domDoc.CreateNode(XmlNodeType.Element, "ANZAHL_ERKLAERUNGEN", "");
            xNode.InnerText = "1";
            xnInfoDaten.AppendChild(xNode);

            mainNode.AppendChild(xnInfoDaten);

            XmlNode xnErklaerung = domDoc.CreateNode(XmlNodeType.Element, "ERKLAERUNG", "");
            newAttribut = domDoc.CreateAttribute("art");
            // Because the art here is VATAB, a closing file later passed as antragdatei fails the
            // VAT check in antragdateiAuslesen.
            newAttribut.InnerText = "VATAB";
            xnErklaerung.Attributes.Append(newAttribut);
            mainNode.AppendChild(xnErklaerung);

            //SATZNR (18) Beginnend mit 1 in jaufender Reihenfolge
            xNode = domDoc.CreateNode(XmlNodeType.Element, "SATZNR", "");
            xNode.InnerText = "1";
            xnErklaerung.AppendChild(xNode);

            //Allgemeine Daten
            XmlNode xnAllgemeineDaten = domDoc.CreateNode(XmlNodeType.Element, "ALLGEMEINE_DATEN", "");
            xnErklaerung.AppendChild(xnAllgemeineDaten);
            xNode = domDoc.CreateNode(XmlNodeType.Element, "ANBRINGEN", "");
            xNode.InnerText = "VATAB";
            xnAllgemeineDaten.AppendChild(xNode);

            xNode = domDoc.CreateNode(XmlNodeType.Element, "ZRVON", "");
            newAttribut = domDoc.CreateAttribute("type");
            newAttribut.Value = "jahrmonat";
            xNode.Attributes.Append(newAttribut);
            // zrVon and zrBis are copied verbatim from the application's ZRVON and ZRBIS texts,
            // which are already in year-month form.
            xNode.InnerText = zrVon;
            xnAllgemeineDaten.AppendChild(xNode);

            xNode = domDoc.CreateNode(XmlNodeType.Element, "ZRBIS", "");
            newAttribut = domDoc.CreateAttribute("type");
            newAttribut.Value = "jahrmonat";
            xNode.Attributes.Append(newAttribut);
            xNode.InnerText = zrBis;
            xnAllgemeineDaten.AppendChild(xNode);

            xNode = domDoc.CreateNode(XmlNodeType.Element, "FASTNR", "");
            xNode.InnerText = steuernummer;
            xnAllgemeineDaten.AppendChild(xNode);

            xNode = domDoc.CreateNode(XmlNodeType.Element, "KUNDENINFO", "");
            xNode.InnerText = "VATAB";
            xnAllgemeineDaten.AppendChild(xNode);

            xNode = domDoc.CreateNode(XmlNodeType.Element, "EU_LAND", "");
            xNode.InnerText = land;
            xnAllgemeineDaten.AppendChild(xNode);

            xNode = domDoc.CreateNode(XmlNodeType.Element, "EMAIL_UNTERNEHMER", "");
            xNode.InnerText = email;
            xnAllgemeineDaten.AppendChild(xNode);

            // Only the representative's e-mail is optional; EMAIL_UNTERNEHMER, NACE and the bank
            // fields are written even when they are empty.
            if (!string.IsNullOrEmpty(emailVertreter))
            {
                xNode = domDoc.CreateNode(XmlNodeType.Element, "EMAIL_VERTRETER", "");
                xNode.InnerText = emailVertreter;
                xnAllgemeineDaten.AppendChild(xNode);
            }

            xNode = domDoc.CreateNode(XmlNodeType.Element, "NACE", "");
            xNode.InnerText = nace;
            xnAllgemeineDaten.AppendChild(xNode);

            xNode = domDoc.CreateNode(XmlNodeType.Element, "KONTOINHABER", "");
            xNode.InnerText = kontoinhaber;
            xnAllgemeineDaten.AppendChild(xNode);

            xNode = domDoc.CreateNode(XmlNodeType.Element, "INHABERTYP", "");
            xNode.InnerText = kontoinhabertyp;
            xnAllgemeineDaten.AppendChild(xNode);

            xNode = domDoc.CreateNode(XmlNodeType.Element, "IBAN", "");
            xNode.InnerText = iban;
            xnAllgemeineDaten.AppendChild(xNode);

            xNode = domDoc.CreateNode(XmlNodeType.Element, "BIC", "");
            xNode.InnerText = bic;
            xnAllgemeineDaten.AppendChild(xNode);

            xNode = domDoc.CreateNode(XmlNodeType.Element, "WAEHR_BANK", "");
            // The bank currency is fixed to EUR, whatever country was read from the application.
            xNode.InnerText = "EUR";
            xnAllgemeineDaten.AppendChild(xNode);

            xNode = domDoc.CreateNode(XmlNodeType.Element, "FRAGE_1A", "");
            xNode.InnerText = frage1 ? "J" : "N";
            xnAllgemeineDaten.AppendChild(xNode);

            xNode = domDoc.CreateNode(XmlNodeType.Element, "FRAGE_1B", "");
            xNode.InnerText = frage2 ? "J" : "N";
            xnAllgemeineDaten.AppendChild(xNode);

            xNode = domDoc.CreateNode(XmlNodeType.Element, "FRAGE_1C", "");
            xNode.InnerText = frage3 ? "J" : "N";
            xnAllgemeineDaten.AppendChild(xNode);

            xNode = domDoc.CreateNode(XmlNodeType.Element, "FRAGE_2B", "");
            xNode.InnerText = frage5 ? "J" : "N";
            xnAllgemeineDaten.AppendChild(xNode);

            xNode = domDoc.CreateNode(XmlNodeType.Element, "FRAGE_2A", "");
            xNode.InnerText = frage4 ? "J" : "N";
            xnAllgemeineDaten.AppendChild(xNode);

            //Abschluss
            XmlNode xnAbschluss = domDoc.CreateNode(XmlNodeType.Element, "ABSCHLUSS", "");
            xnErklaerung.AppendChild(xnAbschluss);

            //GESAMT_KAUF (1..1)
            xNode = domDoc.CreateNode(XmlNodeType.Element, "GESAMT_KAUF", "");
            // The number of KAUF elements found in the application file; three purchases give 3.
            xNode.InnerText = gesamtKauf.ToString();
            xnAbschluss.AppendChild(xNode);

            //GESAMT_BMG_KAUF (1..1)
            xNode = domDoc.CreateNode(XmlNodeType.Element, "GESAMT_BMG_KAUF", "");
            // Formatted like BMG_K in the application, with two decimals and a point, so a total
            // of 1500.25 is written as 1500.25 under any culture.
            xNode.InnerText = string.Format("{0:###########0.00}", gesamtBmgKauf).Replace(",", ".");
            xnAbschluss.AppendChild(xNode);

            // The attachment block is only added when a PDF path is given; a null or empty path
            // leaves ABSCHLUSS with just the two totals.
            if (!string.IsNullOrEmpty(pdfDatei))
            {
                XmlNode xnAnhang = domDoc.CreateNode(XmlNodeType.Element, "ANHANG", "");
                xnAbschluss.AppendChild(xnAnhang);

                XmlNode xnPDFAnhang = domDoc.CreateNode(XmlNodeType.Element, "PDF_ANHANG", "");
                // The whole PDF is embedded as Base64 inside a CDATA section. Base64 uses only
                // letters, digits, +, / and =, so the text can never contain the ]]> sequence that
                // would end the section.
                XmlCDataSection pdfcdata = domDoc.CreateCDataSection(convertPDFBase64(pdfDatei));

                xnPDFAnhang.AppendChild(pdfcdata);
                xnAnhang.AppendChild(xnPDFAnhang);
            }

            domDoc.Save(dateiname);

        }

        /// <summary>
        /// Loads the entire file into memory and returns it as one Base64 string, about four thirds
        /// the size of the file; a missing or unreadable path ends in the exception thrown by
        /// File.ReadAllBytes.
        /// </summary>
        private string convertPDFBase64(string pdfdatei)
        {
            byte[] pdfbyte = File.ReadAllBytes(pdfdatei);
            return Convert.ToBase64String(pdfbyte);
        }

        /// <summary>
        /// Checks that antragdatei is an application file and extracts the values the closing file
        /// needs. ERKLAERUNG must exist under the root and its first attribute must read exactly
        /// VAT; otherwise an exception with a German message is thrown.
        /// </summary>
        private void antragdateiAuslesen(string antragdatei, out string zrVon, out string zrBis, out string land, out int gesamtKauf, out double gesamtBmgKauf)
        {
            System.Xml.XmlDocument domDoc = new XmlDocument();
            // With no resolver, loading does not fetch external DTDs or entities that the file
            // refers to.
            domDoc.XmlResolver = null;
            domDoc.Load(antragdatei);

            // The path is relative to the document node, so the root element must be named
            // ERKLAERUNGS_UEBERMITTLUNG; if there are several ERKLAERUNG elements, the first one
            // is used.
            XmlNode rootNode = domDoc.SelectSingleNode("ERKLAERUNGS_UEBERMITTLUNG/ERKLAERUNG");
            if (rootNode == null)
                throw new Exception("Die ausgewählte Datei für den Antrag ist keine gültige VAT Antragdatei!");
            
            // Only the first attribute is compared, case-sensitively, so values such as VATAB or
            // vat are rejected.
            if (!rootNode.Attributes[0].InnerText.Equals("VAT"))
                throw new Exception("Die ausgewählte Datei für den Antrag ist keine gültige VAT Antragdatei!");
            
            // These three elements are expected once the root check has passed; if one is absent,
            // SelectSingleNode returns null and reading InnerText throws a NullReferenceException
            // instead of the message above.
            zrVon = domDoc.SelectSingleNode("ERKLAERUNGS_UEBERMITTLUNG/ERKLAERUNG/ALLGEMEINE_DATEN/ZRVON").InnerText;
            zrBis = domDoc.SelectSingleNode("ERKLAERUNGS_UEBERMITTLUNG/ERKLAERUNG/ALLGEMEINE_DATEN/ZRBIS").InnerText;
            land = domDoc.SelectSingleNode("ERKLAERUNGS_UEBERMITTLUNG/ERKLAERUNG/ALLGEMEINE_DATEN/EU_LAND").InnerText;

            //Wir müssen die KAUFE Knoten ermitteln und die XMLNodeList auswerten
            XmlNodeList lstKaufe = domDoc.SelectNodes("ERKLAERUNGS_UEBERMITTLUNG/ERKLAERUNG/KAUF");
            // Each KAUF directly under ERKLAERUNG counts once, whatever it contains; a file
            // without purchases yields 0 and a total of 0.0.
            gesamtKauf = lstKaufe.Count;
            gesamtBmgKauf = 0.0;
            foreach (XmlNode xnKauf in lstKaufe)
            {
                string grundlagen = xnKauf.SelectSingleNode("GRUNDLAGEN/BMG_K").InnerText;
                // Reverses the point written by ExportAntrag, turning 1234.50 into 1234,50 before
                // the text is passed to cHelper.VarToDbl.
                grundlagen = grundlagen.Replace(".", ",");
                // The running total is passed through cHelper.Round with 2 after every addition,
                // not once at the end.
                gesamtBmgKauf = cHelper.Round(gesamtBmgKauf + cHelper.VarToDbl(grundlagen), 2);
            }
        }
    }
}
