namespace TwoAccountsWebdotNet.Model.Enums;

/// <summary>Whether a report counts invoices when issued (accrual) or when paid (cash); the short names are the same values.</summary>
public enum AccountingBasis { AccrualBasis, CashBasis, Accrual = AccrualBasis, Cash = CashBasis }
