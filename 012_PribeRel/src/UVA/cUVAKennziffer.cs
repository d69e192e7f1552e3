using System;

namespace PribeRel.UVA
{
    /// <summary>
    /// Eine Kennziffer für die UVA
    /// </summary>
    public class cUVAKennziffer
    {
        #region public properties

        /// <summary>
        /// Kennziffer
        /// </summary>
        public Int32 Kennziffer { get; set; }

        /// <summary>
        /// Betrag
        /// </summary>
        public double Betrag { get; set; }

        /// <summary>
        /// Steuerbetrag
        /// </summary>
        public double Steuer { get; set; }

        /// <summary>
        /// Minuswert?
        /// </summary>
        public Boolean Minuswert { get; set; }

        #endregion public properties
    }
}
