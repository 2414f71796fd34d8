namespace TwoAccountsWebdotNet.Model.Enums;

// 0 is an ordinary credit note.
public enum CreditNoteType { EarlyPaymentDiscount = 1 }
