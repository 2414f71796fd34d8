namespace ZaldaFen.HttpHandlers.Businesses.Business.Settings.Forecasts;

/// <summary>The form of a forecast: its account, monthly amount and dates.</summary>
[ProtoBuf.ProtoContract]
internal sealed class ForecastForm : NakedVueForm<TwoAccountsWebdotNet.Model.Forecast>
{
}
