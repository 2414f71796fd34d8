using ProtoBuf;
using TwoAccountsWebdotNet.Model;
using ZaldaFen.Attributes;

namespace ZaldaFen.HttpHandlers.Businesses.Business.Settings.ReportingCategories.PayslipDeductionItemReportingCategories;

/// <summary>The reporting categories that sum the lines of their payslip deduction items.</summary>
[ProtoContract]
[NamespaceEntry]
[Guid("d8d5d1d5-4c36-4025-82ea-7c0d809fe173")]
sealed class PayslipDeductionItemReportingCategories : NamedRecords<PayslipDeductionItemReportingCategory>
{
}

[ProtoContract]
sealed class PayslipDeductionItemReportingCategoryForm : NakedVueForm<PayslipDeductionItemReportingCategory>
{
}
