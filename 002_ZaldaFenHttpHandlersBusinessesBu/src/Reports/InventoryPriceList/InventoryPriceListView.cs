/*
 * Shows an inventory price list report as item names, each with its default sale price. A
 * secondary button starts a new sales quote whose Source is this price list's Key.
 * GetInventoryItems does the item selection; it is static and takes the file ID as a parameter.
 */
using System.Collections.Generic;
using System.Linq;
using ProtoBuf;
using TwoAccountsWebdotNet;
using TwoAccountsWebdotNet.Globalization;
using TwoAccountsWebdotNet.Model;
using ZaldaFen.HttpHandlers.Businesses.Business.SalesQuotes;

namespace ZaldaFen.HttpHandlers.Businesses.Business.Reports.InventoryPriceList
{
	[ProtoContract]
	sealed class InventoryPriceListView : Report2<TwoAccountsWebdotNet.Model.InventoryPriceList>
	{
		public override string Name => Strings.InventoryPriceList;

		public override BusinessTemplate ParentHandler => new InventoryPriceListList { FileID = FileID };

		public override BusinessTemplate EditHandler => new InventoryPriceListForm { FileID = FileID, Key = Key };

		protected override TitleButton[] GetSecondaryButtons()
		{
			return [
				new TitleButton
				{
					Name = Strings.NewSalesQuote,
					HttpHandler = new SalesQuoteForm
					{
						FileID = FileID,
						Source = Key,
					},
				},
			];
		}

		public override ViewModel GetViewModel(TwoAccountsWebdotNet.Model.InventoryPriceList report)
		{
			var viewModel = new ViewModel
			{
				Subtitle2 = report.Name,
			};

			viewModel.Columns.Add(new Column { Name = Strings.SalePrice, IsBold = true, NumberStyle = NumberStyle.Currency });

			var inventoryItems = GetInventoryItems(FileID, report);

			foreach (var inventoryItem in inventoryItems)
			{
				var row = new SimpleRow { Name = inventoryItem.NameWithCode };
				row.Cells.Add(new Cell { Value = inventoryItem.DefaultSalesUnitPrice });

				viewModel.Rows.Add(row);
			}

			return viewModel;
		}

		public static InventoryItem[] GetInventoryItems(string fileId, TwoAccountsWebdotNet.Model.InventoryPriceList report)
		{
			var inventoryItems = new List<InventoryItem>();
			// Every item is read into an array, then the items are ordered by NameWithCode.
			foreach (var inventoryItem in ApplicationData.Get(fileId).OfType<InventoryItem>().ToArray().OrderBy(x => x.NameWithCode))
			{
				// Items whose default sale price is exactly zero never appear.
				if (inventoryItem.DefaultSalesUnitPrice == 0)
					continue;

				if (report.FilterByCustomField)
				{
					// With filtering on, an item is listed only if the report names a custom
					// field, the item has a value for that field, and the value equals Filter.
					// When no field is chosen, no item passes.
					if (report.CustomField != null && inventoryItem.CustomFields != null &&
					    inventoryItem.CustomFields.ContainsKey(report.CustomField.Value) &&
					    inventoryItem.CustomFields[report.CustomField.Value] == report.Filter)
					{
						inventoryItems.Add(inventoryItem);
					}
				}
				else
				{
					inventoryItems.Add(inventoryItem);
				}
			}

			return inventoryItems.ToArray();
		}
	}
}
