using TwoAccountsWebdotNet.Model.Enums;

namespace TwoAccountsWebdotNet.Model;

/// <summary>
/// A rule that categorizes uncategorized receipts or payments: the lines (account, tax code ...)
/// it gives a bank line of its bank account whose description holds each of its conditions. Not a
/// contract itself: Object.MapBaseFields adds these members to ReceiptRule's and PaymentRule's.
/// </summary>
public abstract class BankLineRule : Object
{
#pragma warning disable PBN0009
    /// <summary>None is any bank or cash account.</summary>
    [ProtoMember(1)] public Guid? IfBankAccountIs;
    [ProtoMember(2)] public Condition[] Conditions;
    [ProtoMember(3)] public Guid? Customer;
    [ProtoMember(4)] public Guid? Supplier;
    [ProtoMember(5)] public string OtherContact;
    [ProtoMember(6)] public bool QuantityColumn;
    [ProtoMember(7)] public bool DescriptionColumn;
    [ProtoMember(8)] public Line[] Lines;
#pragma warning restore PBN0009

    [ProtoContract]
    public class Condition
    {
        [ProtoMember(1)] public string AndDescriptionContains;
    }

    /// <summary>A line the rule gives: the fields of a bank line (copied by name), and its share of the amount.</summary>
    [ProtoContract]
    public class Line
    {
        [ProtoMember(1)] public Guid? Account;
        [ProtoMember(2)] public string LineDescription;
        [ProtoMember(3)] public decimal? Qty;
        [ProtoMember(4)] public Guid? TaxCode;
        [ProtoMember(5)] public Guid? Division;
        [ProtoMember(6)] public Guid? Project;
        /// <summary>A fixed amount (ExactAmount) or a percentage of what the fixed lines leave (Percentage).</summary>
        [ProtoMember(7)] public DiscountType Amount;
        [ProtoMember(8)] public decimal ExactAmount;
        [ProtoMember(9)] public decimal Percentage;
    }

    string[] GetTexts() => (Conditions ?? []).Select(x => x?.AndDescriptionContains?.Trim()).Where(x => !string.IsNullOrEmpty(x)).ToArray();

    /// <summary>
    /// Whether the rule applies to a bank line of that account, description and amount (positive,
    /// received or paid): its bank account is that one or none, and the description holds the
    /// text of each of its conditions, whatever the case.
    /// </summary>
    public bool IsMatch(Guid? bankAccount, string description, decimal amount) =>
        (IfBankAccountIs == null || IfBankAccountIs == bankAccount) && GetTexts().All(x => description?.Contains(x, StringComparison.OrdinalIgnoreCase) == true);

    /// <summary>How specific the rule is: the length of the texts it looks for. The longest of the rules that match wins.</summary>
    public int GetRuleLength() => GetTexts().Sum(x => x.Length);
}
