namespace TwoAccountsWebdotNet.Model;

/// <summary>A reporting category of tax amounts counted with the opposite sign, a figure of the tax reports.</summary>
[ProtoContract, Guid("41863f70-6104-49a2-b6b7-b3c0a25a14b9")]
public class TaxAmountReversedReportingCategory : NamedObject, IReportingCategory
{
    [ProtoMember(1)] public Guid[] TaxCodes;

    public bool IsReversed => true;

    public bool Gathers(Query.GeneralLedger.GeneralLedgerTransaction x) => x.IsTaxTransaction && x.TaxCode != null && TaxCodes?.Contains(x.TaxCode.Key) == true;
}
