/*
 * Prefills a new receipt rule. With no Key, IfBankAccountIs takes BankAccount and Conditions
 * becomes one condition holding Description. With a Key, nothing changes.
 */
using HttpFramework;
using ProtoBuf;
using System;
using TwoAccountsWebdotNet;
using TwoAccountsWebdotNet.Model;

namespace ZaldaFen.HttpHandlers.Businesses.Business.Settings.BankRules.ReceiptRules
{
    [ProtoContract]
    internal sealed class ReceiptRuleForm : NakedVueForm<ReceiptRule>
    {
        [ProtoMember(1)] public string? Description;

        [ProtoMember(2)] public Guid? BankAccount;

        protected override void OnSource(ReceiptRule form, TwoAccountsWebdotNet.Model.Object source)
        {
            if (!Key.HasValue)
            {
                form.IfBankAccountIs = BankAccount;
                form.Conditions = new[] { new ReceiptRule.Condition { AndDescriptionContains = Description } };
            }
        }
    }
}
