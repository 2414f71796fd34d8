namespace TwoAccountsWebdotNet.Model;

/// <summary>A figure of report optimizations, named by the key of its type, that writes the name of the supplier.</summary>
[Guid("f16ae5b3-85bc-4820-9d67-0c64691dfd55")]
public sealed class SupplierNameField;
