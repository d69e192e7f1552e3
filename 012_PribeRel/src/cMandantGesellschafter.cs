/*
 * A serializable record of one shareholder or managing director of a client. It holds name, birth
 * date, share amount in euros and a type flag. Every property is marked for JSON serialization.
 */
using System;
using RalvaFen;
using QuavoLix;
using QuavoLix.Core;
using QuavoLix.UI.Grid;

namespace PribeRel
{
    public class cMandantGesellschafter
    {
        [SerializeToJson(true)]
        public int Nr { get; set; }


        [SerializeToJson(true)]
        public int MandantNr { get; set; }


        [SerializeToJson(true)]
        public enGesellschafterTyp GesellschafterTyp { get; set; }


        [SerializeToJson(true)]
        public string Titel { get; set; }


        [SerializeToJson(true)]
        public string Vorname { get; set; }


        [SerializeToJson(true)]
        public string Nachname { get; set; }


        [SerializeToJson(true)]
        public DateTime? Geburtsdatum { get; set; }


        [SerializeToJson(true)]
        public DateTime? GeschaeftsfuehrungSeit { get; set; }


        [SerializeToJson(true)]
        public double AnteilInEur { get; set; }

        /// <summary>
        /// The values are pinned to 0 and 1 because the enum is an int and is serialized as such.
        /// Renumbering them would change how stored data reads back.
        /// </summary>
        public enum enGesellschafterTyp : int
        {
            Gesellschafter = 0,

            Geschaeftsfuehrer = 1
        }

    }
}
