namespace TwoAccountsWebdotNet.Model;

/// <summary>A bank rule for receipts: who the matching receipts are from, and their lines.</summary>
[ProtoContract, Guid("43f76f74-2af1-4eaf-878d-e2c47dc59d24")]
public class ReceiptRule : BankLineRule
{
    [ProtoMember(20)] public Enums.PayerPayeeType PaidBy;
}
