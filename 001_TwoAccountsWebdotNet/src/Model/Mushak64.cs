namespace TwoAccountsWebdotNet.Model;

/// <summary>Mushak 6.4: the challan of goods made by contract, the bill of materials of a production order sent to or from a contractor.</summary>
[ProtoContract, Guid("67d9490b-829e-4811-b01e-ccae535a265b")]
public class Mushak64 : Object
{
    [ProtoMember(1)] public string Reference;
    [ProtoMember(2)] public string Description;
    [ProtoMember(3)] public Guid? ProductionOrder;
    [ProtoMember(4)] public Enums.Contractor Contractor;
    [ProtoMember(5)] public Guid? Customer;
    [ProtoMember(6)] public Guid? Supplier;
    /// <summary>The contractor's name when it is neither a customer nor a supplier (Other).</summary>
    [ProtoMember(7)] public string Contact;
    [ProtoMember(8)] public string OtherContactBin;
    [ProtoMember(9)] public string OtherContactAddress;
}
