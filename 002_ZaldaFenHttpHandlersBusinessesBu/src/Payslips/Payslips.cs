/*
 * Lists payslips, one row each, with their date, reference, employee, description and net pay.
 * Each Get method takes the whole row array and returns one value per row, in the same order as
 * the rows.
 */
using System;
using System.Linq;
using ProtoBuf;
using TwoAccountsWebdotNet;
using TwoAccountsWebdotNet.Globalization;
using TwoAccountsWebdotNet.Model;
using TwoAccountsWebdotNet.Query;
using TwoAccountsWebdotNet.Query.GeneralLedger;

namespace ZaldaFen.HttpHandlers.Businesses.Business.Payslips;

/// <summary>The Payslips tab: each payslip with its employee and net pay, what it credits the employee.</summary>
[ProtoContract]
[Guid("e80ad1e4-7e08-41cf-918c-f5674d8a61ef")]
sealed class Payslips : NakedObjectsWithAutomaticRows<Payslip>
{
    [Default, WhitespaceNoWrap, Center, MinWidth, NakedObjectsWithFutureDateWarning.WarnIfFutureDate]
    [Guid("3598f1a9-eae0-4cee-877d-0d1022c2d6e1")]
    public DateTime[] GetDate(Payslip[] rows) => rows.Select(x => x.Date).ToArray();

    /// <summary>
    /// With PaddedSorting, numbers inside references sort by their value.
    /// </summary>
    [Default, PaddedSorting]
    [Guid("c1abe261-a470-4320-8556-6f9c929d2541")]
    public string[] GetReference(Payslip[] rows) => rows.Select(x => x.Reference).ToArray();

    [Default]
    [Guid("0c772797-394c-4e2e-8928-c821ccfa6fa1")]
    public string[] GetEmployee(Payslip[] rows)
    {
        // The database is fetched once per call, not once per row.
        var database = ApplicationData.Get(FileID);
        // An employee that is not found gives a null cell.
        return rows.Select(x => database.SingleOrDefault<Employee>(x.employee)?.Name).ToArray();
    }

    [Default]
    [Guid("46c4d0db-303e-4e50-940c-7c362778dcec")]
    public string[] GetDescription(Payslip[] rows) => rows.Select(x => x.Description).ToArray();

    /// <summary>What the payslip credits the employee clearing account, in the employee's currency.</summary>
    [Default, Right, Bold, NakedObjectsWithColumnTotals.Sum]
    [Guid("d0d07446-4a3e-4648-8e0f-bb228b195708")]
    public Tuple<decimal, Currency>[] GetNetPay(Payslip[] rows)
    {
        var database = ApplicationData.Get(FileID);
        // Single throws unless a payslip's transactions hold exactly one balancing line.
        return rows.Select(x => x.GetGeneralLedgerTransactions(database).Single(y => y.IsBalancing).GetReversedTransactionAmountWithCurrency()).ToArray();
    }
}
