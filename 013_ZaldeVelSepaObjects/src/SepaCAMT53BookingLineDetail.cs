/*
 * Holds one transaction of a booking line: amount and currency, debtor and creditor names and
 * IBANs, booking text and two references. Each property is a plain get/set with no checks, exposed
 * to COM under a fixed DispId.
 */
namespace ZaldeVel.SepaObjects
{
    [System.Runtime.InteropServices.ComVisible(true)]
    public class SepaCAMT53BookingLineDetail
    {
        /// <summary>
        /// Set only from the attribute of the transaction's own amount; null when the amount came
        /// from the entry.
        /// </summary>
        private string m_Currency;

        /// <summary>
        /// Either the transaction amount or, when that is absent or the entry has no transactions,
        /// a copy of the booking line amount.
        /// </summary>
        private double m_Amount;

        private string m_DebitAccountName;

        private string m_DebitAccountIBAN;

        private string m_CreditAccountName;

        private string m_CreditAccountIBAN;

        /// <summary>
        /// Holds the first unstructured remittance line; the property is spelled Bookingtext.
        /// </summary>
        private string m_BookingText;

        /// <summary>
        /// End-to-end id, or the structured creditor reference when the end-to-end id is missing or
        /// empty.
        /// </summary>
        private string m_PaymentIdentification;

        /// <summary>
        /// Transaction id; otherwise the servicer reference from the transaction or, for lines
        /// without details, from the entry.
        /// </summary>
        private string m_TransactionIdentification;

        public SepaCAMT53BookingLineDetail()
        {
        }

        [System.Runtime.InteropServices.DispId(39)]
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

        [System.Runtime.InteropServices.DispId(40)]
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

        [System.Runtime.InteropServices.DispId(41)]
        public string DebitAccountName
        {
            get
            {
                return m_DebitAccountName;
            }
            set
            {
                m_DebitAccountName = value;
            }
        }

        [System.Runtime.InteropServices.DispId(42)]
        public string DebitAccountIBAN
        {
            get
            {
                return m_DebitAccountIBAN;
            }
            set
            {
                m_DebitAccountIBAN = value;
            }
        }

        [System.Runtime.InteropServices.DispId(43)]
        public string CreditAccountName
        {
            get
            {
                return m_CreditAccountName;
            }
            set
            {
                m_CreditAccountName = value;
            }
        }

        [System.Runtime.InteropServices.DispId(44)]
        public string CreditAccountIBAN
        {
            get
            {
                return m_CreditAccountIBAN;
            }
            set
            {
                m_CreditAccountIBAN = value;
            }
        }

        [System.Runtime.InteropServices.DispId(45)]
        public string Bookingtext
        {
            get
            {
                return m_BookingText;
            }
            set
            {
                m_BookingText = value;
            }
        }

        /// <summary>
        /// DispIds 47 and 48 follow the 39 to 45 block; COM clients bound by id depend on these
        /// numbers staying fixed.
        /// </summary>
        [System.Runtime.InteropServices.DispId(47)]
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

        [System.Runtime.InteropServices.DispId(48)]
        public string TransactionIdentification
        {
            get
            {
                return m_TransactionIdentification;
            }
            set
            {
                m_TransactionIdentification = value;
            }
        }
    }
}
