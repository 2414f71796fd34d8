namespace TwoAccountsWebdotNet.Model;

/// <summary>A currency of a business: its base currency (one a business) or a foreign currency.</summary>
public abstract class Currency : NamedObject
{
    // Not a contract itself: Object.MapBaseFields adds these members to each currency's contract.
#pragma warning disable PBN0009
    [ProtoMember(1003)] public string Code;
    /// <summary>The symbol written before amounts, e.g. "৳".</summary>
    [ProtoMember(1004)] public string Symbol;
    /// <summary>Decimal places of amounts; none set means 2.</summary>
    [ProtoMember(1005)] public int? DecimalPlaces;
#pragma warning restore PBN0009

    public string GetCode() => Code;

    public string GetPrefix() => Symbol;

    public int GetDecimalPlaces() => DecimalPlaces ?? 2;

    public override string GetCodeAndName() => CodeAndName(Code, Name);

    /// <summary>How a report heads the amounts in the currency: its code and name.</summary>
    public string GetDisplayName() => GetCodeAndName();

    /// <summary>An amount rounded to the currency's decimal places, half away from zero.</summary>
    public decimal Round(decimal amount) => Math.Round(amount, GetDecimalPlaces(), MidpointRounding.AwayFromZero);
}
