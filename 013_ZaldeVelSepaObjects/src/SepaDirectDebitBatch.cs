using System.Runtime.InteropServices;

namespace ZaldeVel.SepaObjects
{
    /// <summary>
    /// One direct debit (collection): the credit-transfer batch with payment method "DD" and the
    /// mandate data. Payee* fields name the debtor, AccountOwner* the creditor.
    /// </summary>
    [ComVisible(false)]
    class SepaDirectDebitBatch : SepaCreditTransferBatch
    {
        private string m_DirectDebitMandateInformation;
        private System.DateTime m_DirectDebitMandateSignatureDate;
        private string m_DirectDebitDrawerIdentification;
        private SepaDirectDebitSequenceType m_SequenceType;
        private string m_DirectDebitServiceType;

        /// <summary>
        /// Mandatsreferenz
        /// </summary>
        public string DirectDebitMandateInformation
        {
            get { return m_DirectDebitMandateInformation; }
            set { m_DirectDebitMandateInformation = value; }
        }

        /// <summary>
        /// Datum der Mandatsunterschrift
        /// </summary>
        public System.DateTime DirectDebitMandateSignatureDate
        {
            get { return m_DirectDebitMandateSignatureDate; }
            set { m_DirectDebitMandateSignatureDate = value; }
        }

        /// <summary>
        /// Creditor-ID (Gläubiger-Identifikationsnummer)
        /// </summary>
        public string DirectDebitDrawerIdentification
        {
            get { return m_DirectDebitDrawerIdentification; }
            set { m_DirectDebitDrawerIdentification = value; }
        }

        public SepaDirectDebitSequenceType SequenceType
        {
            get { return m_SequenceType; }
            set { m_SequenceType = value; }
        }

        /// <summary>
        /// CORE, COR1 oder B2B; leer, wenn das B2B-Kennzeichen der Datei entscheidet
        /// </summary>
        public string DirectDebitServiceType
        {
            get { return m_DirectDebitServiceType; }
            set { m_DirectDebitServiceType = value; }
        }

        public SepaDirectDebitBatch()
        {
            PaymentMethod = "DD";
            m_DirectDebitServiceType = string.Empty;
        }
    }
}
