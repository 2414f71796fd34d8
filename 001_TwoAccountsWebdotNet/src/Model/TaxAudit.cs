namespace TwoAccountsWebdotNet.Model;

/// <summary>What the accounts that taxed lines post to hold in a period, per tax code.</summary>
[ProtoContract, Guid("75a15f3e-8045-490d-b995-31eb3c05bbd2")]
public class TaxAudit : Object
{
    [ProtoMember(1)] public DateTime FromDate;
    [ProtoMember(2)] public DateTime ToDate;
    [ProtoMember(3)] public Enums.AccountingBasis AccountingMethod;
    [ProtoMember(4)] public string Description;
}
