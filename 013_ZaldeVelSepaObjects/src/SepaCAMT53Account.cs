/*
 * Holds the account data of one statement: identifiers, owner and bank names, currency, and the
 * opening and closing balances with their dates. Every property is a plain get/set over its field
 * with no validation, exposed to COM late-bound callers through a fixed DispId.
 */
using System;

namespace ZaldeVel.SepaObjects
{
    [System.Runtime.InteropServices.ComVisible(true)]
    public class SepaCAMT53Account
    {
        private string m_IBAN;

        private string m_Currency;

        private string m_Caption;

        private string m_BIC;

        private string m_BankCaption;

        /// <summary>
        /// SepaCAMT053 sets it from the PRCD balance; otherwise it stays 0, so a zero balance and a
        /// missing one look the same.
        /// </summary>
        private double m_OpeningBalance;

        /// <summary>
        /// Set from the CLBD balance by SepaCAMT053, with the same 0 default as the opening
        /// balance.
        /// </summary>
        private double m_CloseBalance;

        /// <summary>
        /// Date of the PRCD balance; DateTime.MinValue when none was read.
        /// </summary>
        private DateTime m_BankstatementFrom;

        /// <summary>
        /// Date of the CLBD balance; DateTime.MinValue when none was read.
        /// </summary>
        private DateTime m_BankstatementTo;

        public SepaCAMT53Account()
        {
        }

        /// <summary>
        /// DispIds 24 to 32 identify these properties to late-bound COM clients; renumbering them
        /// breaks clients that call by id.
        /// </summary>
        [System.Runtime.InteropServices.DispId(24)]
        public string IBAN
        {
            get
            {
                return m_IBAN;
            }
            set
            {
                m_IBAN = value;
            }
        }

        [System.Runtime.InteropServices.DispId(25)]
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

        [System.Runtime.InteropServices.DispId(26)]
        public string Caption
        {
            get
            {
                return m_Caption;
            }
            set
            {
                m_Caption = value;
            }
        }

        [System.Runtime.InteropServices.DispId(27)]
        public string BIC
        {
            get
            {
                return m_BIC;
            }
            set
            {
                m_BIC = value;
            }
        }

        [System.Runtime.InteropServices.DispId(28)]
        public string BankCaption
        {
            get
            {
                return m_BankCaption;
            }
            set
            {
                m_BankCaption = value;
            }
        }

        [System.Runtime.InteropServices.DispId(29)]
        public double OpeningBalance
        {
            get
            {
                return m_OpeningBalance;
            }
            set
            {
                m_OpeningBalance = value;
            }
        }

        [System.Runtime.InteropServices.DispId(30)]
        public double CloseBalance
        {
            get
            {
                return m_CloseBalance;
            }
            set
            {
                m_CloseBalance = value;
            }
        }

        [System.Runtime.InteropServices.DispId(31)]
        public DateTime BankstatementFrom
        {
            get
            {
                return m_BankstatementFrom;
            }
            set
            {
                m_BankstatementFrom = value;
            }
        }

        [System.Runtime.InteropServices.DispId(32)]
        public DateTime BankstatementTo
        {
            get
            {
                return m_BankstatementTo;
            }
            set
            {
                m_BankstatementTo = value;
            }
        }
    }
}
