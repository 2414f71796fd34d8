/*
 * Prefills a new payment rule from Description and BankAccount. When Key has no value, the rule
 * gets that bank account and a single condition containing Description. A rule with a Key is left
 * untouched.
 */
using HttpFramework;
using ProtoBuf;
using System;
using TwoAccountsWebdotNet;
using TwoAccountsWebdotNet.Attributes;
using TwoAccountsWebdotNet.Model;
using ZaldaFen.Attributes;

namespace ZaldaFen.HttpHandlers.Businesses.Business.Settings.BankRules.PaymentRules
{
    [ProtoContract]
    [Title("PaymentRule", "Edit")]
    [Fields]
    internal sealed class PaymentRuleForm : NakedVueForm<PaymentRule>
    {
        [ProtoMember(1)] public string? Description;

        [ProtoMember(2)] public Guid? BankAccount;

        protected override void OnSource(PaymentRule form, TwoAccountsWebdotNet.Model.Object source)
        {
            if (!Key.HasValue)
            {
                form.IfBankAccountIs = BankAccount;
                form.Conditions = new[] { new PaymentRule.Condition { AndDescriptionContains = Description } };
            }
        }
    }
}
