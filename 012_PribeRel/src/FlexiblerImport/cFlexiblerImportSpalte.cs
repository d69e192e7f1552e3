/*
 * Describes one import column. Importspalten fills in the target name, type, format, length and
 * required flag, and the text import reads the position and start character.
 */
using System;

namespace PribeRel.FlexiblerImport
{
    public partial class cFlexiblerImportSpalte
    {
        public int? SpaltenPosition { get; set; }

        public string Zielspalte { get; set; }

        public Type Datentyp { get; set; }

        public int? MaxLength { get; set; }

        public string Datenformat { get; set; }
        
        public bool Pflichtfeld { get; set; }

        public string Propertyname { get; set; }

        /// <summary>
        /// Start character, counted from 1, at which the text import begins reading the field.
        /// </summary>
        public int? BeginneImportBeiZeichen { get; set; }
    }
}
