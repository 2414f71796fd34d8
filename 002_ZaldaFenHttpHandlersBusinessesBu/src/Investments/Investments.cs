/*
 * Builds the investment columns from one ledger with realized gains worked out, cut to lines that
 * name an investment and computed once per instance. Quantity and cost come from the investments
 * control account. Realized gains come from the profit and loss side of the gain lines, and
 * unrealized gains from the revaluation lines off profit and loss. Each sum is per investment key,
 * with zero where no lines match. A button above the table opens the revaluations list.
 */
using System;
using System.Linq;
using ProtoBuf;
using TwoAccountsWebdotNet;
using TwoAccountsWebdotNet.Globalization;
using TwoAccountsWebdotNet.Model;
using TwoAccountsWebdotNet.Query;
using TwoAccountsWebdotNet.Query.GeneralLedger;
using ZaldaFen.HttpHandlers.Businesses.Business.InvestmentRevaluations;

namespace ZaldaFen.HttpHandlers.Businesses.Business.Investments;

/// <summary>
/// The Investments tab: each investment's quantity held, its cost (after the realized gains of
/// its sales), the gains its sales realized, and its market value increment from revaluations.
/// </summary>
[ProtoContract]
[Guid("eb25836f-9f27-42d3-9656-a2dc73521d1a")]
sealed class Investments : NakedObjectsWithAutomaticRows<Investment>
{
    /// <summary>
    /// Cache for Ledger(), shared by every column of this instance.
    /// </summary>
    GeneralLedgerTransaction[] ledger;

    GeneralLedgerTransaction[] Ledger() => ledger ??= new GeneralLedger(FileID).CalculateRealizedInvestmentGains().Where(x => x.Investment != null).ToArray();

    protected override void OnHeaderSection(Context context)
    {
        // The button is hidden when printing and is written before the base header.
        using (Div(@class: "mb-4 print:hidden"))
        using (A(new InvestmentRevaluations.InvestmentRevaluations { FileID = FileID, Referrer = ToUrl() }.ToUrl(), @class: "btn btn-default"))
            Write(Strings.GetPropertyValue(nameof(InvestmentRevaluations)));
        base.OnHeaderSection(context);
    }

    [Default]
    [Guid("69bc144f-c993-4566-b9fe-5ca90f02c75f")]
    public string[] GetName(Investment[] rows) => rows.Select(x => x.GetCodeAndName()).ToArray();

    [Default, Right]
    [Guid("7d801474-1582-4108-a677-becb6a37fc75")]
    public decimal[] GetQty(Investment[] rows)
    {
        // Only control account lines that carry a quantity count, so lines without one add nothing
        // instead of failing on Qty.Value.
        var qty = Ledger().Where(x => x.GeneralLedgerAccount.IsControlAccountForInvestments && x.Qty.HasValue).GroupBy(x => x.Investment.Key).ToDictionary(x => x.Key, x => x.Sum(y => y.Qty.Value));
        return rows.Select(x => qty.GetValueOrDefault(x.Key)).ToArray();
    }

    /// <summary>The cost of what is held.</summary>
    [Default, Right, Bold, NakedObjectsWithColumnTotals.Sum]
    [Guid("c65e21fc-8d2f-424c-a047-daa9400c7bfe")]
    public Tuple<decimal, Currency>[] GetAtCost(Investment[] rows)
    {
        // All control account lines count toward cost, with or without a quantity.
        var balances = Ledger().Where(x => x.GeneralLedgerAccount.IsControlAccountForInvestments).GroupBy(x => x.Investment.Key).ToDictionary(x => x.Key, x => x.Sum(y => y.BaseAmount));
        var baseCurrency = Currencies.GetCurrencyProvider(FileID).Get();
        return rows.Select(x => Tuple.Create(balances.GetValueOrDefault(x.Key), baseCurrency)).ToArray();
    }

    /// <summary>What the sales gained over the average cost of what they sold.</summary>
    [Default, Right, Bold, NakedObjectsWithColumnTotals.Sum]
    [Guid("96c78488-e00f-4df8-a12f-0d351ac2bec1")]
    public Tuple<decimal, Currency>[] GetRealizedGains(Investment[] rows)
    {
        // Gain lines posted to profit and loss are credits for a gain, so the sum is negated: a
        // credit of −200 shows as 200.
        var balances = Ledger().Where(x => x.RealizedInvestmentGains.HasValue && x.ProfitAndLossAccount != null).GroupBy(x => x.Investment.Key).ToDictionary(x => x.Key, x => -x.Sum(y => y.BaseAmount));
        var baseCurrency = Currencies.GetCurrencyProvider(FileID).Get();
        return rows.Select(x => Tuple.Create(balances.GetValueOrDefault(x.Key), baseCurrency)).ToArray();
    }

    /// <summary>What the revaluations added to the market value.</summary>
    [Default, Right, Bold, NakedObjectsWithColumnTotals.Sum]
    [Guid("932797d3-7caf-4d19-a726-b1c217cda517")]
    public Tuple<decimal, Currency>[] GetUnrealizedGains(Investment[] rows)
    {
        // Revaluation lines not on a profit and loss account are summed as posted, without the
        // negation that realized gains get.
        var balances = Ledger().Where(x => x.Transaction is InvestmentRevaluation && x.ProfitAndLossAccount == null).GroupBy(x => x.Investment.Key).ToDictionary(x => x.Key, x => x.Sum(y => y.BaseAmount));
        var baseCurrency = Currencies.GetCurrencyProvider(FileID).Get();
        return rows.Select(x => Tuple.Create(balances.GetValueOrDefault(x.Key), baseCurrency)).ToArray();
    }
}

/// <summary>The form of an investment.</summary>
[ProtoContract]
sealed class InvestmentForm : NakedVueForm<Investment>
{
}
