using System;
using System.Linq;
using System.Net;
using System.Threading.Tasks;
using TwoAccountsWebdotNet.Globalization;
using ZaldaFen.Attributes;

namespace ZaldaFen.HttpHandlers.Businesses.Business;

/// <summary>Keeps the rows whose shown text holds every word of the search term.</summary>
internal abstract class NakedObjectsWithSearch : NakedObjectsWithFutureDateWarning
{
    [InheritedProtoMember(250)] public string Term;

    protected override void InnerGet4(Context context)
    {
        var words = (Term ?? "").Split(' ', StringSplitOptions.RemoveEmptyEntries);
        if (words.Length > 0)
        {
            var rows = context.Get<Array>();
            var columns = context.Get<Column[]>().Where(x => x.IsDefault && x.CanConvertToPlainText).ToArray();
            foreach (var column in columns)
                column.EnsureCells(rows);
            var found = rows.Cast<object>().Where(row =>
            {
                var text = string.Join(' ', columns.Select(x => x.GetValueAsPlainText(row)));
                return words.All(x => text.Contains(x, StringComparison.OrdinalIgnoreCase));
            }).ToArray();
            var array = Array.CreateInstance(rows.GetType().GetElementType(), found.Length);
            Array.Copy(found, array, found.Length);
            context.Set(array);
            context.Set(new Total { Value = found.Length });
        }
        base.InnerGet4(context);
    }

    protected override void OnHeaderSection(Context context)
    {
        using (Div(@class: "mb-4 print:hidden"))
        using (Form(ToUrl(), "flex items-center"))
        {
            InputText(name: nameof(Term), value: Term, placeholder: Strings.Search);
            using (DefaultButton3())
                Write(Strings.Search);
            if (!string.IsNullOrWhiteSpace(Term))
            {
                var term = Term;
                Term = null;
                using (A(ToUrl()))
                    Write(Strings.Undo);
                Term = term;
            }
        }
        base.OnHeaderSection(context);
    }

    protected override async Task InnerPost()
    {
        var form = await Request.ReadFormAsync();
        if (!form.ContainsKey(nameof(Term)))
        {
            await base.InnerPost();
            return;
        }
        (Term, Skip) = (form[nameof(Term)], 0);
        Response.Redirect(ToUrl());
    }
}
