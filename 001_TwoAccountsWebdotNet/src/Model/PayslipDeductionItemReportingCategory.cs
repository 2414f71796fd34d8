namespace TwoAccountsWebdotNet.Model;

/// <summary>A reporting category of payslip deduction items, a figure of the payroll reports.</summary>
[ProtoContract, Guid("86e8c37b-a130-41a1-9113-9fc6065c5efe")]
public class PayslipDeductionItemReportingCategory : NamedObject, IReportingCategory
{
    [ProtoMember(1)] public Guid[] PayslipDeductionItems;

    public bool Gathers(Query.GeneralLedger.GeneralLedgerTransaction x) => x.PayslipDeductionItem != null && PayslipDeductionItems?.Contains(x.PayslipDeductionItem.Key) == true;
}
