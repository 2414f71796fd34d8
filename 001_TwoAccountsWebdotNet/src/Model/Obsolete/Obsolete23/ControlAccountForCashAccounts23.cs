/*
 * A named record holding a Code and a Group key at tags 1 and 2.
 */
namespace TwoAccountsWebdotNet.Model.Obsolete.Obsolete23;

[ProtoContract, Guid("1fe5ea0a-27f2-44ec-a165-3a312094d295")]
public class ControlAccountForCashAccounts23 : NamedObject
{
    [ProtoMember(1)] public string Code;
    [ProtoMember(2)] public Guid? Group;
}
