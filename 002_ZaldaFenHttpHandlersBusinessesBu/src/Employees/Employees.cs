using System;
using System.Linq;
using ProtoBuf;
using TwoAccountsWebdotNet;
using TwoAccountsWebdotNet.Globalization;
using TwoAccountsWebdotNet.Model;
using TwoAccountsWebdotNet.Query;
using TwoAccountsWebdotNet.Query.GeneralLedger;

namespace ZaldaFen.HttpHandlers.Businesses.Business.Employees;

/// <summary>The Employees tab: each employee with what the business owes him (the credit on the employee clearing account), which opens the lines that make it up.</summary>
[ProtoContract]
[Guid("2ef4d800-db02-48aa-a446-b01bc0776a47")]
sealed class Employees : NakedObjectsWithAutomaticRows<Employee>
{
    [Default]
    [Guid("1421c109-264b-4eb4-9ee9-30e5ee6d3cd2")]
    public string[] GetName(Employee[] rows) => rows.Select(x => x.GetCodeAndName()).ToArray();

    [Guid("932039c5-cdad-42e1-94ba-f0993f3fcce8")]
    public string[] GetEmail(Employee[] rows) => rows.Select(x => x.Email).ToArray();

    /// <summary>As EmployeeTransactions lists it, with the sign reversed; in the employee's currency.</summary>
    [Default, Right, Bold, NakedObjectsWithColumnTotals.Sum]
    [Guid("bfc769a7-0cf7-4328-aea5-22841d4a52a8")]
    public Tuple<decimal, Currency>[] GetBalance(Employee[] rows)
    {
        var balances = new GeneralLedger(FileID).Where(x => x.GeneralLedgerAccount.IsEmployeeClearingAccount && x.Employee != null)
            .GroupBy(x => x.Employee.Key).ToDictionary(x => x.Key, x => -x.Sum(y => y.AccountAmount));
        var currencies = Currencies.GetCurrencyProvider(FileID);
        return rows.Select(x => Tuple.Create(balances.GetValueOrDefault(x.Key), currencies.Get(x.Currency))).ToArray();
    }

    protected override void WriteCell(Column column, object row)
    {
        using (column.MergeTag == nameof(Strings.Balance) ? A(new EmployeeTransactions { FileID = FileID, Employee = ((Employee)row).Key, Referrer = ToUrl() }.ToUrl()) : null)
            base.WriteCell(column, row);
    }
}
