namespace TwoAccountsWebdotNet.Model;

/// <summary>The e-mail purchase invoices are sent with, one record a business (keyed by its type).</summary>
[ProtoContract, Guid("1e4f5c3d-6b8a-4c2e-9d7f-3a5b7c9e1f03")]
public class EmailTemplateForPurchaseInvoice : Object, IEmailTemplate
{
    [ProtoMember(1)] public string Subject;
    [ProtoMember(2)] public string Body;

    public string GetSubject() => Subject;

    public string GetBody() => Body;
}
