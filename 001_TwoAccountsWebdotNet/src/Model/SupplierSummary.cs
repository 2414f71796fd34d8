namespace TwoAccountsWebdotNet.Model;

/// <summary>A supplier summary report: each supplier's opening balance, movements by kind of document and closing balance over a period, of one division or all.</summary>
[ProtoContract, Guid("cd348c91-f462-424c-bf6e-562e47d284fd")]
public class SupplierSummary : Object
{
    [ProtoMember(1)] public DateTime FromDate;
    [ProtoMember(2)] public DateTime ToDate;
    [ProtoMember(3)] public Guid? Division;
}
