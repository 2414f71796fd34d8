namespace TwoAccountsWebdotNet.Model;

/// <summary>The documents of a period that carry tax, by tax code.</summary>
[ProtoContract, Guid("7a0efe3e-a542-4de8-9b97-ef1328c7db62")]
public class TaxTransactions : Object
{
    [ProtoMember(1)] public DateTime FromDate;
    [ProtoMember(2)] public DateTime ToDate;
    [ProtoMember(3)] public Enums.AccountingBasis AccountingMethod;
    [ProtoMember(4)] public string Description;
}
