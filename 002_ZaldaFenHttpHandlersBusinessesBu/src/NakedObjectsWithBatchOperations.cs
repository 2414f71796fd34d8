namespace ZaldaFen.HttpHandlers.Businesses.Business;

/// <summary>The layer of a list page that acts on several of its rows at once.</summary>
internal abstract class NakedObjectsWithBatchOperations : NakedObjectsWithViewRedirects
{
}
