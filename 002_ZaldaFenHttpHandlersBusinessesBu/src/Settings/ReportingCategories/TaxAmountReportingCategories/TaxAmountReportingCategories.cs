using ProtoBuf;
using TwoAccountsWebdotNet.Model;
using ZaldaFen.Attributes;

namespace ZaldaFen.HttpHandlers.Businesses.Business.Settings.ReportingCategories.TaxAmountReportingCategories;

/// <summary>The reporting categories that sum the tax of their tax codes.</summary>
[ProtoContract]
[NamespaceEntry]
[Guid("3d47c54e-07b6-43c2-925f-b806197b4c2d")]
sealed class TaxAmountReportingCategories : NamedRecords<TaxAmountReportingCategory>
{
}

[ProtoContract]
sealed class TaxAmountReportingCategoryForm : NakedVueForm<TaxAmountReportingCategory>
{
}
