namespace TwoAccountsWebdotNet.Model.Enums;

/// <summary>How a discount, or a line of a bank rule, is given: a percentage or a fixed amount (which receipt rules call AmountInCents).</summary>
public enum DiscountType { Percentage, Amount, AmountInCents = Amount }
