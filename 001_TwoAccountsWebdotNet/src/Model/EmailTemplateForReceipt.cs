namespace TwoAccountsWebdotNet.Model;

/// <summary>The e-mail receipts are sent with, one record a business (keyed by its type).</summary>
[ProtoContract, Guid("2c5f0961-5050-47e6-a58e-171f044f12f4")]
public class EmailTemplateForReceipt : Object, IEmailTemplate
{
    [ProtoMember(1)] public string Subject;
    [ProtoMember(2)] public string Body;

    public string GetSubject() => Subject;

    public string GetBody() => Body;
}
