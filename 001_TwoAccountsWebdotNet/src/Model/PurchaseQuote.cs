namespace TwoAccountsWebdotNet.Model;

[ProtoContract, Guid("baf1bc60-11c7-4baa-8405-53bf2134e98d")]
public class PurchaseQuote : Object
{
    [ProtoMember(1)] public CustomFields CustomFields;
}
