namespace TwoAccountsWebdotNet.Model.Enums;

/// <summary>How a custom report's filter compares a text field.</summary>
public enum StringOperator { Contains, DoesNotContain, HasValue, HasNoValue }
