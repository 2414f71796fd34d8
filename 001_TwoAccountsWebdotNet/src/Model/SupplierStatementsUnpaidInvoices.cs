namespace TwoAccountsWebdotNet.Model;

/// <summary>The settings of the supplier statements of unpaid invoices, one record a business (keyed by its type).</summary>
[ProtoContract, Guid("d6141d22-acfd-4b9d-b99a-f725b50e8bac")]
public class SupplierStatementsUnpaidInvoices : Object
{
    /// <summary>The statement date; none is today.</summary>
    [ProtoMember(1)] public DateTime? Date;
    [ProtoMember(2)] public Guid? Theme;

    public DateTime GetDate() => Date ?? DateTime.Today;
}
