namespace TwoAccountsWebdotNet.Model;

/// <summary>The SMTP server the business sends its documents through, one record a business (keyed by its type).</summary>
[ProtoContract, Guid("1479da27-c829-4319-8090-bec7d46bcec2")]
public class EmailSettings : Object
{
    [ProtoMember(1)] public string EmailAddress;
    [ProtoMember(2)] public string SmtpServer;
    [ProtoMember(3)] public int Port;
    /// <summary>The user name the server is logged in with; none logs in with none.</summary>
    [ProtoMember(4)] public string SmtpCredentials;
    [ProtoMember(5)] public string Password;
    [ProtoMember(6)] public bool DoNotVerifyTLSCertificate;
    /// <summary>A blind copy of each e-mail goes to SendCopyEmail.</summary>
    [ProtoMember(7)] public bool SendCopy;
    [ProtoMember(8)] public string SendCopyEmail;
    [ProtoMember(9)] public bool ReceiveRepliesAtADifferentAddressThanYouSendFrom;
    /// <summary>Comma-separated addresses.</summary>
    [ProtoMember(10)] public string ReplyTo;
}
