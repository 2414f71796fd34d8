using ProtoBuf;
using TwoAccountsWebdotNet.Model;
using ZaldaFen.Attributes;

namespace ZaldaFen.HttpHandlers.Businesses.Business.Settings.ReportingCategories.TaxAmountReversedReportingCategories;

/// <summary>The reporting categories that sum the tax of their tax codes, with the opposite sign.</summary>
[ProtoContract]
[NamespaceEntry]
[Guid("12f6c031-ccb2-42e3-89e1-1b05f5f5e7aa")]
sealed class TaxAmountReversedReportingCategories : NamedRecords<TaxAmountReversedReportingCategory>
{
}

[ProtoContract]
sealed class TaxAmountReversedReportingCategoryForm : NakedVueForm<TaxAmountReversedReportingCategory>
{
}
