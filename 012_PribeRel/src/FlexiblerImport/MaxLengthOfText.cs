/*
 * Sets a maximum length for a string import property; Importspalten copies it into the column, and
 * the text import rejects any longer value.
 */
using System;

namespace PribeRel.FlexiblerImport
{
    public class MaxLengthOfText : Attribute
    {
        public int MaxLength { get; set; }

        public MaxLengthOfText(int maxlength)
        {
            this.MaxLength = maxlength;
        }
    }
}
