using ProtoBuf;

namespace ZaldaFen.HttpHandlers.Businesses.Business.Reports.InventoryQuantitySummary;

/// <summary>The form of an inventory quantity summary: its period and whether items that did not move are left out.</summary>
[ProtoContract]
sealed class InventoryQuantitySummaryForm : NakedVueForm<TwoAccountsWebdotNet.Model.InventoryQuantityMovement>
{
}
