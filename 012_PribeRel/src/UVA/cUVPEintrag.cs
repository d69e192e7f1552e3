/*
 * A mutable data record built by a parameterless constructor: text fields for account and
 * grouping, two double amounts and one boolean flag.
 */
namespace PribeRel.UVA {
    public sealed class cUVPEintrag {
        public string Kontonummer { get; set; }
        public string Kontobezeichnung { get; set; }
        public double Betrag { get; set; }
        public double Steuerbetrag { get; set; }
        public string Kennziffer { get; set; }
        public string Gruppe { get; set; }
        /// <summary>
        /// Left unset, this stays false, the amounts stay 0 and the strings stay null.
        /// </summary>
        public bool IstversteuerungZwischenkonto { get; set; }

        public cUVPEintrag() { }
    }
}
