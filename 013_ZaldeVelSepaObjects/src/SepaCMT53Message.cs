/*
 * Holds one statement of a camt.053 file: creation time, id, sequence number, the account and the
 * booking lines in file order, as plain COM-visible get/set properties without validation.
 */
using System;

namespace ZaldeVel.SepaObjects
{
    [System.Runtime.InteropServices.ComVisible(true)]
    public class SepaCMT53Message
    {
        /// <summary>
        /// DateTime.MinValue when the statement had no creation timestamp.
        /// </summary>
        private DateTime m_CreationDateTime;

        private string m_ID;

        /// <summary>
        /// Kept as text, so leading zeros of the sequence number are preserved.
        /// </summary>
        private string m_SequenceNumber;

        private SepaCAMT53Account m_Account;

        /// <summary>
        /// Has one element per Ntry after a read; empty, never null, when the statement has no
        /// entries.
        /// </summary>
        private SepaCAMT53BookingLine[] m_BookingLines;

        public SepaCMT53Message()
        {
        }

        [System.Runtime.InteropServices.DispId(20)]
        public SepaCAMT53Account Account
        {
            get
            {
                return m_Account;
            }
            set
            {
                m_Account = value;
            }
        }

        [System.Runtime.InteropServices.DispId(21)]
        public SepaCAMT53BookingLine[] BookingLines
        {
            get
            {
                return m_BookingLines;
            }
            set
            {
                m_BookingLines = value;
            }
        }

        [System.Runtime.InteropServices.DispId(22)]
        public DateTime CreationDateTime
        {
            get
            {
                return m_CreationDateTime;
            }
            set
            {
                m_CreationDateTime = value;
            }
        }

        [System.Runtime.InteropServices.DispId(23)]
        public string ID
        {
            get
            {
                return m_ID;
            }
            set
            {
                m_ID = value;
            }
        }

        /// <summary>
        /// Id 52 stands apart from this class's 20 to 23 block; keep it fixed for clients bound by
        /// number.
        /// </summary>
        [System.Runtime.InteropServices.DispId(52)]
        public string SequenceNumber
        {
            get
            {
                return m_SequenceNumber;
            }
            set
            {
                m_SequenceNumber = value;
            }
        }

    }
}
