/*
 * Builds the unrealized investment gains report, with one row per investment, from general ledger
 * entries dated on or before the report's end date. GetViewModel first defines eight columns. For
 * each investment it then works out quantity, prices, cost and revaluation figures, and adds one
 * cell per column in the same order. ParentHandler links back to the report list, and EditHandler
 * opens the edit form for the same file and report key.
 */
using System;
using System.Linq;
using ProtoBuf;
using TwoAccountsWebdotNet;
using TwoAccountsWebdotNet.Globalization;
using TwoAccountsWebdotNet.Query.GeneralLedger;
using TwoAccountsWebdotNet.Model;
using ZaldaFen.Extensions;

namespace ZaldaFen.HttpHandlers.Businesses.Business.Reports.Investments.UnrealizedInvestmentGainsSummary
{
    [ProtoContract]
    internal sealed class UnrealizedInvestmentGainsSummaryView : Report2<Model.UnrealizedInvestmentGainsSummary>
    {
        public override string Name
        {
            get
            {
                return Strings.UnrealizedInvestmentGainsLosses;
            }
        }

        public override BusinessTemplate ParentHandler
        {
            get
            {
                return new UnrealizedInvestmentGainsSummaryList { FileID = FileID };
            }
        }

        public override BusinessTemplate EditHandler
        {
            get
            {
                return new UnrealizedInvestmentGainsSummaryForm { FileID = FileID, Key = Key };
            }
        }

        public override ViewModel GetViewModel(Model.UnrealizedInvestmentGainsSummary report)
        {
            var baseCurrency = ApplicationData.Get(FileID).Single<BaseCurrency>();

            var viewModel = new ViewModel();

            viewModel.Subtitle = string.Format(Strings.For_the_period_from_XXX_to_XXX, report.FromDate.ToLocalShortDisplayString(), report.ToDate.ToLocalShortDisplayString());

            // The cells added below must follow this column order; HideTotals turns off totals for
            // the quantity column and the per-unit price columns.
            viewModel.Columns.Add(new Column { Name = Strings.Qty, NumberStyle = NumberStyle.Quantity, HideTotals = true });
            viewModel.Columns.Add(new Column { Name = Strings.MarketPrice, NumberStyle = NumberStyle.Currency, HideTotals = true });
            viewModel.Columns.Add(new Column { Name = Strings.MarketValue, NumberStyle = NumberStyle.Currency });
            viewModel.Columns.Add(new Column { Name = Strings.AverageCost, NumberStyle = NumberStyle.CurrencyParentheses, HideTotals = true });
            viewModel.Columns.Add(new Column { Name = Strings.TotalCost, NumberStyle = NumberStyle.CurrencyParentheses });
            viewModel.Columns.Add(new Column { Name = Strings.OpeningUnrealizedGainsLosses, NumberStyle = NumberStyle.CurrencyParentheses });
            viewModel.Columns.Add(new Column { Name = Strings.IncrementsOrDecrementsForThePeriod, NumberStyle = NumberStyle.CurrencyParentheses, IsBold = true });
            viewModel.Columns.Add(new Column { Name = Strings.ClosingUnrealizedGainsLosses, NumberStyle = NumberStyle.CurrencyParentheses });

            // Only entries posted to an investments control account or to the file's market value
            // increment account are kept, so market value includes both cost postings and
            // revaluation postings.
            var marketValueIncrement = ApplicationData.Get(FileID).Single<BalanceSheetInvestmentsMarketValueIncrement>();

            // Grouping by investment and sorting by its code and name fixes the row order.
            foreach (var rows in new GeneralLedger(FileID).CalculateRealizedInvestmentGains().Where(x => x.Date <= report.ToDate).Where(x => x.GeneralLedgerAccount.IsControlAccountForInvestments || x.GeneralLedgerAccount.Key == marketValueIncrement.Key).GroupBy(x => x.Investment).OrderBy(x => x.Key.GetCodeAndName()))
            {
                var row = new SimpleRow { Name = rows.Key.GetCodeAndName(), ExcludeIfZero = true };

                var qty = rows.Sum(x => x.Qty ?? decimal.Zero);
                var marketValue = rows.Sum(x => x.BaseAmount);
                // Per-unit prices are null when quantity is zero, which avoids dividing by zero;
                // for example, 10 units worth 1200 give a market price of 120, rounded by the base
                // currency.
                var marketPrice = qty == decimal.Zero ? (decimal?)null : baseCurrency.Round(marketValue / qty);
                // Cost leaves out InvestmentRevaluation postings, so closing equals the sum of
                // revaluations up to the end date and always matches opening plus increment.
                var totalCost = rows.Where(x => !(x.Transaction is Model.InvestmentRevaluation)).Sum(x => x.BaseAmount);
                var averageCost = qty == decimal.Zero ? (decimal?)null : baseCurrency.Round(totalCost / qty);
                var closing = marketValue - totalCost;
                // Revaluations dated before FromDate make up the opening figure, and those from
                // FromDate on make up the increment; for example, 150 and then 50 give opening
                // 150, increment 50 and closing 200.
                var opening = rows.Where(x => x.Date < report.FromDate).Where(x => x.Transaction is Model.InvestmentRevaluation).Sum(x => x.BaseAmount);
                var increment = rows.Where(x => x.Date >= report.FromDate).Where(x => x.Transaction is Model.InvestmentRevaluation).Sum(x => x.BaseAmount);

                row.Cells.Add(new Cell { Value = qty });
                row.Cells.Add(new Cell { Value = marketPrice });
                row.Cells.Add(new Cell { Value = marketValue });
                row.Cells.Add(new Cell { Value = averageCost });
                row.Cells.Add(new Cell { Value = totalCost });
                row.Cells.Add(new Cell { Value = opening });
                row.Cells.Add(new Cell { Value = increment });
                row.Cells.Add(new Cell { Value = closing });
                viewModel.Rows.Add(row);
            }

            // A single TotalRow follows all the investment rows.
            viewModel.Rows.Add(new TotalRow());

            return viewModel;
        }
    }
}
