namespace TwoAccountsWebdotNet.Model;

/// <summary>A business a user may open: full access, or only the bank and cash accounts listed.</summary>
[ProtoContract]
public class UserBusiness
{
    [ProtoMember(1)] public string FileID;
    [ProtoMember(2)] public bool FullAccess;
    [ProtoMember(3)] public List<Guid> BankCashAccounts;
}
