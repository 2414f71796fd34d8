namespace TwoAccountsWebdotNet.Globalization
{
    /// <summary>Texts of the tax, division, equity and cash flow reports.</summary>
    public static partial class Strings
    {
        public static string TaxTransactions => "Tax Transactions";
        public static string TaxAudit => "Tax Audit";
        public static string TaxReconciliation => "Tax Reconciliation";
        public static string DivisionExceptionReport => "Division Exception Report";
        public static string NewTaxLiability => "New tax liability";
        public static string TaxOnSales => "Tax on sales";
        public static string TaxOnPurchases => "Tax on purchases";
        public static string OtherMovements => "Other movements";
        public static string NoTaxCode => "No tax code";
        public static string NetAmount => "Net amount";
        public static string StatementOfChangesInEquity => "Statement of Changes in Equity";
        public static string Equity => "Equity";
        public static string BalanceAtBeginningOfPeriod => "Balance at beginning of period";
        public static string BalanceAtEndOfPeriod => "Balance at end of period";
        public static string Total_XXX => "Total {0}";
    }
}
