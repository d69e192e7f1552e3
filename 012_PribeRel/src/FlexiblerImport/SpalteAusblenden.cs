/*
 * Marks a property so that Importspalten leaves it out of the column list it builds.
 */
using System;

namespace PribeRel.FlexiblerImport
{
    public class SpalteAusblenden : Attribute
    {
        public bool Ausblenden { get; set; }

        public SpalteAusblenden(bool ausblenden)
        {
            this.Ausblenden = ausblenden;
        }
    }
}
