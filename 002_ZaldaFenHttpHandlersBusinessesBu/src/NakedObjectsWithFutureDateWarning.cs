/*
 * Before the table is written, finds for each WarnIfNotUnique column the non-empty plain-text
 * values that more than one row holds. WriteCell then wraps such a cell in a red span with a title
 * naming the reason. It does the same for a cell in a WarnIfFutureDate column whose DateTime is
 * after today.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;

namespace ZaldaFen.HttpHandlers.Businesses.Business;

/// <summary>Flags a date after today in a column marked WarnIfFutureDate, and a value that other rows share in one marked WarnIfNotUnique.</summary>
internal abstract class NakedObjectsWithFutureDateWarning : NakedObjectsWithColumnTotals
{
    public sealed class WarnIfFutureDateAttribute : Attribute;
    public sealed class WarnIfNotUniqueAttribute : Attribute;

    /// <summary>
    /// Pairs of column and plain text, so the same text in two different columns is tracked
    /// separately.
    /// </summary>
    readonly HashSet<(Column, string)> duplicates = new();

    protected override void InnerGet4(Context context)
    {
        var rows = context.Get<Array>();
        foreach (var column in context.Get<Column[]>().Where(x => x.Attributes.OfType<WarnIfNotUniqueAttribute>().Any()))
        {
            column.EnsureCells(rows);
            foreach (var value in rows.Cast<object>().Select(column.GetValueAsPlainText).Where(x => x != "").GroupBy(x => x).Where(x => x.Count() > 1))
                duplicates.Add((column, value.Key));
        }
        base.InnerGet4(context);
    }

    protected override void WriteCell(Column column, object row)
    {
        var future = column.Attributes.OfType<WarnIfFutureDateAttribute>().Any() && column.GetValue(row) is DateTime date && date > DateTime.Today;
        // When both apply, the title says Future date.
        if (future || duplicates.Contains((column, column.GetValueAsPlainText(row))))
            using (Span(@class: "text-danger", title: future ? "Future date" : "Not unique"))
                base.WriteCell(column, row);
        else
            base.WriteCell(column, row);
    }
}
