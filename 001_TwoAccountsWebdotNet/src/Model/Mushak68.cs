namespace TwoAccountsWebdotNet.Model;

/// <summary>Mushak 6.8: the debit note against a purchase invoice, for VAT.</summary>
[ProtoContract, Guid("80b33d6f-6e73-4477-8eea-812d3c8ad290")]
public class Mushak68 : Object
{
    [ProtoMember(1)] public string Reference;
    [ProtoMember(2)] public Guid? Supplier;
    [ProtoMember(3)] public Guid? DebitNote;
    [ProtoMember(4)] public Dictionary<Guid, string> CustomFields;
}
