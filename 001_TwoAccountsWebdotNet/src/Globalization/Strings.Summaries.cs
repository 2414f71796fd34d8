namespace TwoAccountsWebdotNet.Globalization
{
    /// <summary>The texts of the summary, statement and payslip reports.</summary>
    public static partial class Strings
    {
        public static string Adjustments => "Adjustments";
        public static string BankAccountSummary => "Bank Account Summary";
        public static string BillableTimeSummary => "Billable Time Summary";
        public static string CapitalAccountsSummary => "Capital Accounts Summary";
        public static string CashAtTheBeginningOfThePeriod => "Cash at the beginning of the period";
        public static string CashAtTheEndOfThePeriod => "Cash at the end of the period";
        public static string CreditNotes => "Credit Notes";
        public static string CustomerSummary => "Customer Summary";
        public static string EmployeeSummary => "Employee Summary";
        public static string ExpenseClaimsSummary => "Expense Claims Summary";
        public static string ForeignExchangeGain => "Foreign exchange gain (loss) on cash";
        public static string GrossPay => "Gross pay";
        public static string Hours => "Hours";
        public static string Invoices => "Invoices";
        public static string NetIncreaseOrDecreaseInCashHeld => "Net increase (decrease) in cash held";
        public static string NetPay => "Net pay";
        public static string PayslipContributionItems => "Contributions";
        public static string PayslipDeductionItems => "Deductions";
        public static string PayslipEarningsItems => "Earnings";
        public static string PayslipSummary => "Payslip Summary";
        public static string PayslipTotalsPerItemAndEmployee => "Payslip Totals per Item and Employee";
        public static string ReceiptsAndPaymentsSummary => "Receipts and Payments Summary";
        public static string Refunds => "Refunds";
        public static string SalesInvoiceTotalsByCustomField => "Sales Invoice Totals by Custom Field";
        public static string SalesInvoiceTotalsByItem => "Sales Invoice Totals by Item";
        public static string SetDate => "Set date";
        public static string SetPeriod => "Set period";
        public static string SupplierSummary => "Supplier Summary";
        public static string TotalContributions => "Total contributions";
        public static string TotalDeductions => "Total deductions";
        public static string UnpaidInvoices => "Unpaid invoices";
    }
}
