namespace TwoAccountsWebdotNet.Model.Enums;

/// <summary>Whether a report takes invoices when issued (accrual) or when paid (cash); the files name each value both ways.</summary>
public enum AccountingBasis { AccrualBasis, CashBasis, Accrual = AccrualBasis, Cash = CashBasis }
