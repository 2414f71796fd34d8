namespace TwoAccountsWebdotNet.Globalization
{
    /// <summary>The texts of the asset, investment and inventory reports.</summary>
    public static partial class Strings
    {
        public static string Difference => "Difference";
        public static string Method => "Method";
        public static string MarketPrice => "Market price";
        public static string MarketValue => "Market value";
        public static string ConsiderationReceived => "Consideration received";
        public static string AcquisitionCost => "Acquisition cost";
        public static string AtCost => "At cost";
        public static string ProfitLoss => "Profit (loss)";
        public static string Amortization => "Amortization";
        public static string AccumulatedAmortization => "Accumulated amortization";
        public static string AccumulatedDepreciation => "Accumulated depreciation";
        public static string FixedAssetSummary => "Fixed Asset Summary";
        public static string IntangibleAssetSummary => "Intangible Asset Summary";
        public static string DepreciationCalculationWorksheet => "Depreciation Calculation Worksheet";
        public static string AmortizationCalculationWorksheet => "Amortization Calculation Worksheet";
        public static string RecalculatedDepreciation => "Recalculated depreciation";
        public static string RecalculatedAmortization => "Recalculated amortization";
        public static string DepreciationEntries => "Depreciation Entries";
        public static string AmortizationEntries => "Amortization Entries";
        public static string NewDepreciationEntry => "New Depreciation Entry";
        public static string UsefulLifeYears => "Useful life (years)";
        public static string InvestmentRevaluationWorksheet => "Investment Revaluation Worksheet";
        public static string InvestmentSummary => "Investment Summary";
        public static string RealizedInvestmentGainsLosses => "Realized Investment Gains (Losses)";
        public static string UnrealizedInvestmentGainsLosses => "Unrealized Investment Gains (Losses)";
        public static string NewInvestmentRevaluation => "New Investment Revaluation";
        public static string CurrentValue => "Current value";
        public static string RecalculatedValue => "Recalculated value";
        public static string UnrealizedGains => "Unrealized gains";
        public static string RealizedGainsLosses => "Realized gains (losses)";
        public static string OpeningUnrealizedGainsLosses => "Opening unrealized gains (losses)";
        public static string IncrementsOrDecrementsForThePeriod => "Increments (decrements) for the period";
        public static string ClosingUnrealizedGainsLosses => "Closing unrealized gains (losses)";
        public static string InventoryABCAnalysis => "Inventory ABC Analysis";
        public static string InventoryPriceList => "Inventory Price List";
        public static string InventoryProfitMargin => "Inventory Profit Margin";
        public static string InventoryQuantityByLocation => "Inventory Quantity by Location";
        public static string InventoryQuantitySummary => "Inventory Quantity Summary";
        public static string InventoryValueSummary => "Inventory Value Summary";
        public static string ABC_Class => "ABC class";
        public static string QtyOwned => "Qty owned";
        public static string PercentageOfTotal => "% of total";
        public static string CumulativePercentage => "Cumulative %";
        public static string SalePrice => "Sale price";
        public static string Filter => "Filter";
        public static string Sales => "Sales";
        public static string CostOfSales => "Cost of sales";
        public static string Profit => "Profit";
        public static string Margin => "Margin";
        public static string Purchases => "Purchases";
        public static string DebitNotes => "Debit Notes";
        public static string JournalEntries => "Journal Entries";
        public static string Transactions => "Transactions";
        public static string Unspecified => "Unspecified";
        public static string QtyIn => "Qty in";
        public static string QtyOut => "Qty out";
        public static string OpeningQty => "Opening qty";
        public static string ClosingQty => "Closing qty";
        public static string ValueIn => "Value in";
        public static string ValueOut => "Value out";
    }
}
