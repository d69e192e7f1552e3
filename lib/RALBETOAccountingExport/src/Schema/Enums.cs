namespace RALBETOAccountingExport.Schema
{
    /// <summary>Kind of a posting's account: general ledger, debtor or creditor.</summary>
    public enum AccountType
    {
        None = 0,
        Debitor = 1,
        Kreditor = 2
    }

    /// <summary>Kind of posting: plain account posting, purchase (input tax) or revenue (output tax).</summary>
    public enum PostType
    {
        Account = 0,
        Purchase = 1,
        Revenue = 2
    }

    /// <summary>How a posting shows in the open items: not at all, as open item, or as paid at once.</summary>
    public enum UnpaidItemType
    {
        None = 0,
        Item = 1,
        AlwaysPaid = 2
    }
}
