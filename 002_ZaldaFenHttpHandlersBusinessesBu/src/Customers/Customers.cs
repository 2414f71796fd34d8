/*
 * Lists customers with their receivable balance and the quantity not yet invoiced, both derived
 * from the general ledger. WriteCell turns those two cells into links. The receivable opens
 * CustomerTransactions, which lists that customer's receivable lines, and the quantity opens
 * CustomerQtyToInvoice; each is given this page's URL as Referrer.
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

namespace ZaldaFen.HttpHandlers.Businesses.Business.Customers;

/// <summary>
/// The Customers tab: each customer with what it owes (its receivable, in its currency), which
/// opens the lines that make it up, and the quantity delivered to it not invoiced yet.
/// </summary>
[ProtoContract]
internal sealed class Customers : NakedObjectsWithAutomaticRows<Customer>
{
    [NakedObjects.Default, NakedObjects.Guid("0c8a7e52-5d5b-4f7e-9a57-44b8c3c0a6f1")]
    public string[] GetName(Customer[] rows) => rows.Select(x => x.Name).ToArray();

    [NakedObjects.Default, NakedObjects.Guid("5a3e0b8f-23a4-4d0e-8f0c-1e6e2f3b7d42")]
    public string[] GetCode(Customer[] rows) => rows.Select(x => x.Code).ToArray();

    [NakedObjects.Guid("d6f1c9b4-7b1e-4f0f-bf3a-6a3c9e2b1d07")]
    public string[] GetEmail(Customer[] rows) => rows.Select(x => x.Email).ToArray();

    [NakedObjects.Default, NakedObjects.Right, NakedObjectsWithColumnTotals.Sum, NakedObjects.Guid("7e2d4c1a-9f3b-4a8e-b6d5-2c1f0e9a8b73")]
    public Tuple<decimal, Currency>[] GetAccountsReceivable(Customer[] rows)
    {
        // Sums each customer's entries on accounts receivable in the account's own amounts, not in
        // the base currency. A customer with no such entries gets 0 from GetValueOrDefault.
        var balances = new GeneralLedger(FileID).Where(x => x.GeneralLedgerAccount.IsAccountsReceivable && x.Customer != null)
            .GroupBy(x => x.Customer.Key).ToDictionary(x => x.Key, x => x.Sum(y => y.AccountAmount));
        var currencies = Currencies.GetCurrencyProvider(FileID);
        return rows.Select(x => Tuple.Create(balances.GetValueOrDefault(x.Key), currencies.Get(x.Currency))).ToArray();
    }

    /// <summary>Delivered and not invoiced, as CustomerQtyToInvoice counts it; none when nothing is.</summary>
    [NakedObjects.Default, NakedObjects.Right, NakedObjects.Guid("3b9f6e27-1c4d-4e8a-a0b2-8d7c5f4e3a19")]
    public decimal?[] GetQtyToInvoice(Customer[] rows)
    {
        // Nets the quantity per customer and item first, keeps only the pairs still above zero,
        // then adds them up per customer. With one item netting to 2 and another to -1, the
        // customer shows 2, not 1. Tax entries and automatic cost of goods entries are left out.
        var qty = new GeneralLedger(FileID).Where(x => !x.IsTaxTransaction && !x.IsAutomaticCostOfGoodsSalesTransaction && x.Qty.HasValue && x.Customer != null && x.InventoryItem != null)
            .GroupBy(x => (x.Customer.Key, x.InventoryItem.Key)).Select(x => (Customer: x.Key.Item1, Qty: x.Sum(y => y.Qty.Value))).Where(x => x.Qty > 0)
            .GroupBy(x => x.Customer).ToDictionary(x => x.Key, x => x.Sum(y => y.Qty));
        // A customer with no positive pair gets null, an empty cell, which WriteCell leaves
        // without a link.
        return rows.Select(x => qty.TryGetValue(x.Key, out var q) ? q : (decimal?)null).ToArray();
    }

    protected override void WriteCell(Column column, object row)
    {
        // The column's MergeTag is compared with the names of the two column strings. The quantity
        // cell gets a link only when it has a value.
        BusinessTemplate page = column.MergeTag switch
        {
            nameof(Strings.AccountsReceivable) => new CustomerTransactions { FileID = FileID, Customer = ((Customer)row).Key, Referrer = ToUrl() },
            nameof(Strings.QtyToInvoice) when column.GetValue(row) != null => new CustomerQtyToInvoice { FileID = FileID, Customer = ((Customer)row).Key, Referrer = ToUrl() },
            _ => null,
        };
        // A null in a using statement disposes nothing, so other cells are written without a link.
        using (page == null ? null : A(page.ToUrl()))
            base.WriteCell(column, row);
    }
}

/// <summary>What a customer owes: the lines of its receivable, the balance up to each.</summary>
[ProtoContract]
internal sealed class CustomerTransactions : TransactionViewer
{
    [ProtoMember(1)]
    public Guid Customer;

    /// <summary>
    /// When the key matches no customer, the title is just the separator and the heading.
    /// </summary>
    internal override string GetTitle() => ApplicationData.Get(FileID)?.SingleOrDefault<Customer>(Customer)?.NameWithCode + " — " + Strings.AccountsReceivable;

    protected override IEnumerable<GeneralLedgerTransaction> GetTransactions() =>
        new GeneralLedger(FileID).Where(x => x.GeneralLedgerAccount.IsAccountsReceivable && x.Customer?.Key == Customer);
}
