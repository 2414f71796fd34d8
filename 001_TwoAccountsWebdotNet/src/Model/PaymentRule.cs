namespace TwoAccountsWebdotNet.Model;

/// <summary>A bank rule for payments: who the matching payments are to, and their lines.</summary>
[ProtoContract, Guid("26771c49-19de-4974-aefd-66632491a9d0")]
public class PaymentRule : BankLineRule
{
    [ProtoMember(20)] public Enums.PayerPayeeType Payee;
}
