/*
 * Builds the investment summary report as at one date: quantity held, average cost and total cost
 * per investment. It adds market price, market value and unrealized gain when any market price
 * exists on or before that date. Holdings come from the general ledger's realized-gain entries up
 * to the report date on investment control accounts, grouped per investment in code-and-name
 * order.
 */
using System.Linq;
using ProtoBuf;
using TwoAccountsWebdotNet;
using TwoAccountsWebdotNet.Globalization;
using TwoAccountsWebdotNet.Model;
using TwoAccountsWebdotNet.Query.GeneralLedger;
using ZaldaFen.Extensions;

namespace ZaldaFen.HttpHandlers.Businesses.Business.Reports.Investments.InvestmentSummary;

[ProtoContract]
internal sealed class InvestmentSummaryView : Report2<TwoAccountsWebdotNet.Model.InvestmentSummary>
{
    #region Overrides of Report2<InvestmentSummary>

    public override string Name => Strings.InvestmentSummary;
    public override BusinessTemplate ParentHandler => new InvestmentSummaryList { FileID = FileID };
    public override BusinessTemplate EditHandler => new InvestmentSummaryForm { FileID = FileID, Key = Key };

    public override ViewModel GetViewModel(TwoAccountsWebdotNet.Model.InvestmentSummary report)
    {
        // Qty and the per-unit average cost hide totals, since summing them across investments
        // gives no meaningful figure.
        var vm = new ViewModel
        {
            Subtitle = string.Format(Strings.As_at_XXX, report.Date.ToLocalShortDisplayString()),
            Columns =
            {
                new Column { Name = Strings.Qty, NumberStyle = NumberStyle.Quantity, HideTotals = true },
                new Column { Name = Strings.AverageCost, NumberStyle = NumberStyle.CurrencyParentheses, HideTotals = true },
                new Column { Name = Strings.TotalCost, NumberStyle = NumberStyle.CurrencyParentheses, IsBold = true }
            },
            Footer = report.Footer,
        };

        // Only prices on or before the report date count, keyed by investment id; when one
        // investment has several, the latest by date is used.
        var marketPrices = ApplicationData.Get(FileID).OfType<InvestmentMarketPrice>()
            .Where(x => x.Investment is not null).Where(x => x.Date <= report.Date)
            .GroupBy(x => x.Investment).ToDictionary(x => x.Key!.Value, x => x.OrderByDescending(p => p.Date).First());

        // The three market columns are added only when at least one price qualifies, and every row
        // then supplies three extra cells so it stays aligned with them.
        if (marketPrices.Any())
        {
            vm.Columns.Add(new Column
            {
                Name = Strings.MarketPrice,
                NumberStyle = NumberStyle.CurrencyParentheses,
                HideTotals = true
            });
            vm.Columns.Add(new Column
                { Name = Strings.MarketValue, NumberStyle = NumberStyle.CurrencyParentheses });
            vm.Columns.Add(new Column
                { Name = Strings.UnrealizedGains, NumberStyle = NumberStyle.CurrencyParentheses, IsBold = true });
        }

        var baseCurrency = ApplicationData.Get(FileID).Single<BaseCurrency>();

        var query = new GeneralLedger(FileID);
        // Entries dated after the report date are dropped, so quantities and costs reflect
        // holdings as at that date.
        var realized = query.CalculateRealizedInvestmentGains().Where(x => x.Date <= report.Date).
            Where(x => x.GeneralLedgerAccount.IsControlAccountForInvestments).GroupBy(x => x.Investment).
            OrderBy(x => x.Key.GetCodeAndName());

        foreach (var grp in realized)
        {
            var row = new SimpleRow { Name = grp.Key.GetCodeAndName(), ExcludeIfZero = true };

            var qty = grp.Sum(x => x.Qty ?? 0);

            // Investments with a net quantity of zero get no row, which also keeps the division
            // below from dividing by zero.
            if (qty != 0)
            {
                var total = grp.Sum(x => x.BaseAmount);

                // Total cost 1,234.00 over 10 units gives an average cost of 123.40, rounded in
                // base currency.
                var averageCost = baseCurrency.Round(total / qty);

                row.Cells.Add(new Cell { Value = qty });
                row.Cells.Add(new Cell { Value = averageCost });
                row.Cells.Add(new Cell { Value = total });

                if (marketPrices.Any())
                {
                    // These stay null when the investment has no qualifying price or the price has
                    // no base-currency value, so the row still fills the market columns with empty
                    // cells.
                    decimal? marketPrice = null;
                    decimal? marketValue = null;
                    var unrealized = (decimal?)null;

                    if (marketPrices.TryGetValue(grp.Key.Key, out var price))
                    {
                        marketPrice = price.GetMarketPriceInBaseCurrency(baseCurrency);

                        if (marketPrice is not null)
                        {
                            // Market value is rounded before the gain is taken: 10 units at 150.00
                            // give 1,500.00, and with a total cost of 1,234.00 the unrealized gain
                            // is 266.00.
                            marketValue = baseCurrency.Round(qty * marketPrice.Value);

                            unrealized = marketValue - total;
                        }
                    }

                    row.Cells.Add(new Cell { Value = marketPrice });
                    row.Cells.Add(new Cell { Value = marketValue });
                    row.Cells.Add(new Cell { Value = unrealized });
                }

                vm.Rows.Add(row);
            }
        }

        // The total row is added after every investment row.
        vm.Rows.Add(new TotalRow());

        return vm;
    }

    #endregion
}
