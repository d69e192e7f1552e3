/*
 * A mutable record for one booking line: a date, document and account identifiers, booking and
 * split numbers, a base amount, a currency code and counterparty address fields. The using
 * directive supplies DateTime.
 */
using System;

namespace PribeRel.VAT {
    public sealed class cVATBuchung {
        /// <summary>
        /// Starts as false after construction until a caller sets it.
        /// </summary>
        public bool	Uebernehmen	{ get; set; }
        /// <summary>
        /// As a value type, this holds DateTime.MinValue until it is assigned.
        /// </summary>
        public	DateTime	Belegdatum	{ get; set; }
        public	string	Belegkreis	{ get; set; }
        public	string	Belegnummer	{ get; set; }
        public	string	Sollkonto	{ get; set; }
        public	string	Habenkonto	{ get; set; }
        public	string	Buchungstext	{ get; set; }
        public	int	BuchungNr	{ get; set; }
        public	int	SplitNr	{ get; set; }
        /// <summary>
        /// Stored as a double, and 0 until assigned.
        /// </summary>
        public double	Bemessungsgrundlage	{ get; set; }
        public	string	WaehrungISOCode	{ get; set; }
        public	string	Firmenname	{ get; set; }
        public	string	Strasse	{ get; set; }
        public	string	PLZ	{ get; set; }
        public	string	Ort	{ get; set; }
        public	string	UIDNummer	{ get; set; }

        public cVATBuchung() {
        
        }
    }
}
