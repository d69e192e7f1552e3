/*
 * Marks an import property as required; Importspalten copies the flag into the Pflichtfeld of that
 * property's column description.
 */
using System;

namespace PribeRel.FlexiblerImport
{
    public class IsPflichtfeld : Attribute
    {
        public bool Pflichtfeld { get; set; }

        public IsPflichtfeld(bool pflichtfeld)
        {
            this.Pflichtfeld = pflichtfeld;
        }

    }
}
