namespace RALBETOAccountingExport.Schema
{
    /// <summary>
    /// One posting line (debit account, credit account, amount and tax) and, when
    /// WriteMeldetraFile is set, the master data of its personal account.
    /// </summary>
    public class cPostingLine
    {
        public string DebitAccount { get; set; }
        public string CreditAccount { get; set; }
        public AccountType DebitAccountType { get; set; }
        public AccountType CreditAccountType { get; set; }
        public decimal PostingAmount { get; set; }
        public bool IsCreditNote { get; set; }
        public decimal InputTaxAmount { get; set; }
        public decimal TaxAmount { get; set; }
        public decimal TaxRate { get; set; }
        public string TaxCode { get; set; }
        public string TaxCountry { get; set; }
        public string VIT { get; set; }
        public bool ZM { get; set; }
        public bool TriangularTrade { get; set; }
        public bool MiscellaneousService { get; set; }
        public string PostingText { get; set; }
        public PostType PostingType { get; set; }
        public UnpaidItemType UnpaidItemType { get; set; }
        public bool IsEGPosting { get; set; }
        public bool NetPosting { get; set; }
        public bool IsThirdCountryPosting { get; set; }
        public string EUFIBUPostingType { get; set; }
        /// <summary>RZL account type: 5 debtor, 7 creditor</summary>
        public int AccountType { get; set; }

        // Personal account (MELDETRA)
        public bool WriteMeldetraFile { get; set; }
        /// <summary>Personal accounts already written in this run, separated by ','</summary>
        public string UsedPersonalAccounts { get; set; }
        public string AccountNumber { get; set; }
        public string MeldetraSummaryAccount { get; set; }
        public string PersonalAccount_VIT { get; set; }
        public string Matchcode { get; set; }
        public string CompanyName { get; set; }
        public string Adress { get; set; }
        public string PostalCode { get; set; }
        public string City { get; set; }
        public string Country { get; set; }
        public string PhoneNumber { get; set; }
        public string Fax { get; set; }
        public string EMail { get; set; }
        public string IBAN { get; set; }
        public string NationalBIC { get; set; }
        public int NetPaymentPeriod { get; set; }
        public decimal DiscountInPercent1 { get; set; }
        public int DiscountPaymentPeriod1 { get; set; }
        public decimal DiscountInPercent2 { get; set; }
        public int DiscountPaymentPeriod2 { get; set; }
    }
}
