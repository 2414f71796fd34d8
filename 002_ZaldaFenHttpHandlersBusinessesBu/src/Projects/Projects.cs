/*
 * Shows each project's income, incurred costs and profit or loss in the base currency, all three
 * read from one ledger that is computed once and kept in a field. Income and profit flip the sign
 * of the summed base amounts so credits read positive; costs keep it. WriteCell turns the income
 * and costs cells into links to the lines behind them.
 */
using System;
using System.Linq;
using ProtoBuf;
using TwoAccountsWebdotNet;
using TwoAccountsWebdotNet.Globalization;
using TwoAccountsWebdotNet.Model;
using TwoAccountsWebdotNet.Query;
using TwoAccountsWebdotNet.Query.GeneralLedger;

namespace ZaldaFen.HttpHandlers.Businesses.Business.Projects;

/// <summary>
/// The Projects tab: each project's income (its lines that are no project costs, credits shown
/// positive), which opens them, its incurred costs, and what is left.
/// </summary>
[ProtoContract]
[Guid("f09df66b-ee0c-4a2e-80ab-36ec9883b3d5")]
sealed class Projects : NakedObjectsWithAutomaticRows<Project>
{
    GeneralLedgerTransaction[] ledger;

    /// <summary>
    /// Built on the first call and reused by the other columns: the ledger with inventory cost of
    /// goods sold worked out, cut to lines that have both a project and a profit and loss account.
    /// </summary>
    GeneralLedgerTransaction[] Ledger() => ledger ??= new GeneralLedger(FileID).CalculateInventoryCostOfGoodsSold().Where(x => x.Project != null && x.ProfitAndLossAccount != null).ToArray();

    [Default]
    [Guid("a221881b-89f5-4ecd-a4bf-a53f3be36662")]
    public string[] GetName(Project[] rows) => rows.Select(x => x.GetCodeAndName()).ToArray();

    /// <summary>Its income.</summary>
    [Default, Right, Bold, NakedObjectsWithColumnTotals.Sum]
    [Guid("e25f2e92-4cd1-4f0e-8f6c-75bdabf95ab8")]
    public Tuple<decimal, Currency>[] GetIncome(Project[] rows)
    {
        // A project credited 500 by sales sums to -500 and shows income of 500; GetValueOrDefault
        // below gives 0 to projects with no such lines.
        var balances = Ledger().Where(x => !x.IsProjectCost).GroupBy(x => x.Project.Key).ToDictionary(x => x.Key, x => -x.Sum(y => y.BaseAmount));
        var baseCurrency = Currencies.GetCurrencyProvider(FileID).Get();
        return rows.Select(x => Tuple.Create(balances.GetValueOrDefault(x.Key), baseCurrency)).ToArray();
    }

    /// <summary>Its costs.</summary>
    [Default, Right, Bold, NakedObjectsWithColumnTotals.Sum]
    [Guid("a2aaa7dd-2a11-4c80-a5ca-57dcbb527cbf")]
    public Tuple<decimal, Currency>[] GetIncurredCosts(Project[] rows)
    {
        var balances = Ledger().Where(x => x.IsProjectCost).GroupBy(x => x.Project.Key).ToDictionary(x => x.Key, x => x.Sum(y => y.BaseAmount));
        var baseCurrency = Currencies.GetCurrencyProvider(FileID).Get();
        return rows.Select(x => Tuple.Create(balances.GetValueOrDefault(x.Key), baseCurrency)).ToArray();
    }

    /// <summary>Income less costs.</summary>
    [Default, Right, Bold, NakedObjectsWithColumnTotals.Sum]
    [Guid("c6c3e264-87d6-48fe-a776-5387cf3dd7b3")]
    public Tuple<decimal, Currency>[] GetProfitLoss(Project[] rows)
    {
        // With 500 of income (-500) and 200 of costs (+200) the sum is -300, so the profit shows
        // 300.
        var balances = Ledger().Where(x => true).GroupBy(x => x.Project.Key).ToDictionary(x => x.Key, x => -x.Sum(y => y.BaseAmount));
        var baseCurrency = Currencies.GetCurrencyProvider(FileID).Get();
        return rows.Select(x => Tuple.Create(balances.GetValueOrDefault(x.Key), baseCurrency)).ToArray();
    }

    protected override void WriteCell(Column column, object row)
    {
        // nameof(GetIncurredCosts)[3..] drops the leading Get and gives IncurredCosts; any other
        // column gets null, so no link is opened around it.
        using (column.MergeTag == nameof(Strings.Income) ? A(new ProjectIncomeTransactions { FileID = FileID, Project = ((Project)row).Key, Referrer = ToUrl() }.ToUrl())
            : column.MergeTag == nameof(GetIncurredCosts)[3..] ? A(new ProjectIncurredCostTransactions { FileID = FileID, Project = ((Project)row).Key, Referrer = ToUrl() }.ToUrl()) : null)
            base.WriteCell(column, row);
    }
}
