/*
 * Lists purchase order lines by loading the file's database, expanding every purchase order into
 * its general ledger transactions, and keeping only the rows that carry a document line and are
 * not tax rows. The resulting array goes into the context, and every column method receives that
 * same rows array and returns one value per row in the same order, so result index i always
 * belongs to row i. Edit and view actions map each row back to its owning purchase order through
 * PurchaseOrderAsTransaction.Key. The list's own URL is passed as the referrer. Custom field
 * columns come from the purchase order line type.
 */
using System;
using System.Linq;
using TwoAccountsWebdotNet;
using TwoAccountsWebdotNet.Globalization;
using TwoAccountsWebdotNet.Model;
using TwoAccountsWebdotNet.Query.GeneralLedger;

namespace ZaldaFen.HttpHandlers.Businesses.Business.PurchaseOrders
{
    [ProtoBuf.ProtoContract]
    [NakedObjects.Guid("bb585978-0f7d-43a9-9888-046fd04367de")]
    internal sealed class PurchaseOrderLines : NakedObjectsWithCustomFields<GeneralLedgerTransaction>
    {
        /// <summary>
        /// The title is two localized strings joined by " - ".
        /// </summary>
        internal override string GetTitle()
        {
            return Strings.PurchaseOrder + " - " + Strings.Lines;
        }

        /// <summary>
        /// The rows are general ledger transactions, but their custom fields are those defined for
        /// purchase order lines.
        /// </summary>
        protected override Type GetCustomFieldsType()
        {
            return typeof(TwoAccountsWebdotNet.Model.PurchaseOrder.Line);
        }

        protected override void InnerGet4(NakedObjects.Context context)
        {
            // The database is looked up by FileID, and the rows are rebuilt from it on each call.
            Database database = ApplicationData.Get(FileID);
            // Dropping rows with no TransactionLine matters later, because GetLineDescription and
            // GetUnitPrice call TransactionLine methods with no null check.
            GeneralLedgerTransaction[] purchaseOrders = database.OfType<TwoAccountsWebdotNet.Model.PurchaseOrder>().SelectMany(x => x.GetGeneralLedgerTransactions(database)).Where(x => x.TransactionLine != null && !x.IsTaxTransaction).ToArray(); // Tax lines carry their document line too (the Mushak forms group by it): they are no line of their own.

            // The rows are set in the context before base.InnerGet4 is called.
            context.Set<Array>(purchaseOrders);

            base.InnerGet4(context);
        }

        public override BusinessTemplate[] GetEdit(GeneralLedgerTransaction[] rows)
        {
            // The referrer is computed once, outside the lambda, so every page built below shares
            // the same value.
            string referrer = ToUrl();

            // One form is built per row, so two selected lines from the same order give two forms
            // with the same Key.
            BusinessTemplate[] pages = rows.Select(x => new PurchaseOrderForm
            {
                FileID = FileID,
                Key = x.PurchaseOrderAsTransaction.Key,
                Referrer = referrer
            }).ToArray();

            return pages;
        }

        public override BusinessTemplate[] GetView(GeneralLedgerTransaction[] rows)
        {
            string referrer = ToUrl();

            BusinessTemplate[] pages = rows.Select(x => new PurchaseOrderView
            {
                Key = x.PurchaseOrderAsTransaction.Key,
                FileID = FileID,
                Referrer = referrer
            }).ToArray();

            return pages;
        }

        [NakedObjects.Default]
        [NakedObjects.Center]
        [NakedObjects.Guid("bd19665d-ad1d-4f0f-b7a2-1de94f6b849e")]
        [NakedObjectsWithFutureDateWarning.WarnIfFutureDate]
        [NakedObjects.MinWidth]
        [NakedObjects.WhitespaceNoWrap]
        public DateTime[] GetDate(GeneralLedgerTransaction[] rows)
        {
            // Each row's own transaction date is used, and the attributes show it as a centred
            // default column with a future-date warning.
            return rows.Select(x => x.Date).ToArray();
        }

        [NakedObjects.Guid("868908a6-a27a-4996-8942-1c2dd4c9a700")]
        [NakedObjects.Default]
        public string[] GetReference(GeneralLedgerTransaction[] rows)
        {
            return rows.Select(x => x.PurchaseOrderAsTransaction.Reference).ToArray();
        }

        [NakedObjects.Guid("b6848d51-d15c-43d8-acda-0480bf141ae7")]
        [NakedObjects.Default]
        public string[] GetSupplier(GeneralLedgerTransaction[] rows)
        {
            // A row with no supplier gets null here, which leaves the cell empty instead of
            // throwing.
            return rows.Select(x => x.Supplier?.Name).ToArray();
        }

        [NakedObjects.Guid("7f2abb43-9fb7-4aed-bb41-c04e784d15a6")]
        public string[] GetDescription(GeneralLedgerTransaction[] rows)
        {
            return rows.Select(x => x.PurchaseOrderAsTransaction.Description).ToArray();
        }

        [NakedObjects.Guid("e1c1b528-7225-465f-ac90-9bc82fb8b568")]
        public string[] GetItem(GeneralLedgerTransaction[] rows)
        {
            // As with supplier, a row with no item yields null instead of a name with code.
            return rows.Select(x => x.Item?.GetNameWithCode()).ToArray();
        }

        [NakedObjects.Guid("fcc4503c-a5d9-4078-b947-b3af71d28baf")]
        public string[] GetLineDescription(GeneralLedgerTransaction[] rows)
        {
            // This relies on the InnerGet4 filter to guarantee a non-null TransactionLine.
            return rows.Select(x => x.TransactionLine.GetLineDescription(x.Transaction)).ToArray();
        }

        [NakedObjects.Guid("5b06762c-b0c8-44e6-87fa-a4bee1a278b2")]
        [NakedObjects.Default]
        public decimal?[] GetQty(GeneralLedgerTransaction[] rows)
        {
            // An empty quantity stays null, while a quantity of 3 passes through as 3.
            return rows.Select(x => x.Qty.HasValue ? x.Qty.Value : new decimal?()).ToArray();
        }

        [NakedObjects.Guid("3422a430-c8f2-4818-bb8a-1c9d433ac006")]
        [NakedObjects.Default]
        public Tuple<decimal, Currency>[] GetUnitPrice(GeneralLedgerTransaction[] rows)
        {
            // GetUnitPrice is evaluated twice per row. A price of 12.50 becomes (12.50,
            // transaction currency), and a missing price gives a null cell.
            return rows.Select(x => x.TransactionLine.GetUnitPrice(x.Transaction).HasValue ? new Tuple<decimal, Currency>(x.TransactionLine.GetUnitPrice(x.Transaction).Value, x.TransactionCurrency) : null).ToArray();
        }

        [NakedObjects.Guid("d754dcbc-45de-4636-bef1-1a57ef79449e")]
        public string[] GetProject(GeneralLedgerTransaction[] rows)
        {
            return rows.Select(x => x.Project?.Name).ToArray();
        }

        [NakedObjects.Guid("145c9962-44c6-4a40-aa32-74f65abdb818")]
        public string[] GetDivision(GeneralLedgerTransaction[] rows)
        {
            return rows.Select(x => x.Division?.Name).ToArray();
        }

        [NakedObjects.Guid("c68e960e-eade-4564-9421-c81eea73d653")]
        public string[] GetTaxCode(GeneralLedgerTransaction[] rows)
        {
            Database database = ApplicationData.Get(FileID);

            // A row with no tax code gives a null name.
            return rows.Select(x => x.TaxCode?.Name).ToArray();
        }

        [NakedObjects.Guid("9316d6c7-697d-4f0d-a061-3bbb6d849b62")]
        public Tuple<decimal, Currency>[] GetTaxAmount(GeneralLedgerTransaction[] rows)
        {
            Database database = ApplicationData.Get(FileID);

            // A row without a tax amount gets null; otherwise the amount is paired with the
            // transaction currency.
            return rows.Select(x => x.TaxAmount.HasValue ? new Tuple<decimal, Currency>(x.TaxAmount.Value, x.TransactionCurrency) : null).ToArray();
        }

        [NakedObjects.Bold]
        [NakedObjects.Default]
        [NakedObjects.Right]
        [NakedObjectsWithColumnTotals.Sum]
        [NakedObjects.Guid("8fbe623d-fc3f-458a-b096-65e4f9fb9ec5")]
        public Tuple<decimal, Currency>[] GetAmount(GeneralLedgerTransaction[] rows)
        {
            Database database = ApplicationData.Get(FileID);

            // Unlike tax and unit price, every row gets a non-null pair here, and the Sum
            // attribute marks this column for a column total.
            return rows.Select(x => new Tuple<decimal, Currency>(x.TransactionAmount, x.TransactionCurrency)).ToArray();
        }
    }
}
