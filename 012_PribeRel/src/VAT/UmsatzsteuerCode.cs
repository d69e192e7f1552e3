/*
 * Two code/label pairs with the same shape, each filled through its constructor. The properties
 * stay writable afterwards, and neither type overrides ToString.
 */
namespace PribeRel.VAT {
    public sealed class cVATCode {
        public string Code { get; set; }
        public string Bezeichnung { get; set; }

        public cVATCode(string code, string bezeichnung) {
            Code = code;
            Bezeichnung = bezeichnung;
        }
    }

    /// <summary>
    /// This has the same members as cVATCode but is a separate type, so the compiler will not
    /// accept one where the other is expected.
    /// </summary>
    public sealed class cVATSubCode {
        public string Code { get; set; }
        public string Bezeichnung { get; set; }

        public cVATSubCode(string code, string bezeichnung) {
            Code = code;
            Bezeichnung = bezeichnung;
        }
    }
}
