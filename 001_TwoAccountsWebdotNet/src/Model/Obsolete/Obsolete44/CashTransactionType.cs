/*
 * An unset Type reads as Deposit, the enum's zero value.
 */
namespace TwoAccountsWebdotNet.Model.Obsolete.Obsolete44;

public enum CashTransactionType { Deposit, Withdrawal }
