/*
 * Passes InnerGet3 straight through to the sorting and paging base.
 */
namespace ZaldaFen.HttpHandlers.Businesses.Business;

using HttpFramework;

abstract class NakedTable29<T> :
    NakedTable28<T>
{
    protected override void InnerGet3()
    {
        base.InnerGet3();
    }
}
