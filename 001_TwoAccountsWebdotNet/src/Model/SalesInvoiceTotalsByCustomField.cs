namespace TwoAccountsWebdotNet.Model;

/// <summary>A report of the sales invoice totals (less credit notes) by the value of a custom field, a column a period.</summary>
[ProtoContract, Guid("6e7c374d-328f-4b33-b042-dbe0959cce2f")]
public class SalesInvoiceTotalsByCustomField : Object
{
    [ProtoMember(1)] public string Name;
    [ProtoMember(2)] public Guid? CustomField;
    [ProtoMember(3)] public Period[] Periods;

    [ProtoContract]
    public class Period
    {
        [ProtoMember(1)] public DateTime FromDate;
        [ProtoMember(2)] public DateTime ToDate;
        [ProtoMember(3)] public string ColumnName;
    }
}
