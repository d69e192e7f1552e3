namespace PribeRel.UVA
{
    /// <summary>
    /// Holds a net amount, the tax on it and the gross amount as plain values, without any
    /// calculation.
    /// </summary>
    sealed class cKennzifferBerechnen
    {

        #region properties

        /// <summary>
        /// Nettobetrag
        /// </summary>
        public double Nettobetrag { get; set; }

        /// <summary>
        /// Steuer Betrag
        /// </summary>
        public double Steuer { get; set; }

        /// <summary>
        /// Bruttobetrag
        /// </summary>
        public double Bruttobetrag { get; set; }

        #endregion properties
    }
}
