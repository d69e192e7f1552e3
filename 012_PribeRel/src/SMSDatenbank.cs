using System;
using System.Data.Common;
using QuavoLix;
using QuavoLix.Core;
using QuavoLix.UI;
using QuavoLix.UI.Grid;
using RalvaFen;
using System.Timers;
using System.Net.Http;
using Newtonsoft.Json;
using System.Security.Principal;
using System.Runtime.Remoting;

namespace PribeRel
{
    /// <summary>
    /// Session state for one open client: the main connection, a second connection, the fiscal-year
    /// bounds, and the client and year numbers.
    /// </summary>
    public sealed class SMSDatenbank : IDisposable
    {
        public cConnection Conn { get; set; }
        public cConnection KoreConn { get; set; }

        public DateTime EinstellungVon { get; set; }
        public DateTime EinstellungBis { get; set; }

        public string DBPfad { get; set; }
        public string KoReDBPfad { get; set; }
        public string Connectionstring { get; set; }
        public int FirmaNr { get; set; }

        /// <summary>
        /// Prüft, ob sich ein Datum innerhalb des Wirtschaftsjahres befindet.
        /// </summary>
        public bool DatumInnerhalbWirtschaftsjahr(DateTime dt)
        {
            // Without an open main connection no date counts as inside the fiscal year.
            if (Conn == null)
                return false;

            // Both bounds are inclusive. Because the time part is compared too, a date on
            // EinstellungBis with a time later than its own is outside.
            if (dt >= EinstellungVon && dt <= EinstellungBis)
                return true;
            else
                return false;
        }

        /// <summary>
        /// Prüft, ob ein Zeitraum innerhalb des Wirtschaftsjahres liegt.
        /// </summary>
        public bool ZeitraummInnerhalbAktDB(DateTime von, DateTime bis)
        {
            // Both bounds are inclusive. Unlike the single-date check, this does not test Conn and
            // does not check von <= bis.
            if (von >= EinstellungVon && bis <= EinstellungBis)
                return true;
            else
                return false;
        }

        public int? Mandant { get; set; }
        public int? Wirtschaftsjahr { get; set; }
        
        /// <summary>
        /// Nettomethode = true, Bruttomethode = false
        /// </summary>
        public bool Nettomethode { get; set; } = true;

        /// <summary>
        /// Disposes both connections. Any exception during disposal is swallowed, so Dispose never
        /// throws.
        /// </summary>
        public void Dispose()
        {
            try
            {
                if (Conn != null)
                    Conn.Dispose();

                if (KoreConn != null)
                    KoreConn.Dispose();
            }
            catch
            {
            }
        }
    }
}
