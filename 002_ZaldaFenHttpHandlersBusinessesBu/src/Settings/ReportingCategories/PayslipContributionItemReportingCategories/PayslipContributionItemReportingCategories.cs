using ProtoBuf;
using TwoAccountsWebdotNet.Model;
using ZaldaFen.Attributes;

namespace ZaldaFen.HttpHandlers.Businesses.Business.Settings.ReportingCategories.PayslipContributionItemReportingCategories;

/// <summary>The reporting categories that sum the lines of their payslip contribution items.</summary>
[ProtoContract]
[NamespaceEntry]
[Guid("9b3e1efa-0820-451e-891a-b87e4bd73f54")]
sealed class PayslipContributionItemReportingCategories : NamedRecords<PayslipContributionItemReportingCategory>
{
}

[ProtoContract]
sealed class PayslipContributionItemReportingCategoryForm : NakedVueForm<PayslipContributionItemReportingCategory>
{
}
