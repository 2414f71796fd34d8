/*
 * Its only value, Cleared, is 0, which an unset field reads as.
 */
namespace TwoAccountsWebdotNet.Model.Enums;

public enum BankClearStatus { Cleared }
