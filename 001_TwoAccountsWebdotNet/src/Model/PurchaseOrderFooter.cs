namespace TwoAccountsWebdotNet.Model;

/// <summary>A footer printed on the purchase orders that choose it: Markdown whose merge tags take the document's values.</summary>
[ProtoContract, Guid("3338209e-6e55-4536-a777-26831b9db706")]
public class PurchaseOrderFooter : NamedObject
{
    [ProtoMember(1)] public string Content;
}
