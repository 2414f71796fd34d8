/*
 * Builds a table of employees who are owed money, with one row per employee, from balances on
 * employee clearing accounts in the general ledger. Each row edits the employee through
 * EmployeeForm and links its amount to EmployeeTransactions. The header button starts a payment
 * preset to the employee clearing account.
 */
using ProtoBuf;
using System;
using System.Collections.Generic;
using System.Linq;
using TwoAccountsWebdotNet;
using TwoAccountsWebdotNet.Model;
using TwoAccountsWebdotNet.Query;
using TwoAccountsWebdotNet.Globalization;
using TwoAccountsWebdotNet.Query.GeneralLedger;
using ZaldaFen.HttpHandlers.Businesses.Business.Payments;

namespace ZaldaFen.HttpHandlers.Businesses.Business.Employees
{
    [ProtoContract]
    internal sealed class EmployeesAmountToPay : ContextTable
    {
        internal override string GetTitle() => $"{Strings.Employees} — {Strings.AmountToPay}";

        /// <summary>The employees owed something, which the Employees tab shows as its link to this page.</summary>
        internal override int GetContextCount() => GetRows().Count();

        protected override TitleButton[] GetPrimaryButtons() => [new() { Name = Strings.NewPayment, HttpHandler = new PaymentForm { FileID = FileID, EmployeeClearingAccount = true } }];

        protected override Column[] GetColumns() =>
        [
            new("employee") { Name = Strings.Employee },
            new("amountToPay") { Name = Strings.AmountToPay, Type = typeof(decimal), IsBold = true, Sum = true, Banner = true }
        ];

        /// <summary>
        /// GetContextCount calls this method, so taking the count runs the whole ledger query
        /// again.
        /// </summary>
        protected override IEnumerable<Row> GetRows()
        {
            // Entries are grouped by employee, and their AccountAmount is summed and negated:
            // entries of -500 and +200 sum to -300, which is shown as 300 to pay. Groups with no
            // employee, or with a result of zero or less, are dropped.
            var employeeAccounts = new GeneralLedger(FileID)
                .Where(x => x.GeneralLedgerAccount.IsEmployeeClearingAccount)
                .GroupBy(x => x.Employee)
                .Select(x => new { Employee = x.Key, AmountToPay = x.Sum(y => y.AccountAmount) * -1M })
                .Where(x => x.Employee != null && x.AmountToPay > 0)
                .ToArray();
            // Each amount is formatted in the employee's own currency, looked up for each row from
            // this file's provider.
            var currencyProvider = Currencies.GetCurrencyProvider(FileID);
            var rows = new Row[employeeAccounts.Length];
            for (int i = 0; i < rows.Length; i++)
            {
                var employee = employeeAccounts[i].Employee;
                var amountToPay = employeeAccounts[i].AmountToPay;
                var currencyKey = employee.Currency;
                rows[i] = new Row
                {
                    Inactive = employee.Inactive,
                    Edit = new EmployeeForm { FileID = FileID, Key = employee.Key },
                    Cells =
                    [
                        new Cell { Value = employee.Name },
                        new Cell { Value = new CurrencyAmount(amountToPay, currencyProvider.Get(currencyKey), false), HttpHandler = new EmployeeTransactions { FileID = FileID, Employee = employee.Key } }
                    ]
                };
            }
            return rows;
        }
    }
}
