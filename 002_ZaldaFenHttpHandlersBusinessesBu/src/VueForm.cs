namespace ZaldaFen.HttpHandlers.Businesses.Business;

/// <summary>A form of a record of type T (SiteMap and Meta find a record's forms by it).</summary>
internal abstract class VueForm<T> : VueForm where T : TwoAccountsWebdotNet.Model.Object, new()
{
}
