using System;
using System.Collections.Generic;

namespace PribeRel.HOGAST
{
    /// <summary>
    /// One pre-assigned HOGAST document (ArDokument) with its tax values and posting lines.
    /// </summary>
    public sealed class cHogastBuchungssatz
    {
        public string Belegnummer { get; set; }
        public DateTime Belegdatum { get; set; }
        public DateTime Faelligkeitsdatum { get; set; }
        public double Rechnungsbetrag { get; set; }
        public string Lieferant { get; set; }
        public List<cHogastUStWerte> UStWerte { get; set; }
        public List<cHogastBuchungszeile> Buchungszeilen { get; set; }
    }

    /// <summary>
    /// One posting line (Buchungssatz row) of a HOGAST document.
    /// </summary>
    public sealed class cHogastBuchungszeile
    {
        public string Kontonummer { get; set; }
        public string Kontobezeichnung { get; set; }
        public double Soll { get; set; }
        public double Haben { get; set; }
        public double UstSatz { get; set; }
    }

    /// <summary>
    /// Tax base, rate and tax amount (UStWerte row) of a HOGAST document.
    /// </summary>
    public sealed class cHogastUStWerte
    {
        public double Bemessung { get; set; }
        public double UstSatz { get; set; }
        public double UStWert { get; set; }
    }
}
