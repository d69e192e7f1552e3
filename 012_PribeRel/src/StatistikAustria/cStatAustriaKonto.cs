namespace PribeRel.StatistikAustria
{
    using static PribeRel.SMST_Win1AFiBu;

    /// <summary>
    /// One ledger account row with its balances and the report code it falls under.
    /// </summary>
    public sealed class cStatAustriaKonto
    {
        /// <summary>
        /// role:			Gets or sets the value of the KontoNr.
        /// value:		The KontoNr.
        /// </summary>
        /// <value>
        /// The KontoNr.
        /// </value>
        public int KontoNr { get; set; }

        /// <summary>
        /// role:			Gets or sets the value of the Kontonummer.
        /// value:		The Kontonummer.
        /// </summary>
        /// <value>
        /// The Kontonummer.
        /// </value>
        public string Kontonummer { get; set; }

        /// <summary>
        /// role:			Gets or sets the value of the Kontobezeichnung.
        /// value:		The Kontobezeichnung.
        /// </summary>
        /// <value>
        /// The Kontobezeichnung.
        /// </value>
        public string Kontobezeichnung { get; set; }

        /// <summary>
        /// role:			Gets or sets the value of the Sachkontoart.
        /// value:		The Sachkontoart.
        /// </summary>
        /// <value>
        /// The Sachkontoart.
        /// </value>
        public string Sachkontoart { get; set; }

        /// <summary>
        /// Typed form of the account type, shown next to the text Sachkontoart.
        /// </summary>
        public EnumKONTO_SAKO_ART SakoArt { get;set; }

        /// <summary>
        /// role:			Gets or sets the value of the EBSaldo.
        /// value:		The EBSaldo.
        /// </summary>
        /// <value>
        /// The EBSaldo.
        /// </value>
        public double EBSaldo { get; set; }

        /// <summary>
        /// role:			Gets or sets the value of the LaufenderSaldo.
        /// value:		The LaufenderSaldo.
        /// </summary>
        /// <value>
        /// The LaufenderSaldo.
        /// </value>
        public double LaufenderSaldo { get; set; }

        /// <summary>
        /// role:			Gets or sets the value of the Saldo.
        /// value:		The Saldo.
        /// </summary>
        /// <value>
        /// The Saldo.
        /// </value>
        public double Saldo { get; set; }

        /// <summary>
        /// role:			Gets or sets the value of the Kennziffer.
        /// value:		The Kennziffer.
        /// </summary>
        /// <value>
        /// The Kennziffer.
        /// </value>
        public string Kennziffer { get; set; }
    }
}
