/*
 * Cleared is 0, the default of an unset field; Pending is 1.
 */
namespace TwoAccountsWebdotNet.Model.Enums;

public enum BankAccountClearStatus { Cleared, Pending }
