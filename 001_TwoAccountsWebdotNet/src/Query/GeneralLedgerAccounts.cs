/*
 * Works out the accounts that ledger lines post to by merging the accounts stored in a business's
 * database with a fixed list of built-in accounts, each of which applies until the business stores
 * its own account under the same key. The built-in list holds factories rather than accounts.
 * Defaults runs those factories once per database object and keeps the result, so every caller
 * asking about that database gets the same instances, and lines that refer to a built-in account
 * compare and group as one account. GetAccounts and Get both look at stored accounts before
 * built-in ones. Get falls back to the Suspense account, stored or built-in, when a key matches
 * neither.
 */
using TwoAccountsWebdotNet.Model;
using TwoAccountsWebdotNet.Model.Master;

namespace TwoAccountsWebdotNet.Query;

/// <summary>The accounts ledger lines post to: those of the business, and the built-in ones it has not stored.</summary>
public static class GeneralLedgerAccounts
{
    // The built-in accounts as they are until the business stores them, each with the group it
    // sits in on the balance sheet (none on the profit and loss statement).
    static readonly Func<IGeneralLedgerAccount>[] builtIn =
    [
        () => new BalanceSheetAccountsReceivableAccount { Key = AccountKeys.AccountsReceivable, Group = ChartOfAccountGroups.Assets },
        () => new BalanceSheetAccount { Key = AccountKeys.CashAtBank, Name = Globalization.Strings.GetPropertyValue("CashAtBank"), Group = ChartOfAccountGroups.Assets },
        () => new BalanceSheetInventoryOnHandAccount { Key = AccountKeys.InventoryOnHand, Group = ChartOfAccountGroups.Assets },
        () => new BalanceSheetSuspenseAccount { Key = AccountKeys.Suspense, Group = ChartOfAccountGroups.Assets },
        () => new BalanceSheetAccount { Key = AccountKeys.WithholdingTaxReceivable, Name = Globalization.Strings.GetPropertyValue("WithholdingTaxReceivable"), Group = ChartOfAccountGroups.Assets },
        () => new BalanceSheetAccount { Key = AccountKeys.FixedAssets, Name = Globalization.Strings.GetPropertyValue("FixedAssetsAtCost"), Group = ChartOfAccountGroups.Assets },
        () => new BalanceSheetAccount { Key = AccountKeys.FixedAssetsAccumulatedDepreciation, Name = Globalization.Strings.GetPropertyValue("FixedAssetsAccumulatedDepreciation"), Group = ChartOfAccountGroups.Assets },
        () => new BalanceSheetAccount { Key = AccountKeys.IntangibleAssets, Name = Globalization.Strings.GetPropertyValue("IntangibleAssetsAtCost"), Group = ChartOfAccountGroups.Assets },
        () => new BalanceSheetAccount { Key = AccountKeys.IntangibleAssetsAccumulatedAmortization, Name = Globalization.Strings.GetPropertyValue("IntangibleAssetsAccumulatedAmortization"), Group = ChartOfAccountGroups.Assets },
        () => new BalanceSheetAccount { Key = AccountKeys.Investments, Name = Globalization.Strings.GetPropertyValue("InvestmentsAtCost"), Group = ChartOfAccountGroups.Assets },
        () => new BalanceSheetInterdivisionalLoan { Key = Model.Object.GetGuidByType(typeof(BalanceSheetInterdivisionalLoan)), Group = ChartOfAccountGroups.Assets },
        () => new BalanceSheetInvestmentsMarketValueIncrement { Key = Model.Object.GetGuidByType(typeof(BalanceSheetInvestmentsMarketValueIncrement)), Group = ChartOfAccountGroups.Assets },
        () => new ProfitAndLossStatementAccount { Key = AccountKeys.Depreciation, Name = Globalization.Strings.GetPropertyValue("Depreciation") },
        () => new ProfitAndLossStatementAccount { Key = AccountKeys.Amortization, Name = Globalization.Strings.GetPropertyValue("Amortization") },
        () => new ProfitAndLossStatementAccount { Key = AccountKeys.GainLossOnDisposalOfFixedAssets, Name = Globalization.Strings.GetPropertyValue("GainLossOnDisposalOfFixedAssets") },
        () => new ProfitAndLossStatementAccount { Key = AccountKeys.GainLossOnDisposalOfIntangibleAssets, Name = Globalization.Strings.GetPropertyValue("GainLossOnDisposalOfIntangibleAssets") },
        () => new ProfitAndLossStatementCapitalGainsOnInvestments { Key = Model.Object.GetGuidByType(typeof(ProfitAndLossStatementCapitalGainsOnInvestments)) },
        () => new ProfitAndLossStatementForeignExchangeGainsLosses { Key = Model.Object.GetGuidByType(typeof(ProfitAndLossStatementForeignExchangeGainsLosses)) },
        () => new ProfitAndLossStatementUnrealizedInvestmentGainsLosses { Key = Model.Object.GetGuidByType(typeof(ProfitAndLossStatementUnrealizedInvestmentGainsLosses)) },
        () => new BalanceSheetAccount { Key = AccountKeys.AccountsPayable, Name = Globalization.Strings.GetPropertyValue("AccountsPayable"), Group = ChartOfAccountGroups.Liabilities },
        () => new BalanceSheetWithholdingTaxPayableAccount { Key = Model.Object.GetGuidByType(typeof(BalanceSheetWithholdingTaxPayableAccount)), Group = ChartOfAccountGroups.Liabilities },
        () => new BalanceSheetAccount { Key = AccountKeys.TaxPayable, Name = Globalization.Strings.GetPropertyValue("TaxPayable"), Group = ChartOfAccountGroups.Liabilities },
        () => new BalanceSheetAccount { Key = AccountKeys.ExpenseClaims, Name = Globalization.Strings.GetPropertyValue("ExpenseClaims"), Group = ChartOfAccountGroups.Liabilities },
        () => new BalanceSheetAccount { Key = AccountKeys.EmployeeClearingAccount, Name = Globalization.Strings.GetPropertyValue("EmployeeClearingAccount"), Group = ChartOfAccountGroups.Liabilities },
        () => new BalanceSheetAccount { Key = AccountKeys.CapitalAccounts, Name = Globalization.Strings.GetPropertyValue("CapitalAccounts"), Group = ChartOfAccountGroups.Equity },
        () => new BalanceSheetRetainedEarningsAccount { Key = AccountKeys.RetainedEarnings, Group = ChartOfAccountGroups.Equity },
        () => new ProfitAndLossStatementAccount { Key = AccountKeys.InventorySales, Name = Globalization.Strings.GetPropertyValue("InventorySales") },
        () => new ProfitAndLossStatementAccount { Key = AccountKeys.InventoryCost, Name = Globalization.Strings.GetPropertyValue("InventoryCost") },
        () => new ProfitAndLossStatementAccount { Key = AccountKeys.InventoryWriteOffs, Name = Globalization.Strings.GetPropertyValue("InventoryWriteOffs") },
        () => new ProfitAndLossStatementAccount { Key = AccountKeys.LatePaymentFees, Name = Globalization.Strings.GetPropertyValue("LatePaymentFees") },
    ];

    // One instance of each built-in account a database, so that lines group by account.
    static readonly System.Runtime.CompilerServices.ConditionalWeakTable<ReadOnlyDatabase, IGeneralLedgerAccount[]> defaults = new();

    /// <summary>
    /// Reads the database for that file id, then lists its accounts through the overload below.
    /// </summary>
    public static IGeneralLedgerAccount[] GetAccounts(string fileId) => GetAccounts(ApplicationData.Get(fileId));

    /// <summary>
    /// The result holds the stored accounts in the order the database returns them, followed by the
    /// unreplaced built-in accounts in the order of builtIn. Example: if a business has stored its
    /// own Accounts receivable account under AccountKeys.AccountsReceivable, it gets that account
    /// in place of the built-in one, plus the other built-in accounts.
    /// </summary>
    internal static IGeneralLedgerAccount[] GetAccounts(ReadOnlyDatabase database)
    {
        // Copied into a list so the built-in accounts can be appended without touching what the
        // database returned.
        var accounts = database.OfType<IGeneralLedgerAccount>().ToList();
        // Matches on key alone, so a stored account of any type under a built-in key hides that
        // built-in account. Each check scans only the stored accounts, so built-in keys are never
        // compared with one another.
        accounts.AddRange(Defaults(database).Where(x => !accounts.Any(y => y.Key == x.Key)));
        // Returns a new array on each call. Changing it does not change the cached built-in array,
        // although both share the same built-in account instances.
        return accounts.ToArray();
    }

    /// <summary>
    /// The weak table keys on the database object itself, so the cached array lasts as long as that
    /// object, and a different database object gets its own instances. GetValue calls the factory
    /// only when no entry exists yet. Get's Suspense fallback always ends here or in a stored
    /// account, because Suspense is one of the built-in keys.
    /// </summary>
    static IGeneralLedgerAccount[] Defaults(ReadOnlyDatabase database) => defaults.GetValue(database, _ => builtIn.Select(x => x()).ToArray());

    /// <summary>The account of that key, stored or built-in; Suspense for none or a key that is no account.</summary>
    internal static IGeneralLedgerAccount Get(ReadOnlyDatabase database, Guid? key) =>
        database.SingleOrDefault<IGeneralLedgerAccount>(key)
        ?? Defaults(database).FirstOrDefault(x => x.Key == key)
        ?? Get(database, AccountKeys.Suspense);
}
