using ProtoBuf;
using TwoAccountsWebdotNet;
using TwoAccountsWebdotNet.Globalization;
using TwoAccountsWebdotNet.Model;

namespace ZaldaFen.HttpHandlers.Businesses.Business.Settings.NonInventoryItems
{
    /// <summary>
    /// Edit form for a non-inventory item; unlike the payslip forms it allows an image.
    /// </summary>
    [ProtoContract]
    sealed class NonInventoryItemForm : NakedVueForm<NonInventoryItem>
    {
        protected override bool CanHaveImage() => true;

        // When sold and when purchased name the accounts the item posts to.
        protected override (Guid, string)[] GetReferences(string field) => field is nameof(NonInventoryItem.WhenSold) or nameof(NonInventoryItem.WhenPurchased) ? base.GetReferences("Account") : base.GetReferences(field);
    }
}
