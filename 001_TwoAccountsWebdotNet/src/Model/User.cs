namespace TwoAccountsWebdotNet.Model;

/// <summary>
/// A user of the program, kept in the pseudo business <see cref="ApplicationData.Users"/>. The
/// administrator's own password is not here but a BCrypt hash in BaseDirectory/password; the
/// administrator's record holds the SMTP server the forgotten-password mail goes through.
/// </summary>
[ProtoContract, Guid("d67eb9a8-9464-4d05-b0bd-dcb1a3078ea6")]
public class User : NamedObject
{
    [ProtoMember(1)] public List<Session> Sessions;
    [ProtoMember(2)] public string Obsolete_Session;
    [ProtoMember(3)] public string Username;
    /// <summary>A BCrypt hash.</summary>
    [ProtoMember(4)] public string Password;
    [ProtoMember(5)] public UserType Type;
    /// <summary>The businesses the user may open, with what the user may do in each.</summary>
    [ProtoMember(6)] public List<UserBusiness> Businesses;
    [ProtoMember(7)] public string Email;
    [ProtoMember(8)] public string SmtpServer;
    [ProtoMember(9)] public string Port;
    [ProtoMember(10)] public string SmtpEmail;
    [ProtoMember(11)] public string SmtpPassword;
    [ProtoMember(12)] public bool SSL;
}
