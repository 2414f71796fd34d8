using TwoAccountsWebdotNet.Model.Master;
using TwoAccountsWebdotNet.Query.GeneralLedger;

namespace TwoAccountsWebdotNet.Model;

/// <summary>Expenses someone paid for the business (PaidBy: an expense claims payer, an employee or a capital account), owed back to them.</summary>
[ProtoContract, Guid("cb49acf4-f3bb-4062-9997-db9b8673d0ed")]
public class ExpenseClaim : Transaction, IForeignCurrencyTransaction
{
    [ProtoMember(1)] public Line[] Lines;
    [ProtoMember(2)] public Obsolete.Obsolete76.TransactionLine[] Obsolete_Lines;
    [ProtoMember(3)] public Obsolete.Obsolete76.TransactionLine[] Obsolete_Lines2;
    [ProtoMember(4)] public DateTime Date;
    [ProtoMember(5)] public Guid? Currency;
    [ProtoMember(6)] public decimal ExchangeRate;
    [ProtoMember(7)] public bool ExchangeRateIsInverse;
    [ProtoMember(8)] public string Reference;
    [ProtoMember(9)] public string Description;
    [ProtoMember(10)] public Guid? PaidBy;
    /// <summary>Who was paid.</summary>
    [ProtoMember(11)] public string Payee;
    [ProtoMember(12)] public bool AmountsIncludeTax;
    [ProtoMember(13)] public bool ShowTaxAmountColumn;
    [ProtoMember(14)] public bool TotalAmountInWords;
    [ProtoMember(15)] public bool CustomTheme;
    [ProtoMember(16)] public Guid? Theme;

    /// <summary>A line of the claim: the fields of a bank line.</summary>
    [ProtoContract]
    public class Line : BankLine
    {
    }

    Guid? IForeignCurrencyTransaction.Currency => Currency;
    DateTime IForeignCurrencyTransaction.Date => Date;

    public override string GetReference() => Reference;

    public override string GetDescriptionOrNull() => string.IsNullOrWhiteSpace(Description) ? null : Description;

    /// <summary>
    /// Debits each line's account net of tax and the tax accounts with the tax, and credits the
    /// payer's account with the total (the balancing line): Expense claims for an expense claims
    /// payer, the employee clearing account for an employee, Capital accounts for a capital account.
    /// </summary>
    public override GeneralLedgerTransaction[] GetGeneralLedgerTransactions(Database database)
    {
        var payer = database.SingleOrDefault<ExpenseClaimsPayer>(PaidBy);
        var employee = database.SingleOrDefault<Employee>(PaidBy);
        var capitalAccount = database.SingleOrDefault<CapitalAccount>(PaidBy);
        var posting = new Posting(database, this, Date, Currency, ExchangeRate, ExchangeRateIsInverse);
        var total = posting.AddLines((Lines ?? []).Where(x => x != null).Select(x => x.ToPostedLine(this, posting.Currency)), AmountsIncludeTax, 1);
        posting.Add(employee != null ? AccountKeys.EmployeeClearingAccount : capitalAccount != null ? AccountKeys.CapitalAccounts : AccountKeys.ExpenseClaims, -total).IsBalancing = true;
        return posting.Finish(x =>
        {
            x.ExpenseClaimPayer = payer;
            x.Employee = employee;
            x.CapitalAccount = capitalAccount;
            x.Contact = payer?.Name ?? employee?.Name ?? capitalAccount?.Name;
        });
    }
}
