namespace TwoAccountsWebdotNet.Model.Enums;

/// <summary>Who a receipt is from or a payment is to.</summary>
public enum PayerPayeeType { Miscellaneous, Customer, Supplier, Others }
