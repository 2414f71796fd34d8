/*
 * Builds the Summary tab's table from one pass over the statement ledger. InnerGet2 loads the
 * stored Summary settings, or defaults when none are saved. It then sums base amounts per balance
 * sheet account and per profit and loss account into two dictionary fields. WriteGroup and
 * WriteItem walk the chart of accounts recursively and read those sums through Balance, so they
 * depend on InnerGet2 having filled them first. Each account's balance links to a
 * GeneralLedgerAccountView that covers the same period and basis.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using TwoAccountsWebdotNet;
using TwoAccountsWebdotNet.Globalization;
using TwoAccountsWebdotNet.Model.Master;
using TwoAccountsWebdotNet.Query.GeneralLedger;
using ZaldaFen.Extensions;

namespace ZaldaFen.HttpHandlers.Businesses.Business.Summary;

/// <summary>
/// The Summary tab: the balance sheet's accounts with their balances (assets as debits,
/// liabilities and equity as credits), then the profit and loss accounts with theirs over the
/// period (income as credits, the accounts of expense groups as debits) and the net profit.
/// Each balance opens its ledger lines. BusinessSummaryForm sets the period, cash basis, codes,
/// zero balances and the groups shown as their total alone.
/// </summary>
[ProtoBuf.ProtoContract]
internal sealed class BusinessSummaryView : BusinessTemplate
{
    /// <summary>
    /// Set per request in InnerGet2 and read by the rendering helpers; the dictionaries hold raw
    /// sums, and the display sign is applied only in Balance.
    /// </summary>
    Model.Summary settings;
    Dictionary<Guid, decimal> balanceSheet, profitAndLoss;

    internal override string GetTitle() => Strings.Summary;

    protected override void InnerGet2()
    {
        // The settings are one record whose key comes from its type; the same key goes to
        // BusinessSummaryForm, so the form edits this record.
        var key = Model.Object.GetGuidByType(typeof(Model.Summary));
        settings = ApplicationData.Get(FileID).SingleOrDefault<Model.Summary>(key) ?? new Model.Summary();
        // Both bounds stay null unless a specified period is switched on, meaning all lines are
        // included.
        DateTime? from = settings.ShowBalancesForSpecifiedPeriod ? settings.FromDate : null, to = settings.ShowBalancesForSpecifiedPeriod ? settings.ToDate : null;
        // Lines after To are dropped for both statements. Earlier lines are kept because balance
        // sheet balances are cumulative; only the profit and loss sums below apply From.
        var lines = GeneralLedgerAccountView.GetGeneralLedger(FileID, settings.ShowBalancesOnCashBasis, from, to)
            .Where(x => x.Transaction?.IsGeneralLedgerTransaction() != false && (to == null || x.Date <= to)).ToArray();
        balanceSheet = lines.GroupBy(x => x.BalanceSheetAccount.Key).ToDictionary(x => x.Key, x => x.Sum(y => y.BaseAmount));
        profitAndLoss = lines.Where(x => x.ProfitAndLossAccount != null && (from == null || x.Date >= from))
            .GroupBy(x => x.ProfitAndLossAccount.Key).ToDictionary(x => x.Key, x => x.Sum(y => y.BaseAmount));

        using (Div(@class: "mb-4 print:hidden"))
        using (A(new BusinessSummaryForm { FileID = FileID, Key = key, Referrer = ToUrl() }.ToUrl(), @class: "btn btn-default"))
            Write(Strings.Edit);
        if (from.HasValue || to.HasValue)
            using (Div())
                Write(WebUtility.HtmlEncode($"{from?.ToLocalShortDisplayString()} — {to?.ToLocalShortDisplayString()}"));
        var chart = new ChartOfAccountsModel(FileID);
        using (Table(@class: "table"))
        {
            // Assets get sign 1 and every other balance sheet group gets -1, so credits read
            // positive: a liability whose lines sum to -500 shows 500.
            foreach (var group in chart.BalanceSheet)
                WriteGroup(group, group.Key == ChartOfAccountGroups.Assets ? 1 : -1, true, from, to, 0);
            if (chart.ProfitAndLossStatement.Length > 0)
            {
                using (Tr())
                using (Th(colspan: 2))
                    Write(Strings.ProfitAndLossStatement);
                var items = chart.ProfitAndLossStatement;
                foreach (var item in items)
                    WriteItem(item, item is ChartOfAccountsModel.Group { IsExpenseGroup: true } ? 1 : -1, false, from, to, 1);
                using (Tr(@class: "font-bold"))
                {
                    using (Td())
                        Write(Strings.NetProfitLoss);
                    using (Td(style: "text-align: right"))
                        Write((-profitAndLoss.Values.Sum()).ToNumberString());
                }
            }
        }
    }

    /// <summary>
    /// A group's balance is the sum of its accounts' balances under the same sign; an account with
    /// no lines counts as 0.
    /// </summary>
    decimal Balance(ChartOfAccountsModel.Item item, int sign, bool isBalanceSheet) => item switch
    {
        ChartOfAccountsModel.Group group => group.GetAllAccounts().Sum(x => Balance(x, sign, isBalanceSheet)),
        _ => sign * (isBalanceSheet ? balanceSheet : profitAndLoss).GetValueOrDefault(item.Key),
    };

    void WriteGroup(ChartOfAccountsModel.Group group, int sign, bool isBalanceSheet, DateTime? from, DateTime? to, int depth)
    {
        // A collapsed group shows its total on its heading row, with no items and no closing total
        // row.
        var collapsed = settings.GroupsToCollapse?.Contains(group.Key) == true;
        using (Tr(@class: "font-bold"))
        {
            using (Td(style: $"padding-left: {depth * 20}px"))
                Write(WebUtility.HtmlEncode(group.Name));
            using (Td(style: "text-align: right"))
                if (collapsed)
                    Write(Balance(group, sign, isBalanceSheet).ToNumberString());
        }
        if (collapsed)
            return;
        foreach (var item in group.Items)
            WriteItem(item, group.IsExpenseGroup ? 1 : sign, isBalanceSheet, from, to, depth + 1);
        using (Tr(@class: "font-bold"))
        {
            using (Td(style: $"padding-left: {depth * 20}px"))
                Write(WebUtility.HtmlEncode($"{Strings.Total} — {group.Name}"));
            using (Td(style: "text-align: right"))
                Write(Balance(group, sign, isBalanceSheet).ToNumberString());
        }
    }

    void WriteItem(ChartOfAccountsModel.Item item, int sign, bool isBalanceSheet, DateTime? from, DateTime? to, int depth)
    {
        if (item is ChartOfAccountsModel.Group group)
        {
            WriteGroup(group, sign, isBalanceSheet, from, to, depth);
            return;
        }
        var account = (ChartOfAccountsModel.Account)item;
        // Balance is computed before the zero check so that the check uses the signed, displayed
        // value.
        var balance = Balance(account, sign, isBalanceSheet);
        // Suspense shows only when something is in it; an inactive account only with a balance.
        if (balance == 0 && (settings.ExcludeZeroBalances || account.Inactive || account.Key == AccountKeys.Suspense))
            return;
        using (Tr())
        {
            using (Td(style: $"padding-left: {depth * 20}px"))
                Write(WebUtility.HtmlEncode(settings.AccountCodes ? account.NameWithCode : account.Name));
            // The balance sheet drill-down leaves From unset and runs up to To, while the profit
            // and loss drill-down uses From to To, matching how each balance was summed.
            using (Td(style: "text-align: right"))
            using (A(new GeneralLedgerAccountView
            {
                FileID = FileID,
                BalanceSheetAccount = isBalanceSheet ? account.Key : null,
                ProfitAndLossAccount = isBalanceSheet ? null : account.Key,
                CashBasis = settings.ShowBalancesOnCashBasis,
                From = isBalanceSheet ? null : from,
                To = to,
                Referrer = ToUrl(),
            }.ToUrl()))
                Write(balance.ToNumberString());
        }
    }
}
