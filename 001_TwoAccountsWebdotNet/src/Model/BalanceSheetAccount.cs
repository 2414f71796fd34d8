namespace TwoAccountsWebdotNet.Model;

[ProtoContract, Guid("f80013ad-9f39-42ed-b521-f5c1e5f540a8")]
public class BalanceSheetAccount : NamedObject
{
    [ProtoMember(1)] public bool Obsolete_ControlAccount;
    [ProtoMember(2)] public string Obsolete_Code;
    [ProtoMember(3)] public Guid? Group;
    [ProtoMember(4)] public Enums.ControlAccountType Obsolete_ControlAccountType;
    [ProtoMember(5)] public bool Obsolete_HasStartingBalance;
    [ProtoMember(6)] public decimal Obsolete_StartingBalance;
    [ProtoMember(7)] public decimal Obsolete_StartingBalance2;
    [ProtoMember(8)] public bool Obsolete_DoNotReverse;
}
