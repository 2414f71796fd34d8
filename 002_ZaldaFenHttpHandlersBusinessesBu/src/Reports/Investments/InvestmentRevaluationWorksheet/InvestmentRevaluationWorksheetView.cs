/*
 * Builds the investment revaluation worksheet. Ledger entries up to the report date are grouped by
 * investment to give a book value and a quantity. The latest market price times the quantity gives
 * a recalculated value, and its difference from book value is the unrealized gain. Non-zero gains
 * become lines of a new InvestmentRevaluation, which is serialized with protobuf and attached to a
 * button that opens a prefilled InvestmentRevaluationForm.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using ProtoBuf;
using TwoAccountsWebdotNet;
using TwoAccountsWebdotNet.Model;
using TwoAccountsWebdotNet.Globalization;
using ZaldaFen.Extensions;
using ZaldaFen.HttpHandlers.Businesses.Business.InvestmentRevaluations;
using TwoAccountsWebdotNet.Query.GeneralLedger;

namespace ZaldaFen.HttpHandlers.Businesses.Business.Reports.Investments.InvestmentRevaluationWorksheet
{
	[ProtoContract()]
	sealed class InvestmentRevaluationWorksheetView : Report2<TwoAccountsWebdotNet.Model.InvestmentRevaluationWorksheet>
	{
		public override string Name
		{
			get
			{
				return Strings.InvestmentRevaluationWorksheet;
			}
		}

		public override BusinessTemplate ParentHandler
		{
			get
			{
				return new InvestmentRevaluationWorksheetList() { FileID = FileID };
			}
		}

		public override BusinessTemplate EditHandler
		{
			get
			{
				return new InvestmentRevaluationWorksheetForm()
				{
					FileID = FileID,
					Key = Key,
				};
			}
		}

		public override ViewModel GetViewModel(TwoAccountsWebdotNet.Model.InvestmentRevaluationWorksheet report)
		{
			ToUrl();

			var vm = new ViewModel();
			vm.Subtitle = string.Format(Strings.As_at_XXX, report.Date.ToLocalShortDisplayString());
			vm.Columns.Add(new Column()
			{
				Name = Strings.CurrentValue,
				NumberStyle = NumberStyle.CurrencyParentheses,
			});
			vm.Columns.Add(new Column()
			{
				Name = Strings.Qty,
				NumberStyle = NumberStyle.Quantity,
			});
			vm.Columns.Add(new Column()
			{
				Name = Strings.MarketPrice,
				NumberStyle = NumberStyle.CurrencyParentheses,
			});
			vm.Columns.Add(new Column()
			{
				Name = Strings.RecalculatedValue,
				NumberStyle = NumberStyle.CurrencyParentheses,
			});
			vm.Columns.Add(new Column()
			{
				Name = Strings.UnrealizedGains,
				NumberStyle = NumberStyle.CurrencyParentheses,
				IsBold = true,
			});

			var investmentMarketValueIncrement = ApplicationData.Get(FileID).Single<BalanceSheetInvestmentsMarketValueIncrement>();
			var baseCurrency = ApplicationData.Get(FileID).Single<BaseCurrency>();
			// Takes entries from investment control accounts and the market value increment
			// account, after CalculateRealizedInvestmentGains, and groups them by investment so
			// each group's sums give book value and quantity.
			var groups = new GeneralLedger(FileID)

			.CalculateRealizedInvestmentGains()
			.Where(x => x.Date <= report.Date)
			.Where(x => x.GeneralLedgerAccount.IsControlAccountForInvestments || x.GeneralLedgerAccount.Key == investmentMarketValueIncrement.Key)

			.GroupBy(x => x.Investment);

			// Keeps the latest price per investment on or before the report date.
			var dictionary = ApplicationData.Get(FileID).OfType<InvestmentMarketPrice>()

			.Where(x => x.Investment.HasValue)
			.Where(x => x.Date <= report.Date)

			.GroupBy(x => x.Investment)
			.ToDictionary(x => x.Key.Value, x => x.OrderByDescending(y => y.Date).First());

			var lines = new List<InvestmentRevaluation.Line>();
			// Rows are sorted by the same code-and-name text used as the row label.
			foreach (var group in groups.OrderBy(x => x.Key.GetCodeAndName()))
			{
				var row = new SimpleRow()
				{
					Name = group.Key.GetCodeAndName(),
					ExcludeIfZero = true,
				};

				var bookValue = group.Sum(x => x.BaseAmount);
				// Entries without a quantity count as zero.
				var qty = group.Sum(x => x.Qty.GetValueOrDefault());

				decimal? marketPrice = null;
				decimal? recalculatedValue = null;
				decimal? investmentGains = null;
				InvestmentMarketPrice price;

				// With no price on or before the report date, or no price in base currency, the
				// price, value and gain stay null and no revaluation line is added.
				if (dictionary.TryGetValue(group.Key.Key, out price))
				{
					marketPrice = price.GetMarketPriceInBaseCurrency(baseCurrency);
					if (marketPrice.HasValue)
					{
						// Example: price 12.50 and quantity 100 round to 1250.00; with a book
						// value of 1000, the gain is 250.
						recalculatedValue = baseCurrency.Round(marketPrice.Value * qty);
						investmentGains = recalculatedValue - bookValue;
					}
				}

				if (investmentGains.HasValue && investmentGains.Value != 0M)
				{
					lines.Add(new InvestmentRevaluation.Line() { Investment = group.Key.Key, UnrealizedGains = investmentGains.Value });
				}

				// The cells are added in the order of the five columns declared above.
				row.Cells.Add(new Cell() { Value = bookValue });
				row.Cells.Add(new Cell() { Value = qty });
				row.Cells.Add(new Cell() { Value = marketPrice });
				row.Cells.Add(new Cell() { Value = recalculatedValue });
				row.Cells.Add(new Cell() { Value = investmentGains });

				vm.Rows.Add(row);
			}
			vm.Rows.Add(new TotalRow());

			// The button appears only when at least one investment has a non-zero gain.
			if (lines.Any())
			{
				var rev = new InvestmentRevaluation();
				rev.Date = report.Date;
				rev.Lines = lines.ToArray();

				// The revaluation is dated at the report date and serialized to bytes as the
				// button's Data. The form's Referrer points back to this report.
				using (var stream = new MemoryStream())
				{
					Serializer.Serialize<InvestmentRevaluation>(stream, rev);
					vm.CustomButton = new FormButton()
					{
						Name = Strings.NewInvestmentRevaluation,
						HttpHandler = new InvestmentRevaluationForm()
						{
							FileID = FileID,
							Referrer = ToUrl(),
						},
						Data = stream.ToArray(),
					};
				}
			}

			return vm;
		}
	}
}
