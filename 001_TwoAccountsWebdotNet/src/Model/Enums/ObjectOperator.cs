namespace TwoAccountsWebdotNet.Model.Enums;

/// <summary>How a custom report's filter compares a field that names a record.</summary>
public enum ObjectOperator { Equals, DoesNotEqual, HasValue, HasNoValue }
