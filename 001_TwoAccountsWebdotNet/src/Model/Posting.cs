using TwoAccountsWebdotNet.Model.Master;
using TwoAccountsWebdotNet.Query;
using TwoAccountsWebdotNet.Query.GeneralLedger;

namespace TwoAccountsWebdotNet.Model;

/// <summary>
/// Builds the ledger lines of one document: amounts in the document's currency, positive for a
/// debit, converted to the base currency at the document's exchange rate (none is 1).
/// </summary>
internal sealed class Posting
{
    readonly Database database;
    readonly Transaction transaction;
    readonly DateTime date;
    readonly Currency baseCurrency;
    readonly decimal rate;
    readonly bool inverse;
    public readonly Currency Currency;
    public readonly List<GeneralLedgerTransaction> Lines = [];

    public Posting(Database database, Transaction transaction, DateTime date, Guid? currency, decimal exchangeRate = 0, bool exchangeRateIsInverse = false)
    {
        var currencies = new CurrencyProvider(database);
        (this.database, this.transaction, this.date, Currency, baseCurrency) = (database, transaction, date, currencies.Get(currency), currencies.Get());
        (rate, inverse) = (exchangeRate, exchangeRateIsInverse);
        // A document in a foreign currency that carries no rate of its own takes the rate in force on its date.
        if (rate == 0 && Currency is ForeignCurrency && ExchangeRate.Get(database, Currency.Key, date) is { } inForce)
            (rate, inverse) = (inForce.ExchangeRateValue, inForce.ExchangeRateIsInverse);
    }

    /// <summary>A line on that account (Suspense for none). Receivables, payables and bank accounts are kept in the document's currency.</summary>
    public GeneralLedgerTransaction Add(Guid? account, decimal amount)
    {
        var generalLedgerAccount = GeneralLedgerAccounts.Get(database, account);
        var baseAmount = Currency is BaseCurrency || rate == 0 ? amount : baseCurrency.Round(inverse ? amount / rate : amount * rate);
        var inDocumentCurrency = generalLedgerAccount.IsAccountsReceivable || generalLedgerAccount.IsAccountsPayable || generalLedgerAccount.IsCashAtBank;
        var line = new GeneralLedgerTransaction
        {
            Date = date,
            Transaction = transaction,
            TransactionAmount = amount,
            TransactionCurrency = Currency,
            AccountAmount = inDocumentCurrency ? amount : baseAmount,
            AccountCurrency = inDocumentCurrency ? Currency : baseCurrency,
            BaseAmount = baseAmount,
            ExchangeRate = Currency is BaseCurrency || rate == 0 ? null : rate,
            IsExchangeRateInverse = inverse,
            GeneralLedgerAccount = generalLedgerAccount,
            // Profit and loss ends in retained earnings, so that the balance sheet sums to zero.
            BalanceSheetAccount = generalLedgerAccount.IsProfitAndLossAccount ? GeneralLedgerAccounts.Get(database, AccountKeys.RetainedEarnings) : generalLedgerAccount,
            ProfitAndLossAccount = generalLedgerAccount.IsProfitAndLossAccount ? generalLedgerAccount : null,
            Account = generalLedgerAccount.GetName(),
        };
        Lines.Add(line);
        return line;
    }

    /// <summary>
    /// The lines of the document lines, each on its account net of tax and its tax on the tax
    /// accounts; sign -1 credits them (a sale), +1 debits them. Tax lines repeat the quantity
    /// when taxLinesCarryQty, and stockLines adds, for each inventory item sold or returned, the
    /// stock movement whose cost the cost-of-goods-sold calculation works out. Returns what the
    /// lines add up to, to balance. each sees every line made of a document line.
    /// </summary>
    public decimal AddLines(IEnumerable<PostedLine> lines, bool amountsIncludeTax, int sign, bool taxLinesCarryQty = true, bool stockLines = false, Action<PostedLine, GeneralLedgerTransaction> each = null)
    {
        var total = 0m;
        foreach (var posted in lines)
        {
            var item = database.SingleOrDefault<Object>(posted.Item);
            var taxCode = database.SingleOrDefault<TaxCode>(posted.TaxCode);
            var rates = taxCode?.GetRates() ?? [];
            // Each rate's share of the amount; when amounts include tax, net = amount / (1 + total rate).
            var net = amountsIncludeTax ? Currency.Round(posted.Amount * 100 / (100 + rates.Sum(x => x.Rate))) : posted.Amount;
            var taxes = rates.Select(x => Currency.Round(net * x.Rate / 100)).ToArray();
            if (amountsIncludeTax && taxes.Length > 0)
                taxes[^1] += posted.Amount - net - taxes.Sum();
            var qty = posted.Qty.HasValue ? sign * posted.Qty.Value : (decimal?)null;
            // A line with no account takes its item's: what is bought goes to inventory or to where the item says.
            var account = posted.Account ?? item switch
            {
                InventoryItem => transaction is Payment or PurchaseInvoice or ExpenseClaim or DebitNote or PurchaseOrder or PurchaseQuote ? AccountKeys.InventoryOnHand : AccountKeys.InventorySales,
                NonInventoryItem x => transaction is Payment or PurchaseInvoice or ExpenseClaim or DebitNote or PurchaseOrder or PurchaseQuote ? x.WhenPurchased : x.WhenSold,
                _ => null,
            };

            var line = Add(account, sign * net);
            Describe(line, item, taxCode, posted, qty, each);
            line.TransactionLine = posted.Line;
            line.TaxAmount = taxCode == null ? null : sign * taxes.Sum();
            for (var i = 0; i < rates.Length; i++)
            {
                var tax = Add(rates[i].Account, sign * taxes[i]);
                Describe(tax, item, taxCode, posted, taxLinesCarryQty ? qty : null, each);
                tax.IsTaxTransaction = true;
                // A tax line names its rate (component) and belongs to its document line, as the Mushak forms read it.
                tax.TaxComponent = rates[i].Name;
                tax.TransactionLine = posted.Line;
            }
            if (stockLines && item is InventoryItem && qty.HasValue)
            {
                var stock = Add(AccountKeys.InventoryOnHand, 0);
                Describe(stock, item, null, posted, qty, each);
                stock.IsCostOfGoodsSold = stock.IsAutomaticCostOfGoodsSalesTransaction = true;
            }
            total += net + taxes.Sum();
        }
        return total;
    }

    /// <summary>
    /// The lines of a receipt (sign -1: its lines are credited and the bank debited, and inventory
    /// sold moves out) or a payment (sign 1). A receivable or payable line belongs to the customer or supplier it names, or
    /// else to the payer or payee, and to the invoice it names.
    /// </summary>
    public void AddBankLines(BankOrCashAccount bank, BankLine[] lines, bool amountsIncludeTax, int sign)
    {
        var total = AddLines((lines ?? []).Where(x => x != null).Select(x => x.ToPostedLine(transaction, Currency)), amountsIncludeTax, sign, stockLines: sign < 0, each: (posted, line) =>
        {
            var bankLine = (BankLine)posted.Line;
            line.FixedAsset = line.GeneralLedgerAccount.IsControlAccountForFixedAssets ? database.SingleOrDefault<FixedAsset>(bankLine.FixedAsset) : null;
            line.IntangibleAsset = line.GeneralLedgerAccount.IsControlAccountForIntangibleAssets ? database.SingleOrDefault<IntangibleAsset>(bankLine.IntangibleAsset) : null;
            line.Investment = line.GeneralLedgerAccount.IsControlAccountForInvestments ? database.SingleOrDefault<Investment>(bankLine.Investment) : null;
            line.CapitalAccount = line.GeneralLedgerAccount.IsControlAccountForCapitalAccounts ? database.SingleOrDefault<CapitalAccount>(bankLine.CapitalAccount) : null;
            line.CapitalSubaccount = line.CapitalAccount == null ? null : database.SingleOrDefault<SubAccount>(bankLine.CapitalSubaccount);
            line.Employee = line.GeneralLedgerAccount.IsEmployeeClearingAccount ? database.SingleOrDefault<Employee>(bankLine.Employee) : null;
            line.ExpenseClaimPayer = line.GeneralLedgerAccount.Key == AccountKeys.ExpenseClaims ? database.SingleOrDefault<ExpenseClaimsPayer>(bankLine.ExpenseClaimsPayer) : null;
            if (line.GeneralLedgerAccount.IsAccountsReceivable)
            {
                line.Customer = database.SingleOrDefault<Customer>(bankLine.AccountsReceivableCustomer);
                line.SalesInvoice = database.SingleOrDefault<SalesInvoice>(bankLine.AccountsReceivableSalesInvoice);
            }
            if (line.GeneralLedgerAccount.IsAccountsPayable)
            {
                line.Supplier = database.SingleOrDefault<Supplier>(bankLine.AccountsPayableSupplier);
                line.PurchaseInvoice = database.SingleOrDefault<PurchaseInvoice>(bankLine.AccountsPayablePurchaseInvoice);
            }
        });
        var cash = Add(AccountKeys.CashAtBank, -sign * total);
        cash.IsBalancing = true;
        foreach (var line in Lines)
            line.BankAccount = bank;
    }

    void Describe(GeneralLedgerTransaction line, Object item, TaxCode taxCode, PostedLine posted, decimal? qty, Action<PostedLine, GeneralLedgerTransaction> each)
    {
        line.Item = item as IItem;
        line.InventoryItem = item as InventoryItem;
        line.TaxCode = taxCode;
        line.Division = database.SingleOrDefault<Division>(posted.Division);
        line.Project = database.SingleOrDefault<Project>(posted.Project);
        line.Qty = qty;
        each?.Invoke(posted, line);
    }

    /// <summary>
    /// The lines, with what they carry in common set on each, each with its contra lines, and the
    /// balancing line made to take up the difference that rounding to the base currency leaves.
    /// </summary>
    public GeneralLedgerTransaction[] Finish(Action<GeneralLedgerTransaction> common)
    {
        foreach (var line in Lines)
            common(line);
        var balancingLines = Lines.Where(x => x.IsBalancing).ToArray();
        foreach (var line in Lines)
            line.ContraTransactions = balancingLines.Length == 0 ? Lines.Where(x => Math.Sign(x.TransactionAmount) == -Math.Sign(line.TransactionAmount) && x.TransactionAmount != 0).ToArray()
                : line.IsBalancing ? Lines.Where(x => !x.IsBalancing).ToArray() : balancingLines;
        var difference = Lines.Sum(x => x.BaseAmount);
        if (difference != 0 && Lines.FirstOrDefault(x => x.IsBalancing) is { } balancing)
        {
            balancing.BaseAmount -= difference;
            if (balancing.AccountCurrency is BaseCurrency)
                balancing.AccountAmount = balancing.BaseAmount;
        }
        return Lines.ToArray();
    }
}
