namespace TwoAccountsWebdotNet.Model;

[ProtoContract, Guid("96e48132-9f73-4576-9258-21d3f1755731")]
public class ProfitAndLossStatementAccount : NamedObject, IGeneralLedgerAccount
{
    [ProtoMember(1)] public string Code;
    /// <summary>The profit and loss group, or none for an account at the top of the statement.</summary>
    [ProtoMember(2)] public Guid? Group;
    [ProtoMember(3)] public bool Inactive;

    Guid IGeneralLedgerAccount.Key => Key;
    string IGeneralLedgerAccount.Name => GetName();

    public override string GetCodeAndName() => CodeAndName(Code, GetName());
}
