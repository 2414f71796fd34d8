using System.Linq;
using ProtoBuf;
using TwoAccountsWebdotNet.Model;
using ZaldaFen.Attributes;

namespace ZaldaFen.HttpHandlers.Businesses.Business.Settings.InventoryLocations;

/// <summary>The places stock is kept at, which goods receipts, delivery notes, transfers and write-offs name.</summary>
[ProtoContract]
[NamespaceEntry]
[Guid("37a18497-326a-4754-b130-a1c1c203d81d")]
[TwoAccountsWebdotNet.Attributes.Title(nameof(InventoryLocations))]
[SettingsItemScreenshot("fa-warehouse", nameof(InventoryLocations))]
sealed class InventoryLocations : NakedObjectsWithAutomaticRows<InventoryLocation>
{
    [Default]
    [Guid("86a98545-f209-4bef-9e54-8787f742cb49")]
    public string[] GetName(InventoryLocation[] rows) => rows.Select(x => x.Name).ToArray();
}

/// <summary>The form of an inventory location: its name.</summary>
[ProtoContract]
sealed class InventoryLocationForm : NakedVueForm<InventoryLocation>
{
}
