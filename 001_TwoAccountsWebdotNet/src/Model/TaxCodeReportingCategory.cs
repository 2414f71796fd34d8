namespace TwoAccountsWebdotNet.Model;

/// <summary>A reporting category of tax codes, a figure of the tax reports.</summary>
[ProtoContract, Guid("4f118c75-ca60-49ab-a413-0ada3808a7f5")]
public class TaxCodeReportingCategory : NamedObject, IReportingCategory
{
    [ProtoMember(1)] public Guid[] TaxCodes;

    public bool Gathers(Query.GeneralLedger.GeneralLedgerTransaction x) => !x.IsTaxTransaction && x.TaxCode != null && TaxCodes?.Contains(x.TaxCode.Key) == true;
}
