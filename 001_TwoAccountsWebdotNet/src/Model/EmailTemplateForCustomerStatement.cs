namespace TwoAccountsWebdotNet.Model;

/// <summary>The e-mail customer statements are sent with, one record a business (keyed by its type).</summary>
[ProtoContract, Guid("f8a16e27-a577-4057-bf73-589d8e58d625")]
public class EmailTemplateForCustomerStatement : Object, IEmailTemplate
{
    [ProtoMember(1)] public string Subject;
    [ProtoMember(2)] public string Body;

    public string GetSubject() => Subject;

    public string GetBody() => Body;
}
