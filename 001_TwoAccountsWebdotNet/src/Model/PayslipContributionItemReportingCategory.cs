namespace TwoAccountsWebdotNet.Model;

/// <summary>A reporting category of payslip contribution items, a figure of the payroll reports.</summary>
[ProtoContract, Guid("d56de4ac-d716-42fb-af81-1241ff1798e3")]
public class PayslipContributionItemReportingCategory : NamedObject, IReportingCategory
{
    [ProtoMember(1)] public Guid[] PayslipContributionItems;

    public bool Gathers(Query.GeneralLedger.GeneralLedgerTransaction x) => x.PayslipContributionItem != null && PayslipContributionItems?.Contains(x.PayslipContributionItem.Key) == true;
}
