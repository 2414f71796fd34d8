namespace TwoAccountsWebdotNet.Model;

/// <summary>A reporting category of tax codes counted with the opposite sign, a figure of the tax reports.</summary>
[ProtoContract, Guid("e91d1fc6-f3e8-481f-82df-8034fe953a1d")]
public class TaxCodeReversedReportingCategory : NamedObject, IReportingCategory
{
    [ProtoMember(1)] public Guid[] TaxCodes;

    public bool IsReversed => true;

    public bool Gathers(Query.GeneralLedger.GeneralLedgerTransaction x) => !x.IsTaxTransaction && x.TaxCode != null && TaxCodes?.Contains(x.TaxCode.Key) == true;
}
