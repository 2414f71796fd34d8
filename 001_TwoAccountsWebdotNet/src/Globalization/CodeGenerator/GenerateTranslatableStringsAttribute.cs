namespace TwoAccountsWebdotNet.Globalization.CodeGenerator;

/// <summary>Whether the texts of a page are to be listed among the program's translatable strings.</summary>
[AttributeUsage(AttributeTargets.Class)]
public sealed class GenerateTranslatableStringsAttribute(bool generate) : Attribute
{
    public bool Generate { get; } = generate;
}
