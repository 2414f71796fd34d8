namespace TwoAccountsWebdotNet.Model.Enums;

/// <summary>How a custom report's filter compares a date field.</summary>
public enum DateOperator { Between }
