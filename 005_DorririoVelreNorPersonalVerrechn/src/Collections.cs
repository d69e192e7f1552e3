using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Runtime.InteropServices;

namespace Dorririo.VelreNor.PersonalVerrechnung.KommSt
{
    /// <summary>
    /// The makers the host added; the first one is the current maker unless one was chosen.
    /// </summary>
    [ComVisible(true)]
    public class Hersteller_Collection : List<clsHersteller>
    {
    }

    /// <summary>
    /// The returns of one run. The form addresses them by their MeldungsID text; Ausgewählte holds those
    /// marked for the current output.
    /// </summary>
    [ComVisible(true)]
    public class KommSt_Meldung_Collection : List<clsKommSt_Meldung>
    {
        public clsKommSt_Meldung this[string MeldungsID]
        {
            get { return this.FirstOrDefault(m => m.MeldungsID.ToString() == MeldungsID); }
        }

        public List<clsKommSt_Meldung> Ausgewählte
        {
            get { return this.Where(m => m.bAusgewählt).ToList(); }
        }
    }

    /// <summary>
    /// The municipalities of one return, bound to the grid; both indexers give null when there is no such
    /// municipality.
    /// </summary>
    [ComVisible(true)]
    public class KommSt_Meldung_Gemeinde_Collection : BindingList<clsKommSt_Meldung_Gemeinde>
    {
        public new clsKommSt_Meldung_Gemeinde this[int Index]
        {
            get { return Index >= 0 && Index < Count ? base[Index] : null; }
        }

        public clsKommSt_Meldung_Gemeinde this[Guid GemeindeID]
        {
            get { return this.FirstOrDefault(g => g.GemeindeID == GemeindeID); }
        }
    }
}
