namespace TwoAccountsWebdotNet.Model;

[ProtoContract]
public class Session
{
    [ProtoMember(1)] public Guid Key;
}
