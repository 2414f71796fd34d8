namespace TwoAccountsWebdotNet.Model;

/// <summary>The e-mail sales quotes are sent with, one record a business (keyed by its type).</summary>
[ProtoContract, Guid("ff640a98-a743-47a3-b117-3d31f43e8610")]
public class EmailTemplateForSalesQuote : Object, IEmailTemplate
{
    [ProtoMember(1)] public string Subject;
    [ProtoMember(2)] public string Body;

    public string GetSubject() => Subject;

    public string GetBody() => Body;
}
