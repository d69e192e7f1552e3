/*
 * Fills its properties from a protocol XML string and writes the document to disk. ParseAndSaveXML
 * loads the string and reads one of two root layouts: an XML root with named child elements, or a
 * Bestaetigungen root with attributes on each item. It then saves the document under the given
 * file name. StripSteuernummer reduces the tax number and identification text to digits, and
 * DatumZustellung is not set here but by the caller.
 */
using System;
using System.Linq;
using System.Text;
using System.Xml;
using System.IO;
using System.Runtime.InteropServices;

namespace WelnoVex
{
    [ComVisible(true)]
    public class cDataboxProtocollEntry
    {
        /// <summary>
        /// Set by RetrieveDataboxProtocolls from the list entry, not from the XML, so it is filled
        /// even when the detail download failed.
        /// </summary>
        public DateTime DatumZustellung { get; set; }

        public string Steuernummer { get; set; }


        public string Identifikationsbegriff { get; set; }

        /// <summary>
        /// Holds the path only after Save has succeeded; it stays null when any earlier step
        /// throws.
        /// </summary>
        public string xmlProtokolldatei { get; set; }

        public string PaketNr { get; set; }

        public string Text { get; set; }

        public string Fehltext { get; set; }

        /// <summary>
        /// Stays 0 when ANZAHL_ERKLAERUNGEN is absent.
        /// </summary>
        public int AnzahlErklaerungen { get; set; }

        /// <summary>
        /// Kept as text in the current culture's short date format, while UhrzeitErstellung is
        /// copied verbatim.
        /// </summary>
        public string DatumErstellung { get; set; }

        public string UhrzeitErstellung { get; set; }

        public void ParseAndSaveXML(String filename, String xml)
        {
            // Every exception is caught and dropped, so the method never reports failure; a bad
            // date or count stops parsing midway, keeps the properties read so far and skips the
            // save.
            try              
            {
                System.Text.StringBuilder txt = null;
            

                XmlDocument xd = new XmlDocument();
                xd.LoadXml(xml);

                // aus der XMLBestaetigung
                XmlNode node = xd.SelectSingleNode("XML");
                // SelectSingleNode on the document only matches the root element, so at most one
                // of the two branches below runs for a given document.
                if (node != null)
                {
                    node = xd.SelectSingleNode("XML/IDENTIFIKATIONSBEGRIFF");
                    if (node != null)
                    {
                        Identifikationsbegriff = StripSteuernummer(node.InnerText);
                    }

                    node = xd.SelectSingleNode("XML/FASTNR");
                    if (node != null)
                    {
                        Steuernummer = StripSteuernummer(node.InnerText);
                    }

                    node = xd.SelectSingleNode("XML/PAKET_NR");
                    if (node != null)
                    {
                        PaketNr = node.InnerText;
                    }

                    node = xd.SelectSingleNode("XML/DATUM_ERSTELLUNG");
                    if (node != null)
                    {
                        // Parsed with the current culture, so a date that culture does not accept
                        // throws and ends the whole method.
                        DateTime dt = DateTime.Parse(node.InnerText);
                        DatumErstellung = dt.ToShortDateString();
                    }

                    node = xd.SelectSingleNode("XML/UHRZEIT_ERSTELLUNG");
                    if (node != null)
                    {
                        UhrzeitErstellung = node.InnerText;
                    }

                    node = xd.SelectSingleNode("XML/ANZAHL_ERKLAERUNGEN");
                    if (node != null)
                    {
                        AnzahlErklaerungen = Int32.Parse(node.InnerText);
                    }

                    txt = new System.Text.StringBuilder();
                    // Each TEXT element is appended with a line break after it; with no such
                    // elements Text becomes an empty string, not null.
                    XmlNodeList nl = xd.SelectNodes("XML/TEXT");

                    if (nl != null)
                    {
                        foreach (XmlNode n in nl)
                        {
                            txt.Append(n.InnerText);
                            txt.Append(Environment.NewLine);
                        }
                    }

                    Text = txt.ToString();


                    txt = new StringBuilder();
                    XmlNodeList nl2 = xd.SelectNodes("XML/FEHLTEXT");

                    if (nl2 != null)
                    {
                        foreach (XmlNode n in nl2)
                        {
                            txt.Append(n.InnerText);
                            txt.Append(Environment.NewLine);
                        }
                    }

                    Fehltext = txt.ToString();

                }


                // aus der Antwort auf Erklärungen, die einfach mitgesendet werden (Umsatzsteuer-IDs)
                node = xd.SelectSingleNode("Bestaetigungen");
                if (node != null)
                {
                    if (node.Attributes["FAStNr"] != null)
                    {
                        // The FAStNr attribute on the root replaces the tax number with its digits
                        // only.
                        Steuernummer = StripSteuernummer(node.Attributes["FAStNr"].InnerText);
                    }
                   

                    XmlNodeList nl3 = xd.SelectNodes("Bestaetigungen/Bestaetigung");
                    if (nl3 != null)
                    {
                        txt = new StringBuilder();
                        // Each Bestaetigung becomes one line built from its attributes, e.g.
                        // UID="X1", gueltig="J", Stufe="2" gives "UID X1 gültig.Stufe 2"; any
                        // gueltig other than "J" reads as ungültig, and missing attributes are
                        // left out.
                        foreach (XmlNode n in nl3)
                        {
                            
                            if (n.Attributes["UID"] != null)
                            {
                                txt.Append("UID ");
                                txt.Append(n.Attributes["UID"].InnerText);
                            }

                            if (n.Attributes["gueltig"] != null)
                            {
                                if (n.Attributes["gueltig"].InnerText == "J")
                                {
                                    txt.Append(" gültig.");
                                }
                                else
                                {
                                    txt.Append(" ungültig.");
                                }
                            }

                            if (n.Attributes["Stufe"] != null)
                            {
                                txt.Append("Stufe ");
                                txt.Append(n.Attributes["Stufe"].InnerText);
                            }

                            txt.Append(Environment.NewLine);
                        }
                        Text = txt.ToString();
                    }
                    
                }


                // An existing file with the same name is removed before the document is written.
                if (File.Exists(filename))
                {
                    File.Delete(filename);
                }
                xd.Save(filename);
                xmlProtokolldatei = filename;
            }
            catch
            {

            }
        }

        /// <summary>
        /// Keeps each character that Int32.TryParse accepts on its own, that is each digit, and
        /// drops the rest, e.g. "12-345/6789" gives "123456789"; empty input returns empty.
        /// </summary>
        private string StripSteuernummer(string stnr)
        {
            if (stnr.Length == 0)
            {
                return string.Empty;
            }


            int num;
            StringBuilder rt = new StringBuilder();
            for (int i = 0; i < stnr.Length; i++)
            {
                if (Int32.TryParse(stnr.Substring(i, 1), out num))
                {
                    rt.Append(stnr.Substring(i, 1));
                }
            }

            return rt.ToString();

        }

    }
}
