/*
 * One value, BankAccounts, at 0, the default of an unset field.
 */
namespace TwoAccountsWebdotNet.Model.Enums;

public enum ControlAccountType { BankAccounts }
