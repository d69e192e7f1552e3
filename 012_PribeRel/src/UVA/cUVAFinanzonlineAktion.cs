/*
 * Writes XML declaration files under an ERKLAERUNGS_UEBERMITTLUNG root. Each public method follows
 * the same path. It checks the client's and the sender's tax numbers, then either starts a new
 * document or loads the existing file and raises its ANZAHL_ERKLAERUNGEN count. It writes the
 * INFO_DATEN header only for a new file, adds one ERKLAERUNG of its own kind (U30, SB, UEB or RZ)
 * whose SATZNR equals the count, and saves. Every value comes from the shared UVA property.
 * U30XMLErstellen gets its amounts through kennziffer and writes them through
 * kennzifferHinzufuegen. Several declarations collect in one file by calling once with anhaengen
 * false, then again with anhaengen true.
 */
using QuavoLix;
using System;
using System.IO;
using System.Linq;
using System.Text;
using System.Xml;

namespace PribeRel.UVA
{
    /// <summary>
    /// The only state is UVA. Each public method builds one declaration from it and writes the
    /// whole document back to dateiname at the end, overwriting the file.
    /// </summary>
    public class cUVAFinanzonlineAktion
    {
        /// <summary>
        /// Source of every value written: the client tax number, the period bounds, the Kennziffern
        /// list and the UVABeilagen data. It must be set before any method is called, because every
        /// method reads UVA.Mandant first.
        /// </summary>
        public cUVAPDFAktion UVA { get; set; }

        /// <summary>
        /// Writes an ERKLAERUNG of art U30: general data, then Kennziffer groups, each attached
        /// only when at least one of its entries is nonzero. Which Kennziffern are considered also
        /// depends on UVAZRBis compared with fixed cutoff dates. With anhaengen false the file is
        /// built from scratch; with true the file must already have an ERKLAERUNGS_UEBERMITTLUNG
        /// root.
        /// </summary>
        public void U30XMLErstellen(string dateiname, string paketnummer, string uebermittlerSteuernummer, string kundendaten, bool anhaengen)
        {
            // Both checks run before any file is opened, so a missing tax number leaves an
            // existing file untouched.
            if (string.IsNullOrEmpty(UVA.Mandant.SteuernummerKomplettOhneSonderzeichen()))
            {
                throw new Exception(@"Die Steuernummer des Mandanten ist leer.
Bitte bearbeiten Sie den aktuellen Mandanten
und geben Sie das Finanzamt und die Steuernummer an.");
            }

            // The sender tax number is required even when appending, although it is only written
            // into a new file's header.
            if (string.IsNullOrEmpty(uebermittlerSteuernummer))
            {
                throw new Exception(
         @"Die Steuernummer des Übermittlers ist leer.
Bitte hinterlegen Sie die Steuernummer des Übermittlers unter Optionen - Einstellungen - Allgemein im Reiter Umsatzsteuervoranmeldung!");
            }

            XmlDocument xDoc = null;

            // This value becomes both ANZAHL_ERKLAERUNGEN and this declaration's SATZNR. A new
            // file starts at 1; when appending to a file whose count reads 2, it becomes 3 and the
            // new ERKLAERUNG gets SATZNR 3.
            int anzahlCodierungen = 1;

            if (!anhaengen)
            {
                xDoc = new XmlDocument();
            }
            else
            {
                // The existing file is decoded with the system default encoding by the
                // StreamReader, so the text is decoded by the reader rather than by the encoding
                // named in the file's XML declaration.
                using (StreamReader sr = new StreamReader(dateiname, Encoding.Default))
                {
                    xDoc = new XmlDocument();
                    // The using block disposes the reader even if Load throws on malformed XML, so
                    // a failed append leaves the file unchanged.
                    xDoc.Load(sr);
                    sr.Close();
                }

                // If the count node is missing, anzahlCodierungen stays 1 and nothing is updated,
                // so the appended declaration gets SATZNR 1.
                XmlNode n = xDoc.SelectSingleNode("ERKLAERUNGS_UEBERMITTLUNG/INFO_DATEN/ANZAHL_ERKLAERUNGEN");
                if (n != null)
                {
                    anzahlCodierungen = cHelper.VarToInt(n.InnerText) + 1;
                    n.InnerText = anzahlCodierungen.ToString();
                }
            }

            XmlNode nE = null;
            XmlAttribute aT = null;

            XmlNode nERKLAERUNGS_UEBERMITTLUNG = null;
            XmlNode nERKLAERUNG = null;


            // XmlDocument accepts a declaration only as its first node, so it must be appended
            // before the root element. Save then writes the file in the declared ISO-8859-1
            // encoding.
            if (!anhaengen)
            {
                XmlDeclaration xdecl = xDoc.CreateXmlDeclaration("1.0", "iso-8859-1", null);
                xDoc.AppendChild(xdecl);
            }

            if (!anhaengen)
            {
                nERKLAERUNGS_UEBERMITTLUNG = xDoc.CreateNode(XmlNodeType.Element, "ERKLAERUNGS_UEBERMITTLUNG", "");
                xDoc.AppendChild(nERKLAERUNGS_UEBERMITTLUNG);
            }
            else
            {
                // An appended file keeps its original INFO_DATEN. The passed paketnummer and
                // uebermittlerSteuernummer are not written, and the creation date and time stay
                // those of the first call; only the count changed above.
                nERKLAERUNGS_UEBERMITTLUNG = xDoc.SelectSingleNode("ERKLAERUNGS_UEBERMITTLUNG");
                if (nERKLAERUNGS_UEBERMITTLUNG == null)
                {
                    throw new Exception(
                        @"Die Erklärung kann an die Datei +" + dateiname + @"' nicht angehängt werden da der XML Aufbau nicht dem eines U30 entspricht!");
                }
            }

            // The header is built only for a new file: the sender tax number under
            // IDENTIFIKATIONSBEGRIFF, the package number as given, and the current date and time.
            if (!anhaengen)
            {
                XmlNode nINFO_DATEN = xDoc.CreateNode(XmlNodeType.Element, "INFO_DATEN", "");
                nE = xDoc.CreateNode(XmlNodeType.Element, "ART_IDENTIFIKATIONSBEGRIFF", "");
                nE.InnerText = "FASTNR";
                nINFO_DATEN.AppendChild(nE);

                nE = xDoc.CreateNode(XmlNodeType.Element, "IDENTIFIKATIONSBEGRIFF", "");
                nE.InnerText = uebermittlerSteuernummer;
                nINFO_DATEN.AppendChild(nE);

                nE = xDoc.CreateNode(XmlNodeType.Element, "PAKET_NR", "");
                nE.InnerText = paketnummer;
                nINFO_DATEN.AppendChild(nE);

                nE = xDoc.CreateNode(XmlNodeType.Element, "DATUM_ERSTELLUNG", "");
                aT = xDoc.CreateAttribute("type");
                aT.InnerText = "datum";
                nE.Attributes.Append(aT);
                // The date uses the fixed yyyy-MM-dd pattern, for example 2021-03-05. The time on
                // the next element uses the culture's long time pattern (T), so its exact text
                // depends on the machine's current culture.
                nE.InnerText = string.Format("{0:yyyy-MM-dd}", DateTime.Now);
                nINFO_DATEN.AppendChild(nE);

                nE = xDoc.CreateNode(XmlNodeType.Element, "UHRZEIT_ERSTELLUNG", "");
                nE.InnerText = string.Format("{0:T}", DateTime.Now);
                aT = xDoc.CreateAttribute("type");
                aT.InnerText = "uhrzeit";
                nE.Attributes.Append(aT);
                nINFO_DATEN.AppendChild(nE);

                nE = xDoc.CreateNode(XmlNodeType.Element, "ANZAHL_ERKLAERUNGEN", "");
                nE.InnerText = anzahlCodierungen.ToString();
                nINFO_DATEN.AppendChild(nE);

                nERKLAERUNGS_UEBERMITTLUNG.AppendChild(nINFO_DATEN);
            }

            // The declaration is attached to the root before it is filled. Later appends to
            // nERKLAERUNG still reach the document because the node is already in the tree, after
            // any declarations an appended file already holds.
            nERKLAERUNG = xDoc.CreateNode(XmlNodeType.Element, "ERKLAERUNG", "");
            aT = xDoc.CreateAttribute("art");
            aT.InnerText = "U30";
            nERKLAERUNG.Attributes.Append(aT);

            nERKLAERUNGS_UEBERMITTLUNG.AppendChild(nERKLAERUNG);

            // In U30, SATZNR is a direct child of ERKLAERUNG placed before ALLGEMEINE_DATEN; the
            // other three methods put it inside ALLGEMEINE_DATEN.
            nE = xDoc.CreateNode(XmlNodeType.Element, "SATZNR", "");
            nE.InnerText = anzahlCodierungen.ToString();
            nERKLAERUNG.AppendChild(nE);

            XmlNode nALLGEMEINE_DATEN = xDoc.CreateNode(XmlNodeType.Element, "ALLGEMEINE_DATEN", "");

            nE = xDoc.CreateNode(XmlNodeType.Element, "ANBRINGEN", "");
            nE.InnerText = "U30";
            nALLGEMEINE_DATEN.AppendChild(nE);

            // ZRVON and ZRBIS carry only the year and month of the period bounds; a bound anywhere
            // in March 2021 becomes 2021-03.
            nE = xDoc.CreateNode(XmlNodeType.Element, "ZRVON", "");
            nE.InnerText = string.Format("{0:yyyy-MM}", UVA.UVAZRVon);
            aT = xDoc.CreateAttribute("type");
            aT.InnerText = "jahrmonat";
            nE.Attributes.Append(aT);
            nALLGEMEINE_DATEN.AppendChild(nE);

            nE = xDoc.CreateNode(XmlNodeType.Element, "ZRBIS", "");
            nE.InnerText = string.Format("{0:yyyy-MM}", UVA.UVAZRBis);
            aT = xDoc.CreateAttribute("type");
            aT.InnerText = "jahrmonat";
            nE.Attributes.Append(aT);
            nALLGEMEINE_DATEN.AppendChild(nE);

            nE = xDoc.CreateNode(XmlNodeType.Element, "FASTNR", "");
            nE.InnerText = UVA.Mandant.SteuernummerKomplettOhneSonderzeichen();
            nALLGEMEINE_DATEN.AppendChild(nE);

            // KUNDENINFO is optional and is left out for null or empty kundendaten.
            if (!string.IsNullOrEmpty(kundendaten))
            {
                nE = xDoc.CreateNode(XmlNodeType.Element, "KUNDENINFO", "");
                nE.InnerText = kundendaten;
                nALLGEMEINE_DATEN.AppendChild(nE);
            }

            nERKLAERUNG.AppendChild(nALLGEMEINE_DATEN);


            // This group is attached right away, unlike the sub-groups below, which are filled
            // while detached.
            XmlNode nLLSEIGVERBRAUCH = xDoc.CreateNode(XmlNodeType.Element, "LIEFERUNGEN_LEISTUNGEN_EIGENVERBRAUCH", "");
            nERKLAERUNG.AppendChild(nLLSEIGVERBRAUCH);

            // KZ000 is the only Kennziffer written with immer true, so it appears even with an
            // amount of zero and this group always has a child. Every other call here writes
            // nothing when its value is 0.
            kennzifferHinzufuegen(00, kennziffer(00).Betrag, true, nLLSEIGVERBRAUCH, xDoc);
            kennzifferHinzufuegen(01, kennziffer(01).Betrag, false, nLLSEIGVERBRAUCH, xDoc);
            // Cutoffs are compared with UVAZRBis, the end of the period. A period that ends on or
            // after a cutoff date gets the newer set of Kennziffern, even if it starts earlier.
            if (UVA.UVAZRBis < new DateTime(2003, 10, 1))
            {
                kennzifferHinzufuegen(05, kennziffer(05).Betrag, false, nLLSEIGVERBRAUCH, xDoc);
            }
            kennzifferHinzufuegen(21, kennziffer(21).Betrag, false, nLLSEIGVERBRAUCH, xDoc);

            // STEUERFREI stays detached and is attached by the check below only if a child was
            // added, so no empty element is written.
            XmlNode nSTEUERFREI = xDoc.CreateNode(XmlNodeType.Element, "STEUERFREI", "");
            kennzifferHinzufuegen(11, kennziffer(11).Betrag, false, nSTEUERFREI, xDoc);
            kennzifferHinzufuegen(12, kennziffer(12).Betrag, false, nSTEUERFREI, xDoc);
            kennzifferHinzufuegen(15, kennziffer(15).Betrag, false, nSTEUERFREI, xDoc);
            kennzifferHinzufuegen(17, kennziffer(17).Betrag, false, nSTEUERFREI, xDoc);
            kennzifferHinzufuegen(18, kennziffer(18).Betrag, false, nSTEUERFREI, xDoc);
            kennzifferHinzufuegen(19, kennziffer(19).Betrag, false, nSTEUERFREI, xDoc);
            kennzifferHinzufuegen(16, kennziffer(16).Betrag, false, nSTEUERFREI, xDoc);

            // The VST text element is written only together with a nonzero KZ020 and directly
            // before it; its content is UVA.ZifferKZ020 as is.
            if (kennziffer(20).Betrag != 0)
            {
                nE = xDoc.CreateNode(XmlNodeType.Element, "VST", "");
                nE.InnerText = UVA.ZifferKZ020;
                nSTEUERFREI.AppendChild(nE);
                kennzifferHinzufuegen(20, kennziffer(20).Betrag, false, nSTEUERFREI, xDoc);
            }
            if (nSTEUERFREI.ChildNodes.Count > 0)
            {
                nLLSEIGVERBRAUCH.AppendChild(nSTEUERFREI);
            }

            // VERSTEUERT follows the same detached pattern as STEUERFREI and is attached only when
            // it holds at least one element.
            XmlNode nVERSTEUERT = xDoc.CreateNode(XmlNodeType.Element, "VERSTEUERT", "");
            kennzifferHinzufuegen(22, kennziffer(22).Betrag, false, nVERSTEUERT, xDoc);
            kennzifferHinzufuegen(29, kennziffer(29).Betrag, false, nVERSTEUERT, xDoc);
            // For UVAZRBis before 2016-01-01, KZ025 and KZ038 are written; otherwise KZ006 and
            // KZ007 take their places. Both tests use the same cutoff, so the pairs always switch
            // together.
            if (UVA.UVAZRBis < new DateTime(2016, 1, 1))
            {
                kennzifferHinzufuegen(25, kennziffer(25).Betrag, false, nVERSTEUERT, xDoc);
            }
            else
            {
                kennzifferHinzufuegen(06, kennziffer(06).Betrag, false, nVERSTEUERT, xDoc);
            }
            kennzifferHinzufuegen(37, kennziffer(37).Betrag, false, nVERSTEUERT, xDoc);
            kennzifferHinzufuegen(52, kennziffer(52).Betrag, false, nVERSTEUERT, xDoc);
            if (UVA.UVAZRBis < new DateTime(2016, 1, 1))
            {
                kennzifferHinzufuegen(38, kennziffer(38).Betrag, false, nVERSTEUERT, xDoc);
            }
            else
            {
                kennzifferHinzufuegen(07, kennziffer(07).Betrag, false, nVERSTEUERT, xDoc);
            }
            //Ab 1. Juli 2020 Sondersatz für Hotellerie 13 % anzeigen
            //implementiert für 2020 und 2021!
            if (UVA.UVAZRBis >= new DateTime(2020,7, 1) && UVA.UVAZRBis <= new DateTime(2021, 12, 31))
            {
                // Both bounds are inclusive, so KZ009 is considered only for periods ending from
                // 2020-07-01 through 2021-12-31.
                kennzifferHinzufuegen(09, kennziffer(09).Betrag, false, nVERSTEUERT, xDoc);
            }

            // These five, like KZ090 further down, pass the entry's Steuer amount instead of
            // Betrag.
            kennzifferHinzufuegen(56, kennziffer(56).Steuer, false, nVERSTEUERT, xDoc);
            kennzifferHinzufuegen(57, kennziffer(57).Steuer, false, nVERSTEUERT, xDoc);
            kennzifferHinzufuegen(48, kennziffer(48).Steuer, false, nVERSTEUERT, xDoc);
            kennzifferHinzufuegen(44, kennziffer(44).Steuer, false, nVERSTEUERT, xDoc);
            kennzifferHinzufuegen(32, kennziffer(32).Steuer, false, nVERSTEUERT, xDoc);
            if (nVERSTEUERT.ChildNodes.Count > 0)
            {
                nLLSEIGVERBRAUCH.AppendChild(nVERSTEUERT);
            }

            if (nLLSEIGVERBRAUCH.ChildNodes.Count > 0)
            {
                nERKLAERUNG.AppendChild(nLLSEIGVERBRAUCH);
            }

            XmlNode nIGE = null;
            XmlNode nIGE_ANSCHAFFUNGEN = null;
            // Same detached-then-attach pattern: VERSTEUERT_IGE goes into
            // INNERGEMEINSCHAFTLICHE_ERWERBE only when it has children, and the outer element goes
            // into ERKLAERUNG only when KZ070, KZ071 or the inner group produced something.
            nIGE = xDoc.CreateNode(XmlNodeType.Element, "INNERGEMEINSCHAFTLICHE_ERWERBE", "");

            kennzifferHinzufuegen(70, kennziffer(70).Betrag, false, nIGE, xDoc);
            kennzifferHinzufuegen(71, kennziffer(71).Betrag, false, nIGE, xDoc);

            nIGE_ANSCHAFFUNGEN = xDoc.CreateNode(XmlNodeType.Element, "VERSTEUERT_IGE", "");

            kennzifferHinzufuegen(72, kennziffer(72).Betrag, false, nIGE_ANSCHAFFUNGEN, xDoc);
            kennzifferHinzufuegen(73, kennziffer(73).Betrag, false, nIGE_ANSCHAFFUNGEN, xDoc);
            // KZ008 appears only for periods ending from 2016 on. KZ075 gives way to KZ088 for
            // periods ending from 2007-07-01, and KZ010 uses the same window as KZ009.
            if (UVA.UVAZRBis >= new DateTime(2016, 1, 1))
            {
                kennzifferHinzufuegen(08, kennziffer(08).Betrag, false, nIGE_ANSCHAFFUNGEN, xDoc);
            }
            if (UVA.UVAZRBis < new DateTime(2007, 7, 1))
            {
                kennzifferHinzufuegen(75, kennziffer(75).Betrag, false, nIGE_ANSCHAFFUNGEN, xDoc);
            }
            else
            {
                kennzifferHinzufuegen(88, kennziffer(88).Betrag, false, nIGE_ANSCHAFFUNGEN, xDoc);
            }
            //Ab 1. Juli 2020 Sondersatz für Hotellerie 13 % anzeigen
            //implementiert für 2020 und 2021!
            if (UVA.UVAZRBis >= new DateTime(2020, 7, 1) && UVA.UVAZRBis <= new DateTime(2021, 12, 31))
            {
                kennzifferHinzufuegen(10, kennziffer(10).Betrag, false, nIGE_ANSCHAFFUNGEN, xDoc);
            }
            kennzifferHinzufuegen(76, kennziffer(76).Betrag, false, nIGE_ANSCHAFFUNGEN, xDoc);
            kennzifferHinzufuegen(77, kennziffer(77).Betrag, false, nIGE_ANSCHAFFUNGEN, xDoc);
            if (nIGE_ANSCHAFFUNGEN.ChildNodes.Count > 0)
            {
                nIGE.AppendChild(nIGE_ANSCHAFFUNGEN);
            }
            if (nIGE.ChildNodes.Count > 0)
            {
                nERKLAERUNG.AppendChild(nIGE);
            }

            // KZ083 is included only for periods ending from 2003-10-01, the same cutoff that
            // drops KZ005 in the first group.
            XmlNode nVORSTEUER = xDoc.CreateNode(XmlNodeType.Element, "VORSTEUER", "");
            kennzifferHinzufuegen(60, kennziffer(60).Betrag, false, nVORSTEUER, xDoc);
            kennzifferHinzufuegen(61, kennziffer(61).Betrag, false, nVORSTEUER, xDoc);
            if (UVA.UVAZRBis >= new DateTime(2003, 10, 1))
            {
                kennzifferHinzufuegen(83, kennziffer(83).Betrag, false, nVORSTEUER, xDoc);
            }
            kennzifferHinzufuegen(65, kennziffer(65).Betrag, false, nVORSTEUER, xDoc);
            kennzifferHinzufuegen(66, kennziffer(66).Betrag, false, nVORSTEUER, xDoc);

            kennzifferHinzufuegen(82, kennziffer(82).Betrag, false, nVORSTEUER, xDoc);
            kennzifferHinzufuegen(87, kennziffer(87).Betrag, false, nVORSTEUER, xDoc);
            kennzifferHinzufuegen(89, kennziffer(89).Betrag, false, nVORSTEUER, xDoc);
            

            kennzifferHinzufuegen(64, kennziffer(64).Betrag, false, nVORSTEUER, xDoc);
            kennzifferHinzufuegen(62, kennziffer(62).Betrag, false, nVORSTEUER, xDoc);
            kennzifferHinzufuegen(63, kennziffer(63).Betrag, false, nVORSTEUER, xDoc);
            kennzifferHinzufuegen(67, kennziffer(67).Betrag, false, nVORSTEUER, xDoc);

            //KZ 90
            kennzifferHinzufuegen(90, kennziffer(90).Steuer, false, nVORSTEUER, xDoc);

            // ARE and REPO are flags written as J only when set. They count as children, so
            // VORSTEUER can be written without any Kennziffer.
            if (UVA.UVABeilagen.AS30FormularVerwenden)
            {
                nE = xDoc.CreateNode(XmlNodeType.Element, "ARE", "");
                nE.InnerText = "J";
                nVORSTEUER.AppendChild(nE);
            }

            if (UVA.Rechnungskopien)
            {
                nE = xDoc.CreateNode(XmlNodeType.Element, "REPO", "");
                nE.InnerText = "J";
                nVORSTEUER.AppendChild(nE);
            }


            // VORSTEUER is attached last and only when it has children, so it follows the other
            // groups in the output.
            if (nVORSTEUER.ChildNodes.Count > 0)
            {
                nERKLAERUNG.AppendChild(nVORSTEUER);
            }

            // Saving overwrites dateiname; in append mode this replaces the file read at the start
            // with the updated document.
            xDoc.Save(dateiname);
        }

        /// <summary>
        /// Writes an ERKLAERUNG of art SB with the period in UVA_ZEITRAUM and one
        /// VERRECHNUNGSWEISUNGEN block per entry in UVA.UVABeilagen.AS30Abgabenartenliste.
        /// Validation, counting, header and append handling are the same as in U30XMLErstellen.
        /// </summary>
        public void AS30XMLErstellen(string dateiname, string paketnummer, string uebermittlerSteuernummer, string kundendaten, bool anhaengen)
        {
            if (string.IsNullOrEmpty(UVA.Mandant.SteuernummerKomplettOhneSonderzeichen()))
            {
                throw new Exception(@"Die Steuernummer des Mandanten ist leer.
Bitte bearbeiten Sie den aktuellen Mandanten
und geben Sie das Finanzamt und die Steuernummer an.");
            }

            if (string.IsNullOrEmpty(uebermittlerSteuernummer))
            {
                throw new Exception(
         @"Die Steuernummer des Übermittlers ist leer.
Bitte hinterlegen Sie die Steuernummer des Übermittlers unter Optionen - Einstellungen - Allgemein im Reiter Umsatzsteuervoranmeldung!");
            }

            XmlDocument xDoc = null;

            int anzahlCodierungen = 1;

            if (!anhaengen)
            {
                xDoc = new XmlDocument();
            }
            else
            {
                using (StreamReader sr = new StreamReader(dateiname, Encoding.Default))
                {
                    xDoc = new XmlDocument();
                    xDoc.Load(sr);
                    sr.Close();
                }

                // As in U30XMLErstellen, the new declaration's SATZNR is the old count plus one,
                // and the count in the header is updated to match.
                XmlNode n = xDoc.SelectSingleNode("ERKLAERUNGS_UEBERMITTLUNG/INFO_DATEN/ANZAHL_ERKLAERUNGEN");
                if (n != null)
                {
                    anzahlCodierungen = cHelper.VarToInt(n.InnerText) + 1;
                    n.InnerText = anzahlCodierungen.ToString();
                }
            }

            XmlNode nE = null;
            XmlAttribute aT = null;

            XmlNode nERKLAERUNGS_UEBERMITTLUNG = null;
            XmlNode nERKLAERUNG = null;


            if (!anhaengen)
            {
                XmlDeclaration xdecl = xDoc.CreateXmlDeclaration("1.0", "iso-8859-1", null);
                xDoc.AppendChild(xdecl);
            }

            if (!anhaengen)
            {
                nERKLAERUNGS_UEBERMITTLUNG = xDoc.CreateNode(XmlNodeType.Element, "ERKLAERUNGS_UEBERMITTLUNG", "");
                xDoc.AppendChild(nERKLAERUNGS_UEBERMITTLUNG);
            }
            else
            {
                nERKLAERUNGS_UEBERMITTLUNG = xDoc.SelectSingleNode("ERKLAERUNGS_UEBERMITTLUNG");
                if (nERKLAERUNGS_UEBERMITTLUNG == null)
                {
                    throw new Exception(
                        @"Die Erklärung kann an die Datei +" + dateiname + @"' nicht angehängt werden da der XML Aufbau nicht dem eines U30 entspricht!");
                }
            }

            if (!anhaengen)
            {
                XmlNode nINFO_DATEN = xDoc.CreateNode(XmlNodeType.Element, "INFO_DATEN", "");
                nE = xDoc.CreateNode(XmlNodeType.Element, "ART_IDENTIFIKATIONSBEGRIFF", "");
                nE.InnerText = "FASTNR";
                nINFO_DATEN.AppendChild(nE);

                nE = xDoc.CreateNode(XmlNodeType.Element, "IDENTIFIKATIONSBEGRIFF", "");
                nE.InnerText = uebermittlerSteuernummer;
                nINFO_DATEN.AppendChild(nE);

                nE = xDoc.CreateNode(XmlNodeType.Element, "PAKET_NR", "");
                nE.InnerText = paketnummer;
                nINFO_DATEN.AppendChild(nE);

                nE = xDoc.CreateNode(XmlNodeType.Element, "DATUM_ERSTELLUNG", "");
                aT = xDoc.CreateAttribute("type");
                aT.InnerText = "datum";
                nE.Attributes.Append(aT);
                nE.InnerText = string.Format("{0:yyyy-MM-dd}", DateTime.Now);
                nINFO_DATEN.AppendChild(nE);

                nE = xDoc.CreateNode(XmlNodeType.Element, "UHRZEIT_ERSTELLUNG", "");
                nE.InnerText = string.Format("{0:T}", DateTime.Now);
                aT = xDoc.CreateAttribute("type");
                aT.InnerText = "uhrzeit";
                nE.Attributes.Append(aT);
                nINFO_DATEN.AppendChild(nE);

                nE = xDoc.CreateNode(XmlNodeType.Element, "ANZAHL_ERKLAERUNGEN", "");
                nE.InnerText = anzahlCodierungen.ToString();
                nINFO_DATEN.AppendChild(nE);

                nERKLAERUNGS_UEBERMITTLUNG.AppendChild(nINFO_DATEN);
            }

            nERKLAERUNG = xDoc.CreateNode(XmlNodeType.Element, "ERKLAERUNG", "");
            aT = xDoc.CreateAttribute("art");
            aT.InnerText = "SB";
            nERKLAERUNG.Attributes.Append(aT);

            nERKLAERUNGS_UEBERMITTLUNG.AppendChild(nERKLAERUNG);

            XmlNode nALLGEMEINE_DATEN = xDoc.CreateNode(XmlNodeType.Element, "ALLGEMEINE_DATEN", "");

            // Here SATZNR sits inside ALLGEMEINE_DATEN, ahead of ANBRINGEN; the U30 method places
            // it elsewhere.
            nE = xDoc.CreateNode(XmlNodeType.Element, "SATZNR", "");
            nE.InnerText = anzahlCodierungen.ToString();
            nALLGEMEINE_DATEN.AppendChild(nE);

            nE = xDoc.CreateNode(XmlNodeType.Element, "ANBRINGEN", "");
            nE.InnerText = "SB";
            nALLGEMEINE_DATEN.AppendChild(nE);

            nE = xDoc.CreateNode(XmlNodeType.Element, "FASTNR", "");
            nE.InnerText = UVA.Mandant.SteuernummerKomplettOhneSonderzeichen();
            nALLGEMEINE_DATEN.AppendChild(nE);

            if (!string.IsNullOrEmpty(kundendaten))
            {
                nE = xDoc.CreateNode(XmlNodeType.Element, "KUNDENINFO", "");
                nE.InnerText = kundendaten;
                nALLGEMEINE_DATEN.AppendChild(nE);
            }

            nERKLAERUNG.AppendChild(nALLGEMEINE_DATEN);

            // Unlike U30, the period uses the names UVAZRVON and UVAZRBIS inside its own
            // UVA_ZEITRAUM group, still formatted yyyy-MM.
            XmlNode nUVA_ZEITRAUM = xDoc.CreateNode(XmlNodeType.Element, "UVA_ZEITRAUM", "");
            nERKLAERUNG.AppendChild(nUVA_ZEITRAUM);

            nE = xDoc.CreateNode(XmlNodeType.Element, "UVAZRVON", "");
            nE.InnerText = string.Format("{0:yyyy-MM}", UVA.UVAZRVon);
            aT = xDoc.CreateAttribute("type");
            aT.InnerText = "jahrmonat";
            nE.Attributes.Append(aT);
            nUVA_ZEITRAUM.AppendChild(nE);

            nE = xDoc.CreateNode(XmlNodeType.Element, "UVAZRBIS", "");
            nE.InnerText = string.Format("{0:yyyy-MM}", UVA.UVAZRBis);
            aT = xDoc.CreateAttribute("type");
            aT.InnerText = "jahrmonat";
            nE.Attributes.Append(aT);
            nUVA_ZEITRAUM.AppendChild(nE);

            // Entries are written in list order, each block appended directly to ERKLAERUNG after
            // UVA_ZEITRAUM. An empty list yields a declaration with only general data and the
            // period.
            foreach (cAS30Abgabenart aS30A in UVA.UVABeilagen.AS30Abgabenartenliste)
            {
                XmlNode nVERRECHNUNGSWEISUNGEN = xDoc.CreateNode(XmlNodeType.Element, "VERRECHNUNGSWEISUNGEN", "");
                nERKLAERUNG.AppendChild(nVERRECHNUNGSWEISUNGEN);

                nE = xDoc.CreateNode(XmlNodeType.Element, "AA", "");
                nE.InnerText = aS30A.Abgabenart;
                nVERRECHNUNGSWEISUNGEN.AppendChild(nE);

                // ZRVON and ZRBIS both receive the same aS30A.Zeitraum string unchanged, so each
                // entry covers one period. Setting the attribute's Value has the same effect as
                // the InnerText used elsewhere.
                nE = xDoc.CreateNode(XmlNodeType.Element, "ZRVON", "");
                aT = xDoc.CreateAttribute("type");
                aT.Value = "jahrmonat";
                nE.Attributes.Append(aT);
                nE.InnerText = aS30A.Zeitraum; ;
                nVERRECHNUNGSWEISUNGEN.AppendChild(nE);

                nE = xDoc.CreateNode(XmlNodeType.Element, "ZRBIS", "");
                aT = xDoc.CreateAttribute("type");
                aT.Value = "jahrmonat";
                nE.Attributes.Append(aT);
                nE.InnerText = aS30A.Zeitraum; ;
                nVERRECHNUNGSWEISUNGEN.AppendChild(nE);
                
                nE = xDoc.CreateNode(XmlNodeType.Element, "BETRAG", "");
                aT = xDoc.CreateAttribute("type");
                aT.Value = "kz";
                nE.Attributes.Append(aT);
                // Same amount format as kennzifferHinzufuegen: at least one integer digit, two
                // decimals, no grouping, and a comma decimal separator turned into a dot, so 1500
                // becomes 1500.00. Zero amounts are written here, not skipped.
                nE.InnerText = string.Format("{0:###########0.00}", aS30A.Betrag).Replace(",", ".");
                nVERRECHNUNGSWEISUNGEN.AppendChild(nE);
            }
            xDoc.Save(dateiname);
        }


        /// <summary>
        /// Writes an ERKLAERUNG of art UEB that carries the target tax number FASTNR_ZU and one
        /// amount BETRAG_UEB, both from UVA.UVABeilagen. Validation, header and append handling
        /// match U30XMLErstellen.
        /// </summary>
        public void AS31XMLErstellen(string dateiname, string paketnummer, string uebermittlerSteuernummer, string kundendaten, bool anhaengen)
        {
            if (string.IsNullOrEmpty(UVA.Mandant.SteuernummerKomplettOhneSonderzeichen()))
            {
                throw new Exception(@"Die Steuernummer des Mandanten ist leer.
Bitte bearbeiten Sie den aktuellen Mandanten
und geben Sie das Finanzamt und die Steuernummer an.");
            }

            if (string.IsNullOrEmpty(uebermittlerSteuernummer))
            {
                throw new Exception(
         @"Die Steuernummer des Übermittlers ist leer.
Bitte hinterlegen Sie die Steuernummer des Übermittlers unter Optionen - Einstellungen - Allgemein im Reiter Umsatzsteuervoranmeldung!");
            }

            XmlDocument xDoc = null;

            int anzahlCodierungen = 1;

            if (!anhaengen)
            {
                xDoc = new XmlDocument();
            }
            else
            {
                using (StreamReader sr = new StreamReader(dateiname, Encoding.Default))
                {
                    xDoc = new XmlDocument();
                    xDoc.Load(sr);
                    sr.Close();
                }

                // As in the other methods, a missing count node leaves SATZNR at 1 for the
                // appended declaration.
                XmlNode n = xDoc.SelectSingleNode("ERKLAERUNGS_UEBERMITTLUNG/INFO_DATEN/ANZAHL_ERKLAERUNGEN");
                if (n != null)
                {
                    anzahlCodierungen = cHelper.VarToInt(n.InnerText) + 1;
                    n.InnerText = anzahlCodierungen.ToString();
                }
            }

            XmlNode nE = null;
            XmlAttribute aT = null;

            XmlNode nERKLAERUNGS_UEBERMITTLUNG = null;
            XmlNode nERKLAERUNG = null;


            if (!anhaengen)
            {
                XmlDeclaration xdecl = xDoc.CreateXmlDeclaration("1.0", "iso-8859-1", null);
                xDoc.AppendChild(xdecl);
            }

            if (!anhaengen)
            {
                nERKLAERUNGS_UEBERMITTLUNG = xDoc.CreateNode(XmlNodeType.Element, "ERKLAERUNGS_UEBERMITTLUNG", "");
                xDoc.AppendChild(nERKLAERUNGS_UEBERMITTLUNG);
            }
            else
            {
                nERKLAERUNGS_UEBERMITTLUNG = xDoc.SelectSingleNode("ERKLAERUNGS_UEBERMITTLUNG");
                if (nERKLAERUNGS_UEBERMITTLUNG == null)
                {
                    throw new Exception(
                        @"Die Erklärung kann an die Datei +" + dateiname + @"' nicht angehängt werden da der XML Aufbau nicht dem eines U30 entspricht!");
                }
            }

            if (!anhaengen)
            {
                XmlNode nINFO_DATEN = xDoc.CreateNode(XmlNodeType.Element, "INFO_DATEN", "");
                nE = xDoc.CreateNode(XmlNodeType.Element, "ART_IDENTIFIKATIONSBEGRIFF", "");
                nE.InnerText = "FASTNR";
                nINFO_DATEN.AppendChild(nE);

                nE = xDoc.CreateNode(XmlNodeType.Element, "IDENTIFIKATIONSBEGRIFF", "");
                nE.InnerText = uebermittlerSteuernummer;
                nINFO_DATEN.AppendChild(nE);

                nE = xDoc.CreateNode(XmlNodeType.Element, "PAKET_NR", "");
                nE.InnerText = paketnummer;
                nINFO_DATEN.AppendChild(nE);

                nE = xDoc.CreateNode(XmlNodeType.Element, "DATUM_ERSTELLUNG", "");
                aT = xDoc.CreateAttribute("type");
                aT.InnerText = "datum";
                nE.Attributes.Append(aT);
                nE.InnerText = string.Format("{0:yyyy-MM-dd}", DateTime.Now);
                nINFO_DATEN.AppendChild(nE);

                nE = xDoc.CreateNode(XmlNodeType.Element, "UHRZEIT_ERSTELLUNG", "");
                nE.InnerText = string.Format("{0:T}", DateTime.Now);
                aT = xDoc.CreateAttribute("type");
                aT.InnerText = "uhrzeit";
                nE.Attributes.Append(aT);
                nINFO_DATEN.AppendChild(nE);

                nE = xDoc.CreateNode(XmlNodeType.Element, "ANZAHL_ERKLAERUNGEN", "");
                nE.InnerText = anzahlCodierungen.ToString();
                nINFO_DATEN.AppendChild(nE);

                nERKLAERUNGS_UEBERMITTLUNG.AppendChild(nINFO_DATEN);
            }

            nERKLAERUNG = xDoc.CreateNode(XmlNodeType.Element, "ERKLAERUNG", "");
            aT = xDoc.CreateAttribute("art");
            aT.InnerText = "UEB";
            nERKLAERUNG.Attributes.Append(aT);
            nERKLAERUNGS_UEBERMITTLUNG.AppendChild(nERKLAERUNG);

            XmlNode nALLGEMEINE_DATEN = xDoc.CreateNode(XmlNodeType.Element, "ALLGEMEINE_DATEN", "");

            nE = xDoc.CreateNode(XmlNodeType.Element, "SATZNR", "");
            nE.InnerText = anzahlCodierungen.ToString();
            nALLGEMEINE_DATEN.AppendChild(nE);

            nE = xDoc.CreateNode(XmlNodeType.Element, "ANBRINGEN", "");
            nE.InnerText = "UEB";
            nALLGEMEINE_DATEN.AppendChild(nE);

            nE = xDoc.CreateNode(XmlNodeType.Element, "FASTNR", "");
            nE.InnerText = UVA.Mandant.SteuernummerKomplettOhneSonderzeichen();
            nALLGEMEINE_DATEN.AppendChild(nE);

            // FASTNR_ZU is written whatever AS31UebertragenAufSteuernummer holds; only the
            // client's and the sender's tax numbers are checked at the start.
            nE = xDoc.CreateNode(XmlNodeType.Element, "FASTNR_ZU", "");
            nE.InnerText = UVA.UVABeilagen.AS31UebertragenAufSteuernummer;
            nALLGEMEINE_DATEN.AppendChild(nE);

            if (!string.IsNullOrEmpty(kundendaten))
            {
                nE = xDoc.CreateNode(XmlNodeType.Element, "KUNDENINFO", "");
                nE.InnerText = kundendaten;
                nALLGEMEINE_DATEN.AppendChild(nE);
            }

            nERKLAERUNG.AppendChild(nALLGEMEINE_DATEN);

            XmlNode nUEBERTRAGENDER_BETRAG = xDoc.CreateNode(XmlNodeType.Element, "UEBERTRAGENDER_BETRAG", "");
            nERKLAERUNG.AppendChild(nUEBERTRAGENDER_BETRAG);

            // Written unconditionally, so an AS31Betrag of zero appears as 0.00.
            nE = xDoc.CreateNode(XmlNodeType.Element, "BETRAG_UEB", "");
            aT = xDoc.CreateAttribute("type");
            aT.Value = "kz";
            nE.Attributes.Append(aT);
            nE.InnerText = string.Format("{0:###########0.00}", UVA.UVABeilagen.AS31Betrag).Replace(",", ".");
            nUEBERTRAGENDER_BETRAG.AppendChild(nE);

            xDoc.Save(dateiname);
        }
        
        /// <summary>
        /// Writes an ERKLAERUNG of art RZ with one EMPFAENGER: name, amount, an optional COV flag,
        /// and an UNBAR block with IBAN, BIC and bank name taken from UVA.UVABeilagen. Validation,
        /// header and append handling match U30XMLErstellen.
        /// </summary>
        public void AS32XMLErstellen(string dateiname, string paketnummer, string uebermittlerSteuernummer, string kundendaten, bool anhaengen)
        {
            if (string.IsNullOrEmpty(UVA.Mandant.SteuernummerKomplettOhneSonderzeichen()))
            {
                throw new Exception(@"Die Steuernummer des Mandanten ist leer.
Bitte bearbeiten Sie den aktuellen Mandanten
und geben Sie das Finanzamt und die Steuernummer an.");
            }

            if (string.IsNullOrEmpty(uebermittlerSteuernummer))
            {
                throw new Exception(
         @"Die Steuernummer des Übermittlers ist leer.
Bitte hinterlegen Sie die Steuernummer des Übermittlers unter Optionen - Einstellungen - Allgemein im Reiter Umsatzsteuervoranmeldung!");
            }

            XmlDocument xDoc = null;

            int anzahlCodierungen = 1;

            if (!anhaengen)
            {
                xDoc = new XmlDocument();
            }
            else
            {
                using (StreamReader sr = new StreamReader(dateiname, Encoding.Default))
                {
                    xDoc = new XmlDocument();
                    xDoc.Load(sr);
                    sr.Close();
                }

                // The count is raised here before the new declaration is built, so SATZNR and
                // ANZAHL_ERKLAERUNGEN stay equal after saving.
                XmlNode n = xDoc.SelectSingleNode("ERKLAERUNGS_UEBERMITTLUNG/INFO_DATEN/ANZAHL_ERKLAERUNGEN");
                if (n != null)
                {
                    anzahlCodierungen = cHelper.VarToInt(n.InnerText) + 1;
                    n.InnerText = anzahlCodierungen.ToString();
                }
            }

            XmlNode nE = null;
            XmlAttribute aT = null;

            XmlNode nERKLAERUNGS_UEBERMITTLUNG = null;
            XmlNode nERKLAERUNG = null;


            if (!anhaengen)
            {
                XmlDeclaration xdecl = xDoc.CreateXmlDeclaration("1.0", "iso-8859-1", null);
                xDoc.AppendChild(xdecl);
            }

            if (!anhaengen)
            {
                nERKLAERUNGS_UEBERMITTLUNG = xDoc.CreateNode(XmlNodeType.Element, "ERKLAERUNGS_UEBERMITTLUNG", "");
                xDoc.AppendChild(nERKLAERUNGS_UEBERMITTLUNG);
            }
            else
            {
                nERKLAERUNGS_UEBERMITTLUNG = xDoc.SelectSingleNode("ERKLAERUNGS_UEBERMITTLUNG");
                if (nERKLAERUNGS_UEBERMITTLUNG == null)
                {
                    throw new Exception(
                        @"Die Erklärung kann an die Datei +" + dateiname + @"' nicht angehängt werden da der XML Aufbau nicht dem eines U30 entspricht!");
                }
            }

            if (!anhaengen)
            {
                XmlNode nINFO_DATEN = xDoc.CreateNode(XmlNodeType.Element, "INFO_DATEN", "");
                nE = xDoc.CreateNode(XmlNodeType.Element, "ART_IDENTIFIKATIONSBEGRIFF", "");
                nE.InnerText = "FASTNR";
                nINFO_DATEN.AppendChild(nE);

                nE = xDoc.CreateNode(XmlNodeType.Element, "IDENTIFIKATIONSBEGRIFF", "");
                nE.InnerText = uebermittlerSteuernummer;
                nINFO_DATEN.AppendChild(nE);

                nE = xDoc.CreateNode(XmlNodeType.Element, "PAKET_NR", "");
                nE.InnerText = paketnummer;
                nINFO_DATEN.AppendChild(nE);

                nE = xDoc.CreateNode(XmlNodeType.Element, "DATUM_ERSTELLUNG", "");
                aT = xDoc.CreateAttribute("type");
                aT.InnerText = "datum";
                nE.Attributes.Append(aT);
                nE.InnerText = string.Format("{0:yyyy-MM-dd}", DateTime.Now);
                nINFO_DATEN.AppendChild(nE);

                nE = xDoc.CreateNode(XmlNodeType.Element, "UHRZEIT_ERSTELLUNG", "");
                nE.InnerText = string.Format("{0:T}", DateTime.Now);
                aT = xDoc.CreateAttribute("type");
                aT.InnerText = "uhrzeit";
                nE.Attributes.Append(aT);
                nINFO_DATEN.AppendChild(nE);

                nE = xDoc.CreateNode(XmlNodeType.Element, "ANZAHL_ERKLAERUNGEN", "");
                nE.InnerText = anzahlCodierungen.ToString();
                nINFO_DATEN.AppendChild(nE);

                nERKLAERUNGS_UEBERMITTLUNG.AppendChild(nINFO_DATEN);
            }

            nERKLAERUNG = xDoc.CreateNode(XmlNodeType.Element, "ERKLAERUNG", "");
            aT = xDoc.CreateAttribute("art");
            aT.InnerText = "RZ";
            nERKLAERUNG.Attributes.Append(aT);
            nERKLAERUNGS_UEBERMITTLUNG.AppendChild(nERKLAERUNG);

            XmlNode nALLGEMEINE_DATEN = xDoc.CreateNode(XmlNodeType.Element, "ALLGEMEINE_DATEN", "");

            nE = xDoc.CreateNode(XmlNodeType.Element, "SATZNR", "");
            nE.InnerText = anzahlCodierungen.ToString();
            nALLGEMEINE_DATEN.AppendChild(nE);

            nE = xDoc.CreateNode(XmlNodeType.Element, "ANBRINGEN", "");
            nE.InnerText = "RZ";
            nALLGEMEINE_DATEN.AppendChild(nE);

             // ART_RZ always gets the fixed value I; no input selects another value.
             nE = xDoc.CreateNode(XmlNodeType.Element, "ART_RZ", "");
            nE.InnerText = "I";
            nALLGEMEINE_DATEN.AppendChild(nE);

            nE = xDoc.CreateNode(XmlNodeType.Element, "FASTNR", "");
            nE.InnerText = UVA.Mandant.SteuernummerKomplettOhneSonderzeichen();
            nALLGEMEINE_DATEN.AppendChild(nE);

            if (!string.IsNullOrEmpty(kundendaten))
            {
                nE = xDoc.CreateNode(XmlNodeType.Element, "KUNDENINFO", "");
                nE.InnerText = kundendaten;
                nALLGEMEINE_DATEN.AppendChild(nE);
            }

            nERKLAERUNG.AppendChild(nALLGEMEINE_DATEN);


            XmlNode nEMPFAENGER = xDoc.CreateNode(XmlNodeType.Element, "EMPFAENGER", "");
            nERKLAERUNG.AppendChild(nEMPFAENGER);

            

            nE = xDoc.CreateNode(XmlNodeType.Element, "NAMEE", "");
            nE.InnerText = UVA.UVABeilagen.AS32Name;
            nEMPFAENGER.AppendChild(nE);

            // The amount uses the same dot-decimal format as the other methods and is written even
            // when it is zero.
            nE = xDoc.CreateNode(XmlNodeType.Element, "BETRAG", "");
            aT = xDoc.CreateAttribute("type");
            aT.InnerText = "kz";
            nE.Attributes.Append(aT);
            nE.InnerText = string.Format("{0:###########0.00}", UVA.UVABeilagen.AS32Betrag).Replace(",",".");
            nEMPFAENGER.AppendChild(nE);

            // COV is written only when AS32COV is set, and then before the UNBAR block.
            if(UVA.UVABeilagen.AS32COV)
            {
                nE = xDoc.CreateNode(XmlNodeType.Element, "COV", "");
                nE.InnerText = "J";
                nEMPFAENGER.AppendChild(nE);
            }

            // UNBAR and its three children are always written, even with empty bank data, since
            // only the tax numbers are validated.
            XmlNode nIBAN = xDoc.CreateNode(XmlNodeType.Element, "UNBAR", "");
            nEMPFAENGER.AppendChild(nIBAN);

            nE = xDoc.CreateNode(XmlNodeType.Element, "IBAN", "");
            nE.InnerText = UVA.UVABeilagen.AS32IBAN;
            nIBAN.AppendChild(nE);
            
            nE = xDoc.CreateNode(XmlNodeType.Element, "BIC", "");
            nE.InnerText = UVA.UVABeilagen.AS32BIC;
            nIBAN.AppendChild(nE);

            nE = xDoc.CreateNode(XmlNodeType.Element, "BANK", "");
            nE.InnerText = UVA.UVABeilagen.AS32Bankbezeichnung;
            nIBAN.AppendChild(nE);
            
            xDoc.Save(dateiname);
        }

        /// <summary>
        /// Appends one element named KZ plus the number as three digits, so kz 9 gives KZ009, with
        /// type kz and the formatted value. Unless immer is true, a value of exactly 0 writes
        /// nothing; the callers rely on this to keep empty groups out of the file.
        /// </summary>
        private void kennzifferHinzufuegen(int kz, double wert, bool immer, XmlNode parent, XmlDocument xDoc)
        {
            if (!immer)
            {
                if (wert == 0)
                {
                    return;
                }
            }

            XmlAttribute aT = xDoc.CreateAttribute("type");
            aT.InnerText = "kz";

            XmlNode n = xDoc.CreateNode(XmlNodeType.Element, "KZ" + string.Format("{0:000}", kz), "");
            // The format keeps at least one integer digit and two decimals with no grouping: -12.3
            // gives -12.30. A tiny nonzero value such as 0.004 passes the zero test and is written
            // as 0.00. Replace turns a comma decimal separator into the dot the file uses.
            n.InnerText = string.Format("{0:###########0.00}", wert).Replace(",", ".");  
            n.Attributes.Append(aT);
            parent.AppendChild(n);
        }

        /// <summary>
        /// Linear search of UVA.Kennziffern that returns the first entry whose Kennziffer equals
        /// kzNummer, or null when none matches. Callers read Betrag or Steuer from the result
        /// directly, so every number requested in U30XMLErstellen must be in the list. Duplicate
        /// numbers resolve to the first entry.
        /// </summary>
        private cUVAKennziffer kennziffer(int kzNummer)
        {
            foreach (cUVAKennziffer lkz in UVA.Kennziffern)
            {
                if (lkz.Kennziffer == kzNummer)
                {
                    return lkz;
                }
            }
            return null;
        }
    }
}
