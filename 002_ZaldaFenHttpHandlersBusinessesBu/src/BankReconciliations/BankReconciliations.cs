using System;
using System.Linq;
using ProtoBuf;
using TwoAccountsWebdotNet;
using TwoAccountsWebdotNet.Model;
using TwoAccountsWebdotNet.Model.Enums;
using TwoAccountsWebdotNet.Query;
using TwoAccountsWebdotNet.Query.GeneralLedger;

namespace ZaldaFen.HttpHandlers.Businesses.Business.BankReconciliations;

/// <summary>
/// The bank reconciliations tab: each statement balance against the account's cleared balance in the
/// books on its date (what pending receipts and payments leave out), and the difference still to explain.
/// </summary>
[ProtoContract]
[Guid("7bedca50-0efa-4971-a6d1-e90f66e8663f")]
sealed class BankReconciliations : NakedObjectsWithAutomaticRows<BankReconciliation>
{
    [Default, WhitespaceNoWrap, Center, MinWidth]
    [Guid("b718c759-2500-44af-9d8f-24461419b37f")]
    public DateTime[] GetDate(BankReconciliation[] rows) => rows.Select(x => x.Date).ToArray();

    [Default]
    [Guid("b003720e-4000-4501-9d45-6e4b61740785")]
    public string[] GetBankAccount(BankReconciliation[] rows)
    {
        var database = ApplicationData.Get(FileID);
        return rows.Select(x => database.SingleOrDefault<BankOrCashAccount>(x.BankAccount)?.GetCodeAndName()).ToArray();
    }

    [Default, Right]
    [Guid("33ea6e60-ce2d-4d19-8c1f-afbadb6d15ca")]
    public Tuple<decimal, Currency>[] GetStatementBalance(BankReconciliation[] rows) => rows.Select(x => new Tuple<decimal, Currency>(x.StatementBalance, GetCurrency(x))).ToArray();

    [Default, Right]
    [Guid("182ff84a-19cc-4d25-9cb8-90567024f66b")]
    public Tuple<decimal, Currency>[] GetClearedBalance(BankReconciliation[] rows)
    {
        var cleared = new GeneralLedger(FileID).Where(x => x.GeneralLedgerAccount.IsCashAtBank && x.BankAccount != null
            && (x.Transaction as Receipt)?.Cleared != BankAccountClearStatus.Pending && (x.Transaction as Payment)?.Cleared != BankAccountClearStatus.Pending).ToArray();
        return rows.Select(x => new Tuple<decimal, Currency>(cleared.Where(y => y.BankAccount.Key == x.BankAccount && y.Date <= x.Date).Sum(y => y.AccountAmount), GetCurrency(x))).ToArray();
    }

    [Default, Right, Bold]
    [Guid("0ad4ece9-5473-4431-971a-0f50d1ae62b0")]
    public Tuple<decimal, Currency>[] GetDifference(BankReconciliation[] rows) =>
        GetStatementBalance(rows).Zip(GetClearedBalance(rows), (x, y) => new Tuple<decimal, Currency>(x.Item1 - y.Item1, x.Item2)).ToArray();

    Currency GetCurrency(BankReconciliation row) => Currencies.GetCurrencyProvider(FileID).Get(ApplicationData.Get(FileID).SingleOrDefault<BankOrCashAccount>(row.BankAccount)?.Currency);
}

/// <summary>The form of a bank reconciliation: the account, the statement's date and its closing balance.</summary>
[ProtoContract]
sealed class BankReconciliationForm : NakedVueForm<BankReconciliation>
{
    // The bank account is a bank or cash account.
    protected override (Guid, string)[] GetReferences(string field) => base.GetReferences(field == nameof(BankReconciliation.BankAccount) ? nameof(BankOrCashAccount) : field);
}
