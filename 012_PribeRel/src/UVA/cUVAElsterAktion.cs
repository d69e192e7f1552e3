/*
 * Builds the XML file for an ELSTER Umsatzsteuer-Voranmeldung (UStVA) from values set on the
 * properties and from Kennziffer amounts collected through AddKZ. A caller sets the master data,
 * adds each Kennziffer, then calls one of two writers, UVAElsterXML_ab2021 or
 * UVAElsterXML_bis2020. Each writer builds an XmlDocument in memory in one pass and saves it to
 * the given path. Both writers share three private helpers: textToHTMLText replaces special
 * characters with entity text, trimInput cuts a field to a length chosen by enDatenLieferant, and
 * buildSteuernummer joins the Finanzamt code, a zero and the last eight characters of the tax
 * number. The Kennziffer list lives as long as the object and is only ever appended to, so reusing
 * one instance for a second return carries the earlier amounts along.
 */
using QuavoLix;
using RalvaFen;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml;

namespace PribeRel.UVA
{
    /// <summary>
    /// Aktion für den Elster-Transfer USTVA
    /// </summary>
	public class cUVAElsterAktion
    {
        #region class

        /// <summary>
        /// One Kennziffer amount as stored by AddKZ. The writers turn KZ into the element name with
        /// "{0:0#}", so KZ 9 gives Kz09 and KZ 81 gives Kz81. Value is then formatted according to
        /// which group of the writer's switch the KZ falls into.
        /// </summary>
        public struct ElsterKZ
        {
            public int KZ;
            public double Value;
        }

        #endregion class

        #region private type

        /// <summary>
        /// Each member selects one maximum length in trimInput. The members are only passed to that
        /// method and are never written to the XML themselves.
        /// </summary>
        private enum enDatenLieferant
        {
            eName,
            eStrasse,
            ePLZ,
            eOrt,
            eTelefon,
            eEMail,
            eBeraterBezeichnung,
            eBeraterStrasse,
            eBeraterOrt,
            eBeraterTelefon
        }

        #endregion private type

        #region private Feld/Konstanten

        /// <summary>
        /// Amounts collected by AddKZ, kept in call order. The list is created in the constructor
        /// and read by both writers.
        /// </summary>
        private List<ElsterKZ> elsterKennziffern;
        /// <summary>
        /// Written as the Testmerker element of the TransferHeader only when Testuebermittlung is
        /// true. A live run omits the element entirely.
        /// </summary>
        private const string testmerker = "700000001";

        #endregion private Feld/Konstanten

        #region public Propertys

        /// <summary>
        /// Testmodus soll geschaltet werden?
        /// </summary>
        public bool Testuebermittlung { get; set; }

        /// <summary>
        /// HerstellerkennzeichenSteuerberater
        /// </summary>
        public string SoftwareHerstellerID { get; set; }

        /// <summary>
        /// Bezeichnung der Produktsoftware
        /// </summary>
        public string Produktname { get; set; }

        /// <summary>
        /// Versionsnummer der Software
        /// </summary>
        public string Produktversion { get; set; }

        /// <summary>
        /// der Name des Mandanten für autom. Formularausfüllung
        /// </summary>
        public string MandantName { get; set; }

        /// <summary>
        /// der Strasse des Mandanten für autom. Formularausfüllung
        /// </summary>
        public string MandantStrasse { get; set; }

        /// <summary>
        /// der Hausnummer des Mandanten für autom. Formularausfüllung
        /// </summary>
        public string MandantHausnummer { get; set; }

        /// <summary>
        /// der PLZ des Mandanten für autom. Formularausfüllung
        /// </summary>
        public string MandantPLZ { get; set; }

        /// <summary>
        /// der Ort des Mandanten für autom. Formularausfüllung
        /// </summary>
        public string MandantOrt { get; set; }

        /// <summary>
        /// der TelefonNummer des Mandanten für autom. Formularausfüllung (keine Leerzeichen und Zeichen erlaubt!)
        /// </summary>
        public string MandantTelefon { get; set; }

        /// <summary>
        /// der E-Mail-Adresse des Mandanten für autom. Formularausfüllung
        /// </summary>
        public string MandantEMail { get; set; }

        /// <summary>
        /// der Bezeichnung der steuerlichen Vertretung für autom. Formularausfüllung
        /// </summary>
        public string SteuerlicheVertretungName { get; set; }

        /// <summary>
        /// der Strasse der steuerlichen Vertretung für autom. Formularausfüllung
        /// </summary>
        public string SteuerlicheVertretungStrasse { get; set; }

        /// <summary>
        /// der Ort der steuerlichen Vertretung für autom. Formularausfüllung
        /// </summary>
        public string SteuerlicheVertretungOrt { get; set; }

        /// <summary>
        /// der Telefon der steuerlichen Vertretung für autom. Formularausfüllung (keine Leerzeichen und Zeichen erlaubt!)
        /// </summary>
        public string SteuerlicheVertretungTelefon { get; set; }

        /// <summary>
        /// soll die steuerliche Vertretungsdaten verwendet werden?(via Formualr)
        /// </summary>
        public bool SteuerlicheVertretungVerwenden { get; set; }

        /// <summary>
        /// das Jahr
        /// </summary>
        public string Jahr { get; set; }

        /// <summary>
        /// der Zeitraum
        /// </summary>
        public string Zeitraum { get; set; }

        /// <summary>
        /// die aktuelle Steuernummer des Mandanten in der angegebenen Sache
        /// </summary>
        public string Steuernummer { get; set; }

        /// <summary>
        /// FinanzamtKuerzel in der Notation von ELSTER.
        /// </summary>
        public string FinanzamtKuerzel { get; set; }

        #endregion public Propertys

        #region public Funktion

        /// <summary>
        /// Initialisiert die Aktion
        /// </summary>
        public cUVAElsterAktion()
        {
            // The list must exist before AddKZ or either writer runs, because both use it without
            // a null check.
            elsterKennziffern = new List<ElsterKZ>();
        }

        /// <summary>
        /// fügt der Kennziffern hinzu
        /// </summary>
        public void AddKZ(int kz, double value)
        {
            // Zero amounts are dropped here, so a Kennziffer with value 0 never appears in the
            // XML. Duplicates are not merged: adding KZ 81 twice stores two entries, and both
            // writers then emit two Kz81 elements.
            if (value != 0)
                elsterKennziffern.Add(new ElsterKZ() { KZ = kz, Value = value });
        }

        private double getKZValue(int kz)
        {
            // List.Find returns default(ElsterKZ) when nothing matches, so a missing KZ reads as
            // 0, the same as a dropped zero amount. When a KZ was added more than once, the first
            // entry wins.
            return elsterKennziffern.Find(x => x.KZ == kz).Value;
        }

        /// <summary>
        /// Das Ergebnis als Elster-UVA-Transferdatei aufbereiten
        /// </summary>
        public void UVAElsterXML_ab2021(string xmlUebermittlungsdatei, bool webportal)
        {
            // The whole tree is built in memory and nothing touches the file until Save at the
            // end. An exception thrown before that point leaves any existing file at the path as
            // it was.
            XmlDocument localXmlDoc = new XmlDocument();

            XmlElement localElement, localElementVorsatz, localElementAnmeldungssteuern, localElement2, localElement3;
            XmlAttribute localAttribut;

            // Holds the Nutzdaten element only when webportal is false and stays null in portal
            // mode. The later append checks the same flag, so the variable is only dereferenced
            // once it has been set.
            XmlElement staatsAngehoerigkeitNode = null;
            #region XMLHEAD

            XmlDeclaration localXmlHead = localXmlDoc.CreateXmlDeclaration("1.0", null, null);
            // The declaration is created without an encoding, and the encoding is set afterwards.
            // This puts encoding="UTF-8" into the header, and XmlDocument.Save writes the file in
            // that encoding.
            localXmlHead.Encoding = "UTF-8";
            localXmlDoc.AppendChild(localXmlHead);

            // With webportal false, the full transfer envelope is built around the return: Elster,
            // TransferHeader, DatenTeil, Nutzdatenblock, NutzdatenHeader and Nutzdaten. With
            // webportal true, only Anmeldungssteuern and its content are written.
            if (!webportal)
            {
                localElement = localXmlDoc.CreateElement("Elster");
                localAttribut = localXmlDoc.CreateAttribute("xmlns");
                localAttribut.InnerText = "http://www.elster.de/elsterxml/schema/v11";
                localElement.Attributes.Append(localAttribut);
                localXmlDoc.AppendChild(localElement);

                localElementVorsatz = localXmlDoc.CreateElement("TransferHeader");
                localAttribut = localXmlDoc.CreateAttribute("version");
                localAttribut.InnerText = "11";
                localElementVorsatz.Attributes.Append(localAttribut);
                localElement.AppendChild(localElementVorsatz);

                /// Codierte Angabe, die den Inhalt des Transfer-Headers definiert
                ///
                localElement2 = localXmlDoc.CreateElement("Verfahren");
                localElement2.InnerText = "ElsterAnmeldung";
                localElementVorsatz.AppendChild(localElement2);

                localElement2 = localXmlDoc.CreateElement("DatenArt");
                localElement2.InnerText = "UStVA";
                localElementVorsatz.AppendChild(localElement2);

                localElement2 = localXmlDoc.CreateElement("Vorgang");
                localElement2.InnerText = "send-Auth";
                localElementVorsatz.AppendChild(localElement2);
                // The header elements appear in the order of these appends, so Testmerker, when
                // present, sits between Vorgang and HerstellerID.
                if (Testuebermittlung)
                {
                    localElement2 = localXmlDoc.CreateElement("Testmerker");
                    localElement2.InnerText = testmerker;
                    localElementVorsatz.AppendChild(localElement2);
                }
                localElement2 = localXmlDoc.CreateElement("HerstellerID");
                localElement2.InnerText = SoftwareHerstellerID;
                localElementVorsatz.AppendChild(localElement2);

                localElement2 = localXmlDoc.CreateElement("DatenLieferant");
                // MandantName must not be null, because textToHTMLText calls Replace on it. The
                // same holds for every other use of MandantName in both writers.
                localElement2.InnerText = textToHTMLText(MandantName);
                localElementVorsatz.AppendChild(localElement2);

                // Datei only carries fixed names for encryption and compression plus an empty
                // TransportSchluessel element. No encryption or compression takes place in this
                // method.
                localElement2 = localXmlDoc.CreateElement("Datei");
                localElementVorsatz.AppendChild(localElement2);

                localElement3 = localXmlDoc.CreateElement("Verschluesselung");
                localElement3.InnerText = "CMSEncryptedData";
                localElement2.AppendChild(localElement3);

                localElement3 = localXmlDoc.CreateElement("Kompression");
                localElement3.InnerText = "GZIP";
                localElement2.AppendChild(localElement3);

                localElement3 = localXmlDoc.CreateElement("TransportSchluessel");
                localElement2.AppendChild(localElement3);

                localElement = localXmlDoc.CreateElement("DatenTeil");
                // DocumentElement is the Elster element appended above, so DatenTeil becomes a
                // sibling of TransferHeader.
                localXmlDoc.DocumentElement.AppendChild(localElement);

                localElement2 = localXmlDoc.CreateElement("Nutzdatenblock");
                localElement.AppendChild(localElement2);

                // localElementVorsatz is reused and from here on holds the NutzdatenHeader. That
                // is why Nutzdaten is later attached through its ParentNode.
                localElementVorsatz = localXmlDoc.CreateElement("NutzdatenHeader");
                localAttribut = localXmlDoc.CreateAttribute("version");
                localAttribut.Value = "11";
                localElementVorsatz.Attributes.Append(localAttribut);
                localElement2.AppendChild(localElementVorsatz);

                localElement3 = localXmlDoc.CreateElement("NutzdatenTicket");
                // The ticket is the current local time in the given pattern followed by an
                // underscore. It therefore differs between calls made at different times.
                localElement3.InnerText = string.Format("{0:yyyyMMddhhmms}", DateTime.Now) + "_";
                localElementVorsatz.AppendChild(localElement3);

                localElement3 = localXmlDoc.CreateElement("Empfaenger");
                localAttribut = localXmlDoc.CreateAttribute("id");
                localAttribut.Value = "F"; /* 'id' steht immer auf "F" */
                localElement3.Attributes.Append(localAttribut);
                localElementVorsatz.AppendChild(localElement3);

                // The Empfaenger text is FinanzamtKuerzel, the same code that buildSteuernummer
                // puts in front of the tax number.
                localElement3.InnerText = this.FinanzamtKuerzel;

                localElement2 = localXmlDoc.CreateElement("Hersteller");
                localElementVorsatz.AppendChild(localElement2);

                localElement3 = localXmlDoc.CreateElement("ProduktName");
                localElement3.InnerText = textToHTMLText(Produktname);
                localElement2.AppendChild(localElement3);

                localElement3 = localXmlDoc.CreateElement("ProduktVersion");
                localElement3.InnerText = Produktversion;
                localElement2.AppendChild(localElement3);

                localElement3 = localXmlDoc.CreateElement("DatenLieferant");
                localElement3.InnerText = textToHTMLText(MandantName);
                localElementVorsatz.AppendChild(localElement3);

                staatsAngehoerigkeitNode = localXmlDoc.CreateElement("Nutzdaten");
                // The ParentNode of the NutzdatenHeader is the Nutzdatenblock, so Nutzdaten
                // follows the header inside that block.
                localElementVorsatz.ParentNode.AppendChild(staatsAngehoerigkeitNode);
            }

            localElementAnmeldungssteuern = localXmlDoc.CreateElement("Anmeldungssteuern");
            // In portal mode, appending to the document itself makes Anmeldungssteuern the root
            // element. The declaration is the only other node at document level.
            if (!webportal)
                staatsAngehoerigkeitNode.AppendChild(localElementAnmeldungssteuern);
            else
                localXmlDoc.AppendChild(localElementAnmeldungssteuern);


            localAttribut = localXmlDoc.CreateAttribute("xmlns");
            // The namespace and version follow Jahr directly, without any check. For example, Jahr
            // "2023" gives the namespace ending in ustva/v2023 and version="2023".
            string targetNamespace = $"http://finkonsens.de/elster/elsteranmeldung/ustva/v{Jahr}";
            localAttribut.Value = targetNamespace;
            localElementAnmeldungssteuern.Attributes.Append(localAttribut);

            localAttribut = localXmlDoc.CreateAttribute("version");
            localAttribut.Value = $"{Jahr}";
            localElementAnmeldungssteuern.Attributes.Append(localAttribut);
            #endregion XMLHEAD


            localElement2 = localXmlDoc.CreateElement("Erstellungsdatum");
            // Builds the date as year, month and day from the local clock. The "0#" format pads
            // month and day to two digits, so month 3 and day 9 yield a date ending in 0309.
            localElement2.InnerText = $"{DateTime.Now.Year}{DateTime.Now.Month:0#}{DateTime.Now.Day:0#}";
            localElementAnmeldungssteuern.AppendChild(localElement2);

            // In this DatenLieferant, Name is always written. Every other field is written only
            // when it is non-empty, which keeps null values away from textToHTMLText and
            // trimInput.
            localElement2 = localXmlDoc.CreateElement("DatenLieferant");
            localElementAnmeldungssteuern.AppendChild(localElement2);

            localElement3 = localXmlDoc.CreateElement("Name");
            // The text is escaped before it is trimmed, so an entity such as &auml; counts as six
            // characters toward the limit and can be cut in half at the boundary.
            localElement3.InnerText = trimInput(textToHTMLText(MandantName), enDatenLieferant.eName);
            localElement2.AppendChild(localElement3);

            if (!String.IsNullOrEmpty(MandantStrasse))
            {
                localElement3 = localXmlDoc.CreateElement("Strasse");
                localElement3.InnerText = trimInput(textToHTMLText(MandantStrasse), enDatenLieferant.eStrasse);
                localElement2.AppendChild(localElement3);
            }

            if (!String.IsNullOrEmpty(MandantPLZ))
            {
                localElement3 = localXmlDoc.CreateElement("PLZ");
                // PLZ is trimmed to 12 characters but not passed through textToHTMLText, whereas
                // the Unternehmer block below escapes it. For plain digits the two give the same
                // text.
                localElement3.InnerText = trimInput(MandantPLZ, enDatenLieferant.ePLZ);
                localElement2.AppendChild(localElement3);
            }

            if (!String.IsNullOrEmpty(MandantOrt))
            {
                localElement3 = localXmlDoc.CreateElement("Ort");
                localElement3.InnerText = trimInput(textToHTMLText(MandantOrt), enDatenLieferant.eOrt);
                localElement2.AppendChild(localElement3);
            }

            if (!String.IsNullOrEmpty(MandantTelefon))
            {
                localElement3 = localXmlDoc.CreateElement("Telefon");
                // Telefon is cut to 20 characters. It is not escaped here, while the Unternehmer
                // copy further down is.
                localElement3.InnerText = trimInput(MandantTelefon, enDatenLieferant.eTelefon);
                localElement2.AppendChild(localElement3);
            }

            if (!String.IsNullOrEmpty(MandantEMail))
            {
                localElement3 = localXmlDoc.CreateElement("Email");
                localElement3.InnerText = trimInput(MandantEMail, enDatenLieferant.eEMail);
                localElement2.AppendChild(localElement3);
            }

            // Steuerfall holds Unternehmer and then Umsatzsteuervoranmeldung. This writer does not
            // read SteuerlicheVertretungVerwenden or any of the SteuerlicheVertretung properties.
            localElementVorsatz = localXmlDoc.CreateElement("Steuerfall");
            localElementAnmeldungssteuern.AppendChild(localElementVorsatz);

            localElement2 = localXmlDoc.CreateElement("Unternehmer");
            localElementVorsatz.AppendChild(localElement2);

            localElement3 = localXmlDoc.CreateElement("Bezeichnung");
            // Bezeichnung repeats MandantName with the same 45-character limit that Name uses.
            localElement3.InnerText = trimInput(textToHTMLText(MandantName), enDatenLieferant.eName);
            localElement2.AppendChild(localElement3);

            if (!String.IsNullOrEmpty(MandantStrasse))
            {
                localElement3 = localXmlDoc.CreateElement("Str");
                localElement3.InnerText = trimInput(textToHTMLText(MandantStrasse), enDatenLieferant.eStrasse);
                localElement2.AppendChild(localElement3);
            }

            if (!String.IsNullOrEmpty(MandantHausnummer))
            {
                localElement3 = localXmlDoc.CreateElement("Hausnummer");
                // Hausnummer is escaped but passed to no length limit, unlike the other address
                // fields.
                localElement3.InnerText = textToHTMLText(MandantHausnummer);
                localElement2.AppendChild(localElement3);
            }

            // Inside Unternehmer, Ort is written before PLZ, which is the reverse of the order in
            // the DatenLieferant block above.
            if (!String.IsNullOrEmpty(MandantOrt))
            {
                localElement3 = localXmlDoc.CreateElement("Ort");
                localElement3.InnerText = trimInput(textToHTMLText(MandantOrt), enDatenLieferant.eOrt);
                localElement2.AppendChild(localElement3);
            }

            if (!String.IsNullOrEmpty(MandantPLZ))
            {
                localElement3 = localXmlDoc.CreateElement("PLZ");
                localElement3.InnerText = trimInput(textToHTMLText(MandantPLZ), enDatenLieferant.ePLZ);
                localElement2.AppendChild(localElement3);
            }


            if (!String.IsNullOrEmpty(MandantTelefon))
            {
                localElement3 = localXmlDoc.CreateElement("Telefon");
                localElement3.InnerText = trimInput(textToHTMLText(MandantTelefon), enDatenLieferant.eTelefon);
                localElement2.AppendChild(localElement3);
            }

            if (!String.IsNullOrEmpty(MandantEMail))
            {
                localElement3 = localXmlDoc.CreateElement("Email");
                localElement3.InnerText = trimInput(textToHTMLText(MandantEMail), enDatenLieferant.eEMail);
                localElement2.AppendChild(localElement3);
            }

            // Jahr and Zeitraum are written exactly as given, with no format or range check.
            localElement2 = localXmlDoc.CreateElement("Umsatzsteuervoranmeldung");
            localElementVorsatz.AppendChild(localElement2);

            localElement3 = localXmlDoc.CreateElement("Jahr");
            localElement3.InnerText = Jahr;
            localElement2.AppendChild(localElement3);

            localElement3 = localXmlDoc.CreateElement("Zeitraum");
            localElement3.InnerText = Zeitraum;
            localElement2.AppendChild(localElement3);

            localElement3 = localXmlDoc.CreateElement("Steuernummer");
            // buildSteuernummer throws when Steuernummer is null or shorter than eight characters.
            localElement3.InnerText = buildSteuernummer(Steuernummer, FinanzamtKuerzel);
            localElement2.AppendChild(localElement3);

            localElement3 = localXmlDoc.CreateElement("Kz09");
            // Kz09 carries SoftwareHerstellerID rather than an amount from the list. It is written
            // before the loop, so it precedes all list-driven Kz elements. A list entry with KZ 9
            // would still add a second Kz09 through the default branch.
            localElement3.InnerText = SoftwareHerstellerID;
            localElement2.AppendChild(localElement3);

            // The loop runs once per stored entry and reads elsterKennziffern by index. The Kz
            // elements therefore appear in the order in which AddKZ was called.
            for (int i = 0; i < elsterKennziffern.OrderBy(x => x.KZ).Count(); i++)
            {
                var kennziffer = elsterKennziffern[i].KZ;
                // The Kennziffern are sorted into formatting groups. 10 and 22 use plain ToString.
                // The listed whole-number group is rounded to no decimals. 87 and 90 use the same
                // rounding but depend on the year. Every other KZ gets two decimals with a point.
                switch (kennziffer)
                {
                    //Ganze Zahlen
                    case 10:
                    case 22:
                        // Value.ToString follows the current culture and does not round: 3.0 gives
                        // "3", and 2.5 gives "2,5" under a German culture.
                        localElement3 = localXmlDoc.CreateElement("Kz" + string.Format("{0:0#}", elsterKennziffern[i].KZ));
                        localElement3.InnerText = elsterKennziffern[i].Value.ToString();
                        localElement2.AppendChild(localElement3);
                        break;

                    // Kennziffern ohne Nachkommastellen
                    case 21:
                    case 35:
                    case 41:
                    case 42:
                    case 43:
                    case 44:
                    case 45:
                    case 46:
                    case 48:
                    case 49:
                    case 50:
                    case 52:
                    case 60:
                    case 68:
                    case 73:

                    case 76:
                    case 77:
                    case 78:
                    case 81:
                    case 84:
                    case 86:
                    case 89:
                    case 91:
                    case 93:
                    case 94:
                    case 95:
                        localElement3 = localXmlDoc.CreateElement("Kz" + string.Format("{0:0#}", elsterKennziffern[i].KZ));
                        // The pattern rounds to a whole number and has no group separators. For
                        // example, 1234.56 gives "1235" and 1234.4 gives "1234".
                        localElement3.InnerText = String.Format("{0:###########0}", elsterKennziffern[i].Value);
                        localElement2.AppendChild(localElement3);
                        break;

                    case 87:
                    case 90:
                        // If Jahr converts to 2023 or later, these two are written like the
                        // whole-number group. Otherwise they are left out of the file, even though
                        // AddKZ stored them.
                        if (cHelper.VarToInt(Jahr) >= 2023)
                        {
                            localElement3 = localXmlDoc.CreateElement("Kz" + string.Format("{0:0#}", elsterKennziffern[i].KZ));
                            localElement3.InnerText = String.Format("{0:###########0}", elsterKennziffern[i].Value);
                            localElement2.AppendChild(localElement3);
                        }
                        break;
                    //Dezimalzahl-Felder
                    default:
                        localElement3 = localXmlDoc.CreateElement("Kz" + string.Format("{0:0#}", elsterKennziffern[i].KZ));
                        // The value is formatted with two decimals in the current culture, and any
                        // comma is then turned into a point. Under a German culture 1234.5 gives
                        // "1234,50", which becomes "1234.50", and -7.1 gives "-7.10". The pattern
                        // has no group separators, so no other comma can appear.
                        localElement3.InnerText = String.Format("{0:###########0.00}", elsterKennziffern[i].Value).Replace(',', '.');
                        localElement2.AppendChild(localElement3);
                        break;
                }
            }

            // Save creates the file or overwrites an existing one at the given path.
            localXmlDoc.Save(xmlUebermittlungsdatei);
        }

        /// <summary>
        /// Writes the older layout. It always builds the full transfer envelope. Anmeldungssteuern
        /// carries art="UStVA" and a version instead of a namespace. The DatenLieferant fields are
        /// written unconditionally, and an optional Berater block can be added. It also has no year
        /// gate and no portal mode.
        /// </summary>
        public void UVAElsterXML_bis2020(string xmlUebermittlungsdatei)
        {
            XmlDocument localXmlDoc = new XmlDocument();

            XmlElement localElement, localElementVorsatz, localElementAnmeldungssteuern;

            XmlElement localElement2, localElement3;
            XmlAttribute localAttribut;



            #region XMLHEAD

            XmlDeclaration localXmlHead = localXmlDoc.CreateXmlDeclaration("1.0", null, null);
            localXmlHead.Encoding = "UTF-8";
            localXmlDoc.AppendChild(localXmlHead);

            localElement = localXmlDoc.CreateElement("Elster");
            localAttribut = localXmlDoc.CreateAttribute("xmlns");
            localAttribut.InnerText = "http://www.elster.de/elsterxml/schema/v11";
            localElement.Attributes.Append(localAttribut);
            localXmlDoc.AppendChild(localElement);

            localElementVorsatz = localXmlDoc.CreateElement("TransferHeader");
            localAttribut = localXmlDoc.CreateAttribute("version");
            localAttribut.InnerText = "11";
            localElementVorsatz.Attributes.Append(localAttribut);
            localElement.AppendChild(localElementVorsatz);

            /// Codierte Angabe, die den Inhalt des Transfer-Headers definiert
            ///
            localElement2 = localXmlDoc.CreateElement("Verfahren");
            localElement2.InnerText = "ElsterAnmeldung";
            localElementVorsatz.AppendChild(localElement2);

            localElement2 = localXmlDoc.CreateElement("DatenArt");
            localElement2.InnerText = "UStVA";
            localElementVorsatz.AppendChild(localElement2);

            localElement2 = localXmlDoc.CreateElement("Vorgang");
            localElement2.InnerText = "send-Auth";
            localElementVorsatz.AppendChild(localElement2);

            if (Testuebermittlung)
            {
                localElement2 = localXmlDoc.CreateElement("Testmerker");
                localElement2.InnerText = testmerker;
                localElementVorsatz.AppendChild(localElement2);
            }
            localElement2 = localXmlDoc.CreateElement("HerstellerID");
            localElement2.InnerText = SoftwareHerstellerID;
            localElementVorsatz.AppendChild(localElement2);

            localElement2 = localXmlDoc.CreateElement("DatenLieferant");
            localElement2.InnerText = textToHTMLText(MandantName);
            localElementVorsatz.AppendChild(localElement2);

            localElement2 = localXmlDoc.CreateElement("Datei");
            localElementVorsatz.AppendChild(localElement2);

            localElement3 = localXmlDoc.CreateElement("Verschluesselung");
            localElement3.InnerText = "CMSEncryptedData";
            localElement2.AppendChild(localElement3);

            localElement3 = localXmlDoc.CreateElement("Kompression");
            localElement3.InnerText = "GZIP";
            localElement2.AppendChild(localElement3);

            localElement3 = localXmlDoc.CreateElement("TransportSchluessel");
            localElement2.AppendChild(localElement3);



            localElement = localXmlDoc.CreateElement("DatenTeil");
            localXmlDoc.DocumentElement.AppendChild(localElement);

            localElement2 = localXmlDoc.CreateElement("Nutzdatenblock");
            localElement.AppendChild(localElement2);

            localElementVorsatz = localXmlDoc.CreateElement("NutzdatenHeader");
            localAttribut = localXmlDoc.CreateAttribute("version");
            localAttribut.Value = "11";
            localElementVorsatz.Attributes.Append(localAttribut);
            localElement2.AppendChild(localElementVorsatz);

            localElement3 = localXmlDoc.CreateElement("NutzdatenTicket");
            localElement3.InnerText = string.Format("{0:yyyyMMddhhmms}", DateTime.Now) + "_";
            localElementVorsatz.AppendChild(localElement3);

            localElement3 = localXmlDoc.CreateElement("Empfaenger");
            localAttribut = localXmlDoc.CreateAttribute("id");
            localAttribut.Value = "F"; /* 'id' steht immer auf "F" */
            localElement3.Attributes.Append(localAttribut);
            localElementVorsatz.AppendChild(localElement3);

            localElement3.InnerText = this.FinanzamtKuerzel;

            localElement2 = localXmlDoc.CreateElement("Hersteller");
            localElementVorsatz.AppendChild(localElement2);

            localElement3 = localXmlDoc.CreateElement("ProduktName");
            localElement3.InnerText = textToHTMLText(Produktname);
            localElement2.AppendChild(localElement3);

            localElement3 = localXmlDoc.CreateElement("ProduktVersion");
            localElement3.InnerText = Produktversion;
            localElement2.AppendChild(localElement3);

            localElement3 = localXmlDoc.CreateElement("DatenLieferant");
            localElement3.InnerText = textToHTMLText(MandantName);
            localElementVorsatz.AppendChild(localElement3);

            XmlElement staatsAngehoerigkeitNode = localXmlDoc.CreateElement("Nutzdaten");
            localElementVorsatz.ParentNode.AppendChild(staatsAngehoerigkeitNode);
            localElementAnmeldungssteuern = localXmlDoc.CreateElement("Anmeldungssteuern");

            staatsAngehoerigkeitNode.AppendChild(localElementAnmeldungssteuern);

            localAttribut = localXmlDoc.CreateAttribute("art");
            localAttribut.Value = "UStVA";
            localElementAnmeldungssteuern.Attributes.Append(localAttribut);

            localAttribut = localXmlDoc.CreateAttribute("version");
            // The version is Jahr with "01" appended, so Jahr "2019" gives version="201901".
            localAttribut.Value = $"{Jahr}01";
            localElementAnmeldungssteuern.Attributes.Append(localAttribut);

            #endregion XMLHEAD


            // Nothing here is guarded: MandantName, MandantStrasse, MandantPLZ, MandantOrt and
            // MandantTelefon must all be non-null, because Replace or Length is called on each.
            // MandantEMail and MandantHausnummer are not used in this layout.
            localElement = localXmlDoc.CreateElement("DatenLieferant");
            localElementAnmeldungssteuern.AppendChild(localElement);

            localElement2 = localXmlDoc.CreateElement("Name");
            localElement2.InnerText = trimInput(textToHTMLText(MandantName), enDatenLieferant.eName);
            localElement.AppendChild(localElement2);

            localElement2 = localXmlDoc.CreateElement("Strasse");
            localElement2.InnerText = trimInput(textToHTMLText(MandantStrasse), enDatenLieferant.eStrasse);
            localElement.AppendChild(localElement2);

            localElement2 = localXmlDoc.CreateElement("PLZ");
            localElement2.InnerText = trimInput(MandantPLZ, enDatenLieferant.ePLZ);
            localElement.AppendChild(localElement2);

            localElement2 = localXmlDoc.CreateElement("Ort");
            localElement2.InnerText = trimInput(textToHTMLText(MandantOrt), enDatenLieferant.eOrt);
            localElement.AppendChild(localElement2);

            localElement2 = localXmlDoc.CreateElement("Telefon");
            localElement2.InnerText = trimInput(MandantTelefon, enDatenLieferant.eTelefon);
            localElement.AppendChild(localElement2);

            localElement2 = localXmlDoc.CreateElement("Erstellungsdatum");
            // In this layout Erstellungsdatum follows DatenLieferant, while the 2021 writer puts
            // it first.
            localElement2.InnerText = string.Format("{0:yyyyMMdd}", DateTime.Now);
            localElementAnmeldungssteuern.AppendChild(localElement2);

            localElement = localXmlDoc.CreateElement("Steuerfall");
            localElementAnmeldungssteuern.AppendChild(localElement);


            // The Berater block is written only when the flag is set. In that case all four
            // SteuerlicheVertretung values must be non-null, and they are cut to 50, 33, 34 and 20
            // characters.
            if (SteuerlicheVertretungVerwenden)
            {
                localElement2 = localXmlDoc.CreateElement("Berater");
                localElement.AppendChild(localElement2);

                localElement3 = localXmlDoc.CreateElement("Bezeichnung");
                localElement3.InnerText = trimInput(textToHTMLText(SteuerlicheVertretungName), enDatenLieferant.eBeraterBezeichnung);
                localElement2.AppendChild(localElement3);

                localElement3 = localXmlDoc.CreateElement("Str");
                localElement3.InnerText = trimInput(textToHTMLText(SteuerlicheVertretungStrasse), enDatenLieferant.eBeraterStrasse);
                localElement2.AppendChild(localElement3);

                localElement3 = localXmlDoc.CreateElement("Ort");
                localElement3.InnerText = trimInput(textToHTMLText(SteuerlicheVertretungOrt), enDatenLieferant.eBeraterOrt);
                localElement2.AppendChild(localElement3);

                localElement3 = localXmlDoc.CreateElement("Telefon");
                localElement3.InnerText = trimInput(SteuerlicheVertretungTelefon, enDatenLieferant.eBeraterTelefon);
                localElement2.AppendChild(localElement3);
            }

            // In this layout Umsatzsteuervoranmeldung follows the optional Berater block directly
            // inside Steuerfall; no Unternehmer element is written.
            localElement2 = localXmlDoc.CreateElement("Umsatzsteuervoranmeldung");
            localElement.AppendChild(localElement2);


            localElement3 = localXmlDoc.CreateElement("Jahr");
            localElement3.InnerText = Jahr;
            localElement2.AppendChild(localElement3);


            localElement3 = localXmlDoc.CreateElement("Zeitraum");
            localElement3.InnerText = Zeitraum;
            localElement2.AppendChild(localElement3);


            localElement3 = localXmlDoc.CreateElement("Steuernummer");
            localElement3.InnerText = buildSteuernummer(Steuernummer, FinanzamtKuerzel);
            localElement2.AppendChild(localElement3);


            localElement3 = localXmlDoc.CreateElement("Kz09");
            localElement3.InnerText = SoftwareHerstellerID;
            localElement2.AppendChild(localElement3);

            // Entries are written by index in the order AddKZ stored them. Here 87 and 90 are not
            // in any special case and 50 is not in the whole-number list, so all three fall
            // through to the two-decimal format.
            for (int i = 0; i < elsterKennziffern.Count; i++)
            {
                #region NeueNorm
                switch (elsterKennziffern[i].KZ)
                {
                    // Kennziffern ohne Nachkommastellen
                    case 21:
                    case 35:
                    case 41:
                    case 42:
                    case 43:
                    case 44:
                    case 45:
                    case 46:
                    case 48:
                    case 49:
                    case 52:
                    case 60:
                    case 68:
                    case 73:

                    case 76:
                    case 77:
                    case 78:
                    case 81:
                    case 84:
                    case 86:
                    case 89:
                    case 91:
                    case 93:
                    case 94:
                    case 95:
                        localElement3 = localXmlDoc.CreateElement("Kz" + string.Format("{0:0#}", elsterKennziffern[i].KZ));
                        localElement3.InnerText = String.Format("{0:###########0}", elsterKennziffern[i].Value);
                        localElement2.AppendChild(localElement3);
                        break;

                    //Ganze Zahlen
                    case 10:
                    case 22:
                        localElement3 = localXmlDoc.CreateElement("Kz" + string.Format("{0:0#}", elsterKennziffern[i].KZ));
                        localElement3.InnerText = elsterKennziffern[i].Value.ToString();
                        localElement2.AppendChild(localElement3);
                        break;
                    //Dezimalzahl-Felder
                    default:
                        localElement3 = localXmlDoc.CreateElement("Kz" + string.Format("{0:0#}", elsterKennziffern[i].KZ));
                        localElement3.InnerText = String.Format("{0:###########0.00}", elsterKennziffern[i].Value).Replace(',', '.');
                        localElement2.AppendChild(localElement3);
                        break;
                }
                #endregion
            }
            // The file is written only after the whole tree is built, overwriting any existing
            // file at the path.
            localXmlDoc.Save(xmlUebermittlungsdatei);
        }

        #endregion public Funktion


        #region private Fuktions

        /// <summary>
        /// String aktuell machen für die HTML-XML-Übertragung
        /// </summary>
        private string textToHTMLText(string pText)
        {
            // The entities are added as plain text, and XmlDocument escapes every & again when
            // saving, so "ä" ends up as "&amp;auml;" in the file. Only an ampersand with a space
            // on both sides is replaced. The euro sign becomes the letters EUR. A null pText
            // throws.
            return pText
                .Replace(" & ", " &amp; ")
                .Replace(@"""", "&quot;")
                .Replace("'", "&apos;")
                .Replace("<", "&lt;")
                .Replace(">", "&gt;")
                .Replace("ä", "&auml;")
                .Replace("Ä", "&Auml;")
                .Replace("ö", "&ouml;")
                .Replace("Ö", "&Ouml;")
                .Replace("ü", "&uuml;")
                .Replace("Ü", "&Uuml;")
                .Replace("ß", "&szlig;")
                .Replace("§", "&sect;")
                .Replace("€", "EUR");
        }

        /// <summary>
        /// Eingabefelder trimmen
        /// </summary>
        private string trimInput(string pInput, enDatenLieferant pType)
        {
            // A null pInput throws at the first Length check. Limits count UTF-16 characters, so a
            // 50-character name comes back as its first 45 characters. A value at or under its
            // limit is returned unchanged.
            string input = pInput;

            switch (pType)
            {
                case enDatenLieferant.eEMail:
                    // E-mail addresses keep at most 70 characters.
                    if (input.Length > 70)
                        input = input.Substring(0, 70);
                    break;

                case enDatenLieferant.eName:
                    if (input.Length > 45)
                        input = input.Substring(0, 45);
                    break;

                case enDatenLieferant.eOrt:
                    if (input.Length > 30)
                        input = input.Substring(0, 30);
                    break;

                case enDatenLieferant.ePLZ:
                    if (input.Length > 12)
                        input = input.Substring(0, 12);
                    break;

                case enDatenLieferant.eStrasse:
                    if (input.Length > 30)
                        input = input.Substring(0, 30);
                    break;

                case enDatenLieferant.eTelefon:
                    if (input.Length > 20)
                        input = input.Substring(0, 20);
                    break;

                // The Berater limits differ from the Mandant ones: 50 for the name, 33 for the
                // street, 34 for the city and 20 for the phone.
                case enDatenLieferant.eBeraterBezeichnung:
                    if (input.Length > 50)
                        input = input.Substring(0, 50);
                    break;

                case enDatenLieferant.eBeraterOrt:
                    if (input.Length > 34)
                        input = input.Substring(0, 34);
                    break;

                case enDatenLieferant.eBeraterStrasse:
                    if (input.Length > 33)
                        input = input.Substring(0, 33);
                    break;

                case enDatenLieferant.eBeraterTelefon:
                    if (input.Length > 20)
                        input = input.Substring(0, 20);
                    break;

                // Each of the ten named members has its own case, so this branch is reached only
                // for a value outside the enum. Such a value is returned untrimmed.
                default:
                    break;
            }
            return input;
        }


        /// <summary>
        /// Builds the tax number from the Finanzamt code, a literal zero and the last eight
        /// characters. For example, FA code "2166" with Steuernummer "12345678901" gives
        /// "2166045678901".
        /// </summary>
        private string buildSteuernummer(string pSteuernummer, string pFAMTKuerzel)
        {
            string ret = pSteuernummer.Replace("/", "");
            // Takes the last eight characters of pSteuernummer. Fewer than eight characters throws
            // ArgumentOutOfRangeException, and a null argument throws before that.
            ret = pSteuernummer.Substring(pSteuernummer.Length - 8, 8);
            ret = pFAMTKuerzel + "0" + ret;// 4-stelliges FA-Kürzel + "0" + die letzten 8 Stellen
            return ret;
        }

        #endregion private Fuktions

    }
}
