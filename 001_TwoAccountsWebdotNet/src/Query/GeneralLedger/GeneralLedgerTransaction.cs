using TwoAccountsWebdotNet.Model;

namespace TwoAccountsWebdotNet.Query.GeneralLedger;

/// <summary>
/// One line of the ledger. Amounts are positive for a debit and negative for a credit, in three
/// currencies: the transaction's (TransactionAmount), the account's (AccountAmount, e.g. a foreign
/// customer's receivable) and the business's base currency (BaseAmount, what reports sum).
/// Linked records are resolved objects, not keys.
/// </summary>
public class GeneralLedgerTransaction
{
    public DateTime Date;
    /// <summary>The date of the document a line was moved from (none for a line on its own document's date).</summary>
    public DateTime? OriginalDate;
    /// <summary>The document the line comes from; null for lines a ledger step generates.</summary>
    public Transaction Transaction;
    /// <summary>The document line it comes from; null for the control-account and tax lines.</summary>
    public ITransactionLine TransactionLine;

    public decimal TransactionAmount;
    public Currency TransactionCurrency;
    public decimal AccountAmount;
    public Currency AccountCurrency;
    public decimal BaseAmount;
    /// <summary>The base amount when it is a debit.</summary>
    public decimal? Debit => BaseAmount > 0 ? BaseAmount : null;
    /// <summary>The base amount, as a positive number, when it is a credit.</summary>
    public decimal? Credit => BaseAmount < 0 ? -BaseAmount : null;
    /// <summary>The rate the transaction amount was converted at (none in the base currency); the base amount is the transaction amount times it, or divided by it when inverse.</summary>
    public decimal? ExchangeRate;
    public bool IsExchangeRateInverse;
    /// <summary>The tax of a document line, in the transaction currency, signed as the line.</summary>
    public decimal? TaxAmount;
    /// <summary>The item quantity, signed as the stock moves: negative when sold.</summary>
    public decimal? Qty;

    /// <summary>The chart-of-accounts account the line posts to.</summary>
    public IGeneralLedgerAccount GeneralLedgerAccount;
    /// <summary>The balance sheet account the line ends in: its own, or retained earnings for a profit and loss line.</summary>
    public IGeneralLedgerAccount BalanceSheetAccount;
    /// <summary>The profit and loss account, or null for a balance sheet line.</summary>
    public IGeneralLedgerAccount ProfitAndLossAccount;
    public BankOrCashAccount BankAccount;
    /// <summary>The lines of the same document on the other side: the balancing line's are all the others, theirs the balancing line.</summary>
    public GeneralLedgerTransaction[] ContraTransactions;
    /// <summary>The name of the account as shown in lists.</summary>
    public string Account;
    public string Contact;

    /// <summary>The document's own control-account line (the receivable of an invoice, the bank line of a receipt).</summary>
    public bool IsBalancing;
    public bool IsTaxTransaction;
    /// <summary>On a tax line of a tax code of several rates: the name of its component.</summary>
    public string TaxComponent;
    /// <summary>A stock movement whose cost the cost-of-goods-sold calculation works out.</summary>
    public bool IsCostOfGoodsSold;
    public bool IsAutomaticCostOfGoodsSalesTransaction;
    /// <summary>On the lines CalculateInventoryCostOfGoodsSold costs: the quantity costed, signed as Qty; less than Qty where the stock held less than the line takes.</summary>
    public decimal? CostOfGoodsSoldQty;

    public Customer Customer;
    public Supplier Supplier;
    /// <summary>Who an expense claim is owed to, on its lines: a payer, an employee or a capital account.</summary>
    public ExpenseClaimsPayer ExpenseClaimPayer;
    public Employee Employee;
    public CapitalAccount CapitalAccount;
    /// <summary>The capital account's subaccount the line moves (none: suspense).</summary>
    public SubAccount CapitalSubaccount;
    public TaxCode TaxCode;
    public IItem Item;
    public InventoryItem InventoryItem;
    /// <summary>Where the quantity of an inventory item moved; null for no location.</summary>
    public InventoryLocation InventoryLocation;
    /// <summary>The sales invoice a receivable line is allocated to.</summary>
    public SalesInvoice SalesInvoice;
    /// <summary>The purchase invoice a payable line is allocated to.</summary>
    public PurchaseInvoice PurchaseInvoice;
    public SalesInvoice SalesInvoiceAsTransaction;
    public PurchaseInvoice PurchaseInvoiceAsTransaction;
    public SalesOrder SalesOrderAsTransaction;
    /// <summary>The sales order a line belongs to: its own, or the one an invoice or delivery note is for.</summary>
    public SalesOrder SalesOrder;
    public SalesQuote SalesQuote;
    public PurchaseOrder PurchaseOrderAsTransaction;
    /// <summary>The purchase order a line belongs to: its own, or the one a goods receipt is for.</summary>
    public PurchaseOrder PurchaseOrder;
    public GoodsReceipt GoodsReceipt;
    public DeliveryNote DeliveryNote;
    public Receipt Receipt;
    public InventoryWriteOff InventoryWriteOff;
    public InventoryTransfer InventoryTransfer;
    public Payment Payment;
    public Division Division;
    public FixedAsset FixedAsset;
    public IntangibleAsset IntangibleAsset;
    public Investment Investment;
    /// <summary>On the lines CalculateRealizedInvestmentGains adds: the gain itself (a loss is negative).</summary>
    public decimal? RealizedInvestmentGains;
    public PayslipEarningsItem PayslipEarningsItem;
    public PayslipDeductionItem PayslipDeductionItem;
    public PayslipContributionItem PayslipContributionItem;
    /// <summary>A cost a project incurred: a debit to a profit and loss account on a line of a project.</summary>
    public bool IsProjectCost => Project != null && ProfitAndLossAccount != null && BaseAmount > 0;
    public Project Project;
    /// <summary>The reporting category the line counts in, and the one it counts in reversed (see IReportingCategory); set as the ledger is read.</summary>
    public Guid? ReportingCategory;
    public Guid? ReportingCategoryReversed;
    /// <summary>A line of a document of the sales side (invoice, credit note, receipt, ...), not of purchases.</summary>
    public bool IsSale => Transaction is Model.SalesInvoice or Model.CreditNote or Model.Receipt or Model.DeliveryNote or Model.SalesOrder or Model.SalesQuote;
    /// <summary>The custom fields of the document line, by key.</summary>
    public Dictionary<Guid, string> CustomFields => TransactionLine?.GetCustomFields();

    /// <summary>The credit note a line comes from.</summary>
    public CreditNote CreditNote => Transaction as Model.CreditNote;

    public Tuple<decimal, Currency> GetTransactionAmountWithCurrency() => new(TransactionAmount, TransactionCurrency);

    public Tuple<decimal, Currency> GetReversedTransactionAmountWithCurrency() => new(-TransactionAmount, TransactionCurrency);

    internal GeneralLedgerTransaction Clone() => (GeneralLedgerTransaction)MemberwiseClone();
}
