/*
 * Turns a list of OSS turnover lines into an XML declaration file and a readable log.
 * OSSDateiErstellen first merges the lines through zeilenZusammenfassen, which sums turnover per
 * country, tax rate, UID and goods flag. It then writes one Erklaerung element per merged line
 * under a single Erklaerungen root, adds a matching sentence to Protokolltext, and saves the
 * document to the given path. OSSLaender supplies a fixed table of country codes with German
 * names.
 */
using QuavoLix;
using QuavoLix.Core;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml;

namespace PribeRel.OSS
{
    /// <summary>
    /// Pairs a two-letter country code with its German country name, as returned by OSSLaender.
    /// </summary>
    public sealed class cOSSLand
    {
        public string Kuerzel { get; set; }
        public string Land { get; set; }
    }

    /// <summary>
    /// Only Land, UID, Steuersatz, Umsatz and Goods of a line reach the XML file.
    /// </summary>
    public sealed class cOSSZeile
    {
        public int KontoNr { get; set; }
        public string Kontonummer { get; set; }
        public string Kontobezeichnung { get; set; }
        public string UID { get; set; }
        public string Land { get; set; }
        public double Steuersatz { get; set; }
        public double Umsatz { get; set; }
        public double Steuerbetrag { get; set; }
        public bool Goods { get; set; } 
    }

    public sealed class cOSSAktion
    {
        /// <summary>
        /// Gains one line per written declaration and is never cleared here, so repeated calls on
        /// one instance keep appending.
        /// </summary>
        public string Protokolltext { get; set; }

        public void OSSDateiErstellen(string dateiname, List<cOSSZeile> zeilen)
        {
            XmlDocument doc = new XmlDocument();

            //(1) the xml declaration is recommended, but not mandatory
            XmlDeclaration xmldecl;
            xmldecl = doc.CreateXmlDeclaration("1.0", "UTF-8", null);
            // DocumentElement is still null on the empty document, so InsertBefore with a null
            // reference node appends the declaration, making it the first child ahead of the root
            // added below.
            XmlElement root = doc.DocumentElement;
            doc.InsertBefore(xmldecl, root);

            //(2) string.Empty makes cleaner code
            XmlElement erklaerungen = doc.CreateElement(string.Empty, "Erklaerungen", string.Empty);
            doc.AppendChild(erklaerungen);

            // Works on merged lines, so each combination of country, rate, UID and goods flag
            // yields exactly one Erklaerung.
            foreach (var zeile in zeilenZusammenfassen(zeilen))
            {
                XmlElement erklaerung = doc.CreateElement(string.Empty, "Erklaerung", string.Empty);
                erklaerungen.AppendChild(erklaerung);


                XmlElement goods = doc.CreateElement(string.Empty, "goods", string.Empty);
                goods.InnerText = zeile.Goods ? "true" : "false";
                erklaerung.AppendChild(goods);

                // Null and empty UID both omit uidFixedEst, although they still form separate
                // groups when merging.
                if (!string.IsNullOrEmpty(zeile.UID))
                {
                    XmlElement uidFixedEst = doc.CreateElement(string.Empty, "uidFixedEst", string.Empty);
                    uidFixedEst.InnerText = cHelper.VarToString(zeile.UID);
                    erklaerung.AppendChild(uidFixedEst);
                }

                XmlElement mscon = doc.CreateElement(string.Empty, "mscon", string.Empty);
                mscon.InnerText = cHelper.VarToString(zeile.Land);
                erklaerung.AppendChild(mscon);

                XmlElement taxable = doc.CreateElement(string.Empty, "taxable", string.Empty);
                // The n2 format follows the current culture, so 1234.5 becomes 1,234.50 under
                // English settings and 1.234,50 under German ones.
                taxable.InnerText = string.Format("{0:n2}", zeile.Umsatz);
                erklaerung.AppendChild(taxable);

                XmlElement vatRate = doc.CreateElement(string.Empty, "vatRate", string.Empty);
                vatRate.InnerText = cHelper.VarToString(zeile.Steuersatz);
                erklaerung.AppendChild(vatRate);

                // The newline comes first so each entry sits on its own line; the UID appears in
                // parentheses only when set.
                Protokolltext += Environment.NewLine + "OSS-Umsatz für das Land \"" + zeile.Land + "\"" +
                                 (!string.IsNullOrEmpty(zeile.UID) ? " (" + zeile.UID + "), " : ", ") +
                                 "mit Steuersatz " + string.Format("{0:n2}", zeile.Steuersatz) + " %: " + string.Format("{0:n2}", zeile.Umsatz);
            }

            doc.Save(dateiname);
        }

        /// <summary>
        /// Groups on an anonymous type, whose equality compares all four values, and keeps groups
        /// in order of first occurrence; FirstOrDefault cannot be null because every group has an
        /// element. For DE at 19 without UID with Umsatz 100 and 50, plus DE at 7 with 30, the
        /// result is DE 19 with 150 and DE 7 with 30. Rates compare as exact doubles, so 19 and
        /// 19.0001 stay apart. Steuerbetrag and the account fields are not copied and keep their
        /// defaults.
        /// </summary>
        private List<cOSSZeile> zeilenZusammenfassen(List<cOSSZeile> zeilen)
        {
            return zeilen.GroupBy(x => new { x.Land, x.Steuersatz, x.UID, x.Goods }).Select(x => new cOSSZeile()
            {
                Goods = x.FirstOrDefault().Goods,
                Land = x.FirstOrDefault().Land,
                Steuersatz = x.FirstOrDefault().Steuersatz,
                UID = x.FirstOrDefault().UID,
                Umsatz = x.Sum(y => y.Umsatz)
            }).ToList();
        }

        /// <summary>
        /// Builds a new list of 28 entries on each call, in fixed order; Greece is listed as EL and
        /// Northern Ireland as XI.
        /// </summary>
        public List<cOSSLand> OSSLaender()
        {
            return new List<cOSSLand>()
            {
                new cOSSLand() { Kuerzel = "AT", Land = "Österreich" },
                new cOSSLand() { Kuerzel = "BE", Land = "Belgien" },
                new cOSSLand() { Kuerzel = "BG", Land = "Bulgarien" },
                new cOSSLand() { Kuerzel = "CY", Land = "Zypern" },
                new cOSSLand() { Kuerzel = "CZ", Land = "Tschechische Republik" },
                new cOSSLand() { Kuerzel = "DE", Land = "Deutschland" },
                new cOSSLand() { Kuerzel = "DK", Land = "Dänemark" },
                new cOSSLand() { Kuerzel = "EE", Land = "Estland" },
                new cOSSLand() { Kuerzel = "EL", Land = "Griechenland" },
                new cOSSLand() { Kuerzel = "ES", Land = "Spanien" },
                new cOSSLand() { Kuerzel = "FI", Land = "Finnland" },
                new cOSSLand() { Kuerzel = "FR", Land = "Frankreich" },
                new cOSSLand() { Kuerzel = "HR", Land = "Kroatien" },
                new cOSSLand() { Kuerzel = "HU", Land = "Ungarn" },
                new cOSSLand() { Kuerzel = "IE", Land = "Irland" },
                new cOSSLand() { Kuerzel = "IT", Land = "Italien" },
                new cOSSLand() { Kuerzel = "LT", Land = "Litauen" },
                new cOSSLand() { Kuerzel = "LU", Land = "Luxemburg" },
                new cOSSLand() { Kuerzel = "LV", Land = "Lettland" },
                new cOSSLand() { Kuerzel = "MT", Land = "Malta" },
                new cOSSLand() { Kuerzel = "NL", Land = "Niederlande" },
                new cOSSLand() { Kuerzel = "PL", Land = "Polen" },
                new cOSSLand() { Kuerzel = "PT", Land = "Portugal" },
                new cOSSLand() { Kuerzel = "RO", Land = "Rumänien" },
                new cOSSLand() { Kuerzel = "SE", Land = "Schweden" },
                new cOSSLand() { Kuerzel = "SI", Land = "Slowenien" },
                new cOSSLand() { Kuerzel = "SK", Land = "Slowakische Republik" },
                new cOSSLand() { Kuerzel = "XI", Land = "Nordirland" }
            };
        }          
    }

    /// <summary>
    /// Links an account number to a country and a UID.
    /// </summary>
    public sealed class cOSSZuordnung
    {
        public int KontoNr { get; set; }
        public string Land { get; set; }
        public string UID { get; set; }
    }
}
