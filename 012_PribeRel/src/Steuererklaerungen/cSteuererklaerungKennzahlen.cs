/*
 * Reads an embedded XML resource of tax form codes and turns the entries under one form's node
 * into a list of cSteuerKennzahl objects. Callers set Unternehmensform, and for Einzelunternehmen
 * also EinkommensteuerArt, before calling ErmittleKennzahlenAusXML. The legal form picks the XML
 * path, and the income tax variant picks the child element under E1.
 */
using System.Collections.Generic;
using System.Reflection;
using System.Xml;
using System.Security.AccessControl;

namespace PribeRel.Steuererklaerungen
{
    public class cSteuererklaerungKennzahlen
    {

        /// <summary>
        /// Member names are used as the element name under Kennzahlen/E1, so E1b selects
        /// "Kennzahlen/E1/E1b".
        /// </summary>
        public enum enEinkommensteuer
        {
            E1a,
            E1b,
            E1c
        }

        

        public cMandant.enUnternehmensform Unternehmensform { get; set; }
        /// <summary>
        /// Read only when Unternehmensform is Einzelunternehmen.
        /// </summary>
        public enEinkommensteuer EinkommensteuerArt { get; set; }

        /// <summary>
        /// Returns an empty list when the legal form has no matching case or the selected node is
        /// absent from the XML.
        /// </summary>
        public List<cSteuerKennzahl> ErmittleKennzahlenAusXML()
        {
            var myResult = new List<cSteuerKennzahl>();
            using (var stream = typeof(cSteuererklaerungKennzahlen).Assembly.GetManifestResourceStream("PribeRel.Steuererklaerungen.SteuererklaerungenKennzahlen.xml"))
            {
                var myDoc = new XmlDocument();
                myDoc.Load(stream);

                XmlNode myBaseNode = null;
                switch (Unternehmensform)
                {

                    case cMandant.enUnternehmensform.Einzelunternehmen:
                        myBaseNode = myDoc.SelectSingleNode("Kennzahlen/E1/"+ EinkommensteuerArt.ToString());
                        break;
                    case cMandant.enUnternehmensform.Personengesellschaft:
                        myBaseNode = myDoc.SelectSingleNode("Kennzahlen/E6a");
                        break;
                    case cMandant.enUnternehmensform.Kapitalgesellschaft:
                        myBaseNode = myDoc.SelectSingleNode("Kennzahlen/K1");
                        break;
                    default:
                        myBaseNode = null;
                        break;
                }

                if(myBaseNode != null)
                {
                    // Only direct Kennziffer children of the selected node are read.
                    foreach (XmlNode myItem in myBaseNode.SelectNodes("Kennziffer"))
                    {
                        // KZ and Beschreibung are read without a null check, so every entry needs
                        // both elements. A missing EKR element becomes an empty string.
                        myResult.Add(new cSteuerKennzahl()
                        {
                            Erklaerung = myItem.ParentNode.Name,
                            Kennzahl = myItem.SelectSingleNode("KZ").InnerText,
                            Beschreibung =myItem.SelectSingleNode("Beschreibung").InnerText,
                            EKR = myItem.SelectSingleNode("EKR") != null ? myItem.SelectSingleNode("EKR").InnerText : string.Empty
                        });
                    }
                }
            }

            return myResult;
        }
    }


    public class cSteuerKennzahl
    {
        /// <summary>
        /// Holds the name of the element the entry was read from, such as E1a, E6a or K1.
        /// </summary>
        public string Erklaerung { get; set; }
        public string Kennzahl { get; set; }
        public string Beschreibung { get; set; }
        public string EKR { get; set; }
    }
}
