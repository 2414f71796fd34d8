namespace ZaldaFen.HttpHandlers.Businesses.Business.Settings.TaxCodes;

using ProtoBuf;

/// <summary>The form of a tax code: its rate or rates, and the account its tax goes to.</summary>
[ProtoContract]
sealed class TaxCodeForm : NakedVueForm<Model.TaxCode>
{
}
