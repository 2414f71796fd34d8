/*
 * Lists sales quote lines as rows of a table. InnerGet4 collects the general ledger transactions
 * of every SalesQuote in the file, keeps those that carry a document line and are neither cost of
 * goods sold nor tax, and stores that array in the context before calling the base implementation.
 * Each column method maps the same row array to a parallel array with one value per row, in the
 * same order. GetEdit and GetView build a form or view per row for the quote that owns the line,
 * with this list's URL as referrer. Quantities and amounts are shown with their stored sign
 * reversed.
 */
using System;
using System.Linq;
using ProtoBuf;
using TwoAccountsWebdotNet;
using TwoAccountsWebdotNet.Globalization;
using TwoAccountsWebdotNet.Model;
using TwoAccountsWebdotNet.Query.GeneralLedger;

namespace ZaldaFen.HttpHandlers.Businesses.Business.SalesQuotes
{
    [ProtoContract]
    [Guid("fdc5d27e-36df-48b6-9369-987ce9db01cb")]
    internal sealed class SalesQuoteLines
        : NakedObjectsWithCustomFields<
            GeneralLedgerTransaction
        >
    {
        internal override string GetTitle() => Strings.SalesQuote + " - " + Strings.Lines;
        /// <summary>
        /// Custom fields are taken from the quote's line type, not from the quote itself.
        /// </summary>
        protected override Type GetCustomFieldsType() => typeof(SalesQuote.Line);
        protected override void InnerGet4(NakedObjects.Context context)
        {
            // The file's data is loaded through FileID, so the list only shows quotes from that
            // file.
            var db = ApplicationData.Get(FileID);
            var rows
                = db.OfType<SalesQuote>()
                    .SelectMany(
                        x => x.GetGeneralLedgerTransactions(db)
                    )
                    // Tax lines carry their document line too (the Mushak forms group by it): they are no line of their own.
                    .Where(x => x.TransactionLine != null && !x.IsCostOfGoodsSold && !x.IsTaxTransaction)
                    .ToArray();

            // The rows are stored under the Array type in the context before the base
            // implementation runs.
            context.Set<Array>(rows);
            base.InnerGet4(context);
        }
        public override BusinessTemplate[] GetEdit(GeneralLedgerTransaction[] rows)
        {
            // The referrer is computed once and shared by every row's form.
            var referrer = ToUrl();
            // One form is built per row, so a quote with three lines yields three forms with the
            // same Key.
            var result
                = rows
                .Select(
                    x => new SalesQuoteForm
                    {
                        FileID = FileID,
                        Key = x.SalesQuote.Key,
                        Referrer = referrer
                    }
                )
                .ToArray();
            return result;
        }
        public override BusinessTemplate[] GetView(GeneralLedgerTransaction[] rows)
        {
            var referrer = ToUrl();
            var result
                = rows
                .Select(
                    x => new SalesQuoteView
                    {
                        FileID = FileID,
                        Key = x.SalesQuote.Key,
                        Referrer = referrer
                    }
                )
                .ToArray();
            return result;
        }
        [Guid("5b517907-2739-48d1-9c0c-0ebfadeb5d87")]
        [Default]
        [WarnIfFutureDate]
        [MinWidth]
        [Center]
        [WhitespaceNoWrap]
        public DateTime[] GetIssueDate(GeneralLedgerTransaction[] rows)
        {
            // The date comes from the quote, so every line of one quote shows the same issue date.
            DateTime[]
                result
                = rows.Select(x => x.SalesQuote.IssueDate).ToArray();
            return result;
        }
        [Guid("7a3caf7f-ba04-4c0e-879d-4a5cae010fbb")]
        [Default]
        [PaddedSorting]
        public string[] GetReference(GeneralLedgerTransaction[] rows)
        {
            string[]
                result
                = rows.Select(x => x.SalesQuote.Reference).ToArray();
            return result;
        }
        [Guid("f960fc05-6961-4be0-8c91-22010e082ac1")]
        [Default]
        public string[] GetCustomer(GeneralLedgerTransaction[] rows)
        {
            // A row with no customer gives a null name rather than throwing.
            string[]
                result
                = rows.Select(x => x.Customer ? .Name).ToArray();
            return result;
        }
        [Guid("db9b7221-be4e-4acd-bce1-482e5f050c78")]
        public string[] GetDescription(GeneralLedgerTransaction[] rows)
        {
            string[]
                result
                = rows.Select(x => x.SalesQuote.Description).ToArray();
            return result;
        }
        [Guid("969a15b2-8ebf-474a-bac3-60b9724ad456")]
        [Default]
        public string[] GetItem(GeneralLedgerTransaction[] rows)
        {
            // A row with no item gives null, and the cell stays empty.
            string[]
                result
                = rows.Select(x => x.Item ? .GetNameWithCode()).ToArray();
            return result;
        }
        [Guid("60297d2a-6335-4e48-9a43-cd0c4a61d216")]
        public string[] GetLineDescription(GeneralLedgerTransaction[] rows)
        {
            // TransactionLine is not null-checked here, because the filter in InnerGet4 only keeps
            // rows that have a TransactionLine.
            string[]
                result
                = rows.Select(x => x.TransactionLine.GetLineDescription(x.Transaction)).ToArray();
            return result;
        }
        [Guid("ce004f1b-7f37-4db6-adcb-c4f62855bd13")]
        [Default]
        public decimal?[] GetQty(GeneralLedgerTransaction[] rows)
        {
            // The stored quantity is negated, so -5 shows as 5 and 2 as -2. A missing quantity
            // stays null instead of becoming zero.
            decimal?[]
                result
                = rows.Select(
                    x => x.Qty == null
                        ? default(decimal?)
                        : x.Qty.Value * -1
                )
                .ToArray();
            return result;
        }
        [Guid("ba8d222f-2199-4f5c-9634-605139293fbd")]
        public Tuple<decimal, Currency>[] GetUnitPrice(GeneralLedgerTransaction[] rows)
        {
            // A line without a unit price gives a null tuple. Otherwise the price is paired with
            // the transaction currency and keeps its stored sign, unlike quantity and amount.
            var result
                = rows.Select(
                    x => x.TransactionLine.GetUnitPrice(x.Transaction) == null
                        ? default(Tuple<decimal, Currency>)
                        : new Tuple<decimal, Currency>(x.TransactionLine.GetUnitPrice(x.Transaction).Value, x.TransactionCurrency)
                ).ToArray();
            return result;
        }
        [Guid("bbca83ea-1726-490a-96ba-b6bd405a2e2f")]
        public string[] GetProject(GeneralLedgerTransaction[] rows)
        {
            var result
                = rows.Select(x => x.Project ? .Name).ToArray();
            return result;
        }
        [Guid("4b92ce3d-b301-4363-9a1e-34cc58aa8168")]
        public string[] GetDivision(GeneralLedgerTransaction[] rows)
        {
            var result
                = rows.Select(x => x.Division ? .Name).ToArray();
            return result;
        }
        [Guid("b3132e23-acf0-4b33-9d26-2d0bb2cb9c23")]
        public string[] GetTaxCode(GeneralLedgerTransaction[] rows)
        {
            var database = ApplicationData.Get(FileID);
            var result
                = rows.Select(
                    x => x.TaxCode ? .Name
                ).ToArray();
            return result;
        }
        [Guid("f258bcac-6f7f-4b46-9773-dac376479bb9")]
        public Tuple<decimal, Currency>[] GetTaxAmount(GeneralLedgerTransaction[] rows)
        {
            var database = ApplicationData.Get(FileID);

            // The tax amount is negated like the quantity, so -15 shows as 15 in the transaction
            // currency. A missing tax amount gives a null tuple.
            var result
                = rows.Select(
                    x => x.TaxAmount == null
                        ? default(Tuple<decimal, Currency>)
                        : new Tuple<decimal, Currency>(x.TaxAmount.Value * -1, x.TransactionCurrency)
                )
                .ToArray();

            return result;
        }
        [Guid("31038900-114e-403f-937b-7abd0daf2fb6")]
        [Default]
        [Bold]
        [Right]
        [Sum]
        public Tuple<decimal, Currency>[] GetAmount(GeneralLedgerTransaction[] rows)
        {
            var database = ApplicationData.Get(FileID);
            // Every row yields a tuple here, because TransactionAmount is used without a null
            // check. It is negated, so a stored -100 shows as 100 in the row's currency.
            var result
                = rows.Select(
                    x => new Tuple<decimal, Currency>(x.TransactionAmount * -1, x.TransactionCurrency)
                ).ToArray();
            return result;
        }
    }
}
