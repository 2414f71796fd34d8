/*
 * Protobuf-serializable edit form for inventory items, titled from InventoryItem and Edit, whose
 * only addition is enabling images.
 */
using ProtoBuf;
using TwoAccountsWebdotNet.Attributes;
using TwoAccountsWebdotNet.Globalization;
using TwoAccountsWebdotNet.Model;

namespace ZaldaFen.HttpHandlers.Businesses.Business.InventoryItems
{
	[ProtoContract]
    [Title(new string[] { "InventoryItem", "Edit" })]
	internal sealed class InventoryItemForm : NakedVueForm<InventoryItem>
	{
		protected override bool CanHaveImage()
		{
			return true;
		}
	}
}
