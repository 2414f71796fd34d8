namespace TwoAccountsWebdotNet.Model.Enums;

// 0 is left for "not set", so that a record with no type matches neither.
public enum StartingBalanceType { PaidInAdvance = 1, AmountToPay }
