/*
 * A disbursement status whose only value, Unknown, is also its default.
 */
namespace TwoAccountsWebdotNet.Model;

public enum BillableExpenseDisbursementStatus { Unknown }
