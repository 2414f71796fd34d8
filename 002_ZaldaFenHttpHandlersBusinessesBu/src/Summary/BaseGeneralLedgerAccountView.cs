using System;
using System.Collections.Generic;
using System.Linq;
using TwoAccountsWebdotNet;
using TwoAccountsWebdotNet.Globalization;
using TwoAccountsWebdotNet.Model.Master;
using TwoAccountsWebdotNet.Query;
using TwoAccountsWebdotNet.Query.GeneralLedger;
using ZaldaFen.Attributes;
using ZaldaFen.Extensions;

namespace ZaldaFen.HttpHandlers.Businesses.Business.Summary;

/// <summary>
/// The ledger lines behind one balance of a statement (the Summary tab, the balance sheet, the
/// profit and loss statement, the trial balance): those of a balance sheet account up to To, or
/// of a profit and loss account from From to To, of a division when one is given, on cash basis
/// when asked. Each statement has its own subclass (TSelf), so that its drill-down has its URL.
/// </summary>
internal abstract class BaseGeneralLedgerAccountView<TSelf> : TransactionViewer where TSelf : BaseGeneralLedgerAccountView<TSelf>, new()
{
    [InheritedProtoMember(310)] public Guid? BalanceSheetAccount;
    [InheritedProtoMember(311)] public Guid? ProfitAndLossAccount;
    [InheritedProtoMember(312)] public bool CashBasis;
    /// <summary>None is from the first line.</summary>
    [InheritedProtoMember(313)] public DateTime? From;
    /// <summary>None is to the last line.</summary>
    [InheritedProtoMember(314)] public DateTime? To;
    [InheritedProtoMember(315)] public Guid? Division;

    internal override string GetTitle()
    {
        var account = GeneralLedgerAccounts.GetAccounts(FileID).FirstOrDefault(x => x.Key == (BalanceSheetAccount ?? ProfitAndLossAccount));
        return string.Join(" — ", new[] { account?.GetName(), From?.ToLocalShortDisplayString(), To?.ToLocalShortDisplayString() }.Where(x => !string.IsNullOrWhiteSpace(x)));
    }

    /// <summary>The amounts are in the base currency, as the statements' balances are.</summary>
    protected override bool ShowBaseAmount() => true;

    /// <summary>
    /// Credits read positive where the statements show them so: on the accounts of liabilities
    /// and equity, and on the profit and loss accounts outside the expense groups.
    /// </summary>
    protected override bool MultipleByOne()
    {
        var chart = new ChartOfAccountsModel(FileID);
        if (BalanceSheetAccount.HasValue)
            return !chart.BalanceSheet.Single(x => x.Key == ChartOfAccountGroups.Assets).GetAllAccounts().Any(x => x.Key == BalanceSheetAccount);
        return !chart.GetAllGroups().Where(x => x.IsExpenseGroup).SelectMany(x => x.GetAllAccounts()).Any(x => x.Key == ProfitAndLossAccount);
    }

    /// <summary>
    /// The ledger a statement sums: with the lines the statements' ledger steps add (cost of goods
    /// sold, disposals, realized gains, the foreign exchange revaluation of the period), and with
    /// receivables and payables turned to cash basis when asked.
    /// </summary>
    internal static GeneralLedger GetGeneralLedger(string fileId, bool cashBasis, DateTime? from, DateTime? to)
    {
        var ledger = new GeneralLedger(fileId).CalculateInventoryCostOfGoodsSold().DisposeFixedAssets().DisposeIntangibleAssets().CalculateRealizedInvestmentGains();
        if (cashBasis)
        {
            var dates = new[] { from?.AddDays(-1), to }.Where(x => x.HasValue).Select(x => x.Value).ToArray();
            ledger = ledger.AutomaticallyMatchSalesInvoices().AutomaticallyMatchPurchaseInvoices().ConvertSalesInvoicesToCashBasis2(dates).ConvertPurchaseInvoicesToCashBasis2(dates);
        }
        return ledger.RevaluateForeignExchangeAccounts(from, to ?? DateTime.MaxValue);
    }

    protected override IEnumerable<GeneralLedgerTransaction> GetTransactions() => GetGeneralLedger(FileID, CashBasis, From, To)
        // Delivery notes' lines carry quantities only.
        .Where(x => x.Transaction?.IsGeneralLedgerTransaction() != false)
        .Where(x => BalanceSheetAccount == null || x.BalanceSheetAccount.Key == BalanceSheetAccount)
        .Where(x => ProfitAndLossAccount == null || x.ProfitAndLossAccount?.Key == ProfitAndLossAccount)
        .Where(x => (From == null || x.Date >= From) && (To == null || x.Date <= To))
        .Where(x => Division == null || x.Division?.Key == Division);
}

/// <summary>The ledger lines behind a balance of the Summary tab.</summary>
[ProtoBuf.ProtoContract]
internal sealed class GeneralLedgerAccountView : BaseGeneralLedgerAccountView<GeneralLedgerAccountView>
{
}
