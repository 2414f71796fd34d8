namespace TwoAccountsWebdotNet.Model;

/// <summary>The e-mail purchase orders are sent with, one record a business (keyed by its type).</summary>
[ProtoContract, Guid("8c2e3a1b-4f6d-4a0e-b1c5-7d9f3e4a6c02")]
public class EmailTemplateForPurchaseOrder : Object, IEmailTemplate
{
    [ProtoMember(1)] public string Subject;
    [ProtoMember(2)] public string Body;

    public string GetSubject() => Subject;

    public string GetBody() => Body;
}
