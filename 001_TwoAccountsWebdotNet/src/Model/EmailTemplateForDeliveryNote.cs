namespace TwoAccountsWebdotNet.Model;

/// <summary>The e-mail delivery notes are sent with, one record a business (keyed by its type).</summary>
[ProtoContract, Guid("6a7790ff-8c97-4021-b6fb-f40033ea8460")]
public class EmailTemplateForDeliveryNote : Object, IEmailTemplate
{
    [ProtoMember(1)] public string Subject;
    [ProtoMember(2)] public string Body;

    public string GetSubject() => Subject;

    public string GetBody() => Body;
}
