/*
 * A code/description pair with no constructor, so both start null, and ToString returns the
 * description.
 */
namespace PribeRel.VAT {
    public sealed class cVATNaceCode {
        public string NaceCode { get; set; }
        public string Beschreibung { get; set; }

        public override string ToString() {
            return Beschreibung;
        }
    }
}
