namespace TwoAccountsWebdotNet.Model;

/// <summary>The business's own currency, one record a business (keyed by its type).</summary>
[ProtoContract, Guid("68c16319-fa06-4997-864c-59579762aa18")]
public class BaseCurrency : Currency
{
}
