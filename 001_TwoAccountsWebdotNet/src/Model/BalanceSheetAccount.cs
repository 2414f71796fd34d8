namespace TwoAccountsWebdotNet.Model;

/// <summary>
/// An account of the balance sheet. The built-in ones derive from it under the key of their type,
/// each a contract of its own that Object.MapBaseFields gives these fields.
/// </summary>
[ProtoContract(IgnoreUnknownSubTypes = true), Guid("f80013ad-9f39-42ed-b521-f5c1e5f540a8")]
public class BalanceSheetAccount : NamedObject, IGeneralLedgerAccount
{
    [ProtoMember(1)] public bool Obsolete_ControlAccount;
    [ProtoMember(2)] public string Obsolete_Code;
    /// <summary>The balance sheet group, or Assets, Liabilities or Equity of Master.ChartOfAccountGroups.</summary>
    [ProtoMember(3)] public Guid? Group;
    [ProtoMember(4)] public Enums.ControlAccountType Obsolete_ControlAccountType;
    [ProtoMember(5)] public bool Obsolete_HasStartingBalance;
    [ProtoMember(6)] public decimal Obsolete_StartingBalance;
    [ProtoMember(7)] public decimal Obsolete_StartingBalance2;
    [ProtoMember(8)] public bool Obsolete_DoNotReverse;
    [ProtoMember(9)] public string Code;
    [ProtoMember(10)] public bool Inactive;

    Guid IGeneralLedgerAccount.Key => Key;
    string IGeneralLedgerAccount.Name => GetName();

    public override string GetCodeAndName() => CodeAndName(Code, GetName());
}
