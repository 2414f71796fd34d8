namespace TwoAccountsWebdotNet.Model;

/// <summary>The settings of the customer statements of unpaid invoices, one record a business (keyed by its type).</summary>
[ProtoContract, Guid("ce1e8b97-14a2-455a-b0ce-049cb840b35f")]
public class CustomerStatementsUnpaidInvoices : Object
{
    /// <summary>The statement date; none is today.</summary>
    [ProtoMember(1)] public DateTime? Date;
    [ProtoMember(2)] public Guid? Theme;

    public DateTime GetDate() => Date ?? DateTime.Today;
}
