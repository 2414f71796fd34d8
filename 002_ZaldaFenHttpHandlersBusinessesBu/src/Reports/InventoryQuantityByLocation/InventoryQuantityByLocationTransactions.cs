/*
 * Lists the general ledger lines behind one cell of the inventory quantity by location report: one
 * item at one location, up to a date. The view creates this table and fills the three serialized
 * fields with the cell's item key, location key and cut-off date. GetColumns defines five columns.
 * GetRows builds one row per ledger line, newest first, with a running balance. The balance column
 * is unsortable because each of its values depends on that date order.
 */
using TwoAccountsWebdotNet;
using TwoAccountsWebdotNet.Globalization;
using TwoAccountsWebdotNet.Model;
using TwoAccountsWebdotNet.Query.GeneralLedger;
using System;
using System.Collections.Generic;
using System.Linq;
using ProtoBuf;

namespace ZaldaFen.HttpHandlers.Businesses.Business.Reports.InventoryQuantityByLocation
{
  [ProtoContract]
  sealed class InventoryQuantityByLocationTransactions : Table
  {
    [ProtoMember(1)]
    public Guid InventoryItem;

    [ProtoMember(2)]
    public Guid? InventoryLocation;

    [ProtoMember(3)]
    public DateTime Date;

    override internal string GetTitle() => Strings.Transactions;

    override protected Column[] GetColumns() => new Column[]
    {
      new("date")
      {
        Name = Strings.Date,
        Type = typeof(DateTime),
      },
      new("transaction")
      {
        Name = Strings.Transaction,
        Type = typeof(int),
      },
      new("description")
      {
        Name = Strings.Description,
      },
      new("qty")
      {
        Name = Strings.Qty,
        Type = typeof(int),
        IsBold = true,
        Sum = true,
      },
      new("balance")
      {
        Name = Strings.Balance,
        Type = typeof(int),
        IsUnsortable = true,
      },
    };

    override protected IEnumerable<Row> GetRows()
    {
      // Both keys are turned into objects because the ledger filters below compare InventoryItem
      // and InventoryLocation as objects, not as keys.
      var location = ApplicationData.Get(FileID).SingleOrDefault<InventoryLocation>(InventoryLocation);
      var item = ApplicationData.Get(FileID).SingleOrDefault<InventoryItem>(InventoryItem);

      // Tax lines, automatic cost of goods sold lines, and lines with no quantity or a zero
      // quantity are left out. Sorting newest first lets the loop below work the balance backwards
      // from the closing figure.
      var transactions = new GeneralLedger(FileID)
        .Where(x => !x.IsTaxTransaction)
        .Where(x => !x.IsAutomaticCostOfGoodsSalesTransaction)
        .Where(x => x.Qty is not null && x.Qty.Value != 0)
        .Where(x => x.InventoryItem == item)
        .Where(x => x.InventoryLocation == location)
        .Where(x => x.Date <= Date)
        .OrderByDescending(x => x.Date)
        .ToArray();

      // When the item tracks quantity to receive or to deliver, lines carrying a supplier or a
      // customer are dropped. The view applies the same rule to its cell balances, so this list
      // sums to the figure in the cell.
      if (item.TrackQuantityToReceive || item.TrackQuantityToDeliver)
      {
        if (item.TrackQuantityToReceive && item.TrackQuantityToDeliver)
        {
          transactions = transactions.Where(x => x.Supplier is null && x.Customer is null).ToArray();
        }
        else if (item.TrackQuantityToReceive)
        {
          transactions = transactions.Where(x => x.Supplier is null).ToArray();
        }
        else
        {
          transactions = transactions.Where(x => x.Customer is null).ToArray();
        }
      }

      // Starts at the closing balance as at Date, which is the sum of every remaining line.
      decimal balance = transactions.Sum(x => x.Qty.Value);

      var rows = new Row[transactions.Length];

      for (int i = 0; i < rows.Length; i++)
      {
        var transaction = transactions[i];

        // Edit and View both open the ledger line's source transaction.
        rows[i] = new Row()
        {
          Edit = TransactionViewer.GetEditHandler(FileID, transaction.Transaction),
          View = TransactionViewer.GetViewHandler(FileID, transaction.Transaction),
          Cells = new[]
          {
            new Cell()
            {
              // Cells follow the column order from GetColumns: date, transaction, description,
              // quantity and balance. Negative quantities and balances are flagged.
              Value = transaction.Date,
            },
            new Cell()
            {
              Value = transaction.Transaction.GetTransactionName(),
            },
            new Cell()
            {
              Value = transaction.Transaction.GetDescriptionOrNull(),
            },
            new Cell()
            {
              Value = transaction.Qty.GetValueOrDefault(),
              IsFlagged = transaction.Qty.GetValueOrDefault() < 0,
            },
            new Cell()
            {
              Value = balance,
              IsFlagged = balance < 0,
            },
          },
        };

        // The quantity is subtracted after the row is built, so each row shows the balance after
        // its own line. For example, +10 followed later by -3 gives a -3 row with balance 7, then
        // a +10 row with balance 10, and the balance ends at 0.
        balance -= transaction.Qty.GetValueOrDefault();
      }

      return rows;
    }
  }
}
