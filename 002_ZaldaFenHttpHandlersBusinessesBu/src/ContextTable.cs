/*
 * Abstract table base that adds a count, reported through GetContextCount.
 */
namespace ZaldaFen.HttpHandlers.Businesses.Business;

internal abstract class ContextTable : Table
{
    internal abstract int GetContextCount();
}
