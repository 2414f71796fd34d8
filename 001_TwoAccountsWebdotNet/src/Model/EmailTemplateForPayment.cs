namespace TwoAccountsWebdotNet.Model;

/// <summary>The e-mail payments are sent with, one record a business (keyed by its type).</summary>
[ProtoContract, Guid("9dbd33e5-4317-4dab-86fe-8a3f6bd8bb6a")]
public class EmailTemplateForPayment : Object, IEmailTemplate
{
    [ProtoMember(1)] public string Subject;
    [ProtoMember(2)] public string Body;

    public string GetSubject() => Subject;

    public string GetBody() => Body;
}
