/*
 * Supplies an inventory item's find-and-merge handler, its read-only view, and a table of the
 * transactions that changed its cost on hand. The table starts from the general ledger's
 * cost-of-goods-sold calculation and keeps only the inventory-on-hand lines for one item. It folds
 * those lines into one row per transaction, showing quantity, average cost and amount, and flags
 * any quantity that could not be costed.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using TwoAccountsWebdotNet;
using TwoAccountsWebdotNet.Globalization;
using TwoAccountsWebdotNet.Model;
using TwoAccountsWebdotNet.Query;
using GeneralLedger = TwoAccountsWebdotNet.Query.GeneralLedger;
using ZaldaFen.Extensions;

namespace ZaldaFen.HttpHandlers.Businesses.Business.InventoryItems
{
    [ProtoBuf.ProtoContract]
    sealed class InventoryItemsFindAndMerge : FindAndMerge<InventoryItem> { }

    [ProtoBuf.ProtoContract]
    sealed class InventoryItemTransactions : Table
    {
        /// <summary>
        /// Key of the inventory item whose transactions are listed; it is serialized as protobuf
        /// member 1.
        /// </summary>
        [ProtoBuf.ProtoMember(1)]
        public Guid InventoryItem;

        internal override String GetTitle()
        {
            // If the item is not found, the name part is null and the title begins with the
            // separator.
            return ApplicationData.Get(FileID)?.SingleOrDefault<InventoryItem>(InventoryItem)?.NameWithCode + " — " + Strings.TotalCost;
        }

        protected override Column[] GetColumns()
        {
            return new[]
            {
                new Column("date") { Name = Strings.Date, Type = typeof(DateTime) },
                new Column("transaction") { Name = Strings.Transaction },
                new Column("description") { Name = Strings.Description },
                new Column("insufficentQty") { Name = Strings.InsufficientQty, Type = typeof(Decimal), Sum = true, IsOptional = true },
                new Column("qty") { Name = Strings.Qty, Type = typeof(Decimal), Sum = true },
                new Column("averageCost") { Name = Strings.AverageCost, Type = typeof(Decimal) },
                new Column("amount") { Name = Strings.Amount, Type = typeof(Decimal), IsBold = true, Sum = true, Banner = true, Balance = true },
            };
        }

        protected override IEnumerable<Row> GetRows()
        {
            // Lines are grouped per transaction, with the latest line date and the summed
            // quantities and amounts. Rows are sorted newest first; on the same date, transactions
            // with negative quantity come first, then those with no cost-of-goods-sold quantity.
            var transactions = new GeneralLedger.GeneralLedger(FileID).CalculateInventoryCostOfGoodsSold()
                .Where(x => x.GeneralLedgerAccount.IsInventoryOnHand && x.InventoryItem.Key == InventoryItem && x.Transaction.IsGeneralLedgerTransaction())
                .GroupBy(x => x.Transaction)
                .Select(x => new
                {
                    Date = x.Max(y => y.Date),
                    Transaction = x.Key,
                    Qty = x.Sum(y => y.Qty ?? 0M),
                    Amount = x.Sum(y => y.AccountAmount),
                    CostOfGoodsSold = x.Any(y => y.IsCostOfGoodsSold),
                    CostOfGoodsSoldQty = x.Sum(y => y.CostOfGoodsSoldQty ?? 0M),
                })
                .OrderByDescending(x => x.Date)
                .ThenByDescending(x => x.Qty < 0M)
                .ThenByDescending(x => x.CostOfGoodsSoldQty == 0M)
                ;

            var currency = ApplicationData.Get(FileID).Single<BaseCurrency>();

            var rows = new List<Row>();

            foreach (var transaction in transactions)
            {
                var qty = transaction.Qty;
                decimal? insufficientQty = null;

                // For cost-of-goods-sold transactions, the part of the quantity not covered by
                // CostOfGoodsSoldQty is split off as insufficient quantity. For example, Qty -10
                // and CostOfGoodsSoldQty -7 give an insufficient quantity of -3 and a qty of -7;
                // equal values leave insufficient quantity null.
                if (transaction.CostOfGoodsSold)
                {
                    insufficientQty = qty - transaction.CostOfGoodsSoldQty;

                    if (insufficientQty == 0M)
                        insufficientQty = null;
                    else
                        qty -= insufficientQty.Value;
                }

                decimal? averageCost = null;

                // Average cost stays null when quantity is zero, so no division by zero occurs.
                // Otherwise it is rounded to the base currency and then shown as a positive
                // figure.
                if (qty != 0M)
                    averageCost = currency.Round(transaction.Amount / qty);

                if (averageCost < 0M)
                    averageCost *= -1M;

                // Each row opens the underlying transaction for viewing or editing. Negative
                // quantity cells, negative amount cells and any insufficient quantity are flagged.
                rows.Add(new Row
                {
                    Edit = TransactionViewer.GetEditHandler(FileID, transaction.Transaction),
                    View = TransactionViewer.GetViewHandler(FileID, transaction.Transaction),
                    Cells = new[]
                    {
                        new Cell { Value = transaction.Date },
                        new Cell { Value = transaction.Transaction.GetTransactionName() },
                        new Cell { Value = transaction.Transaction.GetDescriptionOrNull() },
                        new Cell { Value = insufficientQty, IsFlagged = true },
                        new Cell { Value = qty, IsFlagged = qty < 0M },
                        new Cell { Value = averageCost },
                        new Cell { Value = new CurrencyAmount(transaction.Amount, currency), IsFlagged = transaction.Amount < 0M },
                    },
                });
            }

            return rows;
        }
    }

    [ProtoBuf.ProtoContract]
    sealed class InventoryItemView : NakedView<InventoryItem>
    {
        protected override Form GetEditHandler()
        {
            return new InventoryItemForm { FileID = FileID, Key = Key };
        }

        /// <summary>
        /// Inventory item views allow attachments.
        /// </summary>
        protected override bool CanHaveAttachments()
        {
            return true;
        }
    }
}
