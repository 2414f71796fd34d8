/*
 * An unset Type reads as Receipt, the enum's zero value.
 */
namespace TwoAccountsWebdotNet.Model.Obsolete.Obsolete66;

public enum ReceiptOrPaymentType { Receipt, Payment }
