/*
 * Builds the inventory quantity by location report as a grid of items against locations, as at the
 * report date. Qualifying ledger lines are grouped by item and location. The columns come either
 * from the locations found in those groups or from the report's chosen locations. Each item row
 * sums its lines per location and links every cell to an InventoryQuantityByLocationTransactions
 * drill-down for the same item, location and date. A total column is added only when the locations
 * are not custom. ParentHandler and EditHandler hand FileID, and for the form also Key, to the
 * list and the form.
 */
using TwoAccountsWebdotNet;
using TwoAccountsWebdotNet.Globalization;
using TwoAccountsWebdotNet.Model;
using TwoAccountsWebdotNet.Query.GeneralLedger;
using ZaldaFen.Extensions;
using System.Linq;
using ProtoBuf;

namespace ZaldaFen.HttpHandlers.Businesses.Business.Reports.InventoryQuantityByLocation
{
  [ProtoContract]
  sealed class InventoryQuantityByLocationView : Report2<Model.InventoryQuantityByLocation>
  {
    override public string Name => Strings.InventoryQuantityByLocation;

    override public BusinessTemplate ParentHandler => new InventoryQuantityByLocationList()
    {
      FileID = FileID,
    };

    override public BusinessTemplate EditHandler => new InventoryQuantityByLocationForm()
    {
      FileID = FileID,
      Key = Key,
    };

    override public ViewModel GetViewModel(Model.InventoryQuantityByLocation report)
    {
      var result = new ViewModel();

      result.Subtitle = string.Format(Strings.As_at_XXX, report.Date.ToLocalShortDisplayString());

      // Lines with no item or no quantity are dropped before grouping. Each group key pairs an
      // item with a location, and that location may be null.
      var transactions = new GeneralLedger(FileID)
        .Where(x => !x.IsTaxTransaction)
        .Where(x => !x.IsAutomaticCostOfGoodsSalesTransaction)
        .Where(x => x.InventoryItem is not null)
        .Where(x => x.Qty is not null)
        .Where(x => x.Date <= report.Date)
        .GroupBy(x => new { x.InventoryItem, x.InventoryLocation })
        .ToArray();

      // By default the columns are every location found in the groups, so lines with no location
      // become a single Unspecified column.
      var inventoryLocations = transactions
        .GroupBy(x => x.Key.InventoryLocation)
        .Select(x => x.Key)
        .ToArray();

      // Custom locations replace that list with the chosen locations from application data. OfType
      // keeps no nulls, so no Unspecified column appears in this case, and a null selection yields
      // no location columns at all.
      if (report.CustomInventoryLocations)
      {
        inventoryLocations = ApplicationData.Get(FileID)
          .OfType<InventoryLocation>()
          .Where(x => report.InventoryLocations is not null && report.InventoryLocations.Contains(x.Key))
          .ToArray();
      }

      foreach (var inventoryLocation in inventoryLocations)
      {
        if (inventoryLocation is null)
        {
          result.Columns.Add(new Report2.Column()
          {
            Name = Strings.Unspecified,
            NumberStyle = NumberStyle.Quantity,
          });
        }
        else
        {
          result.Columns.Add(new Report2.Column()
          {
            Name = inventoryLocation.Name,
            NumberStyle = NumberStyle.Quantity,
          });
        }
      }

      // The same check guards the total cell in each row, so every row has exactly as many cells
      // as there are columns.
      if (!report.CustomInventoryLocations)
      {
        result.Columns.Add(new Report2.Column()
        {
          Name = Strings.Total,
          IsBold = true,
          NumberStyle = NumberStyle.Quantity,
        });
      }

      // Gives one row per distinct item that has any qualifying line, ordered by NameWithCode.
      foreach (var item in transactions.Select(x => x.Key.InventoryItem).Distinct().OrderBy(x => x.NameWithCode))
      {
        decimal total = 0;

        var row = new SimpleRow()
        {
          Key = item.Key,
          Name = item.NameWithCode,
          ExcludeIfZero = true,
        };

        foreach (var inventoryLocation in inventoryLocations)
        {
          // The balance stays null when the item has no lines at this location. That leaves an
          // empty cell rather than a zero, and the cell adds nothing to the total.
          decimal? balance = null;

          var grouping = transactions.SingleOrDefault(x => x.Key.InventoryItem == item && x.Key.InventoryLocation == inventoryLocation);

          if (grouping is not null)
          {
            // Items that track quantity to receive, to deliver, or both leave out lines with a
            // supplier, a customer, or either one. The drill-down table applies the same rule.
            if (item.TrackQuantityToReceive && item.TrackQuantityToDeliver)
            {
              balance = grouping
                .Where(x => x.Supplier is null && x.Customer is null)
                .Sum(x => x.Qty.Value);
            }
            else if (item.TrackQuantityToReceive)
            {
              balance = grouping
                .Where(x => x.Supplier is null)
                .Sum(x => x.Qty.Value);
            }
            else if (item.TrackQuantityToDeliver)
            {
              balance = grouping
                .Where(x => x.Customer is null)
                .Sum(x => x.Qty.Value);
            }
            else
            {
              balance = grouping.Sum(x => x.Qty.Value);
            }
          }

          // Every cell, whether empty or not, gets a drill-down for this item, this location and
          // the report date.
          var handler = new InventoryQuantityByLocationTransactions()
          {
            FileID = FileID,
            InventoryItem = item.Key,
            InventoryLocation = inventoryLocation?.Key,
            Date = report.Date,
          };

          row.Cells.Add(new()
          {
            Value = balance,
            HttpHandler = handler,
          });

          if (balance.HasValue)
          {
            total += balance.Value;
          }
        }

        if (!report.CustomInventoryLocations)
        {
          row.Cells.Add(new()
          {
            Value = total,
          });
        }

        result.Rows.Add(row);
      }

      // A TotalRow closes the report after all the item rows.
      result.Rows.Add(new Report2.TotalRow());

      return result;
    }
  }
}
