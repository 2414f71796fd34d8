/*
 * Produces the display columns for the receipt rules list. Both methods return an array matching
 * rows in length and order.
 */
using HttpFramework;
using ProtoBuf;
using System;
using System.Linq;
using TwoAccountsWebdotNet;
using TwoAccountsWebdotNet.Attributes;
using TwoAccountsWebdotNet.Model;
using ZaldaFen.Attributes;

namespace ZaldaFen.HttpHandlers.Businesses.Business.Settings.BankRules.ReceiptRules
{
    [ProtoContract]
    [Title("ReceiptRules")]
    [IfTab("Receipts")]
    [NamespaceEntry]
    [Guid("9edb0d86-282e-40c6-a2d6-3174f1167d42")]
    internal sealed class ReceiptRules : NakedObjectsWithAutomaticRows<ReceiptRule>
    {
        [Default]
        [Guid("92363293-6670-4793-98fb-2850c6ace525")]
        public string[] GetIfBankAccountIs(ReceiptRule[] rows)
        {
            var database = ApplicationData.Get(FileID);
            // Each account name comes from the current FileID's data. A missing account leaves
            // null in that row's slot.
            return rows.Select(x => database.SingleOrDefault<BankOrCashAccount>(x.IfBankAccountIs)?.GetName()).ToArray();
        }

        [Default]
        [Guid("426527c5-8c52-4788-a7dc-d7b25845a636")]
        public string[] GetAndDescriptionContains(ReceiptRule[] rows)
        {
            // Condition texts are comma-joined, so "interest" and "refund" become "interest,
            // refund". A rule with null Conditions shows an empty string.
            return rows.Select(x => string.Join(", ", x.Conditions?.Select(e => e.AndDescriptionContains) ?? new string[0]))
                .ToArray();
        }
    }
}
