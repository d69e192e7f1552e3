/*
 * Holds a flat set of values for one payment: the account owner's name, IBAN and BIC, amount and
 * currency, value and booking dates, remittance text, two payment id fields, and a separate
 * PaymentAccount group of name, IBAN, BIC, bank account number, national BIC, country and two
 * address lines. Every property is a plain get/set over its private field with no parsing,
 * validation or cross-field checks. The class is exposed to COM late-bound callers through DispIds
 * 2 to 19.
 */
using System;

namespace ZaldeVel.SepaObjects
{
    [System.Runtime.InteropServices.ComVisible(true)]
    public class SepaCMT54Message
	{
		/// <summary>
		/// The AccountOwner group and the PaymentAccount group are stored independently; no value
		/// is ever copied or checked between them.
		/// </summary>
		private string m_AccountOwnerName;
		private string m_AccountOwnerIBAN;
		private string m_AccountOwnerBIC;
		/// <summary>
		/// Stored as a double exactly as given; sign and currency are neither checked nor combined,
		/// so Currency must be read alongside it.
		/// </summary>
		private double m_Amount;
		/// <summary>
		/// Free text; nothing enforces a currency code format.
		/// </summary>
		private string m_Currency;
		/// <summary>
		/// Both dates default to DateTime.MinValue, which marks an unset date; callers must check
		/// for it, since a DateTime cannot be null.
		/// </summary>
		private DateTime m_ValueDate;
		private DateTime m_BookingDate;
		/// <summary>
		/// Stored whole; there is no split into structured and unstructured parts.
		/// </summary>
		private string m_RemittanceInformation;
		/// <summary>
		/// PaymentIdentification (DispId 10) and PaymentId (DispId 19) are separate fields; setting
		/// one never changes the other.
		/// </summary>
		private string m_PaymentIdentification;
        private string m_PaymentAccountName;
        private string m_PaymentAccountIBAN;
        private string m_PaymentAccountBIC;
        private string m_PaymentAccountBankAccountNumber;
        private string m_PaymentAccountNationalBIC;
        /// <summary>
        /// Stored as given, with no check against a country code list.
        /// </summary>
        private string m_PaymentAccountCountry;
        /// <summary>
        /// Both address lines are kept as given, with no length limit or formatting.
        /// </summary>
        private string m_PaymentAccountAdressLine1;
        private string m_PaymentAccountAdressLine2;
        private string m_PaymentId;

        /// <summary>
        /// A new instance has null strings, Amount 0 and both dates at DateTime.MinValue until they
        /// are set.
        /// </summary>
        public SepaCMT54Message()
        {
        }

        /// <summary>
        /// DispIds 2 to 19 give each property a fixed COM dispatch number in declaration order;
        /// late-bound clients invoking by number break if these are changed or reused.
        /// </summary>
        [System.Runtime.InteropServices.DispId(2)]
        public string AccountOwnerName
        {
            get
            {
                return m_AccountOwnerName;
            }
            set
            {
                m_AccountOwnerName = value;
            }
        }

        [System.Runtime.InteropServices.DispId(3)]
        public string AccountOwnerIBAN
        {
            get
            {
                return m_AccountOwnerIBAN;
            }
            set
            {
                m_AccountOwnerIBAN = value;
            }
        }

        [System.Runtime.InteropServices.DispId(4)]
        public string AccountOwnerBIC
        {
            get
            {
                return m_AccountOwnerBIC;
            }
            set
            {
                m_AccountOwnerBIC = value;
            }
        }

        [System.Runtime.InteropServices.DispId(5)]
        public double Amount
        {
            get
            {
                return m_Amount;
            }
            set
            {
                m_Amount = value;
            }
        }

        [System.Runtime.InteropServices.DispId(6)]
        public string Currency
        {
            get
            {
                return m_Currency;
            }
            set
            {
                m_Currency = value;
            }
        }

        [System.Runtime.InteropServices.DispId(7)]
        public DateTime ValueDate
        {
            get
            {
                return m_ValueDate;
            }
            set
            {
                m_ValueDate = value;
            }
        }

        [System.Runtime.InteropServices.DispId(8)]
        public DateTime BookingDate
        {
            get
            {
                return m_BookingDate;
            }
            set
            {
                m_BookingDate = value;
            }
        }

        [System.Runtime.InteropServices.DispId(9)]
        public string RemittanceInformation
        {
            get
            {
                return m_RemittanceInformation;
            }
            set
            {
                m_RemittanceInformation = value;
            }
        }

        [System.Runtime.InteropServices.DispId(10)]
        public string PaymentIdentification
        {
            get
            {
                return m_PaymentIdentification;
            }
            set
            {
                m_PaymentIdentification = value;
            }
        }

        [System.Runtime.InteropServices.DispId(11)]
        public string PaymentAccountName
        {
            get
            {
                return m_PaymentAccountName;
            }
            set
            {
                m_PaymentAccountName = value;
            }
        }

        [System.Runtime.InteropServices.DispId(12)]
        public string PaymentAccountIBAN
        {
            get
            {
                return m_PaymentAccountIBAN;
            }
            set
            {
                m_PaymentAccountIBAN = value;
            }
        }

        [System.Runtime.InteropServices.DispId(13)]
        public string PaymentAccountBIC
        {
            get
            {
                return m_PaymentAccountBIC;
            }
            set
            {
                m_PaymentAccountBIC = value;
            }
        }

        [System.Runtime.InteropServices.DispId(14)]
        public string PaymentAccountBankAccountNumber
        {
            get
            {
                return m_PaymentAccountBankAccountNumber;
            }
            set
            {
                m_PaymentAccountBankAccountNumber = value;
            }
        }

        [System.Runtime.InteropServices.DispId(15)]
        public string PaymentAccountNationalBIC
        {
            get
            {
                return m_PaymentAccountNationalBIC;
            }
            set
            {
                m_PaymentAccountNationalBIC = value;
            }
        }

        [System.Runtime.InteropServices.DispId(16)]
        public string PaymentAccountCountry
        {
            get
            {
                return m_PaymentAccountCountry;
            }
            set
            {
                m_PaymentAccountCountry = value;
            }
        }

        [System.Runtime.InteropServices.DispId(17)]
        public string PaymentAccountAdressLine1
        {
            get
            {
                return m_PaymentAccountAdressLine1;
            }
            set
            {
                m_PaymentAccountAdressLine1 = value;
            }
        }

        [System.Runtime.InteropServices.DispId(18)]
        public string PaymentAccountAdressLine2
        {
            get
            {
                return m_PaymentAccountAdressLine2;
            }
            set
            {
                m_PaymentAccountAdressLine2 = value;
            }
        }

        /// <summary>
        /// DispId 19 is the last id of this class; a new property needs a number not already used
        /// here.
        /// </summary>
        [System.Runtime.InteropServices.DispId(19)]
        public string PaymentId
        {
            get
            {
                return m_PaymentId;
            }
            set
            {
                m_PaymentId = value;
            }
        }
    }
}
