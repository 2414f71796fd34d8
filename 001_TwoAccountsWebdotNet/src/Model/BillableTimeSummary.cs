namespace TwoAccountsWebdotNet.Model;

/// <summary>A billable time summary report: the hours worked for each customer over a period and what they come to.</summary>
[ProtoContract, Guid("912268c8-ca33-4994-a677-1c3622566fd9")]
public class BillableTimeSummary : Object
{
    [ProtoMember(1)] public DateTime FromDate;
    [ProtoMember(2)] public DateTime ToDate;
    [ProtoMember(3)] public string Description;
}
