namespace TwoAccountsWebdotNet.Model;

/// <summary>A saved investment summary: on its date, each investment held, its quantity and cost and, with market prices, its market value and unrealized gain.</summary>
[ProtoContract, Guid("99efccff-7ede-43a9-a1c1-780d1e27819a")]
public class InvestmentSummary : Object
{
    [ProtoMember(1)] public DateTime Date;
    [ProtoMember(2)] public string Footer;
}
