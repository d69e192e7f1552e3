/*
 * Holds a number and a document date as a mutable pair, set through the properties or the
 * two-argument constructor.
 */
using System;

namespace PribeRel.ImportExport
{
    public sealed class cFremdbuchhaltungBuchungauswahl
    {
        public int Nr { get; set; }
        public DateTime Belegdatum { get; set; }

        /// <summary>
        /// Leaves Nr at 0 and Belegdatum at DateTime.MinValue until the properties are assigned.
        /// </summary>
        public cFremdbuchhaltungBuchungauswahl()
        {

        }

        public cFremdbuchhaltungBuchungauswahl(int nr, DateTime belegdatum)
        {
            Nr = nr;
            Belegdatum = belegdatum;
        }
    }
}
