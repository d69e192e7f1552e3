/*
 * Holds the data for KommSt1 (yearly) and KommSt2 (monthly) declarations and turns them into XML;
 * clsHersteller is a separate record whose only logic is a display string. clsKommSt_Meldung holds
 * the declarant, the period and a list of clsKommSt_Meldung_Gemeinde entries added through
 * Gemeinde_einfügen. Its XML method builds an ERKLAERUNG element. For yearly declarations it sums
 * base and tax over all entries, then appends each entry's own GEMEINDE element. The XMLText
 * properties wrap the XML methods in a fresh XmlDocument. All three classes are exposed to COM
 * with auto-dual class interfaces.
 */
using System;
using System.Linq;

using System.Xml;
using System.Xml.Serialization;

using System.Runtime.InteropServices;

using Dorririo.VelreNor.FrameWork;

namespace Dorririo.VelreNor.PersonalVerrechnung.KommSt
{
    #region clsHersteller

    [ComVisible(true), ClassInterface(ClassInterfaceType.AutoDual)]
    public class clsHersteller
    {
        public string Name { get; set; }
        public string Zusatz { get; set; }
        public string Strasse { get; set; }
        public string Land { get; set; }
        public string PLZ { get; set; }
        public string Ort { get; set; }
        public string Telefon { get; set; }
        public string FANr { get; set; }
        public string StNr { get; set; }

        /// <summary>
        /// Joins Name, Zusatz only when it is not empty, then FANr and StNr in parentheses. For
        /// example, Name "A", Zusatz "B", FANr "12" and StNr "345" give "A B (12 / 345)". A null
        /// FANr or StNr leaves an empty slot beside the slash.
        /// </summary>
        public string ComboText
        {
            get
            {
                string fReturn;

                fReturn = Name;

                if (!cObjectExtentions.IsNullOrEmpty(Zusatz))
                {
                    fReturn = fReturn + " " + Zusatz;
                }

                fReturn = fReturn + " (" + FANr + " / " + StNr + ")";

                return fReturn;
            }
        }
    }

    #endregion

    #region clsKommSt_Meldung

    [ComVisible(true), ClassInterface(ClassInterfaceType.AutoDual)]
    public class clsKommSt_Meldung
    {
        [MarshalAs(UnmanagedType.AnsiBStr)]
        public Guid MeldungsID = Guid.NewGuid();
        public Int32 SatzNr { get; set; }
        public Int32 Jahr { get; set; }
        public Int32 Monat { get; set; }
        public Int32 Mandant_Nr { get; set; }
        public String Mandant_Name { get; set; }
        public String Mandant_Zusatz { get; set; }
        public String Mandant_Strasse { get; set; }
        public String Mandant_Land { get; set; }
        public String Mandant_PLZ { get; set; }
        public String Mandant_Ort { get; set; }
        public String FinanzamtNummer { get; set; }
        public String SteuerNummer { get; set; }

        public String KundenInfo { get; set; }

        public KommSt_Meldung_Gemeinde_Collection lGemeinden = new KommSt_Meldung_Gemeinde_Collection();

        public bool bAusgewählt { get; set; }

        public String ASExportDatei { get; set; }

        public clsKommSt_Meldung()
        {

        }

        /// <summary>
        /// The default pMonat of -1 marks a yearly declaration. The parameterless constructor
        /// leaves Monat at 0, which bKommSt2 also treats as yearly, since only Monat &gt; 0 counts
        /// as monthly.
        /// </summary>
        public clsKommSt_Meldung(Int32 pJahr, Int32 pMonat = -1)
        {
            Jahr = pJahr;
            Monat = pMonat;
        }

        public bool bKommSt2
        {
            get
            {
                return (Monat > 0);
            }
        }

        /// <summary>
        /// Monthly declarations show the month padded to two digits before the year, so Monat 3
        /// gives "03-" followed by Jahr. Yearly declarations show the year alone.
        /// </summary>
        public string Zeitraum
        {
            get
            {
                if (this.bKommSt2)
                {
                    return Monat.ToString("00") + "-" + Jahr.ToString();
                }
                return Jahr.ToString();
            }
        }

        public String strMeldungsID
        {
            get
            {
                return MeldungsID.ToString();
            }
            set
            {
                // The Guid constructor throws on null or on text that is not a valid Guid, leaving
                // the old id in place.
                MeldungsID = new Guid(value);
            }
        }

        /// <summary>
        /// Trim removes the joining space when PLZ or Ort is empty. Land "X", PLZ "" and Ort "Y"
        /// give "X-Y". Without Land the dash is left out too.
        /// </summary>
        public String Land_PLZ_Ort
        {
            get
            {
                if (!cObjectExtentions.IsNullOrEmpty(Mandant_Land))
                {
                    return Mandant_Land + "-" + (Mandant_PLZ + " " + Mandant_Ort).Trim();
                }

                return (Mandant_PLZ + " " + Mandant_Ort).Trim();
            }
        }

        public String Meldung
        {
            get
            {
                return (this.bKommSt2 ? "KommSt2 " + Monat.ToString("00") + "-" + Jahr.ToString() : "KommSt1 " + Jahr.ToString());
            }
        }

        /// <summary>
        /// The new entry takes the declaration's current Jahr. Changing Jahr afterwards does not
        /// update entries already added. The entry is returned so the caller can fill in its
        /// fields.
        /// </summary>
        public clsKommSt_Meldung_Gemeinde Gemeinde_einfügen()
        {
            clsKommSt_Meldung_Gemeinde fKommSt_Meldung_Gemeinde;

            fKommSt_Meldung_Gemeinde = new clsKommSt_Meldung_Gemeinde(this.Jahr);
            this.lGemeinden.Add(fKommSt_Meldung_Gemeinde);

            return fKommSt_Meldung_Gemeinde;
        }

        public string XMLText
        {
            get
            {
                XmlDocument fXDoc;

                fXDoc = new XmlDocument();

                // Builds the element in a throwaway document and hands it to
                // clsFunktionen.toMLString for the text form.
                return clsFunktionen.toMLString(this.XML(fXDoc));
            }
        }

        /// <summary>
        /// Creates the element with doc but does not attach it; the caller must append the returned
        /// element. The method is kept out of the COM interface.
        /// </summary>
        [ComVisible(false)]
        public XmlElement XML(XmlDocument doc)
        {
            XmlElement fMeldung;

            XmlElement fElement;
            XmlElement fElement2;
            XmlAttribute fAttribute;

            fMeldung = doc.CreateElement("ERKLAERUNG");
            fAttribute = doc.CreateAttribute("art");

            // The declaration kind is written twice, here as the art attribute and again below as
            // ANBRINGEN, both taken from bKommSt2.
            fAttribute.Value = (this.bKommSt2 ? "KOMMST2" : "KOMMST1");
            fMeldung.Attributes.Append(fAttribute);

            fElement = doc.CreateElement("SATZNR");
            fElement.InnerText = this.SatzNr.ToString();
            fMeldung.AppendChild(fElement);

            fElement = doc.CreateElement("ALLGEMEINE_DATEN");
            {
                fElement2 = doc.CreateElement("ANBRINGEN");
                fElement2.InnerText = (this.bKommSt2 ? "KOMMST2" : "KOMMST1");
                fElement.AppendChild(fElement2);

                if (this.bKommSt2)
                {
                    fElement2 = doc.CreateElement("ZR");

                    fAttribute = doc.CreateAttribute("type");
                    fAttribute.Value = "jahrmonat";
                    fElement2.Attributes.Append(fAttribute);

                    // The monthly period is written year first, with the year padded to four
                    // digits and the month to two. The yearly JAHR element below uses the unpadded
                    // year.
                    fElement2.InnerText = this.Jahr.ToString("0000") + "-" + this.Monat.ToString("00");
                    fElement.AppendChild(fElement2);
                }
                else
                {
                    fElement2 = doc.CreateElement("JAHR");
                    fElement2.InnerText = this.Jahr.ToString();
                    fElement.AppendChild(fElement2);
                }

                fElement2 = doc.CreateElement("FASTNR");
                // The two numbers are joined without a separator. A null part adds nothing.
                fElement2.InnerText = this.FinanzamtNummer + this.SteuerNummer;
                fElement.AppendChild(fElement2);

                fElement2 = doc.CreateElement("KUNDENINFO");
                fElement2.InnerText = this.KundenInfo;
                fElement.AppendChild(fElement2);
            }
            fMeldung.AppendChild(fElement);

            // Only yearly declarations carry totals. Monthly ones go straight from
            // ALLGEMEINE_DATEN to the entries.
            if (!this.bKommSt2)
            {
                Decimal fBMG;
                Decimal fSteuer;

                fBMG = 0;
                fSteuer = 0;

                // Entries with bases 100 and 50 and taxes 3 and 1.5 give 150 and 4.5. With no
                // entries both totals are written as formatted zeros.
                foreach (clsKommSt_Meldung_Gemeinde fGemeinde in this.lGemeinden)
                {
                    fBMG = fBMG + fGemeinde.Bemessungsgrundlage;
                    fSteuer = fSteuer + fGemeinde.Steuer;
                }

                fElement = doc.CreateElement("GESAMTE_BEMESSUNGSGRUNDLAGE");
                {
                    fElement2 = doc.CreateElement("GESAMT_BMG");
                    {
                        fAttribute = doc.CreateAttribute("type");
                        fAttribute.Value = "kz";

                        fElement2.Attributes.Append(fAttribute);

                        fElement2.InnerText = clsFunktionen.fmtDec(fBMG);
                        fElement.AppendChild(fElement2);
                    }

                    fElement2 = doc.CreateElement("GESAMT_STEUER");
                    {
                        fAttribute = doc.CreateAttribute("type");
                        fAttribute.Value = "kz";

                        fElement2.Attributes.Append(fAttribute);

                        fElement2.InnerText = clsFunktionen.fmtDec(fSteuer);
                        fElement.AppendChild(fElement2);
                    }
                }
                fMeldung.AppendChild(fElement);
            }

            // Entries follow the totals in list order, each built by its own XML method in the
            // same document.
            foreach (clsKommSt_Meldung_Gemeinde fGemeinde in this.lGemeinden)
            {
                fMeldung.AppendChild(fGemeinde.XML(doc));
            }

            return fMeldung;
        }
    }

    #endregion

    #region clsKommSt_Meldung_Gemeinde

    [ComVisible(true), ClassInterface(ClassInterfaceType.AutoDual)]
    public class clsKommSt_Meldung_Gemeinde
    {
        int _Jahr;
        public Guid GemeindeID { get; set; }

        public int GemeindeNr;

        public string GemeindeKennziffer { get; set; }
        public string Gemeinde { get; set; }
        public string Straße { get; set; }
        public string PLZ { get; set; }
        public string Ort { get; set; }

        /// <summary>
        /// Marshaled to COM as Currency in both directions; the same applies to Steuer.
        /// </summary>
        public decimal Bemessungsgrundlage
        {
            [return: MarshalAs(UnmanagedType.Currency)]
            get;
            [param: MarshalAs(UnmanagedType.Currency)]
            set;
        }

        public decimal Steuer
        {
            [return: MarshalAs(UnmanagedType.Currency)]
            get;
            [param: MarshalAs(UnmanagedType.Currency)]
            set;
        }

        public bool bRückziehung { get; set; }

        /// <summary>
        /// Leaves _Jahr at 0 but still assigns a fresh GemeindeID.
        /// </summary>
        protected clsKommSt_Meldung_Gemeinde()
        {
            this.GemeindeID = Guid.NewGuid();
        }

        public clsKommSt_Meldung_Gemeinde(int pJahr)
        {
            this._Jahr = pJahr;
            this.GemeindeID = Guid.NewGuid();
        }

        public string XMLText
        {
            get
            {
                XmlDocument fXDoc;

                fXDoc = new XmlDocument();

                return clsFunktionen.toMLString(this.XML(fXDoc));
            }
        }

        /// <summary>
        /// Like the declaration's XML, this returns an unattached GEMEINDE element for the caller
        /// to append.
        /// </summary>
        [ComVisible(false)]
        public XmlElement XML(XmlDocument doc)
        {
            XmlElement fGemeinde;

            XmlElement fElement;
            XmlAttribute fAttribute;

            fGemeinde = doc.CreateElement("GEMEINDE");

            fElement = doc.CreateElement("GD");
            // Calling ToString on a null GemeindeKennziffer throws. A null PLZ or Gemeinde just
            // yields an empty element.
            fElement.InnerText = this.GemeindeKennziffer.ToString();
            fGemeinde.AppendChild(fElement);

            fElement = doc.CreateElement("PLZ");
            fElement.InnerText = this.PLZ;
            fGemeinde.AppendChild(fElement);

            fElement = doc.CreateElement("GEM");
            fElement.InnerText = this.Gemeinde;
            fGemeinde.AppendChild(fElement);

            fElement = doc.CreateElement("BMG");
            fAttribute = doc.CreateAttribute("type");
            fAttribute.Value = "kz";

            fElement.Attributes.Append(fAttribute);

            fElement.InnerText = clsFunktionen.fmtDec(this.Bemessungsgrundlage);
            fGemeinde.AppendChild(fElement);

            fElement = doc.CreateElement("STEUER");
            fAttribute = doc.CreateAttribute("type");
            fAttribute.Value = "kz";

            fElement.Attributes.Append(fAttribute);

            fElement.InnerText = clsFunktionen.fmtDec(this.Steuer);
            fGemeinde.AppendChild(fElement);

            // RUECK is written with "J" only when the flag is set. Otherwise the element is left
            // out entirely, not written as a negative value.
            if (this.bRückziehung)
            {
                fElement = doc.CreateElement("RUECK");
                fElement.InnerText = "J";
                fGemeinde.AppendChild(fElement);
            }

            return fGemeinde;
        }
    }

    #endregion
}
