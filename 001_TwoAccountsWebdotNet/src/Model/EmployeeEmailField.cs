namespace TwoAccountsWebdotNet.Model;

/// <summary>A figure of report optimizations, named by the key of its type, that writes the e-mail address of the employee.</summary>
[Guid("969e5d80-4dd0-4336-8eb7-31ed444d819c")]
public sealed class EmployeeEmailField;
