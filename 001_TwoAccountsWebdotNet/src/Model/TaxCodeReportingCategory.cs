namespace TwoAccountsWebdotNet.Model;

/// <summary>A reporting category of tax codes, a figure of the tax reports.</summary>
[ProtoContract, Guid("4f118c75-ca60-49ab-a413-0ada3808a7f5")]
public class TaxCodeReportingCategory : NamedObject
{
}
