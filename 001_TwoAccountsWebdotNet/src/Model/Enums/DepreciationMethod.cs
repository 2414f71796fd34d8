namespace TwoAccountsWebdotNet.Model.Enums;

/// <summary>How a fixed asset's cost less its salvage value is spread over its useful life (DepreciationCalculationWorksheet).</summary>
public enum DepreciationMethod { StraightLine, DoubleDeclining, SumOfYears }
