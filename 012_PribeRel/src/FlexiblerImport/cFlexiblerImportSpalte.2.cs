using System;
using RalvaFen;

namespace PribeRel.FlexiblerImport
    {
    /// <summary>
    /// Describes how one import source column maps onto a property of the import target.
    /// </summary>
    public class cFlexiblerImportSpalte
    {
        public string Zielspalte { get; set; }
        public string Propertyname { get; set; }
        public Type Datentyp { get; set; }
        public int? MaxLength { get; set; }
        public string Datenformat { get; set; }
        public int? BeginneImportBeiZeichen { get; set; }
        public int? SpaltenPosition { get; set; }
        public bool Pflichtfeld { get; set; }

        public cFlexiblerImportSpalte()
        {
            // Positions are 1-based, so by default reading starts at the first character.
            BeginneImportBeiZeichen = 1;
        }

    }
}
