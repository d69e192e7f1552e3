/*
 * Holds the data for one SEPA credit transfer: the ordering account, the payee, the amount and
 * currency, the execution date and the payment codes. Most properties store their value unchanged.
 * AccountOwner and PayeeName are passed through SepaShared cleanup and then cut to 70 characters,
 * and PaymentIdentification gets the end-to-end identifier cleanup. The constructor presets the
 * payment method and payment type codes, and the setters can overwrite them later.
 */
using System.Runtime.InteropServices;

namespace ZaldeVel.SepaObjects
{

    /// <summary>
    /// The attribute keeps this class out of COM exposure even when the assembly as a whole is
    /// COM-visible.
    /// </summary>
    [ComVisible(false)]
    class SepaCreditTransferBatch
    {
        /// <summary>
        /// Each field backs exactly one property, so the property setter is the only place a value
        /// can be transformed.
        /// </summary>
        private string m_BatchControlNumber;
        private string m_PaymentMethod;
        private string m_PaymentTypeInformation;
        private System.DateTime m_ExecutionDate;
        private string m_AccountOwner;
        private string m_AccountOwner_IBAN;
        private string m_AccountOwner_BIC;
        private string m_PaymentIdentification;
        private string m_ISOPaymentCurrency;
        /// <summary>
        /// The amount is kept as a double and is not rounded or checked anywhere in this class.
        /// </summary>
        private double m_PaymentAmount;
        private string m_PayeeBIC;
        private string m_PayeeIBAN;
        private string m_PayeeName;
        private string m_RemittanceInformation;
        private string m_PaymentCategoryCode;

        /// <summary>
        /// Generieke Verwerkingsparameter
        /// </summary>
        public string BatchControlNumber
        {
            get { return m_BatchControlNumber; }
            set { m_BatchControlNumber = value; }
        }
        /// <summary>
        /// Service Datum/Tijd
        /// </summary>
        public System.DateTime ExecutionDate
        {
            get { return m_ExecutionDate; }
            set { m_ExecutionDate = value; }

        }
        /// <summary>
        /// Rekeninghouder
        /// </summary>
        public string AccountOwner
        {
            get { return m_AccountOwner; }
            set
            {
                // Cleanup runs before the length check, so the 70-character limit counts only the
                // characters that remain. For example, a 75-character name that loses 5 invalid
                // characters ends up at 70 and is not cut.
                m_AccountOwner = SepaShared.RemoveInvalidCharacters(value);
                if (m_AccountOwner.Length > 70)
                {
                    m_AccountOwner = m_AccountOwner.Substring(0, 70);
                }
            }
        }
        /// <summary>
        /// Eigen rekeningnummer
        /// </summary>
        public string AccountOwner_IBAN
        {
            get { return m_AccountOwner_IBAN; }
            set { m_AccountOwner_IBAN = value; }
        }
        /// <summary>
        /// Eigen BIC
        /// </summary>

        public string AccountOwner_BIC
        {
            get { return m_AccountOwner_BIC; }
            set { m_AccountOwner_BIC = value; }
        }
        /// <summary>
        /// Cliënt factuurnummer
        /// </summary>
        public string PaymentIdentification
        {
            get { return m_PaymentIdentification; }
            // Only the end-to-end cleanup is applied here, and unlike the name fields there is no
            // length cap.
            set { m_PaymentIdentification = SepaShared.RemoveInvalidCharactersEndToEndId(value); }
        }

        /// <summary>
        /// Munteenheid
        /// </summary>
        public string ISOPaymentCurrency
        {
            get { return m_ISOPaymentCurrency; }
            set { m_ISOPaymentCurrency = value; }
        }
        /// <summary>
        /// Bedrag
        /// </summary>
        public double PaymentAmount
        {
            get { return m_PaymentAmount; }
            set { m_PaymentAmount = value; }
        }

        /// <summary>
        /// Cliënt BIC
        /// </summary>
        public string PayeeBIC
        {
            get { return m_PayeeBIC; }
            set { m_PayeeBIC = value; }
        }
        /// <summary>
        /// Cliënt IBAN
        /// </summary>
        public string PayeeIBAN
        {
            get { return m_PayeeIBAN; }
            set { m_PayeeIBAN = value; }

        }
        /// <summary>
        /// Naam cliënt
        /// </summary>
        public string PayeeName
        {
            get { return m_PayeeName; }
            set
            {
                // The two cleanups run in sequence: the second works on the output of the first,
                // and only the result is measured against the limit.
                m_PayeeName = SepaShared.RemoveInvalidCharacters(value);
                m_PayeeName = SepaShared.RemoveInvalidCharactersEndToEndId(m_PayeeName);
                // A name that is 90 characters after cleanup keeps its first 70 characters, and
                // anything of 70 or fewer is left whole.
                if (m_PayeeName.Length > 70)
                {
                    m_PayeeName = m_PayeeName.Substring(0, 70);
                }
            }
        }

        /// <summary>
        /// Omschrijving
        /// </summary>
        public string RemittanceInformation
        {
            get { return m_RemittanceInformation; }
            // The description is stored exactly as given, with no character cleanup and no length
            // limit.
            set { m_RemittanceInformation = value; }
        }

        /// <summary>
        /// Betalingswijze ('TRF');
        /// </summary>
        public string PaymentMethod
        {
            get { return m_PaymentMethod; }
            set { m_PaymentMethod = value; }

        }
        /// <summary>
        /// Betalingsmiddel informatie ('SEPA');
        /// </summary>
        public string PaymentTypeInformation
        {
            get { return m_PaymentTypeInformation; }
            set { m_PaymentTypeInformation = value; }
        }
        /// <summary>
        /// Type SEPA factuur
        /// </summary>
        public string PaymentCategoryCode
        {
            get { return m_PaymentCategoryCode; }
            set { m_PaymentCategoryCode = value; }
        }

        /// <summary>
        /// Only the payment method and type are preset, so the other strings start as null, the
        /// amount as 0 and ExecutionDate as DateTime.MinValue until they are assigned.
        /// </summary>
        public SepaCreditTransferBatch()
        {
            // These are plain defaults, and the PaymentMethod and PaymentTypeInformation setters
            // replace them without any check.
            m_PaymentMethod = "TRF";
            m_PaymentTypeInformation = "SEPA";
        }
    }
}
