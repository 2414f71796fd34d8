namespace TwoAccountsWebdotNet.Model.Enums;

/// <summary>How a custom report's filter tests a yes/no field.</summary>
public enum BooleanOperator { Is, IsNot }
