/*
 * Builds the view of an inventory ABC analysis. Each inventory item with ledger lines on an
 * inventory-on-hand account inside the report's period becomes one row with quantity, average
 * cost, total cost, share of the grand total and running share. GetInventoryItemsWithValues
 * gathers the per-item totals from the general ledger. GetViewModel then sorts them by value,
 * largest first, and assigns class A, B or C by comparing the running percentage with the report's
 * ClassAPercentage and ClassBPercentage thresholds.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ProtoBuf;
using TwoAccountsWebdotNet;
using TwoAccountsWebdotNet.Globalization;
using TwoAccountsWebdotNet.Model;
using TwoAccountsWebdotNet.Query.GeneralLedger;
using ZaldaFen.Extensions;
using BaseCurrency = TwoAccountsWebdotNet.Model.BaseCurrency;

namespace ZaldaFen.HttpHandlers.Businesses.Business.Reports.InventoryABCAnalysis
{
	[ProtoContract]
	sealed class InventoryABCAnalysisView : Report2<TwoAccountsWebdotNet.Model.InventoryABCAnalysis>
	{
		public override string Name => Strings.InventoryABCAnalysis;

		public override BusinessTemplate ParentHandler => new InventoryABCAnalysisList { FileID = FileID };

		public override BusinessTemplate EditHandler => new InventoryABCAnalysisForm { FileID = FileID, Key = Key };

		public override ViewModel GetViewModel(TwoAccountsWebdotNet.Model.InventoryABCAnalysis report)
		{
			var viewModel = new ViewModel
			{
				Subtitle = string.Format(Strings.For_the_period_from_XXX_to_XXX, report.FromDate.ToLocalShortDisplayString(), report.ToDate.ToLocalShortDisplayString()),
			};

			viewModel.Columns.Add(new Column { Name = Strings.ABC_Class, HideTotals = true });
			viewModel.Columns.Add(new Column { Name = Strings.QtyOwned });
			viewModel.Columns.Add(new Column { Name = Strings.AverageCost, HideTotals = true });
			viewModel.Columns.Add(new Column { Name = Strings.TotalCost });
			viewModel.Columns.Add(new Column { Name = Strings.PercentageOfTotal, HideTotals = true });
			viewModel.Columns.Add(new Column { Name = Strings.CumulativePercentage, NumberStyle = NumberStyle.Percentage, HideTotals = true });

			var inventoryItemsWithValue = GetInventoryItemsWithValues(report);

			var totalInventoryValue = inventoryItemsWithValue.Sum(x => x.TotalValue);
			// Largest values come first, so the running total climbs fastest through the costliest
			// items, and those are the items that land in class A.
			var sortedInventoryValues = inventoryItemsWithValue.OrderByDescending(x => x.TotalValue).ToList();

			var currency = ApplicationData.Get(FileID).Single<BaseCurrency>();

			decimal cumulativeValue = 0;

			for (var i = 0; i < sortedInventoryValues.Count; i++)
			{
				var x = sortedInventoryValues[i];

				cumulativeValue += x.TotalValue;

				// Both percentages are rounded to two places, with midpoints rounded away from
				// zero. When the grand total is zero or negative, both are 0 rather than a
				// division by that total.
				var percentageOfTotal = totalInventoryValue > 0 ? Math.Round(x.TotalValue / totalInventoryValue* 100m, 2, MidpointRounding.AwayFromZero) : 0;
				var cumulativePercentage = totalInventoryValue > 0 ? Math.Round(cumulativeValue / totalInventoryValue * 100m, 2, MidpointRounding.AwayFromZero) : 0;

				var abcClass = "C";
				// Both bounds are inclusive and are tested against the rounded cumulative figure.
				// Example with ClassA 80 and ClassB 15: values 600, 300 and 100 out of 1000 give
				// running shares of 60, 90 and 100. That yields class A, then B (90 ≤ 95), then C.
				if (cumulativePercentage <= report.ClassAPercentage)
					abcClass = "A";
				else if (cumulativePercentage <= report.ClassAPercentage + report.ClassBPercentage)
					abcClass = "B";

				var name = x.ItemName;
				// A non-blank item code is put before the name, joined by " - ". Otherwise the
				// name stands alone.
				if (!string.IsNullOrWhiteSpace(x.ItemCode))
					name = x.ItemCode + " - " + x.ItemName;

				var row = new SimpleRow { Name = name};
				row.Cells.Add(new Cell { TextValue = abcClass });
				row.Cells.Add(new Cell { Value = x.QtyOwned });
				row.Cells.Add(new Cell { Value = x.AverageCost });
				row.Cells.Add(new Cell { Value = x.TotalValue });
				row.Cells.Add(new Cell { Value = percentageOfTotal });
				row.Cells.Add(new Cell { Value = cumulativePercentage });
				viewModel.Rows.Add(row);
			}

			// The totals row is added after every item row.
			viewModel.Rows.Add(new TotalRow());

			return viewModel;
		}

		/// <summary>
		/// Returns one entry per inventory item that has matching ledger lines. Items with none in
		/// the period are left out of the report entirely.
		/// </summary>
		List<InventoryItemValue> GetInventoryItemsWithValues(TwoAccountsWebdotNet.Model.InventoryABCAnalysis report)
		{
			var database = ApplicationData.Get(FileID);

			var currency = database.Single<BaseCurrency>();

			var inventoryItems = database.OfType<InventoryItem>().ToList();

			// Keeps lines on an inventory-on-hand account that name an item and fall between
			// FromDate and ToDate inclusive, then groups them by item Key. Quantity sums only
			// lines whose transaction passes IsGeneralLedgerTransaction, counting a null Qty as 0.
			// Cost sums AccountAmount over every line in the group.
			var transactions = new GeneralLedger(FileID).CalculateInventoryCostOfGoodsSold().Where(x => x.GeneralLedgerAccount.IsInventoryOnHand && x.InventoryItem != null && x.Date >= report.FromDate && x.Date <= report.ToDate).GroupBy(x => x.InventoryItem.Key).ToDictionary(g => g.Key, g => (QtyOwned: g.Where(x => x.Transaction.IsGeneralLedgerTransaction()).Sum(x => x.Qty ?? 0), TotalCost: g.Sum(x => x.AccountAmount)));

			var inventoryItemsValues = new List<InventoryItemValue>();

			foreach (var inventoryItem in inventoryItems)
			{
				(decimal QtyOwned, decimal TotalCost) value;
				if (transactions.TryGetValue(inventoryItem.Key, out value))
				{
					// Average cost is cost divided by quantity: 100 over a quantity of 4 gives 25.
					// When the quantity is zero or negative, the average is 0.
					var averageCost = value.QtyOwned > 0 ? value.TotalCost / value.QtyOwned : 0;
					inventoryItemsValues.Add(new InventoryItemValue { ItemCode = inventoryItem.ItemCode, ItemName = inventoryItem.ItemName, QtyOwned = value.QtyOwned, AverageCost = averageCost, TotalValue = value.TotalCost, Currency = currency });
				}
			}

			return inventoryItemsValues;
		}

		class InventoryItemValue
		{
			public string ItemCode { get; set; }
			public string ItemName { get; set; }
			public decimal QtyOwned { get; set; }
			public decimal AverageCost { get; set; }
			public decimal TotalValue { get; set; }
			public Currency Currency { get; set; }
		}
	}
}
