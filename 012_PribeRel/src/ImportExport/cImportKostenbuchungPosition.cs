/*
 * Holds a split number together with one KoRe.cKostenBuchungPosition object.
 */
namespace PribeRel.ImportExport
{
    internal sealed class cImportKostenbuchungPosition
    {
        public int SplitNr { get; set; }
        public KoRe.cKostenBuchungPosition Kostenposition { get; set; }
        }
    }
