/*
 * Builds a sales order form and a list of sales order lines. The form fills a new order from an
 * optional customer key, then copies fields and custom fields from whichever source document it is
 * given. For purchase-side sources, debit notes and inventory transfers, it also resets line
 * discounts and applies default sales prices. The lines list collects the general ledger
 * transactions of every sales order and keeps only real document lines. Each column getter maps
 * the row array to a parallel array, and edit and view open the parent order of each row.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ProtoBuf;
using TwoAccountsWebdotNet;
using TwoAccountsWebdotNet.Globalization;
using TwoAccountsWebdotNet.Model;
using TwoAccountsWebdotNet.Query;
using TwoAccountsWebdotNet.Query.GeneralLedger;
using Object = TwoAccountsWebdotNet.Model.Object;

namespace ZaldaFen.HttpHandlers.Businesses.Business.SalesOrders
{
    /// <summary>
    /// Form for a sales order. It can be blank, tied to a chosen customer, or copied from another
    /// document.
    /// </summary>
    [ProtoContract]
    internal sealed class SalesOrderForm : NakedVueForm<SalesOrder>
    {
        /// <summary>
        /// Optional customer key. It is read only when the form has no Key, which means a new order
        /// is being created.
        /// </summary>
        [ProtoMember(1)]
        public Guid? Customer;
        protected override bool CanHaveImage() => true;
        /// <summary>
        /// The customer prefill runs first and the source copy second. If the copy writes to the
        /// same fields, its values replace the prefilled ones. Each type test is a separate if, so
        /// a source matching none of them leaves the form untouched apart from the prefill.
        /// </summary>
        protected override void OnSource(SalesOrder form, Object source)
        {
            if (!Key.HasValue)
            {
                // If no customer matches, the null check below leaves the customer and billing
                // address unset.
                var customer = ApplicationData.Get(FileID).SingleOrDefault<Customer>(Customer);

                if (customer != null)
                {
                    form.Customer = customer.Key;
                    form.BillingAddress = customer.BillingAddress;
                }
            }

            // Each branch copies the shared fields and then maps the source's custom fields into
            // the sales order's own custom field set.
            if (source is PurchaseQuote purchaseQuote)
            {
                Copy(source, form);
                form.CustomFields = CustomFieldExtensions.CopyCustomFields<SalesOrder>(FileID, purchaseQuote.CustomFields);
            }

            if (source is PurchaseOrder purchaseOrder)
            {
                Copy(source, form);
                form.CustomFields = CustomFieldExtensions.CopyCustomFields<SalesOrder>(FileID, purchaseOrder.CustomFields);
            }

            if (source is PurchaseInvoice purchaseInvoice)
            {
                Copy(source, form);
                form.CustomFields = CustomFieldExtensions.CopyCustomFields<SalesOrder>(FileID, purchaseInvoice.CustomFields);
            }

            if (source is SalesQuote salesQuote)
            {
                Copy(source, form);
                form.CustomFields = CustomFieldExtensions.CopyCustomFields<SalesOrder>(FileID, salesQuote.CustomFields);
            }

            if (source is SalesOrder salesOrder)
            {
                Copy(source, form);
                form.CustomFields = CustomFieldExtensions.CopyCustomFields<SalesOrder>(FileID, salesOrder.CustomFields);
            }

            if (source is SalesInvoice salesInvoice)
            {
                Copy(salesInvoice, form);
                form.CustomFields = CustomFieldExtensions.CopyCustomFields<SalesOrder>(FileID, salesInvoice.CustomFields);
            }

            if (source is DebitNote debitNote)
            {
                Copy(debitNote, form);
                form.CustomFields = CustomFieldExtensions.CopyCustomFields<SalesOrder>(FileID, debitNote.CustomFields);
            }

            if (source is CreditNote creditNote)
            {
                Copy(creditNote, form);
                form.CustomFields = CustomFieldExtensions.CopyCustomFields<SalesOrder>(FileID, creditNote.CustomFields);
            }

            if (source is DeliveryNote deliveryNote)
            {
                Copy(source, form);
                form.CustomFields = CustomFieldExtensions.CopyCustomFields<SalesOrder>(FileID, deliveryNote.CustomFields);
            }

            if (source is GoodsReceipt goodsReceipt)
            {
                Copy(source, form);
                form.CustomFields = CustomFieldExtensions.CopyCustomFields<SalesOrder>(FileID, goodsReceipt.CustomFields);
            }

            if (source is InventoryTransfer inventoryTransfer)
            {
                Copy(source, form);
                form.CustomFields = CustomFieldExtensions.CopyCustomFields<SalesOrder>(FileID, inventoryTransfer.CustomFields);
            }

            // Sources on the purchase side, debit notes and inventory transfers carry prices that
            // are not sales prices. Their copied lines are repriced from item defaults, but only
            // when the copy produced lines.
            if ((source is PurchaseQuote ||
                 source is PurchaseOrder ||
                 source is PurchaseInvoice ||
                 source is DebitNote ||
                 source is InventoryTransfer) &&
                 form.Lines is not null)
            {
                // Maps an item key to its default sales unit price.
                var dictionary = new Dictionary<Guid, decimal>();

                // Items whose default price is zero are skipped. A zero default therefore never
                // overwrites the copied price.
                foreach (var x in ApplicationData.Get(FileID)
                                                 .OfType<InventoryItem>()
                                                 .Where(x => x.DefaultSalesUnitPrice != decimal.Zero))
                {
                    dictionary.Add(x.Key, x.DefaultSalesUnitPrice);
                }

                foreach (var x in ApplicationData.Get(FileID)
                                                 .OfType<NonInventoryItem>()
                                                 .Where(x => x.DefaultSalesUnitPrice != decimal.Zero))
                {
                    dictionary.Add(x.Key, x.DefaultSalesUnitPrice);
                }

                var lines = form.Lines;

                // Example: a line for an item with a default sales price of 12.50 and a 10%
                // discount ends as 12.50 with no discount. A line for an item without a nonzero
                // default keeps its copied price, but its discount is still cleared.
                foreach (var x in lines)
                {
                    x.DiscountAmount = default;
                    x.DiscountPercentage = default;

                    if (x.Item.HasValue &&
                        dictionary.ContainsKey(x.Item.Value))
                    {
                        x.SalesUnitPrice = dictionary[x.Item.Value];
                    }
                }
            }
        }
    }

    /// <summary>
    /// Read-only list with one row per sales order line, built from general ledger transactions.
    /// Every Get column below returns an array in the same order as rows.
    /// </summary>
    [ProtoContract]
    [Guid("ceef0654-e5e1-487b-9777-05985057fabe")]
    internal sealed class SalesOrderLines : NakedObjectsWithCustomFields<GeneralLedgerTransaction>
    {
        internal override string GetTitle()
        {
            return Strings.SalesOrders + " - " + Strings.Lines;
        }

        protected override Type GetCustomFieldsType()
        {
            return typeof(SalesOrder.Line);
        }

        /// <summary>
        /// Gathers the rows across all sales orders in the file and places them in the context
        /// before the base handler runs.
        /// </summary>
        protected override void InnerGet4(Context context)
        {
            var database = ApplicationData.Get(FileID);

            // The filter keeps only transactions tied to a document line that are neither tax nor
            // cost-of-goods-sold entries, so each line appears once.
            GeneralLedgerTransaction[] array =
                     database.OfType<SalesOrder>()
                             .SelectMany(x => x.GetGeneralLedgerTransactions(database))
                             // Tax lines carry their document line too (the Mushak forms group by it): they are no line of their own.
                             .Where(x => x.TransactionLine is not null && !x.IsTaxTransaction &&
                                         !x.IsCostOfGoodsSold)
                             .ToArray();

            context.Set<Array>(array);

            base.InnerGet4(context);
        }

        /// <summary>
        /// Each row opens its parent order in the form, and this list's URL is kept as the
        /// referrer. Two lines of one order give two entries with the same order key.
        /// </summary>
        public override BusinessTemplate[] GetEdit(GeneralLedgerTransaction[] rows)
        {
            var referrer = base.ToUrl();

            return rows.Select(x => new SalesOrderForm { FileID = FileID, Key = x.SalesOrderAsTransaction.Key, Referrer = referrer }).ToArray();
        }

        /// <summary>
        /// Same mapping as GetEdit, but to the read-only view of the parent order.
        /// </summary>
        public override BusinessTemplate[] GetView(GeneralLedgerTransaction[] rows)
        {
            var referrer = base.ToUrl();

            return rows.Select(x => new SalesOrderView { FileID = FileID, Key = x.SalesOrderAsTransaction.Key, Referrer = referrer }).ToArray();
        }

        [NakedObjects.Default]
        [WarnIfFutureDate]
        [MinWidth]
        [Center]
        [WhitespaceNoWrap]
        [Guid("86e31ec2-ce9f-41e1-93b2-964d47adc965")]
        public DateTime[] GetDate(GeneralLedgerTransaction[] rows)
        {
            return rows.Select(x => x.SalesOrderAsTransaction.Date).ToArray();
        }

        [PaddedSorting]
        [NakedObjects.Default]
        [Guid("3d533120-7311-4dcd-a8fc-45cd990cf33a")]
        public string[] GetReference(GeneralLedgerTransaction[] rows)
        {
            return rows.Select(x => x.SalesOrderAsTransaction.Reference).ToArray();
        }

        [NakedObjects.Default]
        [Guid("95809390-a310-4610-8d05-146e20fba346")]
        public string[] GetCustomer(GeneralLedgerTransaction[] rows)
        {
            // Null when the transaction has no customer.
            return rows.Select(x => x.Customer?.Name).ToArray();
        }

        [Guid("ac5dd1c5-8534-405d-a993-fe75ed866029")]
        public string[] GetDescription(GeneralLedgerTransaction[] rows)
        {
            return rows.Select(x => x.SalesOrderAsTransaction.Description).ToArray();
        }

        [Default]
        [Guid("fae1c099-0a03-4b7c-84b6-b2cfff3f1ae3")]
        public string[] GetItem(GeneralLedgerTransaction[] rows)
        {
            // Shows the item name with its code, or null for lines without an item.
            return rows.Select(x => x.Item?.GetNameWithCode()).ToArray();
        }

        [Guid("2758b0ef-212b-4426-abe2-52a69e61053d")]
        public string[] GetLineDescription(GeneralLedgerTransaction[] rows)
        {
            return rows.Select(x => x.TransactionLine.GetLineDescription(x.Transaction)).ToArray();
        }

        [NakedObjects.Default]
        [Guid("25b256c1-f000-46df-b959-eda7825d3049")]
        public decimal?[] GetQty(GeneralLedgerTransaction[] rows)
        {
            // The ledger sign is flipped for display, so -3 shows as 3. A missing quantity stays
            // null.
            return rows.Select(x => x.Qty.HasValue ? x.Qty.Value * -1 : new decimal?()).ToArray();
        }

        [Guid("e4da369b-9aba-46ad-b23e-284b9c6cc2f5")]
        public Tuple<decimal, Currency>[] GetUnitPrice(GeneralLedgerTransaction[] rows)
        {
            // Null when the line has no unit price. Otherwise the price is paired with the
            // transaction currency.
            return rows.Select(x => x.TransactionLine.GetUnitPrice(x.Transaction).HasValue ? new Tuple<decimal, Currency>(x.TransactionLine.GetUnitPrice(x.Transaction).Value, x.TransactionCurrency) : null).ToArray();
        }

        [Guid("12cde4be-c238-4f7a-9bc8-df564f6f67c0")]
        public string[] GetProject(GeneralLedgerTransaction[] rows)
        {
            return rows.Select(x => x.Project?.Name).ToArray();
        }

        [Guid("f20b2a95-5cc6-428c-95db-bcf3ac127de5")]
        public string[] GetDivision(GeneralLedgerTransaction[] rows)
        {
            return rows.Select(x => x.Division?.Name).ToArray();
        }

        [Guid("93ded83f-8e00-4844-a413-98ea73b6a33c")]
        public string[] GetTaxCode(GeneralLedgerTransaction[] rows)
        {
            ApplicationData.Get(FileID);

            return rows.Select(x => x.TaxCode?.Name).ToArray();
        }

        [Guid("0c4931a3-b3ac-4d76-a5e7-63a1a8996b69")]
        public Tuple<decimal, Currency>[] GetTaxAmount(GeneralLedgerTransaction[] rows)
        {
            ApplicationData.Get(FileID);

            // Sign is flipped like quantity, so -15 shows as 15 in the transaction currency. A
            // missing tax amount gives null.
            return rows.Select(x => x.TaxAmount.HasValue ? new Tuple<decimal, Currency>(x.TaxAmount.Value * -1, x.TransactionCurrency) : null).ToArray();
        }

        /// <summary>
        /// Summed total column. Each amount is the ledger transaction amount with its sign flipped,
        /// so -100 shows as 100, paired with the transaction currency.
        /// </summary>
        [Bold]
        [Default]
        [Right]
        [Sum]
        [Guid("42c1d6e8-76fa-4859-beee-aff7943bcf0d")]
        public Tuple<decimal, Currency>[] GetAmount(GeneralLedgerTransaction[] rows)
        {
            ApplicationData.Get(FileID);

            return rows.Select(x => new Tuple<decimal, Currency>(x.TransactionAmount * -1, x.TransactionCurrency)).ToArray();
        }
    }
}
