namespace TwoAccountsWebdotNet.Globalization
{
    /// <summary>Texts of the financial statements and ledger reports.</summary>
    public static partial class Strings
    {
        public static string ForeignExchangeGainsLosses => "Foreign exchange gains (losses)";
        public static string InterdivisionalLoan => "Interdivisional loan";
        public static string NewReport => "New Report";
        public static string AccountingMethod => "Accounting method";
        public static string AccrualBasis => "Accrual basis";
        public static string CashBasis => "Cash basis";
        public static string For_the_period_from_XXX_to_XXX => "For the period from {0} to {1}";
        public static string As_at_XXX => "As at {0}";
        public static string Net_profit_loss => "Net profit (loss)";
        public static string ProfitLossForThePeriod => "Profit (loss) for the period";
        public static string Net_movement => "Net movement";
        public static string Net_assets => "Net assets";
        public static string Total_equity => "Total equity";
        public static string Total_assets => "Total assets";
        public static string Total_liabilities_and_equity => "Total liabilities and equity";
        public static string TrialBalance => "Trial balance";
        public static string GeneralLedgerSummary => "General ledger summary";
        public static string GeneralLedgerTransactions => "General ledger transactions";
        public static string ProfitAndLossStatementActualVsBudget => "Profit and loss statement (actual vs budget)";
        public static string ForecastProfitAndLossStatement => "Forecast profit and loss statement";
        public static string Division => "Division";
        public static string Title => "Title";
        public static string Actual => "Actual";
        public static string Budget => "Budget";
        public static string Percentage => "Percentage";
        public static string Remaining => "Remaining";
    }
}
