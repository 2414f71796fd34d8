namespace TwoAccountsWebdotNet.Model.Enums;

/// <summary>What a journal entry is for tax purposes: a sale (output tax), a purchase (input tax) or neither.</summary>
public enum TaxTransactionType { NotForTax, Sale, Purchase, Sales = Sale, Output = Sale, Input = Purchase }
