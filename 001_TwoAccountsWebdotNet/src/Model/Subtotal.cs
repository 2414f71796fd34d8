namespace TwoAccountsWebdotNet.Model;

/// <summary>A subtotal line of the profit and loss statement, named.</summary>
[ProtoContract, Guid("1fe4be55-d715-4cbb-a35b-8d0bb173e9bd")]
public class Subtotal : NamedObject
{
}
