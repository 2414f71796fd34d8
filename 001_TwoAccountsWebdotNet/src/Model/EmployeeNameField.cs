namespace TwoAccountsWebdotNet.Model;

/// <summary>A figure of report optimizations, named by the key of its type, that writes the name of the employee.</summary>
[Guid("5ddebcca-ae8e-4ea6-8e7b-32164425ee34")]
public sealed class EmployeeNameField;
