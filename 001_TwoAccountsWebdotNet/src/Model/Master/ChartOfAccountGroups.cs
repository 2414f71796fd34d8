namespace TwoAccountsWebdotNet.Model.Master;

/// <summary>The keys of the three top groups of the balance sheet.</summary>
public static class ChartOfAccountGroups
{
    public static readonly Guid Assets = new("18a03657-cdb5-4e72-aeeb-1e308c7a8632");
    public static readonly Guid Liabilities = new("66efd8d0-5d8b-4657-88f4-458ca4ba12cc");
    public static readonly Guid Equity = new("a8162605-6702-4bf4-b915-521c2fb12561");
}
