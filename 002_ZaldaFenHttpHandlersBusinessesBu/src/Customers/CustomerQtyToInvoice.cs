/*
 * Builds two report tables of a customer's quantities still to invoice, both read from one file's
 * general ledger. CustomerQtyToInvoice nets the customer's ledger quantities per inventory item.
 * It lists each item with a positive total, largest first. Each quantity cell opens
 * CustomerQtyToInvoiceTransactions for that file, item and customer, which lists the matching
 * inventory-on-hand ledger lines by date. The title button opens a new sales invoice form seeded
 * with the customer.
 */
using System.Collections.Generic;
using System.Linq;

namespace ZaldaFen.HttpHandlers.Businesses.Business.Customers
{
    [ProtoBuf.ProtoContract]
    internal sealed class CustomerQtyToInvoice : Table
    {
        [ProtoBuf.ProtoMember(1)]
        public System.Guid Customer;

        internal override string GetTitle()
        {
            // If the file or the customer isn't found, the null-conditional chain gives null, and
            // the concatenation still returns the separator and the label.
            return TwoAccountsWebdotNet.ApplicationData.Get(FileID)?.SingleOrDefault<TwoAccountsWebdotNet.Model.Customer>(Customer)?.NameWithCode + " — " + TwoAccountsWebdotNet.Globalization.Strings.QtyToInvoice;
        }

        protected override TitleButton[] GetPrimaryButtons()
        {
            // Source carries the customer's key into the new sales invoice form.
            return new TitleButton[] { new TitleButton { Name = TwoAccountsWebdotNet.Globalization.Strings.NewSalesInvoice, HttpHandler = new ZaldaFen.HttpHandlers.Businesses.Business.SalesInvoices.SalesInvoiceForm { FileID = FileID, Source = Customer } } };
        }

        protected override Column[] GetColumns()
        {
            return new Column[]
            {
                    new Column ("inventoryItem") { Name = TwoAccountsWebdotNet.Globalization.Strings.InventoryItem },
                    new Column ("qty") { Name = TwoAccountsWebdotNet.Globalization.Strings.QtyToInvoice, Type = typeof (int), IsBold = true, Sum = true, Banner = true }
            };
        }

        protected override IEnumerable<Row> GetRows()
        {
            // Lines with no customer give a null key, which never equals the Guid, so they drop
            // out. Quantities are summed with their signs, so lines of +5 and -3 for one item net
            // to 2.
            var Q =
                from x in new TwoAccountsWebdotNet.Query.GeneralLedger.GeneralLedger(FileID)
                where !x.IsTaxTransaction
                where !x.IsAutomaticCostOfGoodsSalesTransaction
                where x.Qty.HasValue
                where x.Customer?.Key == Customer
                where x.InventoryItem != null
                group x by x.InventoryItem into gr
                select new { InventoryItem = gr.Key, Qty = gr.Sum(y => y.Qty.Value) };
            // Items that net to zero or below are removed, leaving only quantities still
            // outstanding.
            Q = Q.Where(x => x.Qty > 0);

            var rows = new List<Row>();

            foreach (var item in Q.OrderByDescending(x => x.Qty))
            {
                var row = new Row
                {
                    Cells = new Cell[]
                    {
                            new (){ Value = item.InventoryItem.NameWithCode }, 
                            new () { Value = item.Qty, HttpHandler = new CustomerQtyToInvoiceTransactions { FileID = FileID, InventoryItem = item.InventoryItem.Key, Customer = Customer } }
                    }
                };

                rows.Add(row);
            }

            return rows;
        }
    }

    [ProtoBuf.ProtoContract]
    internal sealed class CustomerQtyToInvoiceTransactions : Table
    {
        [ProtoBuf.ProtoMember(1)]
        public System.Guid InventoryItem;
        [ProtoBuf.ProtoMember(2)]
        public System.Guid Customer;

        internal override string GetTitle()
        {
            return TwoAccountsWebdotNet.ApplicationData.Get(FileID)?.SingleOrDefault<TwoAccountsWebdotNet.Model.InventoryItem>(InventoryItem)?.NameWithCode;
        }

        protected override Column[] GetColumns()
        {
            return new Column[]
            {
                    new Column ("date") { Name = TwoAccountsWebdotNet.Globalization.Strings.Date, Type = typeof (System.DateTime) },
                    new Column ("transaction") { Name = TwoAccountsWebdotNet.Globalization.Strings.Transaction, Type = typeof (int) },
                    new Column ("description") { Name = TwoAccountsWebdotNet.Globalization.Strings.Description },
                    new Column ("qty") { Name = TwoAccountsWebdotNet.Globalization.Strings.QtyToInvoice, Type = typeof (int), IsBold = true, Sum = true, Banner = true, Balance = true }
            };
        }

        protected override IEnumerable<Row> GetRows()
        {
            // Rows run newest date first. Within a date, negative quantities come before positive
            // ones, because the descending order on the boolean puts true first.
            var Q =
                from x in new TwoAccountsWebdotNet.Query.GeneralLedger.GeneralLedger(FileID)
                where x.GeneralLedgerAccount.IsInventoryOnHand
                where x.Qty.HasValue
                where x.Customer?.Key == Customer
                where x.InventoryItem?.Key == InventoryItem
                orderby x.Date descending, x.Qty.Value < 0 descending
                select x;

            // The query runs once here, and the array's length sizes the row array.
            var list = Q.ToArray();
            var rows = new Row[list.Length];

            for (var i = 0; i < rows.Length; ++i)
            {
                var tx = list[i];

                // Edit and view handlers come from TransactionViewer for the line's transaction.
                rows[i] = new Row
                {
                    Edit = TransactionViewer.GetEditHandler(FileID, tx.Transaction),
                    View = TransactionViewer.GetViewHandler(FileID, tx.Transaction),
                    Cells = new Cell[]
                    {
                            new () { Value = tx.Date },
                            new () { Value = tx.Transaction.GetTransactionName () },
                            new () { Value = tx.Transaction.GetDescriptionOrNull () },
                            new () { Value = tx.Qty.Value, IsFlagged = tx.Qty.Value < 0 }
                    }
                };
            }

            return rows;
        }
    }
}
