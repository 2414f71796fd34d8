/*
 * Builds the realized gains report for a period: quantity disposed, average cost, total cost,
 * consideration received and realized gain or loss per investment. General ledger realized-gain
 * entries dated inside the period, inclusive at both ends, on investment control accounts are
 * grouped per investment. The groups are ordered by code and name, each becomes one row, and a
 * total row closes the report.
 */
using System.Linq;
using ProtoBuf;
using TwoAccountsWebdotNet;
using TwoAccountsWebdotNet.Globalization;
using TwoAccountsWebdotNet.Model;
using TwoAccountsWebdotNet.Query.GeneralLedger;
using ZaldaFen.Extensions;

namespace ZaldaFen.HttpHandlers.Businesses.Business.Reports.Investments.RealizedInvestmentGainsSummary;

[ProtoContract]
internal sealed class RealizedInvestmentGainsSummaryView : Report2<TwoAccountsWebdotNet.Model.RealizedInvestmentGainsSummary>
{
    #region Overrides of Report2<RealizedInvestmentGainsSummary>

    public override string Name => Strings.RealizedInvestmentGainsLosses;
    public override BusinessTemplate ParentHandler => new RealizedInvestmentGainsSummaryList { FileID = FileID };
    public override BusinessTemplate EditHandler => new RealizedInvestmentGainsSummaryForm { FileID = FileID, Key = Key };

    public override ViewModel GetViewModel(TwoAccountsWebdotNet.Model.RealizedInvestmentGainsSummary report)
    {
        var baseCurrency = ApplicationData.Get(FileID).Single<BaseCurrency>();

        var vm = new ViewModel
        {
            Subtitle = string.Format(Strings.For_the_period_from_XXX_to_XXX, report.FromDate.ToLocalShortDisplayString(),
                report.ToDate.ToLocalShortDisplayString()),
            Columns =
            {
                new Column { Name = Strings.Qty, NumberStyle = NumberStyle.Quantity, HideTotals = true },
                new Column { Name = Strings.AverageCost, NumberStyle = NumberStyle.Currency, HideTotals = true },
                new Column { Name = Strings.TotalCost, NumberStyle = NumberStyle.Currency },
                new Column { Name = Strings.ConsiderationReceived, NumberStyle = NumberStyle.Currency },
                new Column { Name = Strings.RealizedGainsLosses, NumberStyle = NumberStyle.CurrencyParentheses, IsBold = true },
            }
        };

        ApplicationData.Get(FileID).Single<ProfitAndLossStatementCapitalGainsOnInvestments>();

        var query = new GeneralLedger(FileID);
        var realized = query.CalculateRealizedInvestmentGains().Where(x => x.Date >= report.FromDate).
            Where(x => x.Date <= report.ToDate).Where(x => x.GeneralLedgerAccount.IsControlAccountForInvestments).
            GroupBy(x => x.Investment).OrderBy(x => x.Key.GetCodeAndName());

        foreach (var grp in realized)
        {
            var row = new SimpleRow { Name = grp.Key.GetCodeAndName(), ExcludeIfZero = true };

            // Realized gain sums the base amount of only those entries that carry
            // RealizedInvestmentGains.
            var realizedGains = grp.Where(x => x.RealizedInvestmentGains is not null).Sum(x => x.BaseAmount);

            // Consideration is the negated base amount of entries with a negative quantity: an
            // entry with Qty -4 and base amount -500.00 gives 500.00.
            var consideration = grp.Where(x => x.Qty is not null).Where(x => x.Qty.Value < 0).Sum(x => x.BaseAmount) * -1;

            // Cost is derived as consideration minus gain: 500.00 less a gain of 120.00 gives a
            // total cost of 380.00.
            var total = consideration - realizedGains;

            // Only entries with a negative base amount count, negated: the -4 entry above gives 4,
            // so the average cost is 380.00 / 4 = 95.00.
            var qty = grp.Where(x => x.BaseAmount < 0).Sum(x => x.Qty ?? 0) * -1;

            // A zero quantity leaves average cost null instead of dividing by zero, and the row is
            // still added.
            decimal? averageCost = qty == 0 ? null : baseCurrency.Round(total / qty);

            row.Cells.Add(new Cell { Value = qty });
            row.Cells.Add(new Cell { Value = averageCost });
            row.Cells.Add(new Cell { Value = total });
            row.Cells.Add(new Cell { Value = consideration });
            row.Cells.Add(new Cell { Value = realizedGains });

            vm.Rows.Add(row);
        }

        vm.Rows.Add(new TotalRow());

        return vm;
    }

    #endregion
}
