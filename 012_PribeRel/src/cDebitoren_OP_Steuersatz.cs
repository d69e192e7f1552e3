/*
 * Data holder pairing an open item number with a tax number and an assessment base amount.
 */
namespace PribeRel
{
    public sealed class cDebitoren_OP_Steuersatz
    {
        #region Eigenschaften
        public int Nr { get; set; }

        /// <summary>
        /// Nummer des OP
        /// </summary>
        public int OPNummer { get; set; }

        public int UStNummer { get; set; }

        public double Bemessungsgrundlage { get; set; }
        #endregion
    }
}
