/*
 * Default constructor sets BeginneImportBeiZeichen to 1 for every new instance.
 */
using System;
using RalvaFen;

namespace PribeRel.FlexiblerImport
    {
    public partial class cFlexiblerImportSpalte
    {

        public cFlexiblerImportSpalte()
        {
            BeginneImportBeiZeichen = 1;
        }

    }
}
