namespace TwoAccountsWebdotNet.Model;

/// <summary>A device where a user is logged in: the cookie "session" names the user and this key.</summary>
[ProtoContract]
public class Session
{
    [ProtoMember(1)] public Guid Key;
    [ProtoMember(2, IsRequired = true)] public DateTime Timestamp = DateTime.UtcNow;
    [ProtoMember(3)] public string UserAgent;
}
