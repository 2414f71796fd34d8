namespace TwoAccountsWebdotNet.Model;

/// <summary>A group of balance sheet accounts, inside another group or one of the three top groups.</summary>
[ProtoContract, Guid("9cea0e32-9ef8-41a6-a6dd-e5fadd877646")]
public class BalanceSheetGroup : NamedObject
{
    [ProtoMember(1)] public Guid? Group;
}
