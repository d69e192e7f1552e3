using System;

namespace RALBETOAccountingExport.Schema
{
    /// <summary>
    /// Document data of one booking, shared by all of its posting lines.
    /// </summary>
    public class cPostingHeader
    {
        public DateTime FiscalYearBegin { get; set; }
        public string DVOFiscalYear { get; set; }
        public string DocumentNumber { get; set; }
        public string ForeignDocumentNumber { get; set; }
        public DateTime DocumentDate { get; set; }
        public string DocumentNumberRange { get; set; }
        public string UnpaidItemNumber { get; set; }
        public bool ReverseCharge { get; set; }
        public decimal DiscountInPercent1 { get; set; }
        public int DiscountPaymentPeriod1 { get; set; }
        public decimal DiscountInPercent2 { get; set; }
        public int DiscountPaymentPeriod2 { get; set; }
        public int NetPaymentPeriod { get; set; }

        // DATEV only: file header data
        public bool IsLastPosting { get; set; }
        public string ClientNumber { get; set; }
        public string ConsultantNumber { get; set; }
        public int SakoAccountLength { get; set; }
        public DateTime MinDate { get; set; }
        public DateTime MaxDate { get; set; }
    }
}
