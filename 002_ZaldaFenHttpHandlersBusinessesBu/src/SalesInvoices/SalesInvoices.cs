/*
 * Shows the sales invoices tab: each column method receives the whole set of rows and returns an
 * array in the same order. Totals come from each invoice's balancing ledger line. The balance due
 * comes from one pass over the ledger after automatic matching, shared by all rows. The header
 * adds a button that opens batch open or close for invoices and returns here.
 */
using System;
using System.Linq;
using ProtoBuf;
using TwoAccountsWebdotNet;
using TwoAccountsWebdotNet.Globalization;
using TwoAccountsWebdotNet.Model;
using TwoAccountsWebdotNet.Query.GeneralLedger;

namespace ZaldaFen.HttpHandlers.Businesses.Business.SalesInvoices;

/// <summary>
/// The Sales Invoices tab: each invoice with its customer, its total and what is left to pay
/// after the customer's receipts and credit notes are matched to the oldest invoices first; a
/// link to the invoices whose closed flag disagrees with that.
/// </summary>
[ProtoContract]
internal sealed class SalesInvoices : NakedObjectsWithAutomaticRows<SalesInvoice>
{
    protected override void OnHeaderSection(Context context)
    {
        base.OnHeaderSection(context);
        // The button wrapper is hidden when printing; Referrer lets the batch page return to this
        // tab.
        using (Div(@class: "mb-4 print:hidden"))
        using (A(new BatchOpenOrCloseSalesInvoices { FileID = FileID, Referrer = ToUrl() }.ToUrl(), @class: "btn btn-default"))
            Write(Strings.BatchOpenOrCloseInvoices);
    }

    [NakedObjects.Default, NakedObjectsWithFutureDateWarning.WarnIfFutureDate, NakedObjects.Center, NakedObjects.WhitespaceNoWrap, NakedObjects.Guid("3c5e7a9c-1e3a-4c5e-9a1c-3e5a7c9e1a34")]
    public DateTime[] GetIssueDate(SalesInvoice[] rows) => rows.Select(x => x.IssueDate).ToArray();

    [NakedObjects.Default, NakedObjectsWithSorting.PaddedSorting, NakedObjects.Guid("5e7a9c1e-3a5c-4e7a-8c1e-5a7c9e1a3c56")]
    public string[] GetReference(SalesInvoice[] rows) => rows.Select(x => x.Reference).ToArray();

    [NakedObjects.Default, NakedObjects.Guid("7a9c1e3a-5c7e-4a9c-ae3a-7c9e1a3c5e78")]
    public string[] GetCustomer(SalesInvoice[] rows)
    {
        var database = ApplicationData.Get(FileID);
        // A customer that can't be found gives a null name rather than an error.
        return rows.Select(x => database.SingleOrDefault<Customer>(x.Customer)?.Name).ToArray();
    }

    [NakedObjects.Default, NakedObjects.Guid("9c1e3a5c-7e9a-4c1e-8a5c-9e1a3c5e7a9a")]
    public string[] GetDescription(SalesInvoice[] rows) => rows.Select(x => x.Description).ToArray();

    [NakedObjects.Default, NakedObjects.Right, NakedObjectsWithColumnTotals.Sum, NakedObjects.Guid("1e3a5c7e-9a1c-4e3a-9c7e-1a3c5e7a9c1b")]
    public Tuple<decimal, Currency>[] GetInvoiceTotal(SalesInvoice[] rows)
    {
        var database = ApplicationData.Get(FileID);
        // Single requires each invoice to yield exactly one balancing line, and throws on none or
        // several; the amount carries the invoice's own currency.
        return rows.Select(x => x.GetGeneralLedgerTransactions(database).Single(y => y.IsBalancing).GetTransactionAmountWithCurrency()).ToArray();
    }

    [NakedObjects.Default, NakedObjects.Right, NakedObjects.Bold, NakedObjectsWithColumnTotals.Sum, NakedObjects.Guid("3a5c7e9a-1c3e-4a5c-8e9a-3c5e7a9c1e3d")]
    public Tuple<decimal, Currency>[] GetBalanceDue(SalesInvoice[] rows)
    {
        // One dictionary for all rows: the receivable lines after matching are summed per invoice
        // in account currency, so an invoice of 500 with 200 matched to it shows 300. The currency
        // is taken from the first line.
        var balances = new GeneralLedger(FileID).AutomaticallyMatchSalesInvoices().Where(x => x.GeneralLedgerAccount.IsAccountsReceivable && x.SalesInvoice != null)
            .GroupBy(x => x.SalesInvoice.Key).ToDictionary(x => x.Key, x => Tuple.Create(x.Sum(y => y.AccountAmount), x.First().AccountCurrency));
        // An invoice with no receivable lines gets null.
        return rows.Select(x => balances.GetValueOrDefault(x.Key)).ToArray();
    }
}
