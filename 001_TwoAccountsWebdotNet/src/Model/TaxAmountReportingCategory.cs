namespace TwoAccountsWebdotNet.Model;

/// <summary>A reporting category of tax amounts, a figure of the tax reports.</summary>
[ProtoContract, Guid("285bcc1f-8b81-4eeb-b8b9-3386990036f5")]
public class TaxAmountReportingCategory : NamedObject, IReportingCategory
{
    [ProtoMember(1)] public Guid[] TaxCodes;

    public bool Gathers(Query.GeneralLedger.GeneralLedgerTransaction x) => x.IsTaxTransaction && x.TaxCode != null && TaxCodes?.Contains(x.TaxCode.Key) == true;
}
