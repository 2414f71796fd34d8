namespace TwoAccountsWebdotNet.Model;

/// <summary>The profit and loss entries of a period that name no division.</summary>
[ProtoContract, Guid("74de4dc0-5932-49c6-a6cf-0ef5c3031774")]
public class DivisionExceptionReport : Object
{
    [ProtoMember(1)] public DateTime FromDate;
    [ProtoMember(2)] public DateTime ToDate;
    [ProtoMember(3)] public string Description;
}
