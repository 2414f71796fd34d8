namespace TwoAccountsWebdotNet.Model;

/// <summary>A saved amortization worksheet: the straight-line amortization of the period over each intangible asset's useful life, against what amortization entries posted.</summary>
[ProtoContract, Guid("2a1a6924-f0b4-460e-a38f-52cf2f934e36")]
public class AmortizationCalculationWorksheet : Object
{
    [ProtoMember(1)] public DateTime FromDate;
    [ProtoMember(2)] public DateTime ToDate;
    [ProtoMember(3)] public string Description;
}
