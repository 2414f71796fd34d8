namespace TwoAccountsWebdotNet.Model.Enums;

// 0 is left for "not set", so that invoices with no setting are not taken as charging monthly.
public enum LatePaymentFeesType { ChargeMonthly = 1 }
