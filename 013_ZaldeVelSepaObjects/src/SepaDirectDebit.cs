/*
 * Collects SEPA direct-debit entries in memory and writes them as an ISO 20022 pain.008 XML file
 * in one of three layouts. Callers, including COM clients, set SenderId and B2B and then add one
 * entry per debit through AddBatch or AddBatchWithDirectDebitServiceType. Each add call also
 * updates a running count and sum used in the group header. ToFile, ToFileRB60 and ToFileRB71 each
 * build a fresh XmlDocument from the stored entries: first a group header, then one PmtInf block
 * for each group of entries that share creditor IBAN, BIC, collection date, sequence type and
 * service type, with one DrctDbtTxInf per entry. The writers return false instead of throwing when
 * anything fails.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Xml;
using System.Runtime.InteropServices;

namespace ZaldeVel.SepaObjects
{
    /// <summary>
    /// Holds the message-level state that all three writers share: an identifier and creation time
    /// fixed at construction, the totals grown by the add methods, the sender id, the B2B flag and
    /// the list of entries. Nothing in the class removes entries or resets totals. Every writer
    /// call on the same instance therefore reflects everything added so far and repeats the same
    /// MsgId and CreDtTm.
    /// </summary>
    [ComVisible(true)]
    public class SepaDirectDebit
    {
        //Namen der einzelnen Knotentypen
        private const string cNode_Document = "Document";
        /// <summary>
        /// In ToFile this value names the element placed directly inside Document when the first
        /// entry's creditor IBAN does not start with "DE". The other branch there uses a literal
        /// pain.008.002.02 name, and the RB writers use CstmrDrctDbtInitn instead.
        /// </summary>
        private const string cNode_Version = "pain.008.001.01";

        /// <summary>
        /// Group header children, written in this order by every writer: MsgId, CreDtTm, NbOfTxs,
        /// CtrlSum, then Grpg (ToFile only), then InitgPty.
        /// </summary>
        private const string cNode_GroupHeader = "GrpHdr";
        private const string cNode_GroupHeader_MessageId = "MsgId";
        private const string cNode_GroupHeader_CreationTime = "CreDtTm";
        private const string cNode_GroupHeader_NumberOfTransactions = "NbOfTxs";
        private const string cNode_GroupHeader_SumOfTransactions = "CtrlSum";
        private const string cNode_GroupHeader_GroupingCode = "Grpg";
        private const string cNode_GroupHeader_SenderIdentification = "InitgPty";
        private const string cNode_GroupHeader_SenderIdentification_Id = "Id";
        private const string cNode_GroupHeader_SenderIdentification_Id_OrganizationId = "OrgId";
        /// <summary>
        /// Only ToFile nests the sender id under this element. ToFileRB60 and ToFileRB71 put
        /// m_SenderId into a BICOrBEI element at the same position instead.
        /// </summary>
        private const string cNode_GroupHeader_SenderIdentification_Id_SenderMainAccoutNumber = "BkPtyId";

        /// <summary>
        /// One PmtInf element is produced for each distinct grouping key computed in the writers.
        /// Its header fields come from the first entry in that group.
        /// </summary>
        private const string cNode_Batches = "PmtInf";
        private const string cNode_Batches_BatchId = "PmtInfId";
        /// <summary>
        /// Written with the PaymentMethod value of the group's first entry. The add methods shown
        /// here never assign PaymentMethod, so the value is whatever the batch object itself holds.
        /// </summary>
        private const string cNode_Batches_PaymentMethodCode = "PmtMtd";

        /// <summary>
        /// PmtTpInf holds, in order: SvcLvl/Cd from PaymentTypeInformation, LclInstrm/Cd chosen
        /// from the entry's service type or the B2B flag, and SeqTp from the sequence type.
        /// </summary>
        private const string cNode_Batches_PaymentTypeInformation = "PmtTpInf";
        private const string cNode_Batches_PaymentTypeInformation_ServiceLevel = "SvcLvl"; //ServiceLevel
        private const string cNode_Batches_PaymentTypeInformation_ServiceLevel_DocumentType = "Cd";
        private const string cNode_Batches_PaymentTypeInformation_LocalInstrumentChoice = "LclInstrm";
        private const string cNode_Batches_PaymentTypeInformation_LocalInstrumentChoice_DocumentType = "Cd";
        private const string cNode_Batches_PaymentTypeInformation_SequenceType = "SeqTp";

        /// <summary>
        /// The group's collection date, formatted by SepaShared.GetSepaDateString from the first
        /// entry's ExecutionDate. The same formatted string is part of the grouping key, so all
        /// entries in a group share it.
        /// </summary>
        private const string cNode_Batches_RequestedCollectionDate = "ReqdColltnDt";

        /// <summary>
        /// Cdtr, CdtrAcct and CdtrAgt are filled from the AccountOwner, AccountOwner_IBAN and
        /// AccountOwner_BIC fields of the group's first entry. IBAN and BIC are both in the
        /// grouping key, so they are identical across the group. The owner name is not in the key,
        /// so the first entry's name stands for the whole block.
        /// </summary>
        private const string cNode_Batches_AccountOwner = "Cdtr";
        private const string cNode_Batches_AccountOwner_Name = "Nm";

        private const string cNode_Batches_AccountNumberOfOwner = "CdtrAcct";
        private const string cNode_Batches_AccountNumberOfOwner_Id = "Id";
        private const string cNode_Batches_AccountNumberOfOwner_Id_IBAN = "IBAN";

        private const string cNode_Batches_InstitutionOfAccountOwner = "CdtrAgt";
        private const string cNode_Batches_InstitutionOfAccountOwner_FinancialId = "FinInstnId";
        private const string cNode_Batches_InstitutionOfAccountOwner_FinancialId_BIC = "BIC";
        /// <summary>
        /// Othr with a child Id is used in three places. In ToFileRB71 it is the agent
        /// identification when a BIC is empty, with Id set to NOTPROVIDED. In ToFileRB60 and
        /// ToFileRB71 it is also the container for the creditor scheme id under PrvtId.
        /// </summary>
        private const string cNode_Batches_InstitutionOfAccountOwner_FinancialId_Othr = "Othr";
        private const string cNode_Batches_InstitutionOfAccountOwner_FinancialId_Othr_Id = "Id";

        //einzelne Zahlung als Zahlungsauftrag, Diese Section wird pro SEPAPayment einmal eingefügt. 
        private const string cNode_Batches_DirectDebitTransactionInformation = "DrctDbtTxInf";
        /// <summary>
        /// The DrctDbtTxInf children follow in this order for each entry: PmtId/EndToEndId,
        /// InstdAmt with its Ccy attribute, DrctDbtTx (mandate and creditor scheme id), DbtrAgt,
        /// Dbtr, DbtrAcct and, where present, RmtInf.
        /// </summary>
        private const string cNode_Batches_DirectDebitTransactionInformation_PaymentIdentification = "PmtId";
        private const string cNode_Batches_DirectDebitTransactionInformation_PaymentIdentification_EndToEndId = "EndToEndId";

        private const string cNode_Batches_DirectDebitTransactionInformation_Amount = "InstdAmt";
        /// <summary>
        /// Used in all writers as the name of the currency attribute on InstdAmt. In ToFileRB60 and
        /// ToFileRB71 it is also the name of an element appended inside CdtrAcct after its Id.
        /// </summary>
        private const string cNode_Batches_DirectDebitTransactionInformation_Amount_Currency = "Ccy"; //Attribut des Inneren Amount

        private const string cNode_Batches_DirectDebitTransactionInformation_Information = "DrctDbtTx";
        /// <summary>
        /// MndtRltdInf carries the entry's DirectDebitMandateInformation as MndtId. It carries the
        /// entry's mandate signature date, formatted with GetSepaDateString, as DtOfSgntr.
        /// </summary>
        private const string cNode_Batches_DirectDebitTransactionInformation_Information_Mandate = "MndtRltdInf";
        private const string cNode_Batches_DirectDebitTransactionInformation_Information_Mandate_Id = "MndtId";
        private const string cNode_Batches_DirectDebitTransactionInformation_Information_Mandate_DateOfSignature = "DtOfSgntr";
        /// <summary>
        /// CdtrSchmeId wraps the entry's DirectDebitDrawerIdentification. ToFile nests it as
        /// Id/PrvtId/OthrId/Id next to IdTp "SEPA". The RB writers nest it as Id/PrvtId/Othr/Id
        /// next to SchmeNm/Prtry "SEPA".
        /// </summary>
        private const string cNode_Batches_DirectDebitTransactionInformation_Information_Creditor = "CdtrSchmeId";
        private const string cNode_Batches_DirectDebitTransactionInformation_Information_Creditor_Id = "Id";
        private const string cNode_Batches_DirectDebitTransactionInformation_Information_Creditor_Id_PrivateId = "PrvtId";
        /// <summary>
        /// OthrId and IdTp appear only in ToFile's creditor scheme block.
        /// </summary>
        private const string cNode_Batches_DirectDebitTransactionInformation_Information_Creditor_Id_PrivateId_OtherId = "OthrId";
        private const string cNode_Batches_DirectDebitTransactionInformation_Information_Creditor_Id_PrivateId_OtherId_Id = "Id";
        private const string cNode_Batches_DirectDebitTransactionInformation_Information_Creditor_Id_PrivateId_OtherId_IdTp = "IdTp";

        /// <summary>
        /// DbtrAgt/FinInstnId/BIC receives the entry's PayeeBIC. ToFileRB71 writes Othr/Id
        /// NOTPROVIDED in place of the BIC when PayeeBIC is empty.
        /// </summary>
        private const string cNode_Batches_DirectDebitTransactionInformation_FinancialInstitution = "DbtrAgt";
        private const string cNode_Batches_DirectDebitTransactionInformation_FinancialInstitution_ID = "FinInstnId";
        private const string cNode_Batches_DirectDebitTransactionInformation_FinancialInstitution_ID_BIC = "BIC";

        /// <summary>
        /// Dbtr/Nm receives the entry's PayeeName, and DbtrAcct/Id/IBAN receives its PayeeIBAN.
        /// </summary>
        private const string cNode_Batches_DirectDebitTransactionInformation_AccountOwner = "Dbtr";
        private const string cNode_Batches_DirectDebitTransactionInformation_AccountOwner_Name = "Nm";

        private const string cNode_Batches_DirectDebitTransactionInformation_CashAccount = "DbtrAcct";
        private const string cNode_Batches_DirectDebitTransactionInformation_CashAccount_Id = "Id";
        private const string cNode_Batches_DirectDebitTransactionInformation_CashAccount_Id_IBAN = "IBAN";

        /// <summary>
        /// ToFile always writes RmtInf with Ustrd text. The RB writers write RmtInf only when
        /// RemittanceInformation or PaymentIdentification is non-empty, and they prefer a
        /// structured Strd reference over the Ustrd text.
        /// </summary>
        private const string cNode_Batches_DirectDebitTransactionInformation_RemittanceInformation = "RmtInf";
        private const string cNode_Batches_DirectDebitTransactionInformation_RemittanceInformation_Text = "Ustrd";
        //Ende der einzelnen Zahlung

        private string m_MessageId;
        /// <summary>
        /// Captured once in the constructor and written as CreDtTm by every writer. The timestamp
        /// therefore reflects when the object was created, not when the file is saved.
        /// </summary>
        private DateTime m_CreationDate;
        /// <summary>
        /// Incremented by one per add call and written as NbOfTxs. It counts entries, not PmtInf
        /// groups: three debits that all fall into one group still give NbOfTxs 3.
        /// </summary>
        private int m_NoOfTransactions;
        /// <summary>
        /// Running total of PaymentAmount over all added entries, written as CtrlSum through
        /// GetSepaDoubleString. For example, adding 10.50 and then 20.25 leaves 30.75 here.
        /// </summary>
        private double m_SumOfTransactions;
        /// <summary>
        /// Set to MIXD in the constructor and written as Grpg only by ToFile. No other shown member
        /// changes it.
        /// </summary>
        private string m_GroupingCode;
        /// <summary>
        /// Exposed through SenderId and written into the initiating party block: as BkPtyId in
        /// ToFile and as BICOrBEI in the RB writers.
        /// </summary>
        private string m_SenderId;
        /// <summary>
        /// The writers read this flag only for groups whose first entry has an empty
        /// DirectDebitServiceType, where it chooses the LclInstrm code.
        /// </summary>
        private bool m_B2B;

        /// <summary>
        /// Holds entries in the order they were added. The writers regroup them at save time and
        /// never modify this list.
        /// </summary>
        private List<SepaDirectDebitBatch> m_Batches;

        /// <summary>
        /// COM-visible with DispId 1. The value is assigned as the InnerText of the sender id
        /// element in every layout.
        /// </summary>
        [DispId(1)]
        public string SenderId
        {
            get { return m_SenderId; }
            set { m_SenderId = value; }
        }

        /// <summary>
        /// When false, groups without an explicit service type get LclInstrm CORE; in the RB
        /// writers they get COR1 instead if the first debtor IBAN starts with "AT". When true, such
        /// groups get B2B.
        /// </summary>
        [DispId(5)]
        public bool B2B
        {
            get { return m_B2B; }
            set { m_B2B = value; }
        }

        /// <summary>
        /// Starts every instance with a fresh message id, the current time, the MIXD grouping code,
        /// B2B off, no entries and zero totals. Of these, only B2B can be changed later through the
        /// shown public members.
        /// </summary>
        public SepaDirectDebit()
        {
            // Guid.ToString() yields 36 characters in the hyphenated 8-4-4-4-12 form. Substring(0,
            // 35) keeps all but the last hex digit, giving a 35-character MsgId.
            this.m_MessageId = System.Guid.NewGuid().ToString().Substring(0, 35);
            // DateTime.Now is local time, so CreDtTm follows the machine's local clock as
            // formatted by GetSepaDateTimeString.
            this.m_CreationDate = System.DateTime.Now;
            this.m_GroupingCode = "MIXD";
            this.m_B2B = false;
            this.m_Batches = new List<SepaDirectDebitBatch>();
            this.m_NoOfTransactions = 0;
            this.m_SumOfTransactions = 0.0;
        }

        /// <summary>
        /// Records one debit by copying the parameters onto a new SepaDirectDebitBatch and
        /// appending it to m_Batches. The message totals then grow by one entry and by
        /// paymentAmount. DirectDebitServiceType is left at the batch object's default. When that
        /// default is empty, the group's LclInstrm is chosen at save time from the B2B flag and, in
        /// the RB writers, from the debtor IBAN's prefix. Despite the method's name, each call adds
        /// a single transaction; grouping into PmtInf blocks happens only when a file is written.
        /// </summary>
        [ComVisible(true)]
        [DispId(2)]
        public void AddBatch(string batchNumber, DateTime executionDate, string accountOwner, string accountOwnerIBAN, string accountOwnerBIC,
            string paymentIdentification, string paymentCurrency, double paymentAmount, string payeeName, string payeeIBAN, string payeeBIC,
           string remittanceInformation, string directDebitId, DateTime directDebitSignatureDate, string drawerId, SepaDirectDebitSequenceType debitType)
        {
            SepaDirectDebitBatch batch = new SepaDirectDebitBatch();
            batch.BatchControlNumber = batchNumber;
            batch.ExecutionDate = executionDate;
            batch.AccountOwner = accountOwner;
            batch.AccountOwner_IBAN = accountOwnerIBAN;
            batch.AccountOwner_BIC = accountOwnerBIC;
            batch.PaymentIdentification = paymentIdentification;
            batch.ISOPaymentCurrency = paymentCurrency;
            batch.PaymentAmount = paymentAmount;
            batch.PayeeName = payeeName;
            batch.PayeeIBAN = payeeIBAN;
            batch.PayeeBIC = payeeBIC;
            batch.RemittanceInformation = remittanceInformation;
            batch.DirectDebitMandateInformation = directDebitId;
            batch.DirectDebitMandateSignatureDate = directDebitSignatureDate;
            batch.DirectDebitDrawerIdentification = drawerId;
            batch.SequenceType = debitType;
            // The list append and both counter updates happen together, and no other shown code
            // touches them. NbOfTxs and CtrlSum therefore match the entries that the writers
            // serialize.
            this.m_Batches.Add(batch);
            this.m_NoOfTransactions += 1;
            // Adds the amount read back from the batch object. Zero or negative amounts are added
            // as given.
            this.m_SumOfTransactions += batch.PaymentAmount;
        }

        /// <summary>
        /// Works like AddBatch but also stores directDebitServiceType on the entry. The service
        /// type is part of the grouping key, so entries that differ only in it land in separate
        /// PmtInf blocks, and it is written as the group's LclInstrm code. In the RB writers, COR1
        /// is written as CORE unless the debtor IBAN starts with "AT". Passing an empty string
        /// sends the group to the B2B-flag branch of the LclInstrm choice.
        /// </summary>
        [ComVisible(true)]
        [DispId(6)]
        public void AddBatchWithDirectDebitServiceType(string batchNumber, DateTime executionDate, string accountOwner, string accountOwnerIBAN, string accountOwnerBIC,
            string paymentIdentification, string paymentCurrency, double paymentAmount, string payeeName, string payeeIBAN, string payeeBIC,
           string remittanceInformation, string directDebitId, DateTime directDebitSignatureDate, string drawerId, SepaDirectDebitSequenceType debitType,
            string directDebitServiceType)
        {
            SepaDirectDebitBatch batch = new SepaDirectDebitBatch();
            batch.BatchControlNumber = batchNumber;
            batch.ExecutionDate = executionDate;
            batch.AccountOwner = accountOwner;
            batch.AccountOwner_IBAN = accountOwnerIBAN;
            batch.AccountOwner_BIC = accountOwnerBIC;
            batch.PaymentIdentification = paymentIdentification;
            batch.ISOPaymentCurrency = paymentCurrency;
            batch.PaymentAmount = paymentAmount;
            batch.PayeeName = payeeName;
            batch.PayeeIBAN = payeeIBAN;
            batch.PayeeBIC = payeeBIC;
            batch.RemittanceInformation = remittanceInformation;
            batch.DirectDebitMandateInformation = directDebitId;
            batch.DirectDebitMandateSignatureDate = directDebitSignatureDate;
            batch.DirectDebitDrawerIdentification = drawerId;
            batch.SequenceType = debitType;
            batch.DirectDebitServiceType = directDebitServiceType;
            this.m_Batches.Add(batch);
            this.m_NoOfTransactions += 1;
            this.m_SumOfTransactions += batch.PaymentAmount;
        }

        /// <summary>
        /// Writes a pain.008 layout chosen from the first added entry's creditor IBAN. If that IBAN
        /// starts with "DE", it writes a pain.008.002.02 element with the ISO 20022 pain.008.002.02
        /// namespace; otherwise it writes the pain.008.001.01 element with the other namespace
        /// string. Returns true after saving and false on any exception, including when no entry
        /// was added (m_Batches[0] throws) or when the first creditor IBAN is null. XmlTextWriter
        /// creates or overwrites the file at filePath.
        /// </summary>
        [ComVisible(true)]
        [DispId(3)]
        public bool ToFile(string filePath)
        {
            bool bRet = true;
            // The flag starts true and is cleared only when the first entry's creditor IBAN starts
            // with "DE". It then selects both the element name below Document and the xmlns value.
            bool bNoABN = true; // If austrian banking nummer is available

            try
            {
                // Only m_Batches[0] is examined. A message mixing "DE" and other creditor IBANs is
                // written entirely in whichever layout the first entry selects. StartsWith
                // compares case-sensitively, so an IBAN beginning with "de" does not match.
                if (m_Batches[0].AccountOwner_IBAN.StartsWith("DE"))
                {
                    bNoABN = false;
                }

                // Seeds the document with an empty Document element. Everything built below is
                // attached under it, and the namespace attributes are set on it near the end.
                string sXML = "<?xml version=\"1.0\" encoding=\"utf-8\" ?><Document></Document>";
                byte[] byteArray = Encoding.UTF8.GetBytes(sXML);

                XmlDocument xDoc = new XmlDocument();
                xDoc.LoadXml(sXML);
                XmlNode root;

                // This element becomes the single child of Document and the parent of GrpHdr and
                // every PmtInf block. It is attached to the document only at the end, after all
                // its children are in place.
                if (bNoABN)
                {
                    root = xDoc.CreateElement(cNode_Version);
                }
                else
                {
                    root = xDoc.CreateElement("pain.008.002.02");
                }

                //Autoren Knoten
                XmlNode gheader = xDoc.CreateElement(cNode_GroupHeader);

                XmlNode gheader_messageId = xDoc.CreateElement(cNode_GroupHeader_MessageId);
                gheader_messageId.InnerText = m_MessageId;
                gheader.AppendChild(gheader_messageId);

                XmlNode gheader_creationTime = xDoc.CreateElement(cNode_GroupHeader_CreationTime);
                // Uses the creation time fixed in the constructor, so repeated saves from one
                // instance carry identical timestamps.
                gheader_creationTime.InnerText = SepaShared.GetSepaDateTimeString(m_CreationDate);
                gheader.AppendChild(gheader_creationTime);

                XmlNode gheader_nox = xDoc.CreateElement(cNode_GroupHeader_NumberOfTransactions);
                // Writes the entry count as a plain integer. An instance with no entries never
                // reaches this line in ToFile, because m_Batches[0] has already thrown.
                gheader_nox.InnerText = m_NoOfTransactions.ToString();
                gheader.AppendChild(gheader_nox);

                XmlNode gheader_sox = xDoc.CreateElement(cNode_GroupHeader_SumOfTransactions);
                // Writes the sum accumulated by the add methods, not a recount of the entries
                // written below.
                gheader_sox.InnerText = SepaShared.GetSepaDoubleString(m_SumOfTransactions);
                gheader.AppendChild(gheader_sox);

                XmlNode gheader_grpcd = xDoc.CreateElement(cNode_GroupHeader_GroupingCode);
                gheader_grpcd.InnerText = m_GroupingCode;
                gheader.AppendChild(gheader_grpcd);

                // InitgPty/Id/OrgId/BkPtyId carries m_SenderId. Inner nodes are appended to their
                // parents before the parents are attached, which does not affect the result,
                // because the tree is serialized only on Save.
                XmlNode gh_senderIdent = xDoc.CreateElement(cNode_GroupHeader_SenderIdentification); //InitiatingParty
                XmlNode gh_senderIdentID = xDoc.CreateElement("Id");
                XmlNode gh_senderIdentOrgID = xDoc.CreateElement(cNode_GroupHeader_SenderIdentification_Id_OrganizationId);

                XmlNode gh_senderIdentMANum = xDoc.CreateElement(cNode_GroupHeader_SenderIdentification_Id_SenderMainAccoutNumber);
                gh_senderIdentMANum.InnerText = m_SenderId;
                gh_senderIdentOrgID.AppendChild(gh_senderIdentMANum);
                gh_senderIdentID.AppendChild(gh_senderIdentOrgID);
                gh_senderIdent.AppendChild(gh_senderIdentID);
                gheader.AppendChild(gh_senderIdent);


                root.AppendChild(gheader);
                //Ende Autoren Knoten

                //Sortieren der SEPA Zahlungen nach Absender Konto
                Dictionary<string, List<SepaDirectDebitBatch>> batches = new Dictionary<string, List<SepaDirectDebitBatch>>();
                // Groups entries by a composite key so that each PmtInf block holds only entries
                // sharing creditor IBAN, creditor BIC, collection date, sequence type and service
                // type. Example: entries A and B with the same creditor account, date and sequence
                // type and no service type share one key and one PmtInf. Entry C, identical except
                // for its sequence type, gets its own block.
                foreach (SepaDirectDebitBatch b in this.m_Batches)
                {
                    // The pipe separator keeps adjacent fields from running together in the key.
                    // ExecutionDate enters the key in its formatted form, so entries whose dates
                    // format identically share a group.
                    string key = b.AccountOwner_IBAN + "|" + b.AccountOwner_BIC + "|" + SepaShared.GetSepaDateString(b.ExecutionDate);
                    key += "|" + SepaShared.GetDirectDebitSequenceString(b.SequenceType) + "|" + b.DirectDebitServiceType;
                    // ContainsKey followed by the indexer acts as lookup-or-create. The first
                    // entry with a new key starts a list, and later entries with that key append
                    // to it, keeping their add order within the group.
                    if (batches.ContainsKey(key))
                    {
                        batches[key].Add(b);
                    }
                    else
                    {
                        List<SepaDirectDebitBatch> batch = new List<SepaDirectDebitBatch>();
                        batch.Add(b);
                        batches.Add(key, batch);
                    }
                }

                // Each list becomes one PmtInf. Groups are visited in the dictionary's enumeration
                // order, and entries within a group keep the order in which they were added.
                foreach (List<SepaDirectDebitBatch> bList in batches.Values)
                {
                    //Informationsblock ueber die Zahlung Start
                    XmlNode payInf = xDoc.CreateElement(cNode_Batches);

                    XmlNode payInf_id = xDoc.CreateElement(cNode_Batches_BatchId);
                    // PmtInfId, PmtMtd and SvcLvl come from bList[0] only, and these fields are
                    // not in the grouping key. If two grouped entries were added with batch
                    // numbers "A" and "B", the block is written with PmtInfId "A", and "B" appears
                    // nowhere in the file.
                    payInf_id.InnerText = bList[0].BatchControlNumber;
                    payInf.AppendChild(payInf_id);

                    XmlNode payInf_mtd = xDoc.CreateElement(cNode_Batches_PaymentMethodCode);
                    payInf_mtd.InnerText = bList[0].PaymentMethod;
                    payInf.AppendChild(payInf_mtd);

                    //PaymentTypeInformation Info (Pflichtfeld) Start
                    XmlNode payInf_typeInf = xDoc.CreateElement(cNode_Batches_PaymentTypeInformation);
                    XmlNode payInf_SL = xDoc.CreateElement(cNode_Batches_PaymentTypeInformation_ServiceLevel);
                    XmlNode payInf_SL_Doc = xDoc.CreateElement("Cd");
                    // The service-level code is the first entry's PaymentTypeInformation, wrapped
                    // in SvcLvl/Cd.
                    payInf_SL_Doc.InnerText = bList[0].PaymentTypeInformation;
                    payInf_SL.AppendChild(payInf_SL_Doc);
                    payInf_typeInf.AppendChild(payInf_SL);

                    XmlNode payInf_LocInsChoice = xDoc.CreateElement(cNode_Batches_PaymentTypeInformation_LocalInstrumentChoice);
                    XmlNode payInf_LocInsChoice_Doc = xDoc.CreateElement("Cd");
                    // For LclInstrm/Cd, a non-empty service type on the first entry is written as
                    // given; otherwise the message-wide B2B flag chooses B2B or CORE. The service
                    // type is part of the key, so every entry in the group has the same one.
                    if (bList[0].DirectDebitServiceType != String.Empty)
                    {
                        payInf_LocInsChoice_Doc.InnerText = bList[0].DirectDebitServiceType;
                    }
                    else
                    {
                        if (m_B2B == false)
                        {
                            payInf_LocInsChoice_Doc.InnerText = "CORE";
                        }
                        else
                        {
                            payInf_LocInsChoice_Doc.InnerText = "B2B";
                        }
                    }
                    payInf_LocInsChoice.AppendChild(payInf_LocInsChoice_Doc);
                    payInf_typeInf.AppendChild(payInf_LocInsChoice);

                    XmlNode payInf_SeqTp = xDoc.CreateElement(cNode_Batches_PaymentTypeInformation_SequenceType); //SequenceType
                    // SeqTp uses the same SepaShared conversion that built the key. The written
                    // code therefore equals the sequence part of the key for every entry in the
                    // block.
                    payInf_SeqTp.InnerText = SepaShared.GetDirectDebitSequenceString(bList[0].SequenceType);
                    payInf_typeInf.AppendChild(payInf_SeqTp);

                    payInf.AppendChild(payInf_typeInf);

                    //Ausführungsdatum (Pflichtfeld) Start
                    XmlNode payInf_exDate = xDoc.CreateElement(cNode_Batches_RequestedCollectionDate);
                    payInf_exDate.InnerText = SepaShared.GetSepaDateString(bList[0].ExecutionDate);
                    payInf.AppendChild(payInf_exDate);

                    //Kontoinformationen des Kontoinhabers (der Bank) Start
                    XmlNode payInf_CNAM = xDoc.CreateElement(cNode_Batches_AccountOwner);
                    XmlNode payInf_CNAM_Name = xDoc.CreateElement("Nm");
                    payInf_CNAM_Name.InnerText = bList[0].AccountOwner;
                    payInf_CNAM.AppendChild(payInf_CNAM_Name);
                    payInf.AppendChild(payInf_CNAM);

                    XmlNode payInf_CNIBAN = xDoc.CreateElement(cNode_Batches_AccountNumberOfOwner);
                    XmlNode payInf_CNIBAN_ID = xDoc.CreateElement("Id");
                    XmlNode payInf_CNIBAN_IBAN = xDoc.CreateElement("IBAN");
                    payInf_CNIBAN_IBAN.InnerText = bList[0].AccountOwner_IBAN;
                    payInf_CNIBAN_ID.AppendChild(payInf_CNIBAN_IBAN);
                    payInf_CNIBAN.AppendChild(payInf_CNIBAN_ID);
                    payInf.AppendChild(payInf_CNIBAN);

                    XmlNode payInf_KIBIC = xDoc.CreateElement(cNode_Batches_InstitutionOfAccountOwner);
                    XmlNode payInf_KIBIC_ID = xDoc.CreateElement("FinInstnId");
                    XmlNode payInf_KIBIC_BIC = xDoc.CreateElement("BIC");
                    payInf_KIBIC_BIC.InnerText = bList[0].AccountOwner_BIC;
                    payInf_KIBIC_ID.AppendChild(payInf_KIBIC_BIC);
                    payInf_KIBIC.AppendChild(payInf_KIBIC_ID);
                    payInf.AppendChild(payInf_KIBIC);
                    //Kontoinformationen des Kontoinhabers (der Bank) Ende

                    //Write down each payment for the current folder
                    foreach (SepaDirectDebitBatch batch in bList)
                    {
                        //einzelne Zahlung als Lastschrift Auftrag Start
                        XmlNode paymentNode = xDoc.CreateElement(cNode_Batches_DirectDebitTransactionInformation);

                        // Each entry gets its own DrctDbtTxInf, appended to the current PmtInf in
                        // list order. In this layout PaymentIdentification is written as
                        // EndToEndId unchanged, even when empty, whereas the RB writers write
                        // NOTPROVIDED for an empty value.
                        XmlNode Zahlung_paymentIdentification = xDoc.CreateElement(cNode_Batches_DirectDebitTransactionInformation_PaymentIdentification);
                        XmlNode Zahlung_paymentIdentificationE2EID = xDoc.CreateElement(cNode_Batches_DirectDebitTransactionInformation_PaymentIdentification_EndToEndId);
                        Zahlung_paymentIdentificationE2EID.InnerText = batch.PaymentIdentification;
                        Zahlung_paymentIdentification.AppendChild(Zahlung_paymentIdentificationE2EID);
                        paymentNode.AppendChild(Zahlung_paymentIdentification);

                        XmlNode Zahlung_amount = xDoc.CreateElement(cNode_Batches_DirectDebitTransactionInformation_Amount);
                        // Ccy is an attribute of InstdAmt, not a child element. The amount text
                        // comes from GetSepaDoubleString, the same formatter used for CtrlSum.
                        XmlAttribute Zahlung_amountCurrency = xDoc.CreateAttribute(cNode_Batches_DirectDebitTransactionInformation_Amount_Currency);
                        Zahlung_amount.InnerText = SepaShared.GetSepaDoubleString(batch.PaymentAmount);
                        Zahlung_amountCurrency.InnerText = batch.ISOPaymentCurrency;
                        Zahlung_amount.Attributes.Append(Zahlung_amountCurrency);
                        paymentNode.AppendChild(Zahlung_amount);

                        XmlNode payment = xDoc.CreateElement(cNode_Batches_DirectDebitTransactionInformation_Information);

                        //Mandatsinformationen START
                        XmlNode paymentMandate = xDoc.CreateElement(cNode_Batches_DirectDebitTransactionInformation_Information_Mandate);
                        // Mandate id and signature date come from each entry individually, so
                        // entries in one block can carry different mandates.
                        XmlNode paymentMandateId = xDoc.CreateElement(cNode_Batches_DirectDebitTransactionInformation_Information_Mandate_Id);
                        XmlNode paymentMandateDateOfSignature = xDoc.CreateElement(cNode_Batches_DirectDebitTransactionInformation_Information_Mandate_DateOfSignature);
                        paymentMandateId.InnerText = batch.DirectDebitMandateInformation;
                        paymentMandateDateOfSignature.InnerText = SepaShared.GetSepaDateString(batch.DirectDebitMandateSignatureDate);
                        paymentMandate.AppendChild(paymentMandateId);
                        paymentMandate.AppendChild(paymentMandateDateOfSignature);
                        payment.AppendChild(paymentMandate);
                        //Mandatsinformationen ENDE

                        //Glaeubigerinformationen Start
                        XmlNode paymentCreditor = xDoc.CreateElement(cNode_Batches_DirectDebitTransactionInformation_Information_Creditor);
                        // ToFile's creditor scheme id uses the OthrId/Id shape with a sibling IdTp
                        // set to SEPA. The RB writers use Othr/Id with SchmeNm/Prtry instead, so
                        // the two layouts differ at this point.
                        XmlNode paymentCreditorID = xDoc.CreateElement("Id");
                        XmlNode paymentCreditorPrivateID = xDoc.CreateElement(cNode_Batches_DirectDebitTransactionInformation_Information_Creditor_Id_PrivateId);
                        XmlNode paymentCreditorOtherID = xDoc.CreateElement(cNode_Batches_DirectDebitTransactionInformation_Information_Creditor_Id_PrivateId_OtherId);
                        XmlNode paymentCreditorOtherIdID = xDoc.CreateElement("Id");
                        XmlNode paymentCreditorOtherIdIdTp = xDoc.CreateElement(cNode_Batches_DirectDebitTransactionInformation_Information_Creditor_Id_PrivateId_OtherId_IdTp);
                        paymentCreditorOtherIdID.InnerText = batch.DirectDebitDrawerIdentification;
                        paymentCreditorOtherIdIdTp.InnerText = "SEPA";
                        paymentCreditorOtherID.AppendChild(paymentCreditorOtherIdID);
                        paymentCreditorOtherID.AppendChild(paymentCreditorOtherIdIdTp);
                        paymentCreditorPrivateID.AppendChild(paymentCreditorOtherID);
                        paymentCreditorID.AppendChild(paymentCreditorPrivateID);
                        paymentCreditor.AppendChild(paymentCreditorID);
                        payment.AppendChild(paymentCreditor);
                        paymentNode.AppendChild(payment);

                        //Debtor Informations START
                        XmlNode paymentDbtAgt = xDoc.CreateElement(cNode_Batches_DirectDebitTransactionInformation_FinancialInstitution);
                        // Each entry's PayeeBIC, PayeeName and PayeeIBAN fill DbtrAgt, Dbtr and
                        // DbtrAcct. In this layout the BIC element is written even when PayeeBIC
                        // is empty.
                        XmlNode paymentDbtAgtFinInstnId = xDoc.CreateElement(cNode_Batches_DirectDebitTransactionInformation_FinancialInstitution_ID);
                        XmlNode paymentDbtAgtFinInstnIdBIC = xDoc.CreateElement(cNode_Batches_DirectDebitTransactionInformation_FinancialInstitution_ID_BIC);
                        paymentDbtAgtFinInstnIdBIC.InnerText = batch.PayeeBIC;
                        paymentDbtAgtFinInstnId.AppendChild(paymentDbtAgtFinInstnIdBIC);
                        paymentDbtAgt.AppendChild(paymentDbtAgtFinInstnId);
                        paymentNode.AppendChild(paymentDbtAgt);

                        
                        XmlNode paymentDbtr = xDoc.CreateElement(cNode_Batches_DirectDebitTransactionInformation_AccountOwner);
                        XmlNode paymentDbtrNm = xDoc.CreateElement("Nm");
                        paymentDbtrNm.InnerText = batch.PayeeName;
                        paymentDbtr.AppendChild(paymentDbtrNm);
                        paymentNode.AppendChild(paymentDbtr);

                        XmlNode paymentDbtrAcct = xDoc.CreateElement(cNode_Batches_DirectDebitTransactionInformation_CashAccount);
                        XmlNode paymentDbtrAcctId = xDoc.CreateElement(cNode_Batches_DirectDebitTransactionInformation_CashAccount_Id);
                        XmlNode paymentDbtrAcctIdIBAN = xDoc.CreateElement(cNode_Batches_DirectDebitTransactionInformation_CashAccount_Id_IBAN);
                        paymentDbtrAcctIdIBAN.InnerText = batch.PayeeIBAN;
                        paymentDbtrAcctId.AppendChild(paymentDbtrAcctIdIBAN);
                        paymentDbtrAcct.AppendChild(paymentDbtrAcctId);
                        paymentNode.AppendChild(paymentDbtrAcct);
                        
                        XmlNode paymentRmtInf = xDoc.CreateElement(cNode_Batches_DirectDebitTransactionInformation_RemittanceInformation);
                        XmlNode paymentRmtInfUstrd = xDoc.CreateElement(cNode_Batches_DirectDebitTransactionInformation_RemittanceInformation_Text);
                        // This layout always writes RmtInf/Ustrd, even with empty text, and never
                        // writes a structured reference.
                        paymentRmtInfUstrd.InnerText = batch.RemittanceInformation;
                        paymentRmtInf.AppendChild(paymentRmtInfUstrd);
                        paymentNode.AppendChild(paymentRmtInf);
                        //Debitor Informations END

                        //Anhängen der Zahlungsinformationen an den oberen Block
                        payInf.AppendChild(paymentNode);
                    }
                    //ende der außeren Schleife für die einzelnen Zahlungen
                    root.AppendChild(payInf);
                }
                //ende des äußeren Informationsblocks zu der Zahlung.

                //Set the default System.Namespace for the instance document
                string xsi = "http://www.w3.org/2001/XMLSchema-instance";
                string xmlns = "http://www.w3.org/2000/xmlns/";

                // The xmlns:xsi declaration is created in the reserved namespace held in the xmlns
                // variable, which XmlDocument expects for attributes with the xmlns prefix. The
                // declaration is placed on Document, not on the version element.
                XmlAttribute schemaNode = xDoc.CreateAttribute("xmlns", "xsi", xmlns); // xmlns:xsi="..." 
                schemaNode.Value = xsi; // ...="http://www.w3.org/2001/XMLSchema-instance"
                xDoc.DocumentElement.SetAttributeNode(schemaNode);

                // The default namespace is set as a plain xmlns attribute on Document after all
                // elements have been created. Its value follows the same bNoABN choice as the
                // element name below Document.
                schemaNode = xDoc.CreateAttribute("xmlns");
                if (bNoABN)
                {
                    schemaNode.Value = "APC:STUZZA:payments:ISO:pain:008:001:01:austrian:002";
                }
                else
                {
                    schemaNode.Value = "urn:iso:std:iso:20022:tech:xsd:pain.008.002.02";
                }
                
                xDoc.DocumentElement.SetAttributeNode(schemaNode);

                //Saving file
                xDoc.DocumentElement.AppendChild(root);
                
                // UTF8Encoding(false) writes UTF-8 without a byte order mark, matching the utf-8
                // declaration loaded at the start. XmlTextWriter creates or truncates the file at
                // filePath.
                XmlTextWriter w = new XmlTextWriter(filePath, new UTF8Encoding(false));
                xDoc.Save(w);
                w.Close();
            }
            catch (Exception)
            {
                // Any failure, from an empty entry list to an unwritable path, is reported only as
                // false, and the exception itself is discarded.
                return false;
            }
            return bRet;
        }

        /// <summary>
        /// Writes the pain.008.001.02 layout with a CstmrDrctDbtInitn element under Document,
        /// whatever the creditor IBAN's country. Compared with ToFile, it omits Grpg, puts the
        /// sender id in BICOrBEI and adds Ccy inside CdtrAcct. It also writes NOTPROVIDED for empty
        /// end-to-end ids, uses Othr/SchmeNm for the creditor scheme id and writes remittance data
        /// only when present. With no entries added, it still saves a file holding just the group
        /// header with NbOfTxs 0 and returns true.
        /// </summary>
        [ComVisible(true)]
        [DispId(4)]
        public bool ToFileRB60(string filePath)
        {
            bool bRet = true;
            
                try
                {
                    string sXML = "<?xml version=\"1.0\" encoding=\"utf-8\" ?><Document></Document>";
                    byte[] byteArray = Encoding.UTF8.GetBytes(sXML);

                    XmlDocument xDoc = new XmlDocument();
                    xDoc.LoadXml(sXML);
                    
                    // Unlike ToFile, no entry is inspected before grouping, so an empty m_Batches
                    // does not throw here.
                    XmlNode root = xDoc.CreateElement("CstmrDrctDbtInitn");

                    //Autoren Knoten
                    XmlNode gheader = xDoc.CreateElement(cNode_GroupHeader);

                    XmlNode gheader_messageId = xDoc.CreateElement(cNode_GroupHeader_MessageId);
                    gheader_messageId.InnerText = m_MessageId;
                    gheader.AppendChild(gheader_messageId);

                    XmlNode gheader_creationTime = xDoc.CreateElement(cNode_GroupHeader_CreationTime);
                    gheader_creationTime.InnerText = SepaShared.GetSepaDateTimeString(m_CreationDate);
                    gheader.AppendChild(gheader_creationTime);

                    XmlNode gheader_nox = xDoc.CreateElement(cNode_GroupHeader_NumberOfTransactions);
                    gheader_nox.InnerText = m_NoOfTransactions.ToString();
                    gheader.AppendChild(gheader_nox);

                    XmlNode gheader_sox = xDoc.CreateElement(cNode_GroupHeader_SumOfTransactions);
                    gheader_sox.InnerText = SepaShared.GetSepaDoubleString(m_SumOfTransactions);
                    gheader.AppendChild(gheader_sox);


                    XmlNode gh_senderIdent = xDoc.CreateElement(cNode_GroupHeader_SenderIdentification); //InitiatingParty
                    XmlNode gh_senderIdentID = xDoc.CreateElement("Id");
                    XmlNode gh_senderIdentOrgID = xDoc.CreateElement(cNode_GroupHeader_SenderIdentification_Id_OrganizationId);
                    XmlNode gh_senderIdentMANum;
                    // In this layout the sender id goes into BICOrBEI, where ToFile uses BkPtyId.
                    gh_senderIdentMANum = xDoc.CreateElement("BICOrBEI");
                    gh_senderIdentMANum.InnerText = m_SenderId;                    
                    gh_senderIdentOrgID.AppendChild(gh_senderIdentMANum);
                    gh_senderIdentID.AppendChild(gh_senderIdentOrgID);
                    gh_senderIdent.AppendChild(gh_senderIdentID);
                    

                    gheader.AppendChild(gh_senderIdent);


                    root.AppendChild(gheader);
                    //Ende Autoren Knoten

                    //Sortieren der SEPA Zahlungen nach Absender Konto
                    Dictionary<string, List<SepaDirectDebitBatch>> batches = new Dictionary<string, List<SepaDirectDebitBatch>>();
                    // Uses the same key construction as ToFile, so both layouts split the same
                    // entries into the same PmtInf blocks.
                    foreach (SepaDirectDebitBatch b in this.m_Batches)
                    {
                        string key = b.AccountOwner_IBAN + "|" + b.AccountOwner_BIC + "|" + SepaShared.GetSepaDateString(b.ExecutionDate);
                        key += "|" + SepaShared.GetDirectDebitSequenceString(b.SequenceType) + "|" + b.DirectDebitServiceType;
                        if (batches.ContainsKey(key))
                        {
                            batches[key].Add(b);
                        }
                        else
                        {
                            List<SepaDirectDebitBatch> batch = new List<SepaDirectDebitBatch>();
                            batch.Add(b);
                            batches.Add(key, batch);
                        }
                    }

                    foreach (List<SepaDirectDebitBatch> bList in batches.Values)
                    {
                        //Informationsblock ueber die Zahlung Start
                        XmlNode payInf = xDoc.CreateElement(cNode_Batches);

                        // As in ToFile, PmtInfId, PmtMtd and SvcLvl are taken from the group's
                        // first entry only.
                        XmlNode payInf_id = xDoc.CreateElement(cNode_Batches_BatchId);
                        payInf_id.InnerText = bList[0].BatchControlNumber;
                        payInf.AppendChild(payInf_id);

                        XmlNode payInf_mtd = xDoc.CreateElement(cNode_Batches_PaymentMethodCode);
                        payInf_mtd.InnerText = bList[0].PaymentMethod;
                        payInf.AppendChild(payInf_mtd);

                        //PaymentTypeInformation Info (Pflichtfeld) Start
                        XmlNode payInf_typeInf = xDoc.CreateElement(cNode_Batches_PaymentTypeInformation);
                        XmlNode payInf_SL = xDoc.CreateElement(cNode_Batches_PaymentTypeInformation_ServiceLevel);
                        XmlNode payInf_SL_Doc = xDoc.CreateElement("Cd");
                        payInf_SL_Doc.InnerText = bList[0].PaymentTypeInformation;
                        payInf_SL.AppendChild(payInf_SL_Doc);
                        payInf_typeInf.AppendChild(payInf_SL);

                        XmlNode payInf_LocInsChoice = xDoc.CreateElement(cNode_Batches_PaymentTypeInformation_LocalInstrumentChoice);
                        XmlNode payInf_LocInsChoice_Doc = xDoc.CreateElement("Cd");
                        if (bList[0].DirectDebitServiceType != String.Empty)
                        {
                            // Only the first entry's debtor IBAN is checked. Traces: service type
                            // COR1 with a debtor IBAN starting "DE" writes CORE; COR1 with an IBAN
                            // starting "AT" keeps COR1; any other non-empty type, such as B2B, is
                            // written unchanged. A null PayeeIBAN makes StartsWith throw, and the
                            // method returns false.
                            if (bList[0].PayeeIBAN.StartsWith("AT") == false && bList[0].DirectDebitServiceType == "COR1")
                            {
                                payInf_LocInsChoice_Doc.InnerText = "CORE";
                            }
                            else
                            {
                                payInf_LocInsChoice_Doc.InnerText = bList[0].DirectDebitServiceType;
                            }
                        }
                        else
                        {
                            // When the first entry has no service type, a set B2B flag gives B2B.
                            // Otherwise the code is COR1 if the first debtor IBAN starts with
                            // "AT", else CORE. The other debtor IBANs in the group are not
                            // consulted, so a group mixing "AT" and other debtors takes its code
                            // from whichever entry was added first.
                            if (m_B2B == false)
                            {
                                if (bList[0].PayeeIBAN.StartsWith("AT") == false)
                                {
                                    payInf_LocInsChoice_Doc.InnerText = "CORE";
                                }
                                else
                                {
                                    payInf_LocInsChoice_Doc.InnerText = "COR1";
                                }
                            }
                            else
                            {
                                payInf_LocInsChoice_Doc.InnerText = "B2B";
                            }
                        }
                        payInf_LocInsChoice.AppendChild(payInf_LocInsChoice_Doc);
                        payInf_typeInf.AppendChild(payInf_LocInsChoice);

                        XmlNode payInf_SeqTp = xDoc.CreateElement(cNode_Batches_PaymentTypeInformation_SequenceType); //SequenceType
                        payInf_SeqTp.InnerText = SepaShared.GetDirectDebitSequenceString(bList[0].SequenceType);
                        payInf_typeInf.AppendChild(payInf_SeqTp);

                        payInf.AppendChild(payInf_typeInf);

                        //Ausführungsdatum (Pflichtfeld) Start
                        XmlNode payInf_exDate = xDoc.CreateElement(cNode_Batches_RequestedCollectionDate);
                        // The collection date is part of the grouping key, so every entry in this
                        // block shares it.
                        payInf_exDate.InnerText = SepaShared.GetSepaDateString(bList[0].ExecutionDate);
                        payInf.AppendChild(payInf_exDate);

                        //Kontoinformationen des Kontoinhabers (der Bank) Start
                        XmlNode payInf_CNAM = xDoc.CreateElement(cNode_Batches_AccountOwner);
                        XmlNode payInf_CNAM_Name = xDoc.CreateElement("Nm");
                        payInf_CNAM_Name.InnerText = bList[0].AccountOwner;
                        payInf_CNAM.AppendChild(payInf_CNAM_Name);
                        payInf.AppendChild(payInf_CNAM);

                        XmlNode payInf_CNIBAN = xDoc.CreateElement(cNode_Batches_AccountNumberOfOwner);
                        XmlNode payInf_CNIBAN_ID = xDoc.CreateElement("Id");
                        XmlNode payInf_CNIBAN_IBAN = xDoc.CreateElement("IBAN");
                        payInf_CNIBAN_IBAN.InnerText = bList[0].AccountOwner_IBAN;
                        payInf_CNIBAN_ID.AppendChild(payInf_CNIBAN_IBAN);
                        payInf_CNIBAN.AppendChild(payInf_CNIBAN_ID);
                        payInf.AppendChild(payInf_CNIBAN);

                        // Appends a Ccy element inside CdtrAcct after Id, holding the first
                        // entry's currency. Currency is not in the grouping key, so a group whose
                        // entries use different currencies shows only the first one here. Each
                        // InstdAmt still keeps its own Ccy attribute.
                        XmlNode payInf_CNBAN = xDoc.CreateElement(cNode_Batches_DirectDebitTransactionInformation_Amount_Currency);
                        payInf_CNBAN.InnerText = bList[0].ISOPaymentCurrency;
                        payInf_CNIBAN.AppendChild(payInf_CNBAN);

                        XmlNode payInf_KIBIC = xDoc.CreateElement(cNode_Batches_InstitutionOfAccountOwner);
                        XmlNode payInf_KIBIC_ID = xDoc.CreateElement("FinInstnId");
                        XmlNode payInf_KIBIC_BIC = xDoc.CreateElement("BIC");
                        payInf_KIBIC_BIC.InnerText = bList[0].AccountOwner_BIC;
                        payInf_KIBIC_ID.AppendChild(payInf_KIBIC_BIC);

                        payInf_KIBIC.AppendChild(payInf_KIBIC_ID);
                        payInf.AppendChild(payInf_KIBIC);
                        //Kontoinformationen des Kontoinhabers (der Bank) Ende

                        //Write down each payment for the current folder
                        foreach (SepaDirectDebitBatch batch in bList)
                        {
                            //einzelne Zahlung als Lastschrift Auftrag Start
                            XmlNode paymentNode = xDoc.CreateElement(cNode_Batches_DirectDebitTransactionInformation);

                            XmlNode Zahlung_paymentIdentification = xDoc.CreateElement(cNode_Batches_DirectDebitTransactionInformation_PaymentIdentification);
                            XmlNode Zahlung_paymentIdentificationE2EID = xDoc.CreateElement(cNode_Batches_DirectDebitTransactionInformation_PaymentIdentification_EndToEndId);
                            // An empty PaymentIdentification is written as NOTPROVIDED in
                            // EndToEndId. The same empty value also suppresses the structured
                            // reference further down.
                            if (batch.PaymentIdentification != String.Empty)
                            {
                                Zahlung_paymentIdentificationE2EID.InnerText = batch.PaymentIdentification;
                            }
                            else
                            {
                                Zahlung_paymentIdentificationE2EID.InnerText = "NOTPROVIDED";
                            }
                            Zahlung_paymentIdentification.AppendChild(Zahlung_paymentIdentificationE2EID);
                            paymentNode.AppendChild(Zahlung_paymentIdentification);

                            XmlNode Zahlung_amount = xDoc.CreateElement(cNode_Batches_DirectDebitTransactionInformation_Amount);
                            XmlAttribute Zahlung_amountCurrency = xDoc.CreateAttribute(cNode_Batches_DirectDebitTransactionInformation_Amount_Currency);
                            Zahlung_amount.InnerText = SepaShared.GetSepaDoubleString(batch.PaymentAmount);
                            Zahlung_amountCurrency.InnerText = batch.ISOPaymentCurrency;
                            Zahlung_amount.Attributes.Append(Zahlung_amountCurrency);
                            paymentNode.AppendChild(Zahlung_amount);

                            XmlNode payment = xDoc.CreateElement(cNode_Batches_DirectDebitTransactionInformation_Information);

                            //Mandatsinformationen START
                            XmlNode paymentMandate = xDoc.CreateElement(cNode_Batches_DirectDebitTransactionInformation_Information_Mandate);
                            XmlNode paymentMandateId = xDoc.CreateElement(cNode_Batches_DirectDebitTransactionInformation_Information_Mandate_Id);
                            XmlNode paymentMandateDateOfSignature = xDoc.CreateElement(cNode_Batches_DirectDebitTransactionInformation_Information_Mandate_DateOfSignature);
                            paymentMandateId.InnerText = batch.DirectDebitMandateInformation;
                            paymentMandateDateOfSignature.InnerText = SepaShared.GetSepaDateString(batch.DirectDebitMandateSignatureDate);
                            paymentMandate.AppendChild(paymentMandateId);
                            paymentMandate.AppendChild(paymentMandateDateOfSignature);
                            payment.AppendChild(paymentMandate);
                            //Mandatsinformationen ENDE

                            //Glaeubigerinformationen Start
                            XmlNode paymentCreditor = xDoc.CreateElement(cNode_Batches_DirectDebitTransactionInformation_Information_Creditor);
                            XmlNode paymentCreditorID = xDoc.CreateElement("Id");
                            XmlNode paymentCreditorPrivateID = xDoc.CreateElement(cNode_Batches_DirectDebitTransactionInformation_Information_Creditor_Id_PrivateId);
                            // Reuses the Othr constant as the creditor scheme wrapper, giving
                            // Id/PrvtId/Othr/Id.
                            XmlNode paymentCreditorOtherID = xDoc.CreateElement(cNode_Batches_InstitutionOfAccountOwner_FinancialId_Othr);
                            XmlNode paymentCreditorOtherIdID = xDoc.CreateElement("Id");
                            paymentCreditorOtherIdID.InnerText = batch.DirectDebitDrawerIdentification;
                            paymentCreditorOtherID.AppendChild(paymentCreditorOtherIdID);
                            // AppendChild returns the node it appended, so this one chain builds
                            // Othr/SchmeNm/Prtry and sets Prtry's text to SEPA. It runs after
                            // Othr/Id has been appended, so Id stays the first child.
                            paymentCreditorOtherID.AppendChild(xDoc.CreateElement("SchmeNm")).AppendChild(xDoc.CreateElement("Prtry")).InnerText = ("SEPA");
                            paymentCreditorPrivateID.AppendChild(paymentCreditorOtherID);
                            paymentCreditorID.AppendChild(paymentCreditorPrivateID);
                            paymentCreditor.AppendChild(paymentCreditorID);
                            payment.AppendChild(paymentCreditor);
                            paymentNode.AppendChild(payment);

                            //Debtor Informations START
                            XmlNode paymentDbtAgt = xDoc.CreateElement(cNode_Batches_DirectDebitTransactionInformation_FinancialInstitution);
                            XmlNode paymentDbtAgtFinInstnId = xDoc.CreateElement(cNode_Batches_DirectDebitTransactionInformation_FinancialInstitution_ID);
                            XmlNode paymentDbtAgtFinInstnIdBIC = xDoc.CreateElement(cNode_Batches_DirectDebitTransactionInformation_FinancialInstitution_ID_BIC);
                            paymentDbtAgtFinInstnIdBIC.InnerText = batch.PayeeBIC;
                            paymentDbtAgtFinInstnId.AppendChild(paymentDbtAgtFinInstnIdBIC);

                            paymentDbtAgt.AppendChild(paymentDbtAgtFinInstnId);
                            paymentNode.AppendChild(paymentDbtAgt);


                            XmlNode paymentDbtr = xDoc.CreateElement(cNode_Batches_DirectDebitTransactionInformation_AccountOwner);
                            XmlNode paymentDbtrNm = xDoc.CreateElement("Nm");
                            paymentDbtrNm.InnerText = batch.PayeeName;
                            paymentDbtr.AppendChild(paymentDbtrNm);
                            paymentNode.AppendChild(paymentDbtr);

                            XmlNode paymentDbtrAcct = xDoc.CreateElement(cNode_Batches_DirectDebitTransactionInformation_CashAccount);
                            XmlNode paymentDbtrAcctId = xDoc.CreateElement(cNode_Batches_DirectDebitTransactionInformation_CashAccount_Id);
                            XmlNode paymentDbtrAcctIdIBAN = xDoc.CreateElement(cNode_Batches_DirectDebitTransactionInformation_CashAccount_Id_IBAN);
                            paymentDbtrAcctIdIBAN.InnerText = batch.PayeeIBAN;
                            paymentDbtrAcctId.AppendChild(paymentDbtrAcctIdIBAN);
                            paymentDbtrAcct.AppendChild(paymentDbtrAcctId);
                            paymentNode.AppendChild(paymentDbtrAcct);

                            // RmtInf is left out entirely when both the remittance text and the
                            // payment identification are empty.
                            if ( batch.RemittanceInformation != String.Empty || batch.PaymentIdentification != String.Empty )
                            {
                                XmlNode paymentRmtInf = xDoc.CreateElement( cNode_Batches_DirectDebitTransactionInformation_RemittanceInformation );
                                // A non-empty PaymentIdentification is written twice: as
                                // EndToEndId above and as Strd/CdtrRefInf/Ref here.
                                if ( batch.PaymentIdentification != String.Empty )
                                {
                                    XmlNode paymentRmtInf_Strd = xDoc.CreateElement( "Strd" );
                                    XmlNode paymentRmtInf_Strd_CdtrRefInf = xDoc.CreateElement( "CdtrRefInf" );

                                    XmlNode paymentRmtInf_Strd_CdtrRefInf_Ref = xDoc.CreateElement( "Ref" );
                                    paymentRmtInf_Strd_CdtrRefInf_Ref.InnerText = batch.PaymentIdentification;

                                    paymentRmtInf_Strd_CdtrRefInf.AppendChild( paymentRmtInf_Strd_CdtrRefInf_Ref );
                                    paymentRmtInf_Strd.AppendChild( paymentRmtInf_Strd_CdtrRefInf );
                                    paymentRmtInf.AppendChild( paymentRmtInf_Strd );
                                }

                                // Ustrd is written only when there is no payment identification,
                                // so RmtInf never holds both Strd and Ustrd. Traces: text "Rent"
                                // with id "R1" gives only Strd/Ref R1; text "Rent" with an empty
                                // id gives only Ustrd Rent; both empty gives no RmtInf.
                                if ( batch.RemittanceInformation != String.Empty && batch.PaymentIdentification == String.Empty )
                                {
                                    XmlNode paymentRmtInfUstrd = xDoc.CreateElement( cNode_Batches_DirectDebitTransactionInformation_RemittanceInformation_Text );
                                    paymentRmtInfUstrd.InnerText = batch.RemittanceInformation;
                                    paymentRmtInf.AppendChild( paymentRmtInfUstrd );
                                }
                                paymentNode.AppendChild( paymentRmtInf );
                            }

                            
                            //Debitor Informations END

                            //Anhängen der Zahlungsinformationen an den oberen Block
                            payInf.AppendChild(paymentNode);
                        }
                        //ende der äußeren Schleife für die einzelnen Zahlungen
                        root.AppendChild(payInf);
                    }
                    //ende des äußeren Informationsblocks zu der Zahlung.

                    //Set the default System.Namespace for the instance document
                    string xsi = "http://www.w3.org/2001/XMLSchema-instance";
                    string xmlns = "http://www.w3.org/2000/xmlns/";

                    XmlAttribute schemaNode = xDoc.CreateAttribute("xmlns", "xsi", xmlns); // xmlns:xsi="..." 
                    schemaNode.Value = xsi; // ...="http://www.w3.org/2001/XMLSchema-instance"
                    xDoc.DocumentElement.SetAttributeNode(schemaNode);


                    schemaNode = xDoc.CreateAttribute("xmlns");
                    // This layout uses one fixed namespace, with no country-based choice as in
                    // ToFile.
                    schemaNode.Value = "urn:iso:std:iso:20022:tech:xsd:pain.008.001.02";
                    xDoc.DocumentElement.SetAttributeNode(schemaNode);

                    //Saving file
                    xDoc.DocumentElement.AppendChild(root);
                    
                    // Saves as UTF-8 without a byte order mark, as ToFile does. A failure while
                    // saving also ends in return false.
                    XmlTextWriter w = new XmlTextWriter(filePath, new UTF8Encoding(false));
                    xDoc.Save(w);
                    w.Close();
                }
                catch (Exception)
                {
                    return false;
                }
            
            return bRet;
        }

        /// <summary>
        /// Writes the same pain.008.001.02 structure as ToFileRB60, with three differences. An
        /// empty creditor BIC and an empty debtor BIC are each replaced by FinInstnId/Othr/Id
        /// NOTPROVIDED instead of an empty BIC element. The structured creditor reference also
        /// gains Tp/CdOrPrtry/Cd SCOR ahead of Ref. Grouping, the LclInstrm choice, currency
        /// placement and behavior with no entries match ToFileRB60.
        /// </summary>
        [ComVisible(true)]
        [DispId(5)]
        public bool ToFileRB71(string filePath)
        {
            bool bRet = true;
            try
            {
                string sXML = "<?xml version=\"1.0\" encoding=\"utf-8\" ?><Document></Document>";
                byte[] byteArray = Encoding.UTF8.GetBytes(sXML);

                XmlDocument xDoc = new XmlDocument();
                xDoc.LoadXml(sXML);

                XmlNode root = xDoc.CreateElement("CstmrDrctDbtInitn");

                //Autoren Knoten
                XmlNode gheader = xDoc.CreateElement(cNode_GroupHeader);

                XmlNode gheader_messageId = xDoc.CreateElement(cNode_GroupHeader_MessageId);
                gheader_messageId.InnerText = m_MessageId;
                gheader.AppendChild(gheader_messageId);

                XmlNode gheader_creationTime = xDoc.CreateElement(cNode_GroupHeader_CreationTime);
                gheader_creationTime.InnerText = SepaShared.GetSepaDateTimeString(m_CreationDate);
                gheader.AppendChild(gheader_creationTime);

                XmlNode gheader_nox = xDoc.CreateElement(cNode_GroupHeader_NumberOfTransactions);
                gheader_nox.InnerText = m_NoOfTransactions.ToString();
                gheader.AppendChild(gheader_nox);

                XmlNode gheader_sox = xDoc.CreateElement(cNode_GroupHeader_SumOfTransactions);
                gheader_sox.InnerText = SepaShared.GetSepaDoubleString(m_SumOfTransactions);
                gheader.AppendChild(gheader_sox);


                XmlNode gh_senderIdent = xDoc.CreateElement(cNode_GroupHeader_SenderIdentification); //InitiatingParty
                XmlNode gh_senderIdentID = xDoc.CreateElement("Id");
                XmlNode gh_senderIdentOrgID = xDoc.CreateElement(cNode_GroupHeader_SenderIdentification_Id_OrganizationId);
                XmlNode gh_senderIdentMANum;
                gh_senderIdentMANum = xDoc.CreateElement("BICOrBEI");
                gh_senderIdentMANum.InnerText = m_SenderId;
                gh_senderIdentOrgID.AppendChild(gh_senderIdentMANum);
                gh_senderIdentID.AppendChild(gh_senderIdentOrgID);
                gh_senderIdent.AppendChild(gh_senderIdentID);


                gheader.AppendChild(gh_senderIdent);


                root.AppendChild(gheader);
                //Ende Autoren Knoten

                //Sortieren der SEPA Zahlungen nach Absender Konto
                Dictionary<string, List<SepaDirectDebitBatch>> batches = new Dictionary<string, List<SepaDirectDebitBatch>>();
                foreach (SepaDirectDebitBatch b in this.m_Batches)
                {
                    string key = b.AccountOwner_IBAN + "|" + b.AccountOwner_BIC + "|" + SepaShared.GetSepaDateString(b.ExecutionDate);
                    key += "|" + SepaShared.GetDirectDebitSequenceString(b.SequenceType) + "|" + b.DirectDebitServiceType;
                    if (batches.ContainsKey(key))
                    {
                        batches[key].Add(b);
                    }
                    else
                    {
                        List<SepaDirectDebitBatch> batch = new List<SepaDirectDebitBatch>();
                        batch.Add(b);
                        batches.Add(key, batch);
                    }
                }

                foreach (List<SepaDirectDebitBatch> bList in batches.Values)
                {
                    //Informationsblock ueber die Zahlung Start
                    XmlNode payInf = xDoc.CreateElement(cNode_Batches);

                    XmlNode payInf_id = xDoc.CreateElement(cNode_Batches_BatchId);
                    payInf_id.InnerText = bList[0].BatchControlNumber;
                    payInf.AppendChild(payInf_id);

                    XmlNode payInf_mtd = xDoc.CreateElement(cNode_Batches_PaymentMethodCode);
                    payInf_mtd.InnerText = bList[0].PaymentMethod;
                    payInf.AppendChild(payInf_mtd);

                    //PaymentTypeInformation Info (Pflichtfeld) Start
                    XmlNode payInf_typeInf = xDoc.CreateElement(cNode_Batches_PaymentTypeInformation);
                    XmlNode payInf_SL = xDoc.CreateElement(cNode_Batches_PaymentTypeInformation_ServiceLevel);
                    XmlNode payInf_SL_Doc = xDoc.CreateElement("Cd");
                    payInf_SL_Doc.InnerText = bList[0].PaymentTypeInformation;
                    payInf_SL.AppendChild(payInf_SL_Doc);
                    payInf_typeInf.AppendChild(payInf_SL);

                    XmlNode payInf_LocInsChoice = xDoc.CreateElement(cNode_Batches_PaymentTypeInformation_LocalInstrumentChoice);
                    XmlNode payInf_LocInsChoice_Doc = xDoc.CreateElement("Cd");
                    if (bList[0].DirectDebitServiceType != String.Empty)
                    {
                        if (bList[0].PayeeIBAN.StartsWith("AT") == false && bList[0].DirectDebitServiceType == "COR1")
                        {
                            payInf_LocInsChoice_Doc.InnerText = "CORE";
                        }
                        else
                        {
                            payInf_LocInsChoice_Doc.InnerText = bList[0].DirectDebitServiceType;
                        }
                    }
                    else
                    {
                        if (m_B2B == false)
                        {
                            if (bList[0].PayeeIBAN.StartsWith("AT") == false)
                            {
                                payInf_LocInsChoice_Doc.InnerText = "CORE";
                            }
                            else
                            {
                                payInf_LocInsChoice_Doc.InnerText = "COR1";
                            }
                        }
                        else
                        {
                            payInf_LocInsChoice_Doc.InnerText = "B2B";
                        }
                    }
                    payInf_LocInsChoice.AppendChild(payInf_LocInsChoice_Doc);
                    payInf_typeInf.AppendChild(payInf_LocInsChoice);

                    XmlNode payInf_SeqTp = xDoc.CreateElement(cNode_Batches_PaymentTypeInformation_SequenceType); //SequenceType
                    payInf_SeqTp.InnerText = SepaShared.GetDirectDebitSequenceString(bList[0].SequenceType);
                    payInf_typeInf.AppendChild(payInf_SeqTp);

                    payInf.AppendChild(payInf_typeInf);

                    //Ausführungsdatum (Pflichtfeld) Start
                    XmlNode payInf_exDate = xDoc.CreateElement(cNode_Batches_RequestedCollectionDate);
                    payInf_exDate.InnerText = SepaShared.GetSepaDateString(bList[0].ExecutionDate);
                    payInf.AppendChild(payInf_exDate);

                    //Kontoinformationen des Kontoinhabers (der Bank) Start
                    XmlNode payInf_CNAM = xDoc.CreateElement(cNode_Batches_AccountOwner);
                    XmlNode payInf_CNAM_Name = xDoc.CreateElement("Nm");
                    payInf_CNAM_Name.InnerText = bList[0].AccountOwner;
                    payInf_CNAM.AppendChild(payInf_CNAM_Name);
                    payInf.AppendChild(payInf_CNAM);

                    XmlNode payInf_CNIBAN = xDoc.CreateElement(cNode_Batches_AccountNumberOfOwner);
                    XmlNode payInf_CNIBAN_ID = xDoc.CreateElement("Id");
                    XmlNode payInf_CNIBAN_IBAN = xDoc.CreateElement("IBAN");
                    payInf_CNIBAN_IBAN.InnerText = bList[0].AccountOwner_IBAN;
                    payInf_CNIBAN_ID.AppendChild(payInf_CNIBAN_IBAN);
                    payInf_CNIBAN.AppendChild(payInf_CNIBAN_ID);
                    payInf.AppendChild(payInf_CNIBAN);

                    XmlNode payInf_CNBAN = xDoc.CreateElement(cNode_Batches_DirectDebitTransactionInformation_Amount_Currency);
                    payInf_CNBAN.InnerText = bList[0].ISOPaymentCurrency;
                    payInf_CNIBAN.AppendChild(payInf_CNBAN);

                    XmlNode payInf_KIBIC = xDoc.CreateElement(cNode_Batches_InstitutionOfAccountOwner);
                    XmlNode payInf_KIBIC_ID = xDoc.CreateElement("FinInstnId");
                    
                    // Length > 0 separates an empty creditor BIC from a real one. A null
                    // AccountOwner_BIC throws here, and the method returns false. The BIC is part
                    // of the grouping key, so entries with and without a BIC never share a block.
                    if (bList[0].AccountOwner_BIC.Length > 0)
                    {
                        XmlNode payInf_KIBIC_BIC = xDoc.CreateElement("BIC");
                        payInf_KIBIC_BIC.InnerText = bList[0].AccountOwner_BIC;
                        payInf_KIBIC_ID.AppendChild(payInf_KIBIC_BIC);
                    }
                    else
                    {
                        XmlNode payInf_KIBIC_ID_OthrID = xDoc.CreateElement(cNode_Batches_InstitutionOfAccountOwner_FinancialId_Othr);
                        payInf_KIBIC_ID.AppendChild(payInf_KIBIC_ID_OthrID);
                        XmlNode payInf_KIBIC_ID_OthrID_ID = xDoc.CreateElement("Id");
                        payInf_KIBIC_ID_OthrID_ID.InnerText = "NOTPROVIDED";
                        payInf_KIBIC_ID_OthrID.AppendChild(payInf_KIBIC_ID_OthrID_ID);
                    }          
                    
                    payInf_KIBIC.AppendChild(payInf_KIBIC_ID);
                    payInf.AppendChild(payInf_KIBIC);
                    //Kontoinformationen des Kontoinhabers (der Bank) Ende

                    //Write down each payment for the current folder
                    foreach (SepaDirectDebitBatch batch in bList)
                    {
                        //einzelne Zahlung als Lastschrift Auftrag Start
                        XmlNode paymentNode = xDoc.CreateElement(cNode_Batches_DirectDebitTransactionInformation);

                        XmlNode Zahlung_paymentIdentification = xDoc.CreateElement(cNode_Batches_DirectDebitTransactionInformation_PaymentIdentification);
                        XmlNode Zahlung_paymentIdentificationE2EID = xDoc.CreateElement(cNode_Batches_DirectDebitTransactionInformation_PaymentIdentification_EndToEndId);
                        if (batch.PaymentIdentification != String.Empty)
                        {
                            Zahlung_paymentIdentificationE2EID.InnerText = batch.PaymentIdentification;
                        }
                        else
                        {
                            Zahlung_paymentIdentificationE2EID.InnerText = "NOTPROVIDED";
                        }
                        Zahlung_paymentIdentification.AppendChild(Zahlung_paymentIdentificationE2EID);
                        paymentNode.AppendChild(Zahlung_paymentIdentification);

                        XmlNode Zahlung_amount = xDoc.CreateElement(cNode_Batches_DirectDebitTransactionInformation_Amount);
                        XmlAttribute Zahlung_amountCurrency = xDoc.CreateAttribute(cNode_Batches_DirectDebitTransactionInformation_Amount_Currency);
                        Zahlung_amount.InnerText = SepaShared.GetSepaDoubleString(batch.PaymentAmount);
                        Zahlung_amountCurrency.InnerText = batch.ISOPaymentCurrency;
                        Zahlung_amount.Attributes.Append(Zahlung_amountCurrency);
                        paymentNode.AppendChild(Zahlung_amount);

                        XmlNode payment = xDoc.CreateElement(cNode_Batches_DirectDebitTransactionInformation_Information);

                        //Mandatsinformationen START
                        XmlNode paymentMandate = xDoc.CreateElement(cNode_Batches_DirectDebitTransactionInformation_Information_Mandate);
                        XmlNode paymentMandateId = xDoc.CreateElement(cNode_Batches_DirectDebitTransactionInformation_Information_Mandate_Id);
                        XmlNode paymentMandateDateOfSignature = xDoc.CreateElement(cNode_Batches_DirectDebitTransactionInformation_Information_Mandate_DateOfSignature);
                        paymentMandateId.InnerText = batch.DirectDebitMandateInformation;
                        paymentMandateDateOfSignature.InnerText = SepaShared.GetSepaDateString(batch.DirectDebitMandateSignatureDate);
                        paymentMandate.AppendChild(paymentMandateId);
                        paymentMandate.AppendChild(paymentMandateDateOfSignature);
                        payment.AppendChild(paymentMandate);
                        //Mandatsinformationen ENDE

                        //Glaeubigerinformationen Start
                        XmlNode paymentCreditor = xDoc.CreateElement(cNode_Batches_DirectDebitTransactionInformation_Information_Creditor);
                        XmlNode paymentCreditorID = xDoc.CreateElement("Id");
                        XmlNode paymentCreditorPrivateID = xDoc.CreateElement(cNode_Batches_DirectDebitTransactionInformation_Information_Creditor_Id_PrivateId);
                        XmlNode paymentCreditorOtherID = xDoc.CreateElement(cNode_Batches_InstitutionOfAccountOwner_FinancialId_Othr);
                        XmlNode paymentCreditorOtherIdID = xDoc.CreateElement("Id");
                        paymentCreditorOtherIdID.InnerText = batch.DirectDebitDrawerIdentification;
                        paymentCreditorOtherID.AppendChild(paymentCreditorOtherIdID);
                        paymentCreditorOtherID.AppendChild(xDoc.CreateElement("SchmeNm")).AppendChild(xDoc.CreateElement("Prtry")).InnerText = ("SEPA");
                        paymentCreditorPrivateID.AppendChild(paymentCreditorOtherID);
                        paymentCreditorID.AppendChild(paymentCreditorPrivateID);
                        paymentCreditor.AppendChild(paymentCreditorID);
                        payment.AppendChild(paymentCreditor);
                        paymentNode.AppendChild(payment);

                        //Debtor Informations START
                        XmlNode paymentDbtAgt = xDoc.CreateElement(cNode_Batches_DirectDebitTransactionInformation_FinancialInstitution);
                        XmlNode paymentDbtAgtFinInstnId = xDoc.CreateElement(cNode_Batches_DirectDebitTransactionInformation_FinancialInstitution_ID);
                        // This is a per-entry fallback for the debtor agent: an empty PayeeBIC
                        // yields FinInstnId/Othr/Id NOTPROVIDED. PayeeBIC is not in the grouping
                        // key, so one block can mix entries with and without a debtor BIC.
                        if (batch.PayeeBIC.Length > 0)
                        {
                            XmlNode paymentDbtAgtFinInstnIdBIC = xDoc.CreateElement(cNode_Batches_DirectDebitTransactionInformation_FinancialInstitution_ID_BIC);
                            paymentDbtAgtFinInstnIdBIC.InnerText = batch.PayeeBIC;
                            paymentDbtAgtFinInstnId.AppendChild(paymentDbtAgtFinInstnIdBIC);
                        }
                        else
                        {
                            XmlNode paymentDbtAgtFinInstnIdOthrID = xDoc.CreateElement(cNode_Batches_InstitutionOfAccountOwner_FinancialId_Othr);
                            paymentDbtAgtFinInstnId.AppendChild(paymentDbtAgtFinInstnIdOthrID);
                            XmlNode paymentDbtAgtFinInstnIdOthrIDID = xDoc.CreateElement("Id");
                            paymentDbtAgtFinInstnIdOthrIDID.InnerText = "NOTPROVIDED";
                            paymentDbtAgtFinInstnIdOthrID.AppendChild(paymentDbtAgtFinInstnIdOthrIDID);
                        }
                       
                        paymentDbtAgt.AppendChild(paymentDbtAgtFinInstnId);
                        paymentNode.AppendChild(paymentDbtAgt);


                        XmlNode paymentDbtr = xDoc.CreateElement(cNode_Batches_DirectDebitTransactionInformation_AccountOwner);
                        XmlNode paymentDbtrNm = xDoc.CreateElement("Nm");
                        paymentDbtrNm.InnerText = batch.PayeeName;
                        paymentDbtr.AppendChild(paymentDbtrNm);
                        paymentNode.AppendChild(paymentDbtr);

                        XmlNode paymentDbtrAcct = xDoc.CreateElement(cNode_Batches_DirectDebitTransactionInformation_CashAccount);
                        XmlNode paymentDbtrAcctId = xDoc.CreateElement(cNode_Batches_DirectDebitTransactionInformation_CashAccount_Id);
                        XmlNode paymentDbtrAcctIdIBAN = xDoc.CreateElement(cNode_Batches_DirectDebitTransactionInformation_CashAccount_Id_IBAN);
                        paymentDbtrAcctIdIBAN.InnerText = batch.PayeeIBAN;
                        paymentDbtrAcctId.AppendChild(paymentDbtrAcctIdIBAN);
                        paymentDbtrAcct.AppendChild(paymentDbtrAcctId);
                        paymentNode.AppendChild(paymentDbtrAcct);

                        // As in ToFileRB60, RmtInf appears only when there is remittance text or a
                        // payment identification.
                        if ( batch.RemittanceInformation != String.Empty || batch.PaymentIdentification != String.Empty )
                        {
                            XmlNode paymentRmtInf = xDoc.CreateElement( cNode_Batches_DirectDebitTransactionInformation_RemittanceInformation );

                            if ( batch.PaymentIdentification != String.Empty )
                            {
                                XmlNode paymentRmtInf_Strd = xDoc.CreateElement( "Strd" );
                                XmlNode paymentRmtInf_Strd_CdtrRefInf = xDoc.CreateElement( "CdtrRefInf" );

                                // The reference type block comes before Ref inside CdtrRefInf. It
                                // is emitted only together with a non-empty PaymentIdentification,
                                // so SCOR never appears without a reference.
                                XmlNode paymentRmtInf_Strd_CdtrRefInf_Tp = xDoc.CreateElement( "Tp" );
                                XmlNode paymentRmtInf_Strd_CdtrRefInf_Tp_CdOrPry = xDoc.CreateElement( "CdOrPrtry" );
                                XmlNode paymentRmtInf_Strd_CdtrRefInf_Tp_CdOrPry_Cd = xDoc.CreateElement( "Cd" );
                                paymentRmtInf_Strd_CdtrRefInf_Tp_CdOrPry_Cd.InnerText = "SCOR";
                                paymentRmtInf_Strd_CdtrRefInf_Tp_CdOrPry.AppendChild( paymentRmtInf_Strd_CdtrRefInf_Tp_CdOrPry_Cd );
                                paymentRmtInf_Strd_CdtrRefInf_Tp.AppendChild( paymentRmtInf_Strd_CdtrRefInf_Tp_CdOrPry );
                                paymentRmtInf_Strd_CdtrRefInf.AppendChild( paymentRmtInf_Strd_CdtrRefInf_Tp );

                               
                                XmlNode paymentRmtInf_Strd_CdtrRefInf_Ref = xDoc.CreateElement( "Ref" );
                                paymentRmtInf_Strd_CdtrRefInf_Ref.InnerText = batch.PaymentIdentification;
                                paymentRmtInf_Strd_CdtrRefInf.AppendChild( paymentRmtInf_Strd_CdtrRefInf_Ref );

                                paymentRmtInf_Strd.AppendChild( paymentRmtInf_Strd_CdtrRefInf );
                                paymentRmtInf.AppendChild( paymentRmtInf_Strd );
                            }

                            // When PaymentIdentification is set, RemittanceInformation is not
                            // written at all in this layout. Text without an id is written as
                            // Ustrd.
                            if ( batch.RemittanceInformation != String.Empty && batch.PaymentIdentification == String.Empty )
                            {
                                XmlNode paymentRmtInfUstrd = xDoc.CreateElement( cNode_Batches_DirectDebitTransactionInformation_RemittanceInformation_Text );
                                paymentRmtInfUstrd.InnerText = batch.RemittanceInformation;
                                paymentRmtInf.AppendChild( paymentRmtInfUstrd );
                            }

                            paymentNode.AppendChild( paymentRmtInf );
                        }
                        //Debitor Informations END

                        //Anhängen der Zahlungsinformationen an den oberen Block
                        payInf.AppendChild(paymentNode);
                    }
                    //ende der äußeren Schleife für die einzelnen Zahlungen
                    root.AppendChild(payInf);
                }
                //ende des äußeren Informationsblocks zu der Zahlung.

                //Set the default System.Namespace for the instance document
                string xsi = "http://www.w3.org/2001/XMLSchema-instance";
                string xmlns = "http://www.w3.org/2000/xmlns/";

                XmlAttribute schemaNode = xDoc.CreateAttribute("xmlns", "xsi", xmlns); // xmlns:xsi="..." 
                schemaNode.Value = xsi; // ...="http://www.w3.org/2001/XMLSchema-instance"
                xDoc.DocumentElement.SetAttributeNode(schemaNode);


                schemaNode = xDoc.CreateAttribute("xmlns");
                schemaNode.Value = "urn:iso:std:iso:20022:tech:xsd:pain.008.001.02";
                xDoc.DocumentElement.SetAttributeNode(schemaNode);

                //Saving file
                xDoc.DocumentElement.AppendChild(root);
                
                XmlTextWriter w = new XmlTextWriter(filePath, new UTF8Encoding(false));
                xDoc.Save(w);
                w.Close();
            }
            catch (Exception)
            {
                // As in the other writers, any exception here becomes a false return value with no
                // further detail.
                return false;
            }
            return bRet;
        }
    }
}
