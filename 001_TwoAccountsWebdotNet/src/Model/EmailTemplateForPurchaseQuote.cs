namespace TwoAccountsWebdotNet.Model;

/// <summary>The e-mail purchase quotes are sent with, one record a business (keyed by its type).</summary>
[ProtoContract, Guid("6a0c1f0e-2d4b-4c8e-9f3a-5b7d1e2c4a01")]
public class EmailTemplateForPurchaseQuote : Object, IEmailTemplate
{
    [ProtoMember(1)] public string Subject;
    [ProtoMember(2)] public string Body;

    public string GetSubject() => Subject;

    public string GetBody() => Body;
}
