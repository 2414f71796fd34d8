/*
 * Provides the display columns for the payment rules list. Each method returns one string per row,
 * in row order.
 */
using HttpFramework;
using ProtoBuf;
using System;
using System.Linq;
using TwoAccountsWebdotNet;
using TwoAccountsWebdotNet.Attributes;
using TwoAccountsWebdotNet.Model;
using ZaldaFen.Attributes;

namespace ZaldaFen.HttpHandlers.Businesses.Business.Settings.BankRules.PaymentRules
{
    [ProtoContract]
    [Title("PaymentRules")]
    [IfTab("Payments")]
    [NamespaceEntry]
    [Guid("33b26e0c-bdc3-4cf9-acfa-7b2c19201c6d")]
    internal sealed class PaymentRules : NakedObjectsWithAutomaticRows<PaymentRule>
    {
        [Default]
        [Guid("40d5c87d-571d-4462-84dc-a5816d91d5f0")]
        public string[] GetIfBankAccountIs(PaymentRule[] rows)
        {
            var database = ApplicationData.Get(FileID);
            // Resolves each rule's bank or cash account name from the current file. An unmatched
            // account gives null for that row.
            return rows.Select(x => database.SingleOrDefault<BankOrCashAccount>(x.IfBankAccountIs)?.GetName()).ToArray();
        }

        [Default]
        [Guid("388b0a0a-e183-4653-bbfa-80770ba821da")]
        public string[] GetAndDescriptionContains(PaymentRule[] rows)
        {
            // Joins every condition's text with commas; for example, conditions "rent" and "fee"
            // give "rent, fee". Null Conditions give an empty string.
            return rows.Select(x => string.Join(", ", x.Conditions?.Select(e => e.AndDescriptionContains) ?? new string[0]))
                .ToArray();
        }
    }
}
