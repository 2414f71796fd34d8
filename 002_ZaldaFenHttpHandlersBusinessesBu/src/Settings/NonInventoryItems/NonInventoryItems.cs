/*
 * Table of non-inventory items where each column is a method mapping the whole row array to an
 * array of equal length and order. Index i of every result therefore belongs to row i. Optional
 * values come out as null for rows that lack them. Prices are paired with the file's base
 * currency.
 */
using ProtoBuf;
using System;
using System.Linq;
using ZaldaFen.Attributes;
using TwoAccountsWebdotNet;
using TwoAccountsWebdotNet.Model;
using static TwoAccountsWebdotNet.Globalization.Strings;

namespace ZaldaFen.HttpHandlers.Businesses.Business.Settings.NonInventoryItems
{
    [ProtoContract]
    [NamespaceEntry]
    [Guid("188cbfa3-b79b-413d-b718-7d71bb5ce13a")]
    [TwoAccountsWebdotNet.Attributes.Title(nameof(NonInventoryItems))]
    [SettingsItemScreenshot("fa-th", nameof(NonInventoryItems))]
    sealed class NonInventoryItems : NakedObjectsWithAutomaticRows<NonInventoryItem>
    {
        [Guid("3545054e-6a55-4c91-8484-3e48e5c458e4")]
        public string[] GetItemCode(NonInventoryItem[] rows) => rows.Select(x => x.Code).ToArray();

        [Default]
        [Guid("3ebaad97-291f-4aec-ae2b-8bdc3ad927d7")]
        public string[] GetItemName(NonInventoryItem[] rows) => rows.Select(x => x.Name).ToArray();

        /// <summary>
        /// An item without a default line description gets null, so its description cell stays
        /// blank.
        /// </summary>
        [Guid("ca930070-7fc2-4e56-a172-afb35c7ba27d")]
        public string[] GetDescription(NonInventoryItem[] rows) => rows.Select(x => x.HasDefaultLineDescription ? x.DefaultLineDescription : null).ToArray();

        [Guid("aaf4784c-34e2-45ed-90c8-5a665bb01235")]
        public string[] GetUnitName(NonInventoryItem[] rows) => rows.Select(x => x.UnitName).ToArray();

        [Right]
        [Default]
        [Guid("d5ef6074-9b82-4167-9d2c-42408589a642")]
        public Tuple<decimal, Currency>[] GetPurchasePrice(NonInventoryItem[] rows)
        {
            // The base currency is read once per call and shared by every row, so every price in
            // this column shows the same currency.
            Database data = ApplicationData.Get(FileID);
            var baseCurrency = data.Single<BaseCurrency>();
            // Only rows whose flag is set get a value: a stored price of 12.50 with
            // HasDefaultPurchaseUnitPrice false still yields null.
            return rows.Select(x => x.HasDefaultPurchaseUnitPrice ? new Tuple<decimal, Currency>(x.DefaultPurchaseUnitPrice, baseCurrency) : null).ToArray();
        }

        [Right]
        [Default]
        [Guid("a24d5a2c-6dbe-4f64-8190-c7b0d0a33989")]
        public Tuple<decimal, Currency>[] GetSalePrice(NonInventoryItem[] rows)
        {
            Database data = ApplicationData.Get(FileID);
            var baseCurrency = data.Single<BaseCurrency>();
            // Follows the same rule as purchase prices, keyed on HasDefaultSalesUnitPrice.
            return rows.Select(x => x.HasDefaultSalesUnitPrice ? new Tuple<decimal, Currency>(x.DefaultSalesUnitPrice, baseCurrency) : null).ToArray();
        }
    }
}
