namespace PribeRel.StatistikAustria
{
    /// <summary>
    /// Result of one send: Gesendet tells whether it succeeded and ReasonPhrase carries the
    /// server's reason text.
    /// </summary>
    internal sealed class cStatAustriaSenden
    {
        /// <summary>
        /// role:			Gets or sets the value of the Base64.
        /// value:		The Base64.
        /// </summary>
        /// <value>
        /// The Base64.
        /// </value>
        public string Base64 { get; set; }

        /// <summary>
        /// role:			Gets or sets a value indicating whether the data was sent.
        /// value:		The Gesendet.
        /// </summary>
        /// <value>
        /// The Gesendet.
        /// </value>
        public bool Gesendet { get; set; }

        /// <summary>
        /// role:			Gets or sets the value of the ReasonPhrase.
        /// value:		The ReasonPhrase.
        /// </summary>
        /// <value>
        /// The ReasonPhrase.
        /// </value>
        public string ReasonPhrase { get; set; }
    }
}
