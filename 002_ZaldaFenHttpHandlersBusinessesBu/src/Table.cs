using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using ZaldaFen.Attributes;
using ZaldaFen.Extensions;

namespace ZaldaFen.HttpHandlers.Businesses.Business;

/// <summary>
/// A list page whose subclass gives the columns and the rows: each row with its edit and view
/// links, then its cells; the buttons above it; the sums of the columns marked Sum below it.
/// </summary>
internal abstract class Table : BusinessTemplate
{
    public sealed class Column(string key)
    {
        public readonly string Key = key;
        public string Name;
        /// <summary>How the cells are written: numbers and dates are formatted, text is not.</summary>
        public Type Type;
        public bool IsOptional;
        public bool? Sum;
        public bool IsBold;
        /// <summary>The column's total is shown above the table as well.</summary>
        public bool Banner;
        /// <summary>Each cell shows the sum of the column down to its row.</summary>
        public bool Balance;
        public bool IsUnsortable;
    }

    public sealed class Row
    {
        public BusinessTemplate Edit;
        public BusinessTemplate View;
        /// <summary>A page the row opens that is no business page (an attachment).</summary>
        public HttpHandler View2;
        public Cell[] Cells;
        public bool Inactive;
    }

    public sealed class Cell
    {
        public object Value;
        public bool IsFlagged;
        /// <summary>The page the cell links to.</summary>
        public BusinessTemplate HttpHandler;
    }

    /// <summary>An amount in its currency; with symbol false it is written as a plain number.</summary>
    public sealed class CurrencyAmount(decimal amount, TwoAccountsWebdotNet.Model.Currency currency, bool symbol = true)
    {
        public readonly decimal Amount = amount;
        public readonly TwoAccountsWebdotNet.Model.Currency Currency = currency;

        public override string ToString() => symbol && Currency != null ? Amount.ToCurrencyString(Currency) : Amount.ToNumberString();
    }

    public sealed class TitleButton
    {
        public string Name;
        public HttpHandler HttpHandler;
    }

    /// <summary>
    /// The position (from 1) of the row whose view to open instead of the list: the first, previous,
    /// next and last buttons of a view opened from the list ask for it.
    /// </summary>
    [InheritedProtoMember(222)] public int? Redirect;

    protected abstract Column[] GetColumns();

    protected abstract IEnumerable<Row> GetRows();

    protected virtual TitleButton[] GetPrimaryButtons() => [];

    /// <summary>
    /// The name of the button that acts on the rows ticked, or null for none. A row is ticked by
    /// the key of its edit form (or of its view).
    /// </summary>
    protected virtual string GetCustomBatchOperationName() => null;

    protected virtual void CustomBatchOperation(Guid[] keys)
    {
    }

    static Guid? KeyOf(Row row) => (row.Edit as Form)?.Key ?? (row.View as BaseView)?.Key;

    protected override async System.Threading.Tasks.Task InnerPost()
    {
        if (GetCustomBatchOperationName() == null)
        {
            await base.InnerPost();
            return;
        }
        var form = await Request.ReadFormAsync();
        CustomBatchOperation(form["Keys"].Select(x => Guid.Parse(x)).ToArray());
        Response.Redirect(ToUrl());
    }

    protected override void InnerGet2()
    {
        var columns = GetColumns();
        var rows = GetRows().ToArray();
        // A row's view knows its place in the list, and the list (without Redirect), to step through it.
        var redirect = Redirect;
        Redirect = null;
        var views = rows.Select(x => x.View as BaseView).ToArray();
        for (var i = 0; i < views.Length; i++)
            if (views[i] != null)
                (views[i].Position, views[i].MaxPosition, views[i].Referrer) = (i + 1, rows.Length, views[i].Referrer ?? ToUrl());
        if (redirect >= 1 && redirect <= rows.Length && views[redirect.Value - 1] != null)
        {
            Response.Redirect(views[redirect.Value - 1].ToUrl());
            return;
        }
        var totals = columns.Select((x, i) => rows.Sum(r => Amount(r.Cells[i].Value))).ToArray();
        var batch = GetCustomBatchOperationName();
        using (Div(@class: "mb-4 print:hidden"))
            foreach (var button in GetPrimaryButtons())
            {
                // A form opened from a list (New Report, Edit) comes back to the list when saved.
                if (button.HttpHandler is BusinessTemplate { Referrer: null } template)
                    template.Referrer = ToUrl();
                using (A(button.HttpHandler.ToUrl(), @class: "btn btn-success"))
                    Write(button.Name);
            }
        foreach (var (column, i) in columns.Select((x, i) => (x, i)).Where(x => x.x.Banner))
            using (Div(@class: "font-bold"))
                Write($"{WebUtility.HtmlEncode(column.Name)}: {Format(totals[i], column)}");
        var hasEdit = rows.Any(x => x.Edit != null);
        var hasView = rows.Any(x => x.View != null || x.View2 != null);
        using (batch != null ? PostForm() : null)
        using (Table(@class: "table"))
        {
            using (Tr())
            {
                if (batch != null) using (Th()) { }
                if (hasEdit) using (Th()) { }
                if (hasView) using (Th()) { }
                foreach (var column in columns)
                    using (Th())
                        Write(WebUtility.HtmlEncode(column.Name));
            }
            // A balance is that of its row and the rows below it: lists with one put the newest first.
            var balances = totals.ToArray();
            foreach (var row in rows)
                using (Tr(@class: row.Inactive ? "text-muted" : null))
                {
                    if (batch != null)
                        using (Td())
                            if (KeyOf(row) is { } key)
                                InputCheckbox(Name: "Keys", Value: key.ToString());
                    if (hasEdit)
                        using (Td())
                            if (row.Edit != null)
                            {
                                row.Edit.Referrer ??= ToUrl();
                                using (A(row.Edit.ToUrl()))
                                    Write("Edit");
                            }
                    if (hasView)
                        using (Td())
                            if ((row.View ?? row.View2) is { } view)
                                using (A(view.ToUrl()))
                                    Write("View");
                    for (var i = 0; i < columns.Length; i++)
                    {
                        var cell = row.Cells[i];
                        object value = cell.Value;
                        if (columns[i].Balance)
                            (value, balances[i]) = (balances[i], balances[i] - Amount(cell.Value));
                        using (Td(@class: cell.IsFlagged ? "text-danger" : null, style: columns[i].IsBold ? "font-weight: bold" : null))
                            if (cell.HttpHandler != null)
                                using (A(cell.HttpHandler.ToUrl()))
                                    Write(Format(value, columns[i]));
                            else
                                Write(Format(value, columns[i]));
                    }
                }
            if (columns.Any(x => x.Sum == true))
                using (Tr(@class: "font-bold"))
                {
                    if (batch != null) using (Td()) { }
                    if (hasEdit) using (Td()) { }
                    if (hasView) using (Td()) { }
                    for (var i = 0; i < columns.Length; i++)
                        using (Td())
                            Write(columns[i].Sum == true ? Format(totals[i], columns[i]) : "");
                }
            if (batch != null)
                using (Tr())
                using (Td(colspan: columns.Length + 3))
                using (Button(@class: "btn btn-default"))
                    Write(WebUtility.HtmlEncode(batch));
        }
    }

    static decimal Amount(object value) => value switch
    {
        CurrencyAmount amount => amount.Amount,
        IConvertible v and not string and not DateTime => Convert.ToDecimal(v),
        _ => 0m,
    };

    static string Format(object value, Column column) => value switch
    {
        null => "",
        DateTime date => date.ToLocalShortDisplayString(),
        decimal number => number.ToNumberString(),
        int number when column.Type == typeof(decimal) => ((decimal)number).ToNumberString(),
        _ => WebUtility.HtmlEncode(value.ToString()),
    };
}
