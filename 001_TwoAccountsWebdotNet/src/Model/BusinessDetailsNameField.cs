namespace TwoAccountsWebdotNet.Model;

/// <summary>A figure of report optimizations, named by the key of its type, that writes the name of the business.</summary>
[Guid("d0047630-05ac-4861-8f4c-1816babdb693")]
public sealed class BusinessDetailsNameField;
