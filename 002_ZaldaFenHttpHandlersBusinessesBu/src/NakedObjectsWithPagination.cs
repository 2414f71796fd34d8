using System;
using System.Linq;

namespace ZaldaFen.HttpHandlers.Businesses.Business;

/// <summary>Shows the rows a page at a time, from Skip, with links to the pages before and after.</summary>
internal abstract class NakedObjectsWithPagination : NakedObjectsWithBanners
{
    /// <summary>All the rows, before they are cut to one page.</summary>
    public sealed record Unpaged(Array Rows);

    protected const int Take = 100;

    protected override void InnerGet4(Context context)
    {
        var rows = context.Get<Array>();
        context.Set(new Unpaged(rows));
        context.Set(context.Get<Total>() ?? new Total { Value = rows.Length });
        var page = Array.CreateInstance(rows.GetType().GetElementType(), Math.Max(0, Math.Min(Take, rows.Length - Skip)));
        Array.Copy(rows, Math.Min(Skip, rows.Length), page, 0, page.Length);
        context.Set<Array>(page);
        base.InnerGet4(context);
        var total = context.Get<Total>().Value;
        if (total <= Take) return;
        var skip = Skip;
        using (Div(@class: "pager"))
        {
            Write($"{Math.Min(skip + 1, total)}–{skip + page.Length} / {total} ");
            if (skip > 0)
                WritePageLink(Math.Max(0, skip - Take), "&lsaquo;");
            if (skip + Take < total)
                WritePageLink(skip + Take, "&rsaquo;");
        }
        Skip = skip;
    }

    void WritePageLink(int skip, string text)
    {
        Skip = skip;
        using (A(ToUrl(), @class: "btn btn-default"))
            Write(text);
    }
}
