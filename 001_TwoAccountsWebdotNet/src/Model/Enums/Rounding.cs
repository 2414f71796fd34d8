namespace TwoAccountsWebdotNet.Model.Enums;

/// <summary>Whether a report shows its amounts with their decimals or rounded to whole numbers; the files name the rounding several ways.</summary>
public enum Rounding { None, WholeNumbers, Whole = WholeNumbers, NoDecimals = WholeNumbers, NearestCurrencyUnit = WholeNumbers }
