namespace TwoAccountsWebdotNet.Localizations;

/// <summary>The records a country's localization brings to a business (its custom fields, tax codes, report figures).</summary>
public static class Localizations
{
    /// <summary>The records of the localization of a country; this build ships no localization, so there are none.</summary>
    public static Model.Object[] Get(string country) => [];
}
