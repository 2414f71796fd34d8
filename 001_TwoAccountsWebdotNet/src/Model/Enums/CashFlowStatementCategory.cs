namespace TwoAccountsWebdotNet.Model.Enums;

/// <summary>The section of the cash flow statement an account's movements fall in; None is the cash the statement explains.</summary>
public enum CashFlowStatementCategory { None, OperatingActivities, InvestingActivities, FinancingActivities }
