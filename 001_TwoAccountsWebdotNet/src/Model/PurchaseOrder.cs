namespace TwoAccountsWebdotNet.Model;

[ProtoContract, Guid("b0f66cbe-0522-40a2-80c1-1917ae4d27d5")]
public class PurchaseOrder : Object
{
    [ProtoMember(1)] public Obsolete.Obsolete76.TransactionLine[] Obsolete_Lines;
    [ProtoMember(2)] public CustomFields CustomFields;
}
