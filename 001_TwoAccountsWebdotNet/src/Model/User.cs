namespace TwoAccountsWebdotNet.Model;

[ProtoContract, Guid("d67eb9a8-9464-4d05-b0bd-dcb1a3078ea6")]
public class User : Object
{
    [ProtoMember(1)] public List<Session> Sessions;
    [ProtoMember(2)] public string Obsolete_Session;
}
