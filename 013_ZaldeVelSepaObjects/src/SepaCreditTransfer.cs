/*
 * Collects SEPA credit transfer entries through COM-visible methods and writes them as a
 * pain.001-style XML payment file in one of three layouts. AddBatch and
 * AddBatchWithPaymentCategoryCode each store one SepaCreditTransferBatch in m_Batches and add its
 * amount to a running sum. ToFile, ToFileRB60 and ToFileRB71 read that list without changing it,
 * group entries by debtor IBAN, BIC and execution date (plus category code in the last two), and
 * emit a group header followed by one PmtInf element per group. The message id and creation time
 * are fixed in the constructor, so every file written from one instance carries the same values.
 * Each writer builds the whole DOM in memory, saves it as UTF-8 without a byte order mark, and
 * signals any exception only by returning false.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Xml;
using System.Runtime.InteropServices;

namespace ZaldeVel.SepaObjects
{
	/// <summary>
	/// ComVisible(true) exposes the class to COM clients, and the DispId attributes on its members
	/// give late-bound callers fixed dispatch numbers (1 to 7 here), so those numbers have to stay
	/// unique and unchanged.
	/// </summary>
	[ComVisible(true)]
	public class SepaCreditTransfer
	{

        /// <summary>
        /// Public GUID strings for the COM identities of the class, its interface and its events;
        /// these three values are not read anywhere in this class.
        /// </summary>
        public const string ClassId ="785913f2-0006-4375-90fe-642244730785"; //Class  GUID
        public const string InterfaceId = "55369560-1b35-4c83-b480-94566f3c4e03"; // Interface GUID
        public const string EventsId = "8704d972-569d-47bb-9c9d-8408c4e715c8"; // Events GUID

		// Node names for XML tags
		private const string cNode_Document = "Document";
		/// <summary>
		/// Element name used only by ToFile as the child of the Document root; ToFileRB60 and
		/// ToFileRB71 write the literal CstmrCdtTrfInitn in that position instead.
		/// </summary>
		private const string cNode_Version = "pain.001.001.02";
		/// <summary>
		/// Short tags such as Id, Cd, Nm, IBAN, BIC, FinInstnId and Ccy are repeated under
		/// different parents, and the writers often create them from string literals rather than
		/// from these constants, so editing a constant here does not rename every occurrence in the
		/// output.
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
		/// Read only by ToFile; the RB60 and RB71 writers put the sender id into an element
		/// literally named BICOrBEI at this position.
		/// </summary>
		private const string cNode_GroupHeader_SenderIdentification_Id_SenderMainAccoutNumber = "BkPtyId";
		private const string cNode_Batches = "PmtInf";
		private const string cNode_Batches_BatchId = "PmtInfId";
		private const string cNode_Batches_PaymentMethodCode = "PmtMtd";
		private const string cNode_Batches_PaymentTypeInformation = "PmtTpInf";
		private const string cNode_Batches_PaymentTypeInformation_ServiceLevel = "SvcLvl";
		/// <summary>
		/// ToFile, ToFileRB60 and ToFileRB71 all create this service level code element from the
		/// literal "Cd", not from this constant.
		/// </summary>
		private const string cNode_Batches_PaymentTypeInformation_ServiceLevel_DocumentType = "Cd"; 
		private const string cNode_Batches_PaymentTypeInformation_CtgyPurp = "CtgyPurp";
		/// <summary>
		/// Prtry is the child of CtgyPurp written by ToFileRB60, while ToFileRB71 writes the Cd
		/// child below instead.
		/// </summary>
		private const string cNode_Batches_PaymentTypeInformation_CtgyPurp_Prtry = "Prtry";
		private const string cNode_Batches_PaymentTypeInformation_CtgyPurp_Cd = "Cd";
		private const string cNode_Batches_RequestedExecutionDate = "ReqdExctnDt";
		private const string cNode_Batches_AccountOwner = "Dbtr";
		private const string cNode_Batches_AccountOwner_Name = "Nm";
		private const string cNode_Batches_AccountNumberOfOwner = "DbtrAcct";
		private const string cNode_Batches_AccountNumberOfOwner_Id = "Id";
		/// <summary>
		/// The debtor account currency element is written only by the RB60 and RB71 layouts, and
		/// they create it from the literal "Ccy".
		/// </summary>
		private const string cNode_Batches_AccountNumberOfOwner_Ccy = "Ccy";
		private const string cNode_Batches_AccountNumberOfOwner_Id_IBAN = "IBAN";
		private const string cNode_Batches_InstitutionOfAccountOwner = "DbtrAgt";
		private const string cNode_Batches_InstitutionOfAccountOwner_FinancialId = "FinInstnId";
		private const string cNode_Batches_InstitutionOfAccountOwner_FinancialId_BIC = "BIC";
		/// <summary>
		/// Othr is used only by ToFileRB71, as the debtor agent fallback when the debtor BIC is an
		/// empty string.
		/// </summary>
		private const string cNode_Batches_InstitutionOfAccountOwner_Othr = "Othr";
		private const string cNode_Batches_InstitutionOfAccountOwner_Id = "Id";
		private const string cNode_Batches_CreditTransferTransactionInformation = "CdtTrfTxInf";
		private const string cNode_Batches_CreditTransferTransactionInformation_PaymentIdentification = "PmtId";
		private const string cNode_Batches_CreditTransferTransactionInformation_PaymentIdentification_EndToEndId = "EndToEndId";
		private const string cNode_Batches_CreditTransferTransactionInformation_Amount = "Amt";
		private const string cNode_Batches_CreditTransferTransactionInformation_Amount_Sum = "InstdAmt";
		private const string cNode_Batches_CreditTransferTransactionInformation_Amount_Currency = "Ccy";
		private const string cNode_Batches_CreditTransferTransactionInformation_FinancialInstitution = "CdtrAgt";
		private const string cNode_Batches_CreditTransferTransactionInformation_FinancialInstitution_ID = "FinInstnId";
		private const string cNode_Batches_CreditTransferTransactionInformation_FinancialInstitution_ID_BIC = "BIC";
		private const string cNode_Batches_CreditTransferTransactionInformation_AccountOwner = "Cdtr";
		private const string cNode_Batches_CreditTransferTransactionInformation_AccountOwner_Name = "Nm";
		private const string cNode_Batches_CreditTransferTransactionInformation_CashAccount = "CdtrAcct";
		private const string cNode_Batches_CreditTransferTransactionInformation_CashAccount_Id = "Id";
		private const string cNode_Batches_CreditTransferTransactionInformation_CashAccount_Id_IBAN = "IBAN";
		private const string cNode_Batches_CreditTransferTransactionInformation_RemittanceInformation = "RmtInf";
		private const string cNode_Batches_CreditTransferTransactionInformation_RemittanceInformation_Text = "Ustrd";
		/// <summary>
		/// Purp sits at transaction level, unlike CtgyPurp, which sits in the group-level payment
		/// type block.
		/// </summary>
		private const string cNode_Batches_CreditTransferTransactionInformation_Purp = "Purp";
		private const string cNode_Batches_CreditTransferTransactionInformation_Purp_Cd = "Cd";

		/// <summary>
		/// Thirty-five characters cut from a fresh GUID in the constructor; reused unchanged as
		/// MsgId by every writer call on this instance.
		/// </summary>
		private string m_MessageId;
		/// <summary>
		/// Captured once from the local clock in the constructor, so repeated file writes from one
		/// object all report the construction time, not the write time.
		/// </summary>
		private DateTime m_CreationDate;
		/// <summary>
		/// Incremented by both add methods; the writers derive NbOfTxs from their own loop counter
		/// instead of reading this field.
		/// </summary>
		private int m_NoOfTransactions;
		/// <summary>
		/// Running total of PaymentAmount over all added entries, kept as a double and written as
		/// CtrlSum; it is never recomputed from the groups.
		/// </summary>
		private double m_SumOfTransactions;
		/// <summary>
		/// Set to MIXD in the constructor and written only by ToFile, as the Grpg element; the RB60
		/// and RB71 layouts have no grouping element.
		/// </summary>
		private string m_GroupingCode;
		/// <summary>
		/// Written verbatim into the initiating party block; the enclosing element name depends on
		/// which writer runs.
		/// </summary>
		private string m_SenderId;
		/// <summary>
		/// Only ToFileRB71 reads this flag; the other two writers ignore it.
		/// </summary>
		private bool m_BatchBooking;
		/// <summary>
		/// Every added entry in call order; the writers group a view of this list per call and
		/// never modify it.
		/// </summary>
		private List<SepaCreditTransferBatch> m_Batches;

        /// <summary>
        /// COM-visible sender identifier with no validation; whatever is stored here is copied into
        /// each file's initiating party block.
        /// </summary>
        [DispId(1)]
		public string SenderId
		{
			get { return m_SenderId; }
			set { m_SenderId = value; }
		}

        /// <summary>
        /// Defaults to false. When true, ToFileRB71 adds a BtchBookg element with text true to
        /// every PmtInf; when false the element is left out entirely rather than written as false.
        /// </summary>
        [DispId(7)]
		public bool BatchBooking
		{
			get { return m_BatchBooking; }
			set { m_BatchBooking = value; }
		}
		

		/// <summary>
		/// Sets up an empty transfer: no entries, zero count and sum, grouping code MIXD, batch
		/// booking off, plus a message id and timestamp that stay fixed for the object's lifetime.
		/// </summary>
		public SepaCreditTransfer()
		{
			// The default GUID string is 36 characters (32 hex digits and four hyphens), so
			// Substring(0, 35) keeps everything except the final hex digit; the result always has
			// exactly 35 characters.
			m_MessageId = Guid.NewGuid().ToString().Substring(0, 35);
			m_CreationDate = DateTime.Now;
			m_GroupingCode = "MIXD";
			m_Batches = new List<SepaCreditTransferBatch>();
			m_NoOfTransactions = 0;
			m_SumOfTransactions = 0;
			m_BatchBooking = false;
		}
		
		/// <summary>
		/// Adds one transfer with no category code. Every argument is copied into a new entry
		/// without validation, so duplicates are allowed: two identical calls produce two
		/// transactions in the file and double the control sum. The entry is grouped later, at
		/// write time, not here.
		/// </summary>
		[ComVisible(true)]
        [DispId(2)]
		//Add Batch for single SEPA booking
		public void AddBatch(string batchNumber, DateTime executionDate, string accountOwner, string accountOwnerIBAN, string accountOwnerBIC, string paymentIdentification, string paymentCurrency, double paymentAmount, string payeeName, string payeeIBAN, string payeeBIC, string remittanceInformation)
		{
			SepaCreditTransferBatch batch = new SepaCreditTransferBatch();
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
			// String.Empty marks the entry as having no category code; every writer compares
			// against String.Empty to skip the category and purpose elements, and RB60/RB71 use it
			// as part of the grouping key.
			batch.PaymentCategoryCode = String.Empty;
			m_Batches.Add(batch);
			// Count and sum grow with each call; since the sum is a double, adding 0.1 and 0.2
			// yields 0.30000000000000004 before SepaShared.GetSepaDoubleString formats it for
			// CtrlSum.
			m_NoOfTransactions++;
			m_SumOfTransactions += batch.PaymentAmount;
		}
		
		/// <summary>
		/// Same as AddBatch except that the caller supplies the category code. A non-empty code
		/// separates the entry into its own group in ToFileRB60 and ToFileRB71 and can produce
		/// CtgyPurp and Purp elements; passing "" gives the same result as AddBatch.
		/// </summary>
		[ComVisible(true)]
        [DispId(4)]
		//Add Batch for single SEPA booking
		public void AddBatchWithPaymentCategoryCode(string batchNumber, DateTime executionDate, string accountOwner, string accountOwnerIBAN, string accountOwnerBIC, string paymentIdentification, string paymentCurrency, double paymentAmount, string payeeName, string payeeIBAN, string payeeBIC, string remittanceInformation, string paymentCategoryCode)
		{
			SepaCreditTransferBatch batch = new SepaCreditTransferBatch();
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
			// Stored as given; the exact value TAXS switches on special purpose and remittance
			// handling in the RB60 and RB71 writers.
			batch.PaymentCategoryCode = paymentCategoryCode;
			m_Batches.Add(batch);
			m_NoOfTransactions++;
			// The running sum is updated here and in AddBatch only, so CtrlSum always covers every
			// added entry whichever writer is used.
			m_SumOfTransactions += batch.PaymentAmount;
		}

		/// <summary>
		/// Writes the layout whose root child is named pain.001.001.02: a group header with Grpg
		/// and BkPtyId, then one PmtInf per debtor IBAN, BIC and date group. Every transaction gets
		/// EndToEndId, CdtrAgt and an unstructured RmtInf, and Purp appears when a category code is
		/// set. Returns true after the file is saved, false if anything throws.
		/// </summary>
		[ComVisible(true)]
        [DispId(3)]
		public bool ToFile(string filePath)
		{

			bool success = true;

			int i = 0;

			try
			{
				// create document
				string strXML = "<?xml version=\"1.0\" encoding=\"utf-8\" ?>" + "<Document></Document>";
				
				// The encoding objects and the byte array are built here but the document is
				// loaded from the string itself, and the file encoding comes from the writer
				// created at the end.
				System.Text.Encoding objEncoding = Encoding.UTF8;
				Byte[] bt = objEncoding.GetBytes(strXML);
				UTF8Encoding objUTF8ENC = new UTF8Encoding(false);

				
				// Loading a tiny document with an empty Document root gives DocumentElement a
				// value, which the namespace attributes and the final AppendChild below rely on.
				XmlDocument objXml = new XmlDocument();
				objXml.LoadXml(strXML); // open document
				
				// XML-format
				XmlNode objNode = objXml.CreateElement(cNode_Version);

				// The header is filled in two stages: MsgId and CreDtTm first, then NbOfTxs and
				// the rest only after the grouping loop, because the transaction count comes from
				// that loop.
				XmlNode objNode_GroupHeader = objXml.CreateElement(cNode_GroupHeader);

				XmlNode objNode_GroupHeader_MessageId = objXml.CreateElement(cNode_GroupHeader_MessageId);
				objNode_GroupHeader_MessageId.InnerText = m_MessageId;
				objNode_GroupHeader.AppendChild(objNode_GroupHeader_MessageId);
				XmlNode objNode_GroupHeader_CreationTime = objXml.CreateElement(cNode_GroupHeader_CreationTime);
				// Formatting is delegated to SepaShared.GetSepaDateTimeString, so the timestamp
				// text format is defined there.
				objNode_GroupHeader_CreationTime.InnerText = SepaShared.GetSepaDateTimeString(m_CreationDate);
				objNode_GroupHeader.AppendChild(objNode_GroupHeader_CreationTime);

				//Sort by Remote-IBAN - Different Batches for every IBAN, even if every IBAN has different BIC
				Dictionary<string, List<SepaCreditTransferBatch>> Batches = new Dictionary<string, List<SepaCreditTransferBatch>>();
				// Groups entries by debtor IBAN, BIC and formatted execution date. For example,
				// three entries sharing IBAN and BIC, two on one date and one on another, form two
				// groups of two and one entries, so the file gets two PmtInf elements.
				foreach (SepaCreditTransferBatch batch in m_Batches)
				{
					// The pipe separators keep the fields distinct: IBAN "AB" with BIC "C" and
					// IBAN "A" with BIC "BC" both concatenate to "ABC" without them. Because the
					// date goes through GetSepaDateString, entries on the same day but at
					// different times share a group.
					string BatchKey = batch.AccountOwner_IBAN + "|" + batch.AccountOwner_BIC + "|" + SepaShared.GetSepaDateString(batch.ExecutionDate);
					// Both branches increment i, so after the loop i equals the number of entries
					// in m_Batches, not the number of groups: three entries in two groups give
					// NbOfTxs 3.
					if (Batches.ContainsKey(BatchKey))
					{
						Batches[BatchKey].Add(batch);
						i++;
					}
					else
					{
						List<SepaCreditTransferBatch> NewBatch = new List<SepaCreditTransferBatch>();
						NewBatch.Add(batch);
						Batches.Add(BatchKey, NewBatch);
						i++;
					}
				}
			
				XmlNode objNode_GroupHeader_NumberOfTransactions = objXml.CreateElement(cNode_GroupHeader_NumberOfTransactions);
				objNode_GroupHeader_NumberOfTransactions.InnerText = i.ToString();
				objNode_GroupHeader.AppendChild(objNode_GroupHeader_NumberOfTransactions);
				XmlNode objNode_GroupHeader_SumOfTransactions = objXml.CreateElement(cNode_GroupHeader_SumOfTransactions);
				// CtrlSum comes from the running sum kept by the add methods rather than being
				// summed again here.
				objNode_GroupHeader_SumOfTransactions.InnerText = SepaShared.GetSepaDoubleString(m_SumOfTransactions);
				objNode_GroupHeader.AppendChild(objNode_GroupHeader_SumOfTransactions);
				XmlNode objNode_GroupHeader_GroupingCode = objXml.CreateElement(cNode_GroupHeader_GroupingCode);
				// Grpg is written only in this layout, carrying the MIXD value set in the
				// constructor.
				objNode_GroupHeader_GroupingCode.InnerText = m_GroupingCode;
				objNode_GroupHeader.AppendChild(objNode_GroupHeader_GroupingCode);
				XmlNode objNode_GroupHeader_SenderIdentification = objXml.CreateElement(cNode_GroupHeader_SenderIdentification);
				// Builds InitgPty/Id/OrgId/BkPtyId with the sender id as the innermost text; the
				// inner nodes are attached bottom-up, each child before its parent.
				XmlNode objNode_GroupHeader_SenderIdentification_Id = objXml.CreateElement("Id");
				XmlNode objNode_GroupHeader_SenderIdentification_Id_OrganizationId = objXml.CreateElement(cNode_GroupHeader_SenderIdentification_Id_OrganizationId);
				XmlNode objNode_GroupHeader_SenderIdentification_Id_SenderMainAccoutNumber = objXml.CreateElement(cNode_GroupHeader_SenderIdentification_Id_SenderMainAccoutNumber);
				objNode_GroupHeader_SenderIdentification_Id_SenderMainAccoutNumber.InnerText = m_SenderId;
				objNode_GroupHeader_SenderIdentification_Id_OrganizationId.AppendChild(objNode_GroupHeader_SenderIdentification_Id_SenderMainAccoutNumber);
				objNode_GroupHeader_SenderIdentification_Id.AppendChild(objNode_GroupHeader_SenderIdentification_Id_OrganizationId);
				objNode_GroupHeader_SenderIdentification.AppendChild(objNode_GroupHeader_SenderIdentification_Id);
				objNode_GroupHeader.AppendChild(objNode_GroupHeader_SenderIdentification);
				
				// Attaching the header before any PmtInf is what places GrpHdr first in document
				// order.
				objNode.AppendChild(objNode_GroupHeader);

				//Create Batch by Batch fpr every item 
				foreach (List<SepaCreditTransferBatch> batch in Batches.Values)
				{
					// Each group list was created holding one entry, so batch[0] always exists.
					// Group-level values (PmtInfId, PmtMtd, service level, debtor name and so on)
					// are taken from that first entry only; values in later entries of the same
					// group are not written.
					XmlNode objNode_Batches = objXml.CreateElement(cNode_Batches);
					XmlNode objNode_Batches_BatchId = objXml.CreateElement(cNode_Batches_BatchId);
					// If two entries with batch numbers "A" and "B" land in the same group,
					// PmtInfId is "A" and "B" does not appear in the file.
					objNode_Batches_BatchId.InnerText = batch[0].BatchControlNumber;
					objNode_Batches.AppendChild(objNode_Batches_BatchId);
					XmlNode objNode_Batches_PaymentMethodCode = objXml.CreateElement(cNode_Batches_PaymentMethodCode);
					// PaymentMethod and PaymentTypeInformation are not set by either add method,
					// so their text is whatever SepaCreditTransferBatch provides for a new entry.
					objNode_Batches_PaymentMethodCode.InnerText = batch[0].PaymentMethod;
					objNode_Batches.AppendChild(objNode_Batches_PaymentMethodCode);
					XmlNode objNode_Batches_PaymentTypeInformation = objXml.CreateElement(cNode_Batches_PaymentTypeInformation);
					XmlNode objNode_Batches_PaymentTypeInformation_ServiceLevel = objXml.CreateElement(cNode_Batches_PaymentTypeInformation_ServiceLevel);
					XmlNode objNode_Batches_PaymentTypeInformation_ServiceLevel_DocumentType = objXml.CreateElement("Cd");
					objNode_Batches_PaymentTypeInformation_ServiceLevel_DocumentType.InnerText = batch[0].PaymentTypeInformation;

					objNode_Batches_PaymentTypeInformation_ServiceLevel.AppendChild(objNode_Batches_PaymentTypeInformation_ServiceLevel_DocumentType);
					objNode_Batches_PaymentTypeInformation.AppendChild(objNode_Batches_PaymentTypeInformation_ServiceLevel);

					objNode_Batches.AppendChild(objNode_Batches_PaymentTypeInformation);
					XmlNode objNode_Batches_RequestedExecutionDate = objXml.CreateElement(cNode_Batches_RequestedExecutionDate);
					// Uses the same GetSepaDateString as the grouping key, so the written date
					// matches every entry in the group.
					objNode_Batches_RequestedExecutionDate.InnerText = SepaShared.GetSepaDateString(batch[0].ExecutionDate);
					objNode_Batches.AppendChild(objNode_Batches_RequestedExecutionDate);
					XmlNode objNode_Batches_AccountOwner = objXml.CreateElement(cNode_Batches_AccountOwner);
					XmlNode objNode_Batches_AccountOwner_Name = objXml.CreateElement("Nm");
					objNode_Batches_AccountOwner_Name.InnerText = batch[0].AccountOwner;
					objNode_Batches_AccountOwner.AppendChild(objNode_Batches_AccountOwner_Name);
					objNode_Batches.AppendChild(objNode_Batches_AccountOwner);
					XmlNode objNode_Batches_AccountNumberOfOwner = objXml.CreateElement(cNode_Batches_AccountNumberOfOwner);
					XmlNode objNode_Batches_AccountNumberOfOwner_Id = objXml.CreateElement("Id");
					XmlNode objNode_Batches_AccountNumberOfOwner_Id_IBAN = objXml.CreateElement("IBAN");
					// In this layout the debtor account holds only the IBAN; no Ccy child is added
					// here, unlike the RB60 and RB71 layouts.
					objNode_Batches_AccountNumberOfOwner_Id_IBAN.InnerText = batch[0].AccountOwner_IBAN;
					objNode_Batches_AccountNumberOfOwner_Id.AppendChild(objNode_Batches_AccountNumberOfOwner_Id_IBAN);
					objNode_Batches_AccountNumberOfOwner.AppendChild(objNode_Batches_AccountNumberOfOwner_Id);
					objNode_Batches.AppendChild(objNode_Batches_AccountNumberOfOwner);
					XmlNode objNode_Batches_InstitutionOfAccountOwner = objXml.CreateElement(cNode_Batches_InstitutionOfAccountOwner);
					XmlNode objNode_Batches_InstitutionOfAccountOwner_FinancialId = objXml.CreateElement("FinInstnId");
					XmlNode objNode_Batches_InstitutionOfAccountOwner_FinancialId_BIC = objXml.CreateElement("BIC");
					// The debtor BIC is written even when it is an empty string; only ToFileRB71
					// has a fallback for that case.
					objNode_Batches_InstitutionOfAccountOwner_FinancialId_BIC.InnerText = batch[0].AccountOwner_BIC;
					objNode_Batches_InstitutionOfAccountOwner_FinancialId.AppendChild(objNode_Batches_InstitutionOfAccountOwner_FinancialId_BIC);
					objNode_Batches_InstitutionOfAccountOwner.AppendChild(objNode_Batches_InstitutionOfAccountOwner_FinancialId);
					objNode_Batches.AppendChild(objNode_Batches_InstitutionOfAccountOwner);

					// Transactions are emitted in the order they were added, restricted to this
					// group's entries.
					foreach (SepaCreditTransferBatch singleBatch in batch)
					{
						XmlNode objNode_Batches_CreditTransferTransactionInformation = objXml.CreateElement(cNode_Batches_CreditTransferTransactionInformation);
						XmlNode objNode_Batches_CreditTransferTransactionInformation_PaymentIdentification = objXml.CreateElement(cNode_Batches_CreditTransferTransactionInformation_PaymentIdentification);
						XmlNode objNode_Batches_CreditTransferTransactionInformation_PaymentIdentification_EndToEndId = objXml.CreateElement(cNode_Batches_CreditTransferTransactionInformation_PaymentIdentification_EndToEndId);
						// EndToEndId takes the payment identification as-is; this layout has no
						// NOTPROVIDED placeholder for an empty value.
						objNode_Batches_CreditTransferTransactionInformation_PaymentIdentification_EndToEndId.InnerText = singleBatch.PaymentIdentification;
						objNode_Batches_CreditTransferTransactionInformation_PaymentIdentification.AppendChild(objNode_Batches_CreditTransferTransactionInformation_PaymentIdentification_EndToEndId);
						objNode_Batches_CreditTransferTransactionInformation.AppendChild(objNode_Batches_CreditTransferTransactionInformation_PaymentIdentification);
						XmlNode objNode_Batches_CreditTransferTransactionInformation_Amount = objXml.CreateElement(cNode_Batches_CreditTransferTransactionInformation_Amount);
						XmlNode objNode_Batches_CreditTransferTransactionInformation_Amount_Sum = objXml.CreateElement(cNode_Batches_CreditTransferTransactionInformation_Amount_Sum);
						// The currency is an attribute of InstdAmt and comes from each entry, so
						// entries in one group may carry different currencies.
						XmlAttribute objNode_Batches_CreditTransferTransactionInformation_Amount_Currency = objXml.CreateAttribute("Ccy");
						objNode_Batches_CreditTransferTransactionInformation_Amount_Sum.InnerText = SepaShared.GetSepaDoubleString(singleBatch.PaymentAmount);
						objNode_Batches_CreditTransferTransactionInformation_Amount_Currency.InnerText = singleBatch.ISOPaymentCurrency;
						objNode_Batches_CreditTransferTransactionInformation_Amount_Sum.Attributes.Append(objNode_Batches_CreditTransferTransactionInformation_Amount_Currency);
						objNode_Batches_CreditTransferTransactionInformation_Amount.AppendChild(objNode_Batches_CreditTransferTransactionInformation_Amount_Sum);
						objNode_Batches_CreditTransferTransactionInformation.AppendChild(objNode_Batches_CreditTransferTransactionInformation_Amount);
						XmlNode objNode_Batches_CreditTransferTransactionInformation_FinancialInstitutionId = objXml.CreateElement(cNode_Batches_CreditTransferTransactionInformation_FinancialInstitution);
						XmlNode objNode_Batches_CreditTransferTransactionInformation_FinancialInstitutionId_Id = objXml.CreateElement(cNode_Batches_CreditTransferTransactionInformation_FinancialInstitution_ID);
						XmlNode objNode_Batches_CreditTransferTransactionInformation_FinancialInstitutionId_BIC = objXml.CreateElement(cNode_Batches_CreditTransferTransactionInformation_FinancialInstitution_ID_BIC);
						// CdtrAgt with the payee BIC is always written in this layout, even for an
						// empty BIC.
						objNode_Batches_CreditTransferTransactionInformation_FinancialInstitutionId_BIC.InnerText = singleBatch.PayeeBIC;
						objNode_Batches_CreditTransferTransactionInformation_FinancialInstitutionId_Id.AppendChild(objNode_Batches_CreditTransferTransactionInformation_FinancialInstitutionId_BIC);
						objNode_Batches_CreditTransferTransactionInformation_FinancialInstitutionId.AppendChild(objNode_Batches_CreditTransferTransactionInformation_FinancialInstitutionId_Id);
						objNode_Batches_CreditTransferTransactionInformation.AppendChild(objNode_Batches_CreditTransferTransactionInformation_FinancialInstitutionId);
						XmlNode objNode_Batches_CreditTransferTransactionInformation_AccountOwner = objXml.CreateElement(cNode_Batches_CreditTransferTransactionInformation_AccountOwner);
						XmlNode objNode_Batches_CreditTransferTransactionInformation_AccountOwner_Name = objXml.CreateElement(cNode_Batches_CreditTransferTransactionInformation_AccountOwner_Name);
						objNode_Batches_CreditTransferTransactionInformation_AccountOwner_Name.InnerText = singleBatch.PayeeName;
						objNode_Batches_CreditTransferTransactionInformation_AccountOwner.AppendChild(objNode_Batches_CreditTransferTransactionInformation_AccountOwner_Name);
						objNode_Batches_CreditTransferTransactionInformation.AppendChild(objNode_Batches_CreditTransferTransactionInformation_AccountOwner);
						XmlNode objNode_Batches_CreditTransferTransactionInformation_CashAccount = objXml.CreateElement(cNode_Batches_CreditTransferTransactionInformation_CashAccount);
						XmlNode objNode_Batches_CreditTransferTransactionInformation_CashAccount_Id = objXml.CreateElement(cNode_Batches_CreditTransferTransactionInformation_CashAccount_Id);
						XmlNode objNode_Batches_CreditTransferTransactionInformation_CashAccount_Id_IBAN = objXml.CreateElement(cNode_Batches_CreditTransferTransactionInformation_CashAccount_Id_IBAN);
						objNode_Batches_CreditTransferTransactionInformation_CashAccount_Id_IBAN.InnerText = singleBatch.PayeeIBAN;
						objNode_Batches_CreditTransferTransactionInformation_CashAccount_Id.AppendChild(objNode_Batches_CreditTransferTransactionInformation_CashAccount_Id_IBAN);
						objNode_Batches_CreditTransferTransactionInformation_CashAccount.AppendChild(objNode_Batches_CreditTransferTransactionInformation_CashAccount_Id);
						objNode_Batches_CreditTransferTransactionInformation.AppendChild(objNode_Batches_CreditTransferTransactionInformation_CashAccount);
	
						// Entries added through AddBatch hold String.Empty and skip this; any
						// other code, not only TAXS, produces Purp/Cd here.
						if (singleBatch.PaymentCategoryCode != String.Empty)
						{
							XmlNode objNode_Batches_CreditTransferTransactionInformation_Purp = objXml.CreateElement(cNode_Batches_CreditTransferTransactionInformation_Purp);
							XmlNode objNode_Batches_CreditTransferTransactionInformation_Purp_Cd = objXml.CreateElement(cNode_Batches_CreditTransferTransactionInformation_Purp_Cd);
							objNode_Batches_CreditTransferTransactionInformation_Purp_Cd.InnerText = singleBatch.PaymentCategoryCode;
							objNode_Batches_CreditTransferTransactionInformation_Purp.AppendChild(objNode_Batches_CreditTransferTransactionInformation_Purp_Cd);
							objNode_Batches_CreditTransferTransactionInformation.AppendChild(objNode_Batches_CreditTransferTransactionInformation_Purp);	
						
						
						}


						// RmtInf/Ustrd is always written in this layout, carrying an empty text
						// when the entry has no remittance information.
						XmlNode objNode_Batches_CreditTransferTransactionInformation_RemittanceInformation = objXml.CreateElement(cNode_Batches_CreditTransferTransactionInformation_RemittanceInformation);
						XmlNode objNode_Batches_CreditTransferTransactionInformation_RemittanceInformation_Text = objXml.CreateElement(cNode_Batches_CreditTransferTransactionInformation_RemittanceInformation_Text);
						objNode_Batches_CreditTransferTransactionInformation_RemittanceInformation_Text.InnerText = singleBatch.RemittanceInformation;
						objNode_Batches_CreditTransferTransactionInformation_RemittanceInformation.AppendChild(objNode_Batches_CreditTransferTransactionInformation_RemittanceInformation_Text);
						objNode_Batches_CreditTransferTransactionInformation.AppendChild(objNode_Batches_CreditTransferTransactionInformation_RemittanceInformation);

		

						// The transaction is attached after all its children, giving the order
						// PmtId, Amt, CdtrAgt, Cdtr, CdtrAcct, optional Purp, RmtInf.
						objNode_Batches.AppendChild(objNode_Batches_CreditTransferTransactionInformation);
					}

					// Each finished PmtInf is attached after the header, so groups follow GrpHdr
					// in the order the dictionary enumerates them.
					objNode.AppendChild(objNode_Batches);
				}

				// The xsi prefix declaration has to be created in the reserved xmlns namespace URI
				// for the DOM to accept it as a namespace declaration attribute.
				string xsiValue = "http://www.w3.org/2001/XMLSchema-instance";
				string xmlnsns = "http://www.w3.org/2000/xmlns/";
				XmlAttribute xsiAttrib = objXml.CreateAttribute("xmlns", "xsi", xmlnsns);
				xsiAttrib.Value = xsiValue;
				
				objXml.DocumentElement.SetAttributeNode(xsiAttrib); 
				// The default namespace is added as a plain attribute value on Document; all
				// elements were created with CreateElement(name) and carry no namespace URI in the
				// DOM.
				xsiAttrib = objXml.CreateAttribute("xmlns");
				xsiAttrib.Value = "APC:STUZZA:payments:ISO:pain:001:001:02:austrian:002";
				objXml.DocumentElement.SetAttributeNode(xsiAttrib);

			
				// The whole tree is attached to the root only after it is complete; since
				// everything is in memory, this order does not change the saved output.
				objXml.DocumentElement.AppendChild(objNode);

				// UTF8Encoding(false) suppresses the byte order mark, matching the utf-8
				// declaration in the seed string; Close flushes the writer so the file content is
				// complete.
				XmlTextWriter writer = new XmlTextWriter(filePath, new UTF8Encoding(false));
				objXml.Save(writer);
				writer.Close();

				return success;
			}
			catch (Exception ex)
			{
				// Every exception, whether from file access or from building nodes, is reduced to
				// a false return, so callers learn that the write failed but not why.
				return false;
			}

		}

		/// <summary>
		/// Writes the layout with root child CstmrCdtTrfInitn and the pain.001.001.03 default
		/// namespace. It differs from ToFile in grouping by category code too, omitting Grpg, using
		/// BICOrBEI, adding Ccy to the debtor account, writing CtgyPurp/Prtry at group level,
		/// substituting NOTPROVIDED for an empty EndToEndId, and choosing between structured and
		/// unstructured remittance per entry.
		/// </summary>
		[ComVisible(true)]
        [DispId(5)]
		public bool ToFileRB60(string filePath)
		{

			bool success = true;
			int i = 0;

			try
			{
				// create document
				string strXML = "<?xml version=\"1.0\" encoding=\"utf-8\" ?>" + "<Document></Document>";
				
				// As in ToFile, these encoding objects do not take part in loading or saving the
				// document.
				System.Text.Encoding objEncoding = Encoding.UTF8;
				Byte[] bt = objEncoding.GetBytes(strXML);
				UTF8Encoding objUTF8ENC = new UTF8Encoding(false);

				
				XmlDocument objXml = new XmlDocument();
				objXml.LoadXml(strXML); // open document
				
				// XML-format
				// Version: http://www.apc-at.at/SEPA/Files/Austrian_Implementation_Guidelines_V1.0.ZIP
				XmlNode objNode = objXml.CreateElement("CstmrCdtTrfInitn");

				// MsgId and CreDtTm come first; the rest of the header waits for the grouping loop
				// that yields the count.
				XmlNode objNode_GroupHeader = objXml.CreateElement(cNode_GroupHeader);

				XmlNode objNode_GroupHeader_MessageId = objXml.CreateElement(cNode_GroupHeader_MessageId);
				objNode_GroupHeader_MessageId.InnerText = m_MessageId;
				objNode_GroupHeader.AppendChild(objNode_GroupHeader_MessageId);
				XmlNode objNode_GroupHeader_CreationTime = objXml.CreateElement(cNode_GroupHeader_CreationTime);
				objNode_GroupHeader_CreationTime.InnerText = SepaShared.GetSepaDateTimeString(m_CreationDate);
				objNode_GroupHeader.AppendChild(objNode_GroupHeader_CreationTime);

				//Sort by Remote-IBAN&PaymentType - Different Batches for every IBAN&PaymentType, even if every IBAN has different BIC
				Dictionary<string, List<SepaCreditTransferBatch>> Batches = new Dictionary<string, List<SepaCreditTransferBatch>>();
				// The key gains the category code, so an AddBatch entry with code "" and a TAXS
				// entry that share IBAN, BIC and date still end up in separate PmtInf groups.
				foreach(SepaCreditTransferBatch batch in m_Batches)
				{
					// Because the category code is part of the key, every entry in a group has the
					// same code, so reading it from batch[0] later is exact for the whole group.
					string BatchKey = batch.AccountOwner_IBAN + "|" + batch.AccountOwner_BIC + "|" + SepaShared.GetSepaDateString(batch.ExecutionDate) + "|" + batch.PaymentCategoryCode;
					// i is incremented on both paths and ends equal to the entry count, which
					// becomes NbOfTxs.
					if (Batches.ContainsKey(BatchKey))
					{
						Batches[BatchKey].Add(batch);
						i++;
					}
					else
					{
						List<SepaCreditTransferBatch> NewBatch = new List<SepaCreditTransferBatch>();
						NewBatch.Add(batch);
						Batches.Add(BatchKey, NewBatch);
						i++;
					}
				}
				
				// In this layout CtrlSum is followed directly by InitgPty; no grouping element is
				// written.
				XmlNode objNode_GroupHeader_NumberOfTransactions = objXml.CreateElement(cNode_GroupHeader_NumberOfTransactions);
				objNode_GroupHeader_NumberOfTransactions.InnerText = i.ToString();
				objNode_GroupHeader.AppendChild(objNode_GroupHeader_NumberOfTransactions);
				XmlNode objNode_GroupHeader_SumOfTransactions = objXml.CreateElement(cNode_GroupHeader_SumOfTransactions);
				objNode_GroupHeader_SumOfTransactions.InnerText = SepaShared.GetSepaDoubleString(m_SumOfTransactions);
				objNode_GroupHeader.AppendChild(objNode_GroupHeader_SumOfTransactions);
				XmlNode objNode_GroupHeader_SenderIdentification = objXml.CreateElement(cNode_GroupHeader_SenderIdentification);
				XmlNode objNode_GroupHeader_SenderIdentification_Id = objXml.CreateElement("Id");
				XmlNode objNode_GroupHeader_SenderIdentification_Id_OrganizationId = objXml.CreateElement(cNode_GroupHeader_SenderIdentification_Id_OrganizationId);
				// The sender id goes into BICOrBEI under OrgId here instead of BkPtyId.
				XmlNode objNode_GroupHeader_SenderIdentification_Id_SenderMainAccoutNumber = objXml.CreateElement("BICOrBEI");
				objNode_GroupHeader_SenderIdentification_Id_SenderMainAccoutNumber.InnerText = m_SenderId;
				objNode_GroupHeader_SenderIdentification_Id_OrganizationId.AppendChild(objNode_GroupHeader_SenderIdentification_Id_SenderMainAccoutNumber);
				objNode_GroupHeader_SenderIdentification_Id.AppendChild(objNode_GroupHeader_SenderIdentification_Id_OrganizationId);
				objNode_GroupHeader_SenderIdentification.AppendChild(objNode_GroupHeader_SenderIdentification_Id);
				objNode_GroupHeader.AppendChild(objNode_GroupHeader_SenderIdentification);
				
				objNode.AppendChild(objNode_GroupHeader);


				// Each group is non-empty, so batch[0] is always valid; its debtor, date, method
				// and category values stand for the whole group.
				foreach (List<SepaCreditTransferBatch> batch in Batches.Values)
				{
					XmlNode objNode_Batches = objXml.CreateElement(cNode_Batches);
					XmlNode objNode_Batches_BatchId = objXml.CreateElement(cNode_Batches_BatchId);
					objNode_Batches_BatchId.InnerText = batch[0].BatchControlNumber;
					objNode_Batches.AppendChild(objNode_Batches_BatchId);
					XmlNode objNode_Batches_PaymentMethodCode = objXml.CreateElement(cNode_Batches_PaymentMethodCode);
					objNode_Batches_PaymentMethodCode.InnerText = batch[0].PaymentMethod;
					objNode_Batches.AppendChild(objNode_Batches_PaymentMethodCode);
					XmlNode objNode_Batches_PaymentTypeInformation = objXml.CreateElement(cNode_Batches_PaymentTypeInformation);
					XmlNode objNode_Batches_PaymentTypeInformation_ServiceLevel = objXml.CreateElement(cNode_Batches_PaymentTypeInformation_ServiceLevel);
					XmlNode objNode_Batches_PaymentTypeInformation_ServiceLevel_DocumentType = objXml.CreateElement("Cd");
					objNode_Batches_PaymentTypeInformation_ServiceLevel_DocumentType.InnerText = batch[0].PaymentTypeInformation;
					objNode_Batches_PaymentTypeInformation_ServiceLevel.AppendChild(objNode_Batches_PaymentTypeInformation_ServiceLevel_DocumentType);
					objNode_Batches_PaymentTypeInformation.AppendChild(objNode_Batches_PaymentTypeInformation_ServiceLevel);

					// CtgyPurp is added only when the group's code is non-empty and the debtor
					// IBAN of m_Batches[0], the first entry ever added, does not start with "DE";
					// that single test result applies to every group in the file.
					if (batch[0].PaymentCategoryCode != string.Empty && !( m_Batches[0].AccountOwner_IBAN.StartsWith("DE")) )
					{
						XmlNode objNode_Batches_PaymentTypeInformation_CtgyPurp = objXml.CreateElement(cNode_Batches_PaymentTypeInformation_CtgyPurp);
						XmlNode objNode_Batches_PaymentTypeInformation_CtgyPurp_Prtry = objXml.CreateElement(cNode_Batches_PaymentTypeInformation_CtgyPurp_Prtry);
						// The code goes into Prtry; ToFileRB71 writes the same value into Cd
						// instead.
						objNode_Batches_PaymentTypeInformation_CtgyPurp_Prtry.InnerText = batch[0].PaymentCategoryCode;
						objNode_Batches_PaymentTypeInformation_CtgyPurp.AppendChild(objNode_Batches_PaymentTypeInformation_CtgyPurp_Prtry);
						objNode_Batches_PaymentTypeInformation.AppendChild(objNode_Batches_PaymentTypeInformation_CtgyPurp);
					} 


					objNode_Batches.AppendChild(objNode_Batches_PaymentTypeInformation);
					XmlNode objNode_Batches_RequestedExecutionDate = objXml.CreateElement(cNode_Batches_RequestedExecutionDate);
					// The date string matches the one in the grouping key, so all entries of the
					// group share it.
					objNode_Batches_RequestedExecutionDate.InnerText = SepaShared.GetSepaDateString(batch[0].ExecutionDate);
					objNode_Batches.AppendChild(objNode_Batches_RequestedExecutionDate);
					XmlNode objNode_Batches_AccountOwner = objXml.CreateElement(cNode_Batches_AccountOwner);
					XmlNode objNode_Batches_AccountOwner_Name = objXml.CreateElement("Nm");
					objNode_Batches_AccountOwner_Name.InnerText = batch[0].AccountOwner;
					objNode_Batches_AccountOwner.AppendChild(objNode_Batches_AccountOwner_Name);
					objNode_Batches.AppendChild(objNode_Batches_AccountOwner);
					XmlNode objNode_Batches_AccountNumberOfOwner = objXml.CreateElement(cNode_Batches_AccountNumberOfOwner);
					XmlNode objNode_Batches_AccountNumberOfOwner_Id = objXml.CreateElement("Id");
					XmlNode objNode_Batches_AccountNumberOfOwner_Id_IBAN = objXml.CreateElement("IBAN");
					objNode_Batches_AccountNumberOfOwner_Id_IBAN.InnerText = batch[0].AccountOwner_IBAN;
					objNode_Batches_AccountNumberOfOwner_Id.AppendChild(objNode_Batches_AccountNumberOfOwner_Id_IBAN);
					objNode_Batches_AccountNumberOfOwner.AppendChild(objNode_Batches_AccountNumberOfOwner_Id);
					// The debtor account currency is taken from the first entry of the group and
					// written as an element, in addition to the per-transaction Ccy attribute.
					XmlNode objNode_Batches_AccountNumberOfOwner_Currency = objXml.CreateElement("Ccy");
					objNode_Batches_AccountNumberOfOwner_Currency.InnerText = batch[0].ISOPaymentCurrency;
					objNode_Batches_AccountNumberOfOwner.AppendChild(objNode_Batches_AccountNumberOfOwner_Currency);
					objNode_Batches.AppendChild(objNode_Batches_AccountNumberOfOwner);
					XmlNode objNode_Batches_InstitutionOfAccountOwner = objXml.CreateElement(cNode_Batches_InstitutionOfAccountOwner);
					XmlNode objNode_Batches_InstitutionOfAccountOwner_FinancialId = objXml.CreateElement("FinInstnId");
					XmlNode objNode_Batches_InstitutionOfAccountOwner_FinancialId_BIC = objXml.CreateElement("BIC");
					// The debtor BIC is always written, even when empty; the Othr fallback exists
					// only in ToFileRB71.
					objNode_Batches_InstitutionOfAccountOwner_FinancialId_BIC.InnerText = batch[0].AccountOwner_BIC;
					objNode_Batches_InstitutionOfAccountOwner_FinancialId.AppendChild(objNode_Batches_InstitutionOfAccountOwner_FinancialId_BIC);
					objNode_Batches_InstitutionOfAccountOwner.AppendChild(objNode_Batches_InstitutionOfAccountOwner_FinancialId);
					objNode_Batches.AppendChild(objNode_Batches_InstitutionOfAccountOwner);

					// Transactions keep their add order within the group.
					foreach (SepaCreditTransferBatch singleBatch in batch)
					{
						XmlNode objNode_Batches_CreditTransferTransactionInformation = objXml.CreateElement(cNode_Batches_CreditTransferTransactionInformation);
						XmlNode objNode_Batches_CreditTransferTransactionInformation_PaymentIdentification = objXml.CreateElement(cNode_Batches_CreditTransferTransactionInformation_PaymentIdentification);
						XmlNode objNode_Batches_CreditTransferTransactionInformation_PaymentIdentification_EndToEndId = objXml.CreateElement(cNode_Batches_CreditTransferTransactionInformation_PaymentIdentification_EndToEndId);
						//If Payment not available add NOTPROVIDED to Reference (Payment ID)
						if (singleBatch.PaymentIdentification != string.Empty)
						{
							// The NOTPROVIDED placeholder only affects EndToEndId; the remittance
							// checks below still test the original empty identification.
							objNode_Batches_CreditTransferTransactionInformation_PaymentIdentification_EndToEndId.InnerText = singleBatch.PaymentIdentification;
						}
						else
						{
							objNode_Batches_CreditTransferTransactionInformation_PaymentIdentification_EndToEndId.InnerText = "NOTPROVIDED";
						}
			
						objNode_Batches_CreditTransferTransactionInformation_PaymentIdentification.AppendChild(objNode_Batches_CreditTransferTransactionInformation_PaymentIdentification_EndToEndId);
						objNode_Batches_CreditTransferTransactionInformation.AppendChild(objNode_Batches_CreditTransferTransactionInformation_PaymentIdentification);
						XmlNode objNode_Batches_CreditTransferTransactionInformation_Amount = objXml.CreateElement(cNode_Batches_CreditTransferTransactionInformation_Amount);
						XmlNode objNode_Batches_CreditTransferTransactionInformation_Amount_Sum = objXml.CreateElement(cNode_Batches_CreditTransferTransactionInformation_Amount_Sum);
						// The per-transaction amount carries its own currency attribute, which may
						// differ from the group-level Ccy written from the first entry.
						XmlAttribute objNode_Batches_CreditTransferTransactionInformation_Amount_Currency = objXml.CreateAttribute("Ccy");
						objNode_Batches_CreditTransferTransactionInformation_Amount_Sum.InnerText = SepaShared.GetSepaDoubleString(singleBatch.PaymentAmount);
						objNode_Batches_CreditTransferTransactionInformation_Amount_Currency.InnerText = singleBatch.ISOPaymentCurrency;
						objNode_Batches_CreditTransferTransactionInformation_Amount_Sum.Attributes.Append(objNode_Batches_CreditTransferTransactionInformation_Amount_Currency);
						objNode_Batches_CreditTransferTransactionInformation_Amount.AppendChild(objNode_Batches_CreditTransferTransactionInformation_Amount_Sum);
						objNode_Batches_CreditTransferTransactionInformation.AppendChild(objNode_Batches_CreditTransferTransactionInformation_Amount);
						XmlNode objNode_Batches_CreditTransferTransactionInformation_FinancialInstitutionId = objXml.CreateElement(cNode_Batches_CreditTransferTransactionInformation_FinancialInstitution);
						XmlNode objNode_Batches_CreditTransferTransactionInformation_FinancialInstitutionId_Id = objXml.CreateElement(cNode_Batches_CreditTransferTransactionInformation_FinancialInstitution_ID);
						XmlNode objNode_Batches_CreditTransferTransactionInformation_FinancialInstitutionId_BIC = objXml.CreateElement(cNode_Batches_CreditTransferTransactionInformation_FinancialInstitution_ID_BIC);
						// CdtrAgt is always written in this layout, even with an empty payee BIC.
						objNode_Batches_CreditTransferTransactionInformation_FinancialInstitutionId_BIC.InnerText = singleBatch.PayeeBIC;
						objNode_Batches_CreditTransferTransactionInformation_FinancialInstitutionId_Id.AppendChild(objNode_Batches_CreditTransferTransactionInformation_FinancialInstitutionId_BIC);
						objNode_Batches_CreditTransferTransactionInformation_FinancialInstitutionId.AppendChild(objNode_Batches_CreditTransferTransactionInformation_FinancialInstitutionId_Id);
						objNode_Batches_CreditTransferTransactionInformation.AppendChild(objNode_Batches_CreditTransferTransactionInformation_FinancialInstitutionId);
						XmlNode objNode_Batches_CreditTransferTransactionInformation_AccountOwner = objXml.CreateElement(cNode_Batches_CreditTransferTransactionInformation_AccountOwner);
						XmlNode objNode_Batches_CreditTransferTransactionInformation_AccountOwner_Name = objXml.CreateElement(cNode_Batches_CreditTransferTransactionInformation_AccountOwner_Name);
						objNode_Batches_CreditTransferTransactionInformation_AccountOwner_Name.InnerText = singleBatch.PayeeName;
						objNode_Batches_CreditTransferTransactionInformation_AccountOwner.AppendChild(objNode_Batches_CreditTransferTransactionInformation_AccountOwner_Name);
						objNode_Batches_CreditTransferTransactionInformation.AppendChild(objNode_Batches_CreditTransferTransactionInformation_AccountOwner);
						XmlNode objNode_Batches_CreditTransferTransactionInformation_CashAccount = objXml.CreateElement(cNode_Batches_CreditTransferTransactionInformation_CashAccount);
						XmlNode objNode_Batches_CreditTransferTransactionInformation_CashAccount_Id = objXml.CreateElement(cNode_Batches_CreditTransferTransactionInformation_CashAccount_Id);
						XmlNode objNode_Batches_CreditTransferTransactionInformation_CashAccount_Id_IBAN = objXml.CreateElement(cNode_Batches_CreditTransferTransactionInformation_CashAccount_Id_IBAN);
						objNode_Batches_CreditTransferTransactionInformation_CashAccount_Id_IBAN.InnerText = singleBatch.PayeeIBAN;
						objNode_Batches_CreditTransferTransactionInformation_CashAccount_Id.AppendChild(objNode_Batches_CreditTransferTransactionInformation_CashAccount_Id_IBAN);
						objNode_Batches_CreditTransferTransactionInformation_CashAccount.AppendChild(objNode_Batches_CreditTransferTransactionInformation_CashAccount_Id);
						objNode_Batches_CreditTransferTransactionInformation.AppendChild(objNode_Batches_CreditTransferTransactionInformation_CashAccount);

						//A-TRIA only accepts PmtTpInf/CtgyPurp/Cd "TAXS" at payment level, not at RB71 Collection
						if (singleBatch.PaymentCategoryCode != String.Empty && singleBatch.PaymentCategoryCode == "TAXS")
						{
							// Only the exact, case-sensitive code TAXS gets a transaction-level
							// Purp; other codes appear only in the group-level CtgyPurp written
							// above.
							XmlNode objNode_Batches_CreditTransferTransactionInformation_Purp = objXml.CreateElement(cNode_Batches_CreditTransferTransactionInformation_Purp);
							XmlNode objNode_Batches_CreditTransferTransactionInformation_Purp_Cd = objXml.CreateElement(cNode_Batches_CreditTransferTransactionInformation_Purp_Cd);
							objNode_Batches_CreditTransferTransactionInformation_Purp_Cd.InnerText = singleBatch.PaymentCategoryCode;
							objNode_Batches_CreditTransferTransactionInformation_Purp.AppendChild(objNode_Batches_CreditTransferTransactionInformation_Purp_Cd);
							objNode_Batches_CreditTransferTransactionInformation.AppendChild(objNode_Batches_CreditTransferTransactionInformation_Purp);
						}

						//Payment, Remittance or Description
						if (singleBatch.RemittanceInformation != string.Empty || singleBatch.PaymentIdentification != string.Empty)
						{
							// RmtInf is written only when there is a remittance text or an
							// identification. Under the two inner conditions it always gets at
							// least one child: identification present and not TAXS gives Strd; no
							// identification with text gives Ustrd; TAXS always gives Ustrd.
							XmlNode objNode_Batches_CreditTransferTransactionInformation_RemittanceInformation = objXml.CreateElement(cNode_Batches_CreditTransferTransactionInformation_RemittanceInformation);
							// A creditor reference takes priority: with identification "R1" and
							// text "Invoice" and no TAXS code, only Strd/CdtrRefInf/Ref with "R1"
							// is written and the text is dropped.
							if (singleBatch.PaymentIdentification != string.Empty && singleBatch.PaymentCategoryCode != "TAXS")
							{
								XmlNode objNode_Batches_CreditTransferTransactionInformation_RemittanceInformation_Structured = objXml.CreateElement("Strd");
								XmlNode objNode_Batches_CreditTransferTransactionInformation_RemittanceInformationI_CreditorRefInf = objXml.CreateElement("CdtrRefInf");
								XmlNode objNode_Batches_CreditTransferTransactionInformation_RemittanceInformation_Reference = objXml.CreateElement("Ref");
								objNode_Batches_CreditTransferTransactionInformation_RemittanceInformation_Reference.InnerText = singleBatch.PaymentIdentification;
								objNode_Batches_CreditTransferTransactionInformation_RemittanceInformationI_CreditorRefInf.AppendChild(objNode_Batches_CreditTransferTransactionInformation_RemittanceInformation_Reference);
								objNode_Batches_CreditTransferTransactionInformation_RemittanceInformation_Structured.AppendChild(objNode_Batches_CreditTransferTransactionInformation_RemittanceInformationI_CreditorRefInf);
								objNode_Batches_CreditTransferTransactionInformation_RemittanceInformation.AppendChild(objNode_Batches_CreditTransferTransactionInformation_RemittanceInformation_Structured);
							}
							// && binds before ||, so this reads (text present and identification
							// empty) or TAXS; a TAXS entry with identification "R1" and empty text
							// therefore gets an empty Ustrd and no Strd.
							if (singleBatch.RemittanceInformation != string.Empty && singleBatch.PaymentIdentification == string.Empty || singleBatch.PaymentCategoryCode == "TAXS")
							{
								XmlNode objNode_Batches_CreditTransferTransactionInformation_RemittanceInformation_Text = objXml.CreateElement(cNode_Batches_CreditTransferTransactionInformation_RemittanceInformation_Text);
								objNode_Batches_CreditTransferTransactionInformation_RemittanceInformation_Text.InnerText = singleBatch.RemittanceInformation;
								objNode_Batches_CreditTransferTransactionInformation_RemittanceInformation.AppendChild(objNode_Batches_CreditTransferTransactionInformation_RemittanceInformation_Text);
							}
							// Appended after the Purp block, so Purp precedes RmtInf in each
							// transaction.
							objNode_Batches_CreditTransferTransactionInformation.AppendChild(objNode_Batches_CreditTransferTransactionInformation_RemittanceInformation);
						}

						objNode_Batches.AppendChild(objNode_Batches_CreditTransferTransactionInformation);
					}

					// Each PmtInf follows the header in dictionary enumeration order.
					objNode.AppendChild(objNode_Batches);
				}
      
				// Same namespace setup as ToFile: xsi is declared in the reserved xmlns namespace
				// URI, then a default namespace attribute is added.
				string xsiValue = "http://www.w3.org/2001/XMLSchema-instance";
				string xmlnsns = "http://www.w3.org/2000/xmlns/";
				XmlAttribute xsiAttrib = objXml.CreateAttribute("xmlns", "xsi", xmlnsns);
				xsiAttrib.Value = xsiValue;
				
				objXml.DocumentElement.SetAttributeNode(xsiAttrib); 
				xsiAttrib = objXml.CreateAttribute("xmlns");
				// This default namespace value differs from the one ToFile writes and is shared
				// with ToFileRB71.
				xsiAttrib.Value = "urn:iso:std:iso:20022:tech:xsd:pain.001.001.03"; 
				objXml.DocumentElement.SetAttributeNode(xsiAttrib);
                       
				objXml.DocumentElement.AppendChild(objNode);

				// No byte order mark is written; closing the writer completes the file.
				XmlTextWriter writer = new XmlTextWriter(filePath, new UTF8Encoding(false));
				objXml.Save(writer);
				writer.Close();

				return success;
			}
			catch (Exception ex)
			{
				// Any failure is reported only as false; the exception itself is discarded.
				return false;
			}

		}

		/// <summary>
		/// Writes the same CstmrCdtTrfInitn layout and namespace as ToFileRB60, with these changes:
		/// an optional BtchBookg per group, CtgyPurp carrying Cd instead of Prtry, an Othr/Id
		/// NOTPROVIDED fallback when the debtor BIC is empty, CdtrAgt left out when the payee BIC
		/// is empty, and a SCOR type element before each creditor reference.
		/// </summary>
		[ComVisible(true)]
        [DispId(6)]
		public bool ToFileRB71(string filePath)
		{

			bool success = true;
			int i = 0;

			try
			{
				// create document
				string strXML = "<?xml version=\"1.0\" encoding=\"utf-8\" ?>" + "<Document></Document>";
				
				// These encoding objects are not used for loading or saving; the writer at the end
				// decides the file encoding.
				System.Text.Encoding objEncoding = Encoding.UTF8;
				Byte[] bt = objEncoding.GetBytes(strXML);
				UTF8Encoding objUTF8ENC = new UTF8Encoding(false);

				
				XmlDocument objXml = new XmlDocument();
				objXml.LoadXml(strXML); // open document
				
				// XML-format
				// Version: http://www.apc-at.at/SEPA/Files/Austrian_Implementation_Guidelines_V1.0.ZIP
				XmlNode objNode = objXml.CreateElement("CstmrCdtTrfInitn");

				// The header is completed only after the grouping loop because NbOfTxs comes from
				// that loop.
				XmlNode objNode_GroupHeader = objXml.CreateElement(cNode_GroupHeader);

				XmlNode objNode_GroupHeader_MessageId = objXml.CreateElement(cNode_GroupHeader_MessageId);
				objNode_GroupHeader_MessageId.InnerText = m_MessageId;
				objNode_GroupHeader.AppendChild(objNode_GroupHeader_MessageId);
				XmlNode objNode_GroupHeader_CreationTime = objXml.CreateElement(cNode_GroupHeader_CreationTime);
				objNode_GroupHeader_CreationTime.InnerText = SepaShared.GetSepaDateTimeString(m_CreationDate);
				objNode_GroupHeader.AppendChild(objNode_GroupHeader_CreationTime);

                //Sort by Remote-IBAN&PaymentType - Different Batches for every IBAN&PaymentType, even if every IBAN has different BIC
				Dictionary<string,List<SepaCreditTransferBatch>> Batches = new Dictionary<string,List<SepaCreditTransferBatch>>();
				// Grouping matches ToFileRB60: debtor IBAN, BIC, formatted date and category code,
				// separated by pipes.
				foreach(SepaCreditTransferBatch batch in m_Batches)
				{
                    string BatchKey = batch.AccountOwner_IBAN + "|" + batch.AccountOwner_BIC + "|" + SepaShared.GetSepaDateString(batch.ExecutionDate) + "|" + batch.PaymentCategoryCode;
					if (Batches.ContainsKey(BatchKey))
					{
						// Both paths increment i, so NbOfTxs equals the number of added entries,
						// not the number of groups.
						Batches[BatchKey].Add(batch);
						i++;
					}
					else
					{
						List<SepaCreditTransferBatch> NewBatch = new List<SepaCreditTransferBatch>();
						NewBatch.Add(batch);
						Batches.Add(BatchKey, NewBatch);
						i++;
					}
				}
				
				XmlNode objNode_GroupHeader_NumberOfTransactions = objXml.CreateElement(cNode_GroupHeader_NumberOfTransactions);
				objNode_GroupHeader_NumberOfTransactions.InnerText = i.ToString();
				objNode_GroupHeader.AppendChild(objNode_GroupHeader_NumberOfTransactions);
				XmlNode objNode_GroupHeader_SumOfTransactions = objXml.CreateElement(cNode_GroupHeader_SumOfTransactions);
				objNode_GroupHeader_SumOfTransactions.InnerText = SepaShared.GetSepaDoubleString(m_SumOfTransactions);
				objNode_GroupHeader.AppendChild(objNode_GroupHeader_SumOfTransactions);
				XmlNode objNode_GroupHeader_SenderIdentification = objXml.CreateElement(cNode_GroupHeader_SenderIdentification);
				XmlNode objNode_GroupHeader_SenderIdentification_Id = objXml.CreateElement("Id");
				XmlNode objNode_GroupHeader_SenderIdentification_Id_OrganizationId = objXml.CreateElement(cNode_GroupHeader_SenderIdentification_Id_OrganizationId);
				// As in ToFileRB60, the sender id is written under OrgId as BICOrBEI.
				XmlNode objNode_GroupHeader_SenderIdentification_Id_SenderMainAccoutNumber = objXml.CreateElement("BICOrBEI");
				objNode_GroupHeader_SenderIdentification_Id_SenderMainAccoutNumber.InnerText = m_SenderId;
				objNode_GroupHeader_SenderIdentification_Id_OrganizationId.AppendChild(objNode_GroupHeader_SenderIdentification_Id_SenderMainAccoutNumber);
				objNode_GroupHeader_SenderIdentification_Id.AppendChild(objNode_GroupHeader_SenderIdentification_Id_OrganizationId);
				objNode_GroupHeader_SenderIdentification.AppendChild(objNode_GroupHeader_SenderIdentification_Id);
				objNode_GroupHeader.AppendChild(objNode_GroupHeader_SenderIdentification);
				
				objNode.AppendChild(objNode_GroupHeader);


				// Each group holds at least one entry, so batch[0] is safe; it supplies every
				// group-level value written below.
				foreach (List<SepaCreditTransferBatch> batch in Batches.Values)
				{
					XmlNode objNode_Batches = objXml.CreateElement(cNode_Batches);
					XmlNode objNode_Batches_BatchId = objXml.CreateElement(cNode_Batches_BatchId);
					objNode_Batches_BatchId.InnerText = batch[0].BatchControlNumber;
					objNode_Batches.AppendChild(objNode_Batches_BatchId);
					XmlNode objNode_Batches_PaymentMethodCode = objXml.CreateElement(cNode_Batches_PaymentMethodCode);
					objNode_Batches_PaymentMethodCode.InnerText = batch[0].PaymentMethod;
					objNode_Batches.AppendChild(objNode_Batches_PaymentMethodCode);

					// BtchBookg is placed right after PmtMtd and before PmtTpInf, and appears in
					// every group when the flag is on.
					if (this.BatchBooking)
					{
						XmlNode objNode_Batches_BatchBooking = objXml.CreateElement("BtchBookg");
						objNode_Batches_BatchBooking.InnerText = "true";
						objNode_Batches.AppendChild(objNode_Batches_BatchBooking);
					}

					XmlNode objNode_Batches_PaymentTypeInformation = objXml.CreateElement(cNode_Batches_PaymentTypeInformation);
					XmlNode objNode_Batches_PaymentTypeInformation_ServiceLevel = objXml.CreateElement(cNode_Batches_PaymentTypeInformation_ServiceLevel);
					XmlNode objNode_Batches_PaymentTypeInformation_ServiceLevel_DocumentType = objXml.CreateElement("Cd");
					objNode_Batches_PaymentTypeInformation_ServiceLevel_DocumentType.InnerText = batch[0].PaymentTypeInformation;
					objNode_Batches_PaymentTypeInformation_ServiceLevel.AppendChild(objNode_Batches_PaymentTypeInformation_ServiceLevel_DocumentType);
					objNode_Batches_PaymentTypeInformation.AppendChild(objNode_Batches_PaymentTypeInformation_ServiceLevel);

					// Same condition as in ToFileRB60: the group's code must be non-empty and the
					// first entry ever added must have a debtor IBAN not starting with "DE".
					if (batch[0].PaymentCategoryCode != string.Empty && !( m_Batches[0].AccountOwner_IBAN.StartsWith("DE")) )
					{
						XmlNode objNode_Batches_PaymentTypeInformation_CtgyPurp = objXml.CreateElement(cNode_Batches_PaymentTypeInformation_CtgyPurp);
						XmlNode objNode_Batches_PaymentTypeInformation_CtgyPurp_Cd = objXml.CreateElement(cNode_Batches_PaymentTypeInformation_CtgyPurp_Cd);
						// Here the category code goes into CtgyPurp/Cd rather than Prtry.
						objNode_Batches_PaymentTypeInformation_CtgyPurp_Cd.InnerText = batch[0].PaymentCategoryCode;
						objNode_Batches_PaymentTypeInformation_CtgyPurp.AppendChild(objNode_Batches_PaymentTypeInformation_CtgyPurp_Cd);
						objNode_Batches_PaymentTypeInformation.AppendChild(objNode_Batches_PaymentTypeInformation_CtgyPurp);
					}            

					objNode_Batches.AppendChild(objNode_Batches_PaymentTypeInformation);
					XmlNode objNode_Batches_RequestedExecutionDate = objXml.CreateElement(cNode_Batches_RequestedExecutionDate);
					objNode_Batches_RequestedExecutionDate.InnerText = SepaShared.GetSepaDateString(batch[0].ExecutionDate);
					objNode_Batches.AppendChild(objNode_Batches_RequestedExecutionDate);
					XmlNode objNode_Batches_AccountOwner = objXml.CreateElement(cNode_Batches_AccountOwner);
					XmlNode objNode_Batches_AccountOwner_Name = objXml.CreateElement("Nm");
					objNode_Batches_AccountOwner_Name.InnerText = batch[0].AccountOwner;
					objNode_Batches_AccountOwner.AppendChild(objNode_Batches_AccountOwner_Name);
					objNode_Batches.AppendChild(objNode_Batches_AccountOwner);
					XmlNode objNode_Batches_AccountNumberOfOwner = objXml.CreateElement(cNode_Batches_AccountNumberOfOwner);
					XmlNode objNode_Batches_AccountNumberOfOwner_Id = objXml.CreateElement("Id");
					XmlNode objNode_Batches_AccountNumberOfOwner_Id_IBAN = objXml.CreateElement("IBAN");
					objNode_Batches_AccountNumberOfOwner_Id_IBAN.InnerText = batch[0].AccountOwner_IBAN;
					objNode_Batches_AccountNumberOfOwner_Id.AppendChild(objNode_Batches_AccountNumberOfOwner_Id_IBAN);
					objNode_Batches_AccountNumberOfOwner.AppendChild(objNode_Batches_AccountNumberOfOwner_Id);
					// The debtor account currency comes from the group's first entry.
					XmlNode objNode_Batches_AccountNumberOfOwner_Currency = objXml.CreateElement("Ccy");
					objNode_Batches_AccountNumberOfOwner_Currency.InnerText = batch[0].ISOPaymentCurrency;
					objNode_Batches_AccountNumberOfOwner.AppendChild(objNode_Batches_AccountNumberOfOwner_Currency);
					objNode_Batches.AppendChild(objNode_Batches_AccountNumberOfOwner);
					XmlNode objNode_Batches_InstitutionOfAccountOwner = objXml.CreateElement(cNode_Batches_InstitutionOfAccountOwner);
					// FinInstnId is attached to DbtrAgt before its content is chosen; since nodes
					// are references, children appended afterwards still appear in the output.
					XmlNode objNode_Batches_InstitutionOfAccountOwner_FinancialId = objXml.CreateElement(cNode_Batches_InstitutionOfAccountOwner_FinancialId);
					objNode_Batches_InstitutionOfAccountOwner.AppendChild(objNode_Batches_InstitutionOfAccountOwner_FinancialId);
					// Length is read directly, so a null debtor BIC throws here and the catch
					// turns the whole call into a false return.
					if (batch[0].AccountOwner_BIC.Length > 0)
					{
						XmlNode objNode_Batches_InstitutionOfAccountOwner_FinancialId_BIC = objXml.CreateElement("BIC"); 
						objNode_Batches_InstitutionOfAccountOwner_FinancialId_BIC.InnerText = batch[0].AccountOwner_BIC;
						objNode_Batches_InstitutionOfAccountOwner_FinancialId.AppendChild(objNode_Batches_InstitutionOfAccountOwner_FinancialId_BIC);
					}
					else
					{
        		// With an empty debtor BIC the agent is written as FinInstnId/Othr/Id with the
        		// text NOTPROVIDED instead of a BIC element.
        		XmlNode objNode_Batches_InstitutionOfAccountOwner_FinancialId_Other = objXml.CreateElement(cNode_Batches_InstitutionOfAccountOwner_Othr);
    				objNode_Batches_InstitutionOfAccountOwner_FinancialId.AppendChild(objNode_Batches_InstitutionOfAccountOwner_FinancialId_Other);
						XmlNode objNode_Batches_InstitutionOfAccountOwner_FinancialId_Other_Id = objXml.CreateElement("Id");
						objNode_Batches_InstitutionOfAccountOwner_FinancialId_Other_Id.InnerText = "NOTPROVIDED";
						objNode_Batches_InstitutionOfAccountOwner_FinancialId_Other.AppendChild(objNode_Batches_InstitutionOfAccountOwner_FinancialId_Other_Id);
					}
					objNode_Batches.AppendChild(objNode_Batches_InstitutionOfAccountOwner);

					foreach (SepaCreditTransferBatch singleBatch in batch)
					{
						XmlNode objNode_Batches_CreditTransferTransactionInformation = objXml.CreateElement(cNode_Batches_CreditTransferTransactionInformation);
						XmlNode objNode_Batches_CreditTransferTransactionInformation_PaymentIdentification = objXml.CreateElement(cNode_Batches_CreditTransferTransactionInformation_PaymentIdentification);
						XmlNode objNode_Batches_CreditTransferTransactionInformation_PaymentIdentification_EndToEndId = objXml.CreateElement(cNode_Batches_CreditTransferTransactionInformation_PaymentIdentification_EndToEndId);
						//If Payment not available add NOTPROVIDED to Reference (Payment ID)
						if (singleBatch.PaymentIdentification != string.Empty)
						{
							// Only EndToEndId receives NOTPROVIDED; the remittance logic below
							// still sees the empty identification.
							objNode_Batches_CreditTransferTransactionInformation_PaymentIdentification_EndToEndId.InnerText = singleBatch.PaymentIdentification;
						}
						else
						{
							objNode_Batches_CreditTransferTransactionInformation_PaymentIdentification_EndToEndId.InnerText = "NOTPROVIDED";
						}
			
						objNode_Batches_CreditTransferTransactionInformation_PaymentIdentification.AppendChild(objNode_Batches_CreditTransferTransactionInformation_PaymentIdentification_EndToEndId);
						objNode_Batches_CreditTransferTransactionInformation.AppendChild(objNode_Batches_CreditTransferTransactionInformation_PaymentIdentification);
						XmlNode objNode_Batches_CreditTransferTransactionInformation_Amount = objXml.CreateElement(cNode_Batches_CreditTransferTransactionInformation_Amount);
						XmlNode objNode_Batches_CreditTransferTransactionInformation_Amount_Sum = objXml.CreateElement(cNode_Batches_CreditTransferTransactionInformation_Amount_Sum);
						// The amount's currency attribute comes from each entry, independent of
						// the group-level Ccy.
						XmlAttribute objNode_Batches_CreditTransferTransactionInformation_Amount_Currency = objXml.CreateAttribute("Ccy");
						objNode_Batches_CreditTransferTransactionInformation_Amount_Sum.InnerText = SepaShared.GetSepaDoubleString(singleBatch.PaymentAmount);
						objNode_Batches_CreditTransferTransactionInformation_Amount_Currency.InnerText = singleBatch.ISOPaymentCurrency;
						objNode_Batches_CreditTransferTransactionInformation_Amount_Sum.Attributes.Append(objNode_Batches_CreditTransferTransactionInformation_Amount_Currency);
						objNode_Batches_CreditTransferTransactionInformation_Amount.AppendChild(objNode_Batches_CreditTransferTransactionInformation_Amount_Sum);
						objNode_Batches_CreditTransferTransactionInformation.AppendChild(objNode_Batches_CreditTransferTransactionInformation_Amount);

						// CdtrAgt is written only for a non-empty payee BIC; an empty one omits
						// the whole element, and a null one throws and leads to a false return.
						if (singleBatch.PayeeBIC.Length > 0)
						{
							XmlNode objNode_Batches_CreditTransferTransactionInformation_FinancialInstitutionId = objXml.CreateElement(cNode_Batches_CreditTransferTransactionInformation_FinancialInstitution);
							XmlNode objNode_Batches_CreditTransferTransactionInformation_FinancialInstitutionId_Id = objXml.CreateElement(cNode_Batches_CreditTransferTransactionInformation_FinancialInstitution_ID);
							XmlNode objNode_Batches_CreditTransferTransactionInformation_FinancialInstitutionId_BIC = objXml.CreateElement(cNode_Batches_CreditTransferTransactionInformation_FinancialInstitution_ID_BIC);
							objNode_Batches_CreditTransferTransactionInformation_FinancialInstitutionId_BIC.InnerText = singleBatch.PayeeBIC;
							objNode_Batches_CreditTransferTransactionInformation_FinancialInstitutionId_Id.AppendChild(objNode_Batches_CreditTransferTransactionInformation_FinancialInstitutionId_BIC);
							objNode_Batches_CreditTransferTransactionInformation_FinancialInstitutionId.AppendChild(objNode_Batches_CreditTransferTransactionInformation_FinancialInstitutionId_Id);
							objNode_Batches_CreditTransferTransactionInformation.AppendChild(objNode_Batches_CreditTransferTransactionInformation_FinancialInstitutionId);
						}

						XmlNode objNode_Batches_CreditTransferTransactionInformation_AccountOwner = objXml.CreateElement(cNode_Batches_CreditTransferTransactionInformation_AccountOwner);
						XmlNode objNode_Batches_CreditTransferTransactionInformation_AccountOwner_Name = objXml.CreateElement(cNode_Batches_CreditTransferTransactionInformation_AccountOwner_Name);
						objNode_Batches_CreditTransferTransactionInformation_AccountOwner_Name.InnerText = singleBatch.PayeeName;
						objNode_Batches_CreditTransferTransactionInformation_AccountOwner.AppendChild(objNode_Batches_CreditTransferTransactionInformation_AccountOwner_Name);
						// Cdtr and CdtrAcct are always written, whether or not CdtrAgt was
						// included before them.
						objNode_Batches_CreditTransferTransactionInformation.AppendChild(objNode_Batches_CreditTransferTransactionInformation_AccountOwner);
						XmlNode objNode_Batches_CreditTransferTransactionInformation_CashAccount = objXml.CreateElement(cNode_Batches_CreditTransferTransactionInformation_CashAccount);
						XmlNode objNode_Batches_CreditTransferTransactionInformation_CashAccount_Id = objXml.CreateElement(cNode_Batches_CreditTransferTransactionInformation_CashAccount_Id);
						XmlNode objNode_Batches_CreditTransferTransactionInformation_CashAccount_Id_IBAN = objXml.CreateElement(cNode_Batches_CreditTransferTransactionInformation_CashAccount_Id_IBAN);
						objNode_Batches_CreditTransferTransactionInformation_CashAccount_Id_IBAN.InnerText = singleBatch.PayeeIBAN;
						objNode_Batches_CreditTransferTransactionInformation_CashAccount_Id.AppendChild(objNode_Batches_CreditTransferTransactionInformation_CashAccount_Id_IBAN);
						objNode_Batches_CreditTransferTransactionInformation_CashAccount.AppendChild(objNode_Batches_CreditTransferTransactionInformation_CashAccount_Id);
						objNode_Batches_CreditTransferTransactionInformation.AppendChild(objNode_Batches_CreditTransferTransactionInformation_CashAccount);
	
						//A-TRIA only accepts PmtTpInf/CtgyPurp/Cd "TAXS" at payment level, not at RB71 Collection
						if (singleBatch.PaymentCategoryCode != String.Empty && singleBatch.PaymentCategoryCode == "TAXS")
						{
							// Only the exact code TAXS produces a transaction-level Purp; other
							// codes appear only in the group-level CtgyPurp.
							XmlNode objNode_Batches_CreditTransferTransactionInformation_Purp = objXml.CreateElement(cNode_Batches_CreditTransferTransactionInformation_Purp);
							XmlNode objNode_Batches_CreditTransferTransactionInformation_Purp_Cd = objXml.CreateElement(cNode_Batches_CreditTransferTransactionInformation_Purp_Cd);
							objNode_Batches_CreditTransferTransactionInformation_Purp_Cd.InnerText = singleBatch.PaymentCategoryCode;
							objNode_Batches_CreditTransferTransactionInformation_Purp.AppendChild(objNode_Batches_CreditTransferTransactionInformation_Purp_Cd);
							objNode_Batches_CreditTransferTransactionInformation.AppendChild(objNode_Batches_CreditTransferTransactionInformation_Purp);	
						}

						//Payment, Remittance or Description
						if (singleBatch.RemittanceInformation != string.Empty || singleBatch.PaymentIdentification != string.Empty)
						{
							// Same decision as in ToFileRB60: identification present and not TAXS
							// gives Strd, no identification with text gives Ustrd, TAXS always
							// gives Ustrd, so RmtInf never ends up empty.
							XmlNode objNode_Batches_CreditTransferTransactionInformation_RemittanceInformation = objXml.CreateElement(cNode_Batches_CreditTransferTransactionInformation_RemittanceInformation);
							if (singleBatch.PaymentIdentification != string.Empty && singleBatch.PaymentCategoryCode != "TAXS")
							{
								XmlNode objNode_Batches_CreditTransferTransactionInformation_RemittanceInformation_Structured = objXml.CreateElement("Strd");
								XmlNode objNode_Batches_CreditTransferTransactionInformation_RemittanceInformationI_CreditorRefInf = objXml.CreateElement("CdtrRefInf");
								
								//Type of SCOR
								XmlNode objNode_Batches_CreditTransferTransactionInformation_RemittanceInformation_Type = objXml.CreateElement("Tp");
								// The reference type Tp/CdOrPrtry/Cd with the value SCOR is
								// appended to CdtrRefInf before Ref, so it precedes the reference
								// in the output.
								XmlNode objNode_Batches_CreditTransferTransactionInformation_RemittanceInformation_CdOrPrtry = objXml.CreateElement("CdOrPrtry");
								XmlNode objNode_Batches_CreditTransferTransactionInformation_RemittanceInformation_Cd = objXml.CreateElement("Cd");
								objNode_Batches_CreditTransferTransactionInformation_RemittanceInformation_Cd.InnerText = "SCOR";
								objNode_Batches_CreditTransferTransactionInformation_RemittanceInformation_CdOrPrtry.AppendChild(objNode_Batches_CreditTransferTransactionInformation_RemittanceInformation_Cd);
								objNode_Batches_CreditTransferTransactionInformation_RemittanceInformation_Type.AppendChild(objNode_Batches_CreditTransferTransactionInformation_RemittanceInformation_CdOrPrtry);
								objNode_Batches_CreditTransferTransactionInformation_RemittanceInformationI_CreditorRefInf.AppendChild(objNode_Batches_CreditTransferTransactionInformation_RemittanceInformation_Type);

								//Reference itself
								XmlNode objNode_Batches_CreditTransferTransactionInformation_RemittanceInformation_Reference = objXml.CreateElement("Ref");
								// The identification is used twice: as EndToEndId and as the
								// creditor reference, so an identification of "R1" appears in both
								// places.
								objNode_Batches_CreditTransferTransactionInformation_RemittanceInformation_Reference.InnerText = singleBatch.PaymentIdentification;
								objNode_Batches_CreditTransferTransactionInformation_RemittanceInformationI_CreditorRefInf.AppendChild(objNode_Batches_CreditTransferTransactionInformation_RemittanceInformation_Reference);

								objNode_Batches_CreditTransferTransactionInformation_RemittanceInformation_Structured.AppendChild(objNode_Batches_CreditTransferTransactionInformation_RemittanceInformationI_CreditorRefInf);
								objNode_Batches_CreditTransferTransactionInformation_RemittanceInformation.AppendChild(objNode_Batches_CreditTransferTransactionInformation_RemittanceInformation_Structured);
							}
							// && binds before ||: this is (text present and identification empty)
							// or TAXS, so a TAXS entry always receives Ustrd even when its text is
							// empty.
							if (singleBatch.RemittanceInformation != string.Empty && singleBatch.PaymentIdentification == string.Empty || singleBatch.PaymentCategoryCode == "TAXS")
							{
								XmlNode objNode_Batches_CreditTransferTransactionInformation_RemittanceInformation_Text = objXml.CreateElement(cNode_Batches_CreditTransferTransactionInformation_RemittanceInformation_Text);
								objNode_Batches_CreditTransferTransactionInformation_RemittanceInformation_Text.InnerText = singleBatch.RemittanceInformation;
								objNode_Batches_CreditTransferTransactionInformation_RemittanceInformation.AppendChild(objNode_Batches_CreditTransferTransactionInformation_RemittanceInformation_Text);
							}
							objNode_Batches_CreditTransferTransactionInformation.AppendChild(objNode_Batches_CreditTransferTransactionInformation_RemittanceInformation);
						}

						// Each transaction is appended to the group only after its optional parts
						// are decided, keeping PmtId, Amt, optional CdtrAgt, Cdtr, CdtrAcct,
						// optional Purp, optional RmtInf.
						objNode_Batches.AppendChild(objNode_Batches_CreditTransferTransactionInformation);
					}

					objNode.AppendChild(objNode_Batches);
				}

				string xsiValue = "http://www.w3.org/2001/XMLSchema-instance";
				string xmlnsns = "http://www.w3.org/2000/xmlns/";
				XmlAttribute xsiAttrib = objXml.CreateAttribute("xmlns", "xsi", xmlnsns);
				xsiAttrib.Value = xsiValue;
				
				objXml.DocumentElement.SetAttributeNode(xsiAttrib); 
				xsiAttrib = objXml.CreateAttribute("xmlns");
				// Uses the same default namespace value as ToFileRB60.
				xsiAttrib.Value = "urn:iso:std:iso:20022:tech:xsd:pain.001.001.03"; 
				objXml.DocumentElement.SetAttributeNode(xsiAttrib);
                       
				objXml.DocumentElement.AppendChild(objNode);

				// The file is written as UTF-8 without a byte order mark; Close ensures the
				// buffered content reaches the file.
				XmlTextWriter writer = new XmlTextWriter(filePath, new UTF8Encoding(false));
				objXml.Save(writer);
				writer.Close();

				return success;
			}
			catch (Exception ex)
			{
				// Every exception, including a null BIC reaching a Length check, is turned into
				// false with no further detail.
				return false;
			}

		}

	}
}
