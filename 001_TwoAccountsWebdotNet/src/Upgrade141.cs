/*
 * Rewrites inventory-linked item records from their Obsolete25 classes into the Obsolete24
 * classes, keeping each Key and copying the fields across unchanged. Sales items are chosen by an
 * AccountID of InventorySales and purchase items by InventoryOnHand; items on any other account
 * are not returned. The two loops are independent and feed one list.
 */
using System.Collections.Generic;
using System.Linq;
using TwoAccountsWebdotNet.Model;
using TwoAccountsWebdotNet.Model.Master;
using TwoAccountsWebdotNet.Model.Obsolete.Obsolete24;
using TwoAccountsWebdotNet.Model.Obsolete.Obsolete25;

namespace TwoAccountsWebdotNet
{
    public static partial class Upgrade
    {
        private static IEnumerable<Object> Upgrade141(ReadOnlyDatabase objects, string fileId)
        {
            // Inventory Items only once selectable via the Sales and Purchase Transaction Item Selectors

            var list = new List<TwoAccountsWebdotNet.Model.Object>();

            // The matches are gathered into an array before any record is built, and each match
            // yields exactly one new record.
            foreach (var item in objects.OfType<SalesInvoiceItem25>()
                .Where(x => x.AccountID == AccountKeys.InventorySales).ToArray())
            {
                // The same Key is reused, so the new object takes the place of the item it was
                // built from.
                list.Add(new SalesInvoiceItem24()
                {
                    Key = item.Key,
                    AccountID = item.AccountID,
                    Code = item.Code,
                    CustomFields = item.CustomFields,
                    Description = item.Description,
                    Discount = item.Discount,
                    Inactive = item.Inactive,
                    Name = item.Name,
                    Obsolete_InventoryItem = item.Obsolete_InventoryItem,
                    TaxCode = item.TaxCode,
                    TrackingCode = item.TrackingCode,
                    UnitPrice = item.UnitPrice,
                });
            }

            foreach (var item in objects.OfType<PurchaseInvoiceItem25>()
                .Where(x => x.AccountID == AccountKeys.InventoryOnHand).ToArray())
            {
                // Discount is not set here, unlike the sales item above; every other field is
                // carried over as it stands.
                list.Add(new PurchaseInvoiceItem24()
                {
                    Key = item.Key,
                    AccountID = item.AccountID,
                    Code = item.Code,
                    CustomFields = item.CustomFields,
                    Description = item.Description,
                    Inactive = item.Inactive,
                    Name = item.Name,
                    Obsolete_InventoryItem = item.Obsolete_InventoryItem,
                    TaxCode = item.TaxCode,
                    TrackingCode = item.TrackingCode,
                    UnitPrice = item.UnitPrice,
                });
            }

            return list;
        }
    }
}
