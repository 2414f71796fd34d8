namespace ZaldaFen.HttpHandlers.Businesses.Business.Settings.Currencies.ExchangeRates;

using ProtoBuf;

/// <summary>The form of an exchange rate: a foreign currency's rate from a date on.</summary>
[ProtoContract]
sealed class ExchangeRateForm : NakedVueForm<Model.ExchangeRate>
{
}
