using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using TwoAccountsWebdotNet;
using TwoAccountsWebdotNet.Globalization;
using TwoAccountsWebdotNet.Model;
using ZaldaFen.HttpHandlers.Businesses.Business;

namespace ZaldaFen.Extensions
{
    /// <summary>
    /// The tabs of a business: one for each field of the Tabs record, whose page is the class of the
    /// same name in the namespace of the same name. Without a Tabs record every tab shows.
    /// </summary>
    public static class TabsExtensions
    {
        public sealed class Item
        {
            public string Name;
            /// <summary>The tab's page; null while the program has no such page.</summary>
            public Type Type;
            public bool Visible;

            public string GetTitle() => Strings.GetPropertyValue(Name);
        }

        public sealed class Collection(Item[] items) : IEnumerable<Item>
        {
            Item this[string name] => items.Single(x => x.Name == name);
            public Item Receipts => this[nameof(Receipts)];
            public Item Payments => this[nameof(Payments)];
            public Item SalesQuotes => this[nameof(SalesQuotes)];
            public Item SalesOrders => this[nameof(SalesOrders)];
            public Item SalesInvoices => this[nameof(SalesInvoices)];
            public Item CreditNotes => this[nameof(CreditNotes)];
            public Item DeliveryNotes => this[nameof(DeliveryNotes)];
            public Item PurchaseQuotes => this[nameof(PurchaseQuotes)];
            public Item PurchaseOrders => this[nameof(PurchaseOrders)];
            public Item PurchaseInvoices => this[nameof(PurchaseInvoices)];
            public Item DebitNotes => this[nameof(DebitNotes)];
            public Item GoodsReceipts => this[nameof(GoodsReceipts)];
            public IEnumerator<Item> GetEnumerator() => ((IEnumerable<Item>)items).GetEnumerator();
            IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
        }

        /// <summary>The business's tabs; with <paramref name="includeHidden"/> false, only those it shows.</summary>
        internal static Collection GetTabs(this BusinessTemplate page, bool includeHidden)
        {
            var tabs = ApplicationData.Get(page.FileID).OfType<Tabs>().FirstOrDefault();
            var items = typeof(Tabs).GetFields().Where(x => x.FieldType == typeof(bool)).Select(x => new Item
            {
                Name = x.Name,
                Type = typeof(TabsExtensions).Assembly.GetType($"{typeof(BusinessTemplate).Namespace}.{x.Name}.{x.Name}"),
                Visible = tabs == null || (bool)x.GetValue(tabs),
            });
            return new Collection(items.Where(x => includeHidden || x.Visible).ToArray());
        }
    }
}
