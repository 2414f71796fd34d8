namespace TwoAccountsWebdotNet.Model;

/// <summary>Mushak 6.7: the credit note against a sales invoice, for VAT.</summary>
[ProtoContract, Guid("04f52333-18a9-4fd8-8be7-7566be4a4910")]
public class Mushak67 : Object
{
    [ProtoMember(1)] public string Reference;
    [ProtoMember(2)] public Guid? Customer;
    [ProtoMember(3)] public Guid? CreditNote;
    [ProtoMember(4)] public Dictionary<Guid, string> CustomFields;
}
