/*
 * Plain data holder with an Nr, an OPNummer, a UStNummer and a Bemessungsgrundlage, and no
 * database logic.
 */
namespace PribeRel
{
    public sealed class cKreditoren_OP_Steuersatz
    {
        public int Nr { get; set; }

        public int OPNummer { get; set; }

        public int UStNummer { get; set; }

        public double Bemessungsgrundlage { get; set; }
    }
}
