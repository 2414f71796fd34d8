namespace TwoAccountsWebdotNet.Model.Enums;

/// <summary>How a report shows its figures: as they are, or in whole currency units (the files name that value four ways).</summary>
public enum Rounding { None, WholeNumbers, Whole = WholeNumbers, NoDecimals = WholeNumbers, NearestCurrencyUnit = WholeNumbers }
