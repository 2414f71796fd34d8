namespace TwoAccountsWebdotNet.Model;

/// <summary>A subaccount of the capital accounts, a column of the capital accounts summary.</summary>
[ProtoContract, Guid("c0119526-fdb9-44f6-83a9-0fe289238532")]
public class SubAccount : NamedObject
{
}
