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

        // Mended: the accounts the item posts to when sold or purchased offered every named record, not the accounts.
        protected override (Guid, string)[] GetReferences(string field) => field is nameof(NonInventoryItem.WhenSold) or nameof(NonInventoryItem.WhenPurchased) ? base.GetReferences("Account") : base.GetReferences(field);
    }
}
