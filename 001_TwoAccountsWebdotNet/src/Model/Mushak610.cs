namespace TwoAccountsWebdotNet.Model;

/// <summary>Mushak 6.10: the purchases and sales of more than Tk 200,000 each within a period.</summary>
[ProtoContract, Guid("621179ef-2d56-4569-b6bb-6e1d4047b053")]
public class Mushak610 : Object
{
    [ProtoMember(1)] public string Description;
    [ProtoMember(2)] public DateTime FromDate;
    [ProtoMember(3)] public DateTime ToDate;
}
