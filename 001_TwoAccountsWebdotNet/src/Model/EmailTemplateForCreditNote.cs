namespace TwoAccountsWebdotNet.Model;

/// <summary>The e-mail credit notes are sent with, one record a business (keyed by its type).</summary>
[ProtoContract, Guid("73995ef4-17fd-40a0-b5d5-eee591643c5b")]
public class EmailTemplateForCreditNote : Object, IEmailTemplate
{
    [ProtoMember(1)] public string Subject;
    [ProtoMember(2)] public string Body;

    public string GetSubject() => Subject;

    public string GetBody() => Body;
}
