namespace TwoAccountsWebdotNet.Model.Enums;

/// <summary>
/// How the balance sheet sets out its three parts: assets less liabilities (net assets) against
/// equity; assets against liabilities then equity; or assets against equity then liabilities. The
/// files name the last two also by their order.
/// </summary>
public enum BalanceSheetLayout
{
    NetAssets, EquityInBottomRows, LiabilitiesAndEquityInSameSection,
    AssetsLiabilitiesEquity = EquityInBottomRows, AssetsEquityLiabilities = LiabilitiesAndEquityInSameSection,
}
