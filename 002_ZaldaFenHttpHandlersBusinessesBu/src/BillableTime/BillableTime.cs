/*
 * Lists billable time entries as a table in which each public Get method returns one column, one
 * value per row and in the order of the rows it is given. Customer names are looked up by key in
 * the business's data, and the amount is worked out from each entry rather than read from it.
 * Hours and amount are totalled at the foot of their columns.
 */
using System;
using System.Linq;
using ProtoBuf;
using TwoAccountsWebdotNet;
using TwoAccountsWebdotNet.Model;

namespace ZaldaFen.HttpHandlers.Businesses.Business.BillableTime;

/// <summary>The Billable Time tab: the time worked for customers, each entry's hours at its rate.</summary>
[ProtoContract]
internal sealed class BillableTime : NakedObjectsWithAutomaticRows<BillableTimeEntry>
{
    protected override void OnGetNewButton() => Write(TwoAccountsWebdotNet.Globalization.Strings.NewBillableTime);

    [NakedObjects.Default, NakedObjectsWithFutureDateWarning.WarnIfFutureDate, NakedObjects.Center, NakedObjects.WhitespaceNoWrap, NakedObjects.Guid("8f0b2d4f-6b8d-4f0b-9d4f-8b0d2f4b6d8b")]
    public DateTime[] GetDate(BillableTimeEntry[] rows) => rows.Select(x => x.Date).ToArray();

    [NakedObjects.Default, NakedObjects.Guid("0b2d4f6b-8d0f-4b2d-8f6b-0d2f4b6d8f0d")]
    public string[] GetCustomer(BillableTimeEntry[] rows)
    {
        var database = ApplicationData.Get(FileID);
        // A customer key that matches no customer gives null through the ?. operator, so the cell
        // is empty instead of failing.
        return rows.Select(x => database.SingleOrDefault<Customer>(x.Customer)?.Name).ToArray();
    }

    [NakedObjects.Default, NakedObjects.Guid("2d4f6b8d-0f2b-4d4f-ab8d-2f4b6d8f0b2f")]
    public string[] GetDescription(BillableTimeEntry[] rows) => rows.Select(x => x.Description).ToArray();

    [NakedObjects.Default, NakedObjects.Right, NakedObjectsWithColumnTotals.Sum, NakedObjects.Guid("4f6b8d0f-2b4d-4f6b-9d0f-4b6d8f0b2d41")]
    public decimal[] GetHours(BillableTimeEntry[] rows) => rows.Select(x => x.Hours).ToArray();

    [NakedObjects.Default, NakedObjects.Right, NakedObjects.Guid("6b8d0f2b-4d6f-4b8d-8f2b-6d8f0b2d4f63")]
    public decimal[] GetHourlyRate(BillableTimeEntry[] rows) => rows.Select(x => x.HourlyRate).ToArray();

    /// <summary>
    /// Hours times rate: 2.5 hours at 40 give 100. The column total is the sum of these products,
    /// so entries at different rates each count at their own rate.
    /// </summary>
    [NakedObjects.Default, NakedObjects.Right, NakedObjects.Bold, NakedObjectsWithColumnTotals.Sum, NakedObjects.Guid("8d0f2b4d-6f8b-4d0f-ab4d-8f0b2d4f6b85")]
    public decimal[] GetAmount(BillableTimeEntry[] rows) => rows.Select(x => x.Hours * x.HourlyRate).ToArray();
}
