/*
 * Before the base rendering, fills the single view column for the current page and tells each
 * row's view where it sits among all rows.
 */
using System.Linq;
namespace ZaldaFen.HttpHandlers.Businesses.Business;

abstract class NakedTable26<T> : NakedTable25<T>
{
    protected int Total;
    protected override void InnerGet3()
    {
        if (this is NakedTable27<T> instanceOfNakedTable27)
        {
            if (Columns.OfType<ViewColumn>().SingleOrDefault() is { } viewColumn)
            {
                Invoke(viewColumn.GetMethod(), default, Rows, Columns);
                for (var i = 0;
                    i < Rows.Length;
                    i++)
                {
                    if (viewColumn.GetRowValue(Rows[i]) is BaseView view)
                    {
                        view.MaxPosition = Total - 1;
                        // Rows holds only the current page, so Skip 20 and i 3 give position 23
                        // within 0..Total-1.
                        view.Position = instanceOfNakedTable27.Skip + i;
                    }
                }
            }
        }
        base.InnerGet3();
    }
}
