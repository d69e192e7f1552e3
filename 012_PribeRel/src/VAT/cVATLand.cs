/*
 * An abbreviation/label pair fixed by the constructor. ToString returns only the label, so
 * anything displayed through ToString shows it.
 */
namespace PribeRel.VAT {
    public sealed class cVATLand {
        public string Kuerzel { get; set; }
        public string Bezeichnung { get; set; }

        public cVATLand(string kuerzel, string bezeichnung) {
            Kuerzel = kuerzel;
            Bezeichnung = bezeichnung;
        }

        public override string ToString() {
            return Bezeichnung;
        }
    }
}
