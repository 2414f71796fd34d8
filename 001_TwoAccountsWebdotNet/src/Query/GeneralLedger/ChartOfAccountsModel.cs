using TwoAccountsWebdotNet.Model;
using TwoAccountsWebdotNet.Model.Master;

namespace TwoAccountsWebdotNet.Query.GeneralLedger;

/// <summary>
/// The chart of accounts as a tree: the balance sheet under its three top groups (Assets,
/// Liabilities, Equity) and the profit and loss statement. It holds the business's accounts and
/// groups, and the built-in accounts it has stored or that ledger lines post to.
/// </summary>
public class ChartOfAccountsModel
{
    public abstract class Item
    {
        public Guid Key;
        public string Name;
        public bool IsSubtotal;
    }

    public class Group : Item
    {
        public Item[] Items;
        public bool IsExpenseGroup;

        /// <summary>The accounts of the group and of the groups inside it.</summary>
        public Account[] GetAllAccounts() => Items.OfType<Account>().Concat(Items.OfType<Group>().SelectMany(x => x.GetAllAccounts())).ToArray();
    }

    public class Account : Item
    {
        public string NameWithCode;
        public bool Inactive;
    }

    public readonly Group[] BalanceSheet;
    public readonly Item[] ProfitAndLossStatement;

    public ChartOfAccountsModel(string fileId)
    {
        var database = ApplicationData.Get(fileId);
        // The accounts the statements' ledger steps post to (cost of goods sold, disposals, realized
        // gains, the revaluation of foreign currency balances) are used too.
        var used = new GeneralLedger(database).CalculateInventoryCostOfGoodsSold().DisposeFixedAssets().DisposeIntangibleAssets().CalculateRealizedInvestmentGains()
            .RevaluateForeignExchangeAccounts().SelectMany(x => new[] { x.GeneralLedgerAccount.Key, x.BalanceSheetAccount.Key }).ToHashSet();
        var stored = database.OfType<IGeneralLedgerAccount>().Select(x => x.Key).ToHashSet();
        // A business with divisions has the interdivisional loan, which the statements of a division work out.
        var divisions = database.OfType<Division>().Any();
        var accounts = GeneralLedgerAccounts.GetAccounts(database).Where(x => stored.Contains(x.Key) || used.Contains(x.Key) || (divisions && x is BalanceSheetInterdivisionalLoan)).ToArray();
        var balanceSheetGroups = database.OfType<BalanceSheetGroup>();
        var profitAndLossGroups = database.OfType<ProfitAndLossStatementGroup>();

        // An account or group that names no group (or one that is gone) sits in Assets, or at the
        // top of the profit and loss statement.
        Guid BalanceSheetParent(Guid? group) => group.HasValue && (balanceSheetGroups.Any(x => x.Key == group) || IsTop(group.Value)) ? group.Value : ChartOfAccountGroups.Assets;
        Guid? ProfitAndLossParent(Guid? group) => group.HasValue && profitAndLossGroups.Any(x => x.Key == group) ? group : null;

        Item[] BalanceSheetItems(Guid parent) => balanceSheetGroups.Where(x => BalanceSheetParent(x.Group) == parent && x.Key != parent)
            .Select(x => (Item)new Group { Key = x.Key, Name = x.GetName(), Items = BalanceSheetItems(x.Key) })
            .Concat(accounts.OfType<BalanceSheetAccount>().Where(x => BalanceSheetParent(x.Group) == parent).Select(ToAccount))
            .OrderBy(x => x.Name).ToArray();

        Item[] ProfitAndLossItems(Guid? parent) => profitAndLossGroups.Where(x => ProfitAndLossParent(x.Group) == parent && x.Key != parent)
            .Select(x => (Item)new Group { Key = x.Key, Name = x.GetName(), IsExpenseGroup = x.IsExpenseGroup, Items = ProfitAndLossItems(x.Key) })
            .Concat(accounts.OfType<ProfitAndLossStatementAccount>().Where(x => ProfitAndLossParent(x.Group) == parent).Select(ToAccount))
            .OrderBy(x => x.Name).ToArray();

        BalanceSheet = new[] { ChartOfAccountGroups.Assets, ChartOfAccountGroups.Liabilities, ChartOfAccountGroups.Equity }
            .Select(x => new Group { Key = x, Name = Globalization.Strings.GetPropertyValue(TopName(x)), Items = BalanceSheetItems(x) }).ToArray();
        ProfitAndLossStatement = ProfitAndLossItems(null);
    }

    static bool IsTop(Guid group) => group == ChartOfAccountGroups.Assets || group == ChartOfAccountGroups.Liabilities || group == ChartOfAccountGroups.Equity;

    static string TopName(Guid group) => group == ChartOfAccountGroups.Assets ? "Assets" : group == ChartOfAccountGroups.Liabilities ? "Liabilities" : "Equity";

    static Item ToAccount(BalanceSheetAccount x) => new Account { Key = x.Key, Name = x.GetName(), NameWithCode = x.GetCodeAndName(), Inactive = x.Inactive };

    static Item ToAccount(ProfitAndLossStatementAccount x) => new Account { Key = x.Key, Name = x.GetName(), NameWithCode = x.GetCodeAndName(), Inactive = x.Inactive };

    /// <summary>Every group of both statements, the top ones included.</summary>
    public Group[] GetAllGroups()
    {
        static IEnumerable<Group> All(IEnumerable<Item> items) => items.OfType<Group>().SelectMany(x => All(x.Items).Prepend(x));
        return All(BalanceSheet).Concat(All(ProfitAndLossStatement)).ToArray();
    }
}
