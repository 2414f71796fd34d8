namespace TwoAccountsWebdotNet.Model;

[ProtoContract, Guid("eaac00f6-3f91-4f97-9359-6302d2dcfac2")]
public class GoodsReceipt : Object
{
    [ProtoMember(1)] public CustomFields CustomFields;
}
