/*
 * Finds inventory items whose production stage is not above the stages of the items their
 * production orders consume, and offers to raise them. GetContextCount stops at the first such
 * order, while GetRequiredProductionStages works out the stage each item needs. GetRows shows the
 * current and proposed stages, and CustomBatchOperation writes the proposed stages for the
 * selected keys back through ApplicationData.Process. A missing stage counts as 1 throughout.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ProtoBuf;
using TwoAccountsWebdotNet;
using TwoAccountsWebdotNet.Globalization;
using TwoAccountsWebdotNet.Model;

namespace ZaldaFen.HttpHandlers.Businesses.Business.InventoryItems;

[ProtoContract]
internal sealed class InventoryItemProductionStages 
                       : ContextTable
{
  /// <summary>
  /// Returns 1 as soon as one order's finished item has a stage at most equal to the highest stage
  /// among its bill-of-materials items, else 0. For example, a finished stage of 2 with inputs at 1
  /// and 2 gives a maximum of 2, and 2 &lt;= 2 returns 1.
  /// </summary>
  internal override int GetContextCount()
  {
    var productionOrders
      = ApplicationData.Get(this.FileID)
                       .OfType<ProductionOrder>().ToArray();
    if (productionOrders.Length != 0)
    {
      var inventoryItems
        = ApplicationData.Get(this.FileID)
                         .OfType<InventoryItem>()
                         .ToDictionary(x => x.Key);
      foreach (var productionOrder in productionOrders)
      {
        // Orders whose finished item is unset or not among the file's inventory items are skipped.
        // So are bill-of-materials lines that point to unknown items.
        if (productionOrder.FinishedInventoryItem.HasValue &&
            (inventoryItems.ContainsKey(productionOrder.FinishedInventoryItem.Value)))
        {
          var finishedInventoryItemProductionStage
            = inventoryItems[productionOrder.FinishedInventoryItem.Value]
                              .ProductionStage ?? 1;
          // With no usable bill-of-materials lines this stays 0, so the order is reported only if
          // its finished stage is 0 or less.
          var maximumProductionStage = 0M;
          if (productionOrder.BillOfMaterials is not null)
          {
            foreach (var bomItem in productionOrder.BillOfMaterials)
            {
              if (bomItem.BillOfMaterials.HasValue &&
                  (inventoryItems.ContainsKey(bomItem.BillOfMaterials.Value)))
              {
                var bomItemProductionStage
                  = inventoryItems[bomItem.BillOfMaterials.Value].ProductionStage ?? 1;
                if (bomItemProductionStage > maximumProductionStage)
                {
                  maximumProductionStage = bomItemProductionStage;
                }
              }
            }
          }
          if (finishedInventoryItemProductionStage <= maximumProductionStage)
          {
            return 1;
          }
        }
      }
    }
    return 0;
  }

  internal override string GetTitle() 
  {
    return Strings.BasedOnEnteredProductionOrders;
  }

  protected override Table.Column[] GetColumns()
  {
    var result = new List<Table.Column>()
    {
      new ("itemCode")
      {
        Name = Strings.ItemCode,
        Type = typeof(int),
        IsOptional = true
      },

      new ("itemName") { Name = Strings.ItemName },

      // first header is current value, second is proposed value
      new ("productionStage") 
      { 
        Name = Strings.ProductionStage, 
        Type = typeof(int)
      },
      new ("productionStage") 
      { 
        Name = Strings.ProductionStage, 
        Type = typeof(int),
        IsBold = true
      }
    };
    return result.ToArray();
  }

  // Item1 = inventory item, Item2 = required production stage
  private Tuple<InventoryItem,int>[] GetRequiredProductionStages()
  {
    var productionOrders
      = ApplicationData.Get(this.FileID)
                       .OfType<ProductionOrder>().ToArray();

    var inventoryItems 
      = ApplicationData.Get(this.FileID)
                       .OfType<InventoryItem>()
                       .ToDictionary(x => x.Key);

    var result = new List<Tuple<InventoryItem,int>>();
    // Ordering by NameWithCode fixes the row order of the table.
    foreach (var inventoryItem in inventoryItems.Values.OrderBy(x => x.NameWithCode))
    {
      // Each item needs at least stage 1. Each known input item in any order that makes this item
      // raises the requirement to that input's stage plus one, so inputs at stages 2 and 3 give 4.
      var requiredProductionStage = 1;

      foreach (var productionOrder in productionOrders.Where(x => x.FinishedInventoryItem == inventoryItem.Key))
      {
        if (productionOrder.BillOfMaterials is not null)
        {
          foreach (var bomItem in productionOrder.BillOfMaterials)
          {
            if (bomItem.BillOfMaterials.HasValue &&
                (inventoryItems.ContainsKey(bomItem.BillOfMaterials.Value)))
            {
              var billOfMaterialsProductionStage
                = inventoryItems[bomItem.BillOfMaterials.Value].ProductionStage ?? 1;

              if (requiredProductionStage <= billOfMaterialsProductionStage)
              {
                requiredProductionStage = billOfMaterialsProductionStage + 1;
              }
            }
          }
        }
      }

      // Only items whose current stage falls short are returned, paired with the stage they need.
      if ((inventoryItem.ProductionStage ?? 1) < requiredProductionStage)
      {
        result.Add(new (inventoryItem, requiredProductionStage));
      }
    }
    return result.ToArray();
  }

  protected override IEnumerable<Table.Row> GetRows()
  {
    var result = new List<Table.Row>();
    foreach (var item in this.GetRequiredProductionStages())
    {
      // The flagged current stage is followed by the proposed stage, matching the two
      // productionStage columns. Edit opens the item in InventoryItemForm.
      var resultRow = new Table.Row()
      {
        Inactive = item.Item1.Inactive,
        Edit = new InventoryItemForm()
        {
          FileID = this.FileID,
          Key = item.Item1.Key
        },

        Cells = 
        [
          new Table.Cell() { Value = item.Item1.ItemCode },
          new Table.Cell() { Value = item.Item1.ItemName },

          new Table.Cell()
          { 
            Value = item.Item1.ProductionStage ?? 1, 
            IsFlagged = true 
          },

          new Table.Cell() { Value = item.Item2 }
        ]
      };
      result.Add(resultRow);
    }
    return result;
  }

  protected override string GetCustomBatchOperationName()
  {
    return Strings.BatchUpdate;
  }

  protected override void CustomBatchOperation(Guid[] keys)
  {
    var objectsToProcess = new List<InventoryItem>();
    // Stages are recomputed here rather than taken from the shown rows, and selected keys no
    // longer in the list are ignored. Every proposal uses the stages from before this batch, so
    // raising an input item can leave the items made from it needing another pass.
    foreach (var item in this.GetRequiredProductionStages().Where(x => keys.Contains(x.Item1.Key)))
    {
      item.Item1.ProductionStage = item.Item2;
      objectsToProcess.Add(item.Item1);
    }
    // The changed items are saved together under the current user's name.
    ApplicationData.Process(this.FileID, objectsToProcess.ToArray(), this.GetUserName());
  }
}
