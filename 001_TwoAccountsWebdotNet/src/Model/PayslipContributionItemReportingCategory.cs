namespace TwoAccountsWebdotNet.Model;

/// <summary>A reporting category of payslip contribution items, a figure of the payroll reports.</summary>
[ProtoContract, Guid("d56de4ac-d716-42fb-af81-1241ff1798e3")]
public class PayslipContributionItemReportingCategory : NamedObject
{
}
