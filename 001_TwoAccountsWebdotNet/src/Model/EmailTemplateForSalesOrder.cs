namespace TwoAccountsWebdotNet.Model;

/// <summary>The e-mail sales orders are sent with, one record a business (keyed by its type).</summary>
[ProtoContract, Guid("3e50d21c-65a7-4ab5-b138-64bc74ca40f4")]
public class EmailTemplateForSalesOrder : Object, IEmailTemplate
{
    [ProtoMember(1)] public string Subject;
    [ProtoMember(2)] public string Body;

    public string GetSubject() => Subject;

    public string GetBody() => Body;
}
