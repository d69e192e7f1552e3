/*
 * Same shape as cVATLand: the constructor sets an abbreviation and a label, and ToString returns
 * the label for display.
 */
namespace PribeRel.VAT {
    public sealed class cVATSprache {
        public string Kuerzel { get; set; }
        public string Bezeichnung { get; set; }

        public cVATSprache(string kuerzel, string bezeichnung) {
            Kuerzel = kuerzel;
            Bezeichnung = bezeichnung;
        }
        
        public override string ToString() {
            return Bezeichnung;
        }
    }
}
