namespace ZaldaFen.HttpHandlers.Businesses.Business;

/// <summary>
/// The link between the batch operation (NakedTable32) and the reflection column builder
/// (NakedTable34); like NakedTable29 it passes straight through, as nothing of it is used.
/// </summary>
abstract class NakedTable33<T> : NakedTable32<T>
{
}
