namespace TwoAccountsWebdotNet.Model;

/// <summary>A footer printed on the sales orders that choose it: Markdown whose merge tags take the document's values.</summary>
[ProtoContract, Guid("1646c897-36e4-4db8-9042-440c104b7840")]
public class SalesOrderFooter : NamedObject
{
    [ProtoMember(1)] public string Content;
}
