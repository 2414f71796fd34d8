using ProtoBuf;
using TwoAccountsWebdotNet.Model;
using ZaldaFen.Attributes;

namespace ZaldaFen.HttpHandlers.Businesses.Business.Settings.ReportingCategories.PayslipEarningsItemReportingCategories;

/// <summary>The reporting categories that sum the lines of their payslip earnings items.</summary>
[ProtoContract]
[NamespaceEntry]
[Guid("c1d52fc4-5fb2-4b8b-8d72-079337bc93b0")]
sealed class PayslipEarningsItemReportingCategories : NamedRecords<PayslipEarningsItemReportingCategory>
{
}

[ProtoContract]
sealed class PayslipEarningsItemReportingCategoryForm : NakedVueForm<PayslipEarningsItemReportingCategory>
{
}
