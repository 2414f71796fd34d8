namespace TwoAccountsWebdotNet.Model;

/// <summary>A customer summary report: each customer's opening balance, movements by kind of document and closing balance over a period, of one division or all.</summary>
[ProtoContract, Guid("37dcd893-db9e-4c1c-af50-f7897c729d2d")]
public class CustomerSummary : Object
{
    [ProtoMember(1)] public DateTime FromDate;
    [ProtoMember(2)] public DateTime ToDate;
    [ProtoMember(3)] public Guid? Division;
}
