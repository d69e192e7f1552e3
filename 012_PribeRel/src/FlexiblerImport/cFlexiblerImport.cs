/*
 * Abstract base for one importable record: subclasses declare public properties as target fields,
 * and attributes on those properties control how the column list is built. The constructor caches
 * the properties of the runtime type, so the list includes the subclass fields. Importspalten
 * turns each property not marked SpalteAusblenden(true) into a cFlexiblerImportSpalte. Every
 * bookkeeping property declared here carries that mark and is left out. The text import clones one
 * configured instance per line, and each subclass saves its own data through
 * ImportierteDatenSpeichern.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using RalvaFen;
using PribeRel.AFA;
using System.Data.Common;
using System.ComponentModel;

namespace PribeRel.FlexiblerImport
{
    public abstract class cFlexiblerImport : ICloneable
    {
        #region "Members"
        [SpalteAusblenden(true)]
        public PropertyInfo[] Properties { get; private set; }

        [SpalteAusblenden(true)]
        public string Fehler { get; set; }

        [SpalteAusblenden(true)]
        public bool VorhandeneDatensaetzeUeberschreiben { get; set; }

        [SpalteAusblenden(true)]
        public bool Importieren { get; set; }

        
        [SpalteAusblenden(true)]
        public string Datumformat { get; set; }

        [SpalteAusblenden(true)]
        public string Fliesskommazahlenformat { get; set; }

        [SpalteAusblenden(true)]
        public List<cFlexiblerImportSpalte> Spaltenzuweisungen { get; set; }

        [SpalteAusblenden(true)]
        public bool FehlerAufgetreten { get; set; } 
        #endregion

        public abstract string ImportierteDatenSpeichern(cConnection conn, string benutzer, int mandant);
        public cFlexiblerImport()
        {
            // GetType() returns the derived type here, so Properties holds the subclass fields
            // along with these; clones made by Clone share this same array.
            this.Properties = this.GetType().GetProperties();
            // Rows start out importable; the text import sets this to false when a field fails.
            this.Importieren = true;
        }

        /// <summary>
        /// Column order follows GetProperties, which reflection does not guarantee to be
        /// declaration order. A Description attribute replaces the target name shown for the
        /// column. Only properties of exactly type double or DateTime receive one of the two format
        /// strings; all other columns get no Datenformat.
        /// </summary>
        public List<cFlexiblerImportSpalte> Importspalten(string datumsformat, string fliesskommazahlenformat)
        {
            List<cFlexiblerImportSpalte> importspalten = new List<cFlexiblerImportSpalte>();
            for (int i = 0; i <= this.Properties.GetUpperBound(0); i++)
            {
                bool ausblenden = false;
                object[] attributes = this.Properties[i].GetCustomAttributes(typeof(SpalteAusblenden), true);
                if (attributes.Count() > 0)
                {
                    ausblenden = ((SpalteAusblenden)(attributes[0])).Ausblenden;
                }

                if (!ausblenden)
                {
                    cFlexiblerImportSpalte spalte = new cFlexiblerImportSpalte();
                    spalte.Propertyname = this.Properties[i].Name;
                    object[] beschreibungAttr = this.Properties[i].GetCustomAttributes(typeof(DescriptionAttribute), true);
                    if (beschreibungAttr.Count() > 0)
                    {
                        spalte.Zielspalte = ((DescriptionAttribute)(beschreibungAttr[0])).Description;
                    }
                    else
                    {
                        spalte.Zielspalte = this.Properties[i].Name;
                    }
                    spalte.Datentyp = this.Properties[i].PropertyType;
                    object[] maxLengthAttr = this.Properties[i].GetCustomAttributes(typeof(MaxLengthOfText), true);
                    if (maxLengthAttr.Count() > 0)

                    {
                        spalte.MaxLength = ((MaxLengthOfText)(maxLengthAttr[0])).MaxLength;
                    }
                    object[] hidenAttr = this.Properties[i].GetCustomAttributes(typeof(IsPflichtfeld), true);
                    if (hidenAttr.Count() > 0)
                    {
                        spalte.Pflichtfeld = ((IsPflichtfeld)(hidenAttr[0])).Pflichtfeld;
                    }
                    if (this.Properties[i].PropertyType == typeof(double))
                    {
                        spalte.Datenformat = fliesskommazahlenformat;
                    }
                    if (this.Properties[i].PropertyType == typeof(DateTime))
                    {
                        spalte.Datenformat = datumsformat;
                    }
                    importspalten.Add(spalte);
                }
            }
            return importspalten;
        }

        /// <summary>
        /// This is a shallow copy, so reference members such as Properties and Spaltenzuweisungen
        /// are shared with the source object.
        /// </summary>
        public object Clone()
        {
            return this.MemberwiseClone();
        }
    }
}
