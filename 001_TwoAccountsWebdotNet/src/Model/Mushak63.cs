namespace TwoAccountsWebdotNet.Model;

/// <summary>Mushak 6.3, the VAT invoice (tax challan) of a sales invoice to its customer.</summary>
[ProtoContract, Guid("92a5a412-47b5-40a4-8750-c7f8eb7fcb0b")]
public class Mushak63 : Object
{
    [ProtoMember(1)] public string Reference;
    [ProtoMember(2)] public Guid? Customer;
    [ProtoMember(3)] public Guid? SalesInvoice;
    [ProtoMember(4)] public Dictionary<Guid, string> CustomFields;
}
