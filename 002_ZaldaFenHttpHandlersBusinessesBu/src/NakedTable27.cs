using System;
using TwoAccountsWebdotNet.Globalization;
using ZaldaFen.Attributes;

namespace ZaldaFen.HttpHandlers.Businesses.Business;

/// <summary>
/// Shows the rows a page at a time: the subclass (or NakedTable28) puts one page of GetTakeOrDefault()
/// rows from Skip in Rows and the count of all of them in Total; a pager below the table links to the
/// first, previous, next and last page.
/// </summary>
abstract class NakedTable27<T> : NakedTable26<T>
{
    [InheritedProtoMember(210)] public int Skip;
    [InheritedProtoMember(211)] public int? Take;

    /// <summary>The rows of a page: Take, 50 when it is not set.</summary>
    public int GetTakeOrDefault() => Take ?? 50;

    protected override void InnerGet3()
    {
        OnBeforeFooter.Add(WritePager);
        base.InnerGet3();
    }

    void WritePager()
    {
        var take = GetTakeOrDefault();
        if (Total <= take && Skip == 0)
            return;
        var pages = Math.Max(1, (Total + take - 1) / take);
        var page = Skip / take + 1;
        using (Div(@class: "p-3 text-center print:hidden"))
        {
            WritePageLink(0, page <= 1, "&laquo;");
            WritePageLink(Math.Max(0, Skip - take), page <= 1, "&lsaquo;");
            using (Span(style: "font-size: 12px; font-weight: bold; margin: 0 10px"))
                Write(string.Format(Strings.Page_XXX_of_XXX, page, pages));
            WritePageLink(Skip + take, page >= pages, "&rsaquo;");
            WritePageLink((pages - 1) * take, page >= pages, "&raquo;");
        }
    }

    void WritePageLink(int skip, bool disabled, string text)
    {
        // A shallow copy, so the link keeps the sort, search and other state and changes only Skip.
        var copy = (NakedTable27<T>)MemberwiseClone();
        copy.Skip = skip;
        using (A(copy.ToUrl(), @class: "btn btn-default btn-sm" + (disabled ? " disabled" : ""), style: "font-weight: bold; min-width: 60px"))
            Write(text);
    }
}
