/*
 * Holds one booked entry of a statement: amount, debit flag, booking and value dates, extra entry
 * text and its transaction details, as plain COM-visible properties without validation.
 */
using System;

namespace ZaldeVel.SepaObjects
{
    [System.Runtime.InteropServices.ComVisible(true)]
    public class SepaCAMT53BookingLine
    {
        private string m_Currency;

        /// <summary>
        /// Unsigned amount as written in the file; the direction is given by Debit.
        /// </summary>
        private double m_Amount;

        /// <summary>
        /// True only when the credit/debit indicator is exactly DBIT; false for credits and for a
        /// missing indicator.
        /// </summary>
        private bool m_Debit;

        private DateTime m_BookingDate;

        private DateTime m_ValueDate;

        /// <summary>
        /// After a read by SepaCAMT053 this is never null or empty: it holds one element per
        /// transaction, or a single detail carrying the line amount.
        /// </summary>
        private SepaCAMT53BookingLineDetail[] m_Details;

        /// <summary>
        /// The field spelling differs from the property name AddlNtryInf; both refer to this one
        /// value.
        /// </summary>
        private string m_AddtlNtryInf;

        public SepaCAMT53BookingLine()
        {
        }

        [System.Runtime.InteropServices.DispId(33)]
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

        [System.Runtime.InteropServices.DispId(34)]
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

        [System.Runtime.InteropServices.DispId(35)]
        public bool Debit
        {
            get
            {
                return m_Debit;
            }
            set
            {
                m_Debit = value;
            }
        }

        [System.Runtime.InteropServices.DispId(36)]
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

        [System.Runtime.InteropServices.DispId(37)]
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

        [System.Runtime.InteropServices.DispId(38)]
        public SepaCAMT53BookingLineDetail[] Details
        {
            get
            {
                return m_Details;
            }
            set
            {
                m_Details = value;
            }
        }

        /// <summary>
        /// DispId 51 sits outside the 33 to 38 block of the other properties; COM clients call it
        /// by that number.
        /// </summary>
        [System.Runtime.InteropServices.DispId(51)]
        public string AddlNtryInf
        {
            get
            {
                return m_AddtlNtryInf;
            }
            set
            {
                m_AddtlNtryInf = value;
            }
        }

    }
}
