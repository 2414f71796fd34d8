namespace TwoAccountsWebdotNet.Model.Enums;

/// <summary>How a custom report's filter compares a number field.</summary>
public enum DecimalOperator { LessThan, GreaterThan, HasValue, HasNoValue }
