namespace TwoAccountsWebdotNet.Model.Enums;

/// <summary>How the cash flow statement works out operating cash: from net profit (indirect) or from the cash received and paid (direct).</summary>
public enum CashFlowStatementMethod { IndirectMethod, DirectMethod }
