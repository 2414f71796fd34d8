using System;
using System.Linq;
using ProtoBuf;
using TwoAccountsWebdotNet;
using TwoAccountsWebdotNet.Model;

namespace ZaldaFen.HttpHandlers.Businesses.Business.DeliveryNotes;

/// <summary>The Delivery Notes tab: each delivery note with its customer, the order it delivers and what it delivers.</summary>
[ProtoContract]
internal sealed class DeliveryNotes : NakedObjectsWithAutomaticRows<DeliveryNote>
{
    /// <summary>The DeliveryNote stored under its type's key is the template new ones start from, not a row.</summary>
    protected override DeliveryNote[] OnGetRows(DeliveryNote[] rows) => rows.Where(x => x.Key != TwoAccountsWebdotNet.Model.Object.GetGuidByType(typeof(DeliveryNote))).ToArray();

    [NakedObjects.Default, NakedObjectsWithFutureDateWarning.WarnIfFutureDate, NakedObjects.Center, NakedObjects.WhitespaceNoWrap, NakedObjects.Guid("6f8b0d2f-4b6d-4f8b-9d2f-6b8d0f2b4d6f")]
    public DateTime[] GetDeliveryDate(DeliveryNote[] rows) => rows.Select(x => x.DeliveryDate).ToArray();

    [NakedObjects.Default, NakedObjectsWithSorting.PaddedSorting, NakedObjects.Guid("8b0d2f4b-6d8f-4b0d-8f4b-8d0f2b4d6f81")]
    public string[] GetReference(DeliveryNote[] rows) => rows.Select(x => x.Reference).ToArray();

    [NakedObjects.Default, NakedObjects.Guid("0d2f4b6d-8f0b-4d2f-ab6d-0f2b4d6f8b03")]
    public string[] GetCustomer(DeliveryNote[] rows)
    {
        var database = ApplicationData.Get(FileID);
        return rows.Select(x => database.SingleOrDefault<Customer>(x.Customer)?.Name).ToArray();
    }

    /// <summary>The order delivered: the linked sales order's reference, else the order number typed in.</summary>
    [NakedObjects.Default, NakedObjects.Guid("2f4b6d8f-0b2d-4f4b-9d8f-2b4d6f8b0d25")]
    public string[] GetOrderNumber(DeliveryNote[] rows)
    {
        var database = ApplicationData.Get(FileID);
        return rows.Select(x => database.SingleOrDefault<SalesOrder>(x.SalesOrder)?.GetName() ?? x.OrderNumber).ToArray();
    }

    [NakedObjects.Default, NakedObjects.Guid("4b6d8f0b-2d4f-4b6d-8f0b-4d6f8b0d2f47")]
    public string[] GetDescription(DeliveryNote[] rows) => rows.Select(x => x.Description).ToArray();

    [NakedObjects.Default, NakedObjects.Right, NakedObjectsWithColumnTotals.Sum, NakedObjects.Guid("6d8f0b2d-4f6b-4d8f-ab2d-6f8b0d2f4b69")]
    public decimal[] GetQty(DeliveryNote[] rows) => rows.Select(x => (x.Lines ?? []).Sum(y => y?.Qty ?? 0)).ToArray();
}
