namespace TwoAccountsWebdotNet.Model;

/// <summary>A report of what each item sold for on sales invoices (less credit notes), a column a period.</summary>
[ProtoContract, Guid("53262941-9568-408f-86e7-0ee729b9a9e5")]
public class SalesInvoiceTotalsByItem : Object
{
    [ProtoMember(1)] public string Description;
    [ProtoMember(2)] public Period[] Periods;

    [ProtoContract]
    public class Period
    {
        [ProtoMember(1)] public DateTime FromDate;
        [ProtoMember(2)] public DateTime ToDate;
        [ProtoMember(3)] public string ColumnName;
    }
}
