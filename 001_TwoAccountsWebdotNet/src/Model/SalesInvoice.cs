using TwoAccountsWebdotNet.Model.Master;
using TwoAccountsWebdotNet.Query.GeneralLedger;

namespace TwoAccountsWebdotNet.Model;

[ProtoContract, Guid("b6313d2c-be77-4130-9814-5bf1eff46c3f")]
public class SalesInvoice : Transaction
{
    [ProtoMember(1)] public Guid? Customer;
    [ProtoMember(2)] public Line[] Lines;
    [ProtoMember(3)] public Obsolete.Obsolete76.TransactionLine[] Obsolete_Lines;
    [ProtoMember(4)] public bool LatePaymentFees;
    [ProtoMember(5)] public Enums.LatePaymentFeesType Obsolete_LatePaymentFees;
    [ProtoMember(6)] public DateTime IssueDate;
    /// <summary>None is due on the issue date.</summary>
    [ProtoMember(7)] public DateTime? DueDate;
    [ProtoMember(8)] public string Reference;
    [ProtoMember(9)] public string Description;
    [ProtoMember(10)] public string BillingAddress;
    [ProtoMember(11)] public bool AmountsIncludeTax;
    [ProtoMember(12)] public Guid? SalesOrder;
    [ProtoMember(13)] public string OrderNumber;
    /// <summary>Marked closed by the user, whatever its balance (BatchOpenOrCloseSalesInvoices lists where the two disagree).</summary>
    [ProtoMember(14)] public bool ClosedInvoice;
    /// <summary>Base currency for one unit of the customer's currency (the inverse when ExchangeRateIsInverse); 0 is 1.</summary>
    [ProtoMember(15)] public decimal ExchangeRate;
    [ProtoMember(16)] public bool ExchangeRateIsInverse;
    [ProtoMember(17)] public CustomFields CustomFields;
    [ProtoMember(18)] public bool HasLineNumber;
    [ProtoMember(19)] public bool ShowTaxAmountColumn;
    [ProtoMember(20)] public bool ShowItemImages;
    [ProtoMember(21)] public bool TotalAmountInWords;
    [ProtoMember(22)] public bool HasSalesInvoiceCustomTheme;
    [ProtoMember(23)] public Guid? SalesInvoiceCustomTheme;
    /// <summary>The footers (SalesInvoiceFooter keys) printed on the invoice when HasSalesInvoiceFooters.</summary>
    [ProtoMember(24)] public bool HasSalesInvoiceFooters;
    [ProtoMember(25)] public Guid[] SalesInvoiceFooters;

    [ProtoContract]
    public class Line : SalesLine
    {
    }

    public DateTime GetDueDate() => DueDate ?? IssueDate;

    public override string GetReference() => Reference;

    public override string GetDescriptionOrNull() => string.IsNullOrWhiteSpace(Description) ? null : Description;

    /// <summary>
    /// Credits each line's income account net of tax and the tax accounts with the tax, and
    /// debits the customer's receivable with the total (the balancing line, allocated to this
    /// invoice). Inventory items sold also post their stock movement.
    /// </summary>
    public override GeneralLedgerTransaction[] GetGeneralLedgerTransactions(Database database)
    {
        var customer = database.SingleOrDefault<Customer>(Customer);
        var posting = new Posting(database, this, IssueDate, customer?.Currency, ExchangeRate, ExchangeRateIsInverse);
        var total = posting.AddLines((Lines ?? []).Where(x => x != null).Select(x => x.ToPostedLine(posting.Currency)), AmountsIncludeTax, -1, stockLines: true);
        var receivable = posting.Add(AccountKeys.AccountsReceivable, total);
        receivable.IsBalancing = true;
        receivable.SalesInvoice = this;
        var order = database.SingleOrDefault<SalesOrder>(SalesOrder);
        return posting.Finish(x =>
        {
            x.Customer = customer;
            x.Contact = customer?.Name;
            x.SalesInvoiceAsTransaction = this;
            x.SalesOrder = order;
        });
    }
}
