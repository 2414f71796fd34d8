using System;
using System.Collections.Generic;
using System.Linq;
using ZaldaFen.Extensions;

namespace ZaldaFen.HttpHandlers.Businesses.Business;

/// <summary>A column marked RunningTotal shows, on each row, the sum of its values from the last row up to that row, on every page: the balance after each row of a list newest first.</summary>
internal abstract class NakedObjectsWithRunningTotals : NakedObjects
{
    public sealed class RunningTotalAttribute : Attribute;

    readonly Dictionary<(Column, object), decimal> runningTotals = new();

    protected override void InnerGet4(Context context)
    {
        var rows = context.Get<NakedObjectsWithPagination.Unpaged>()?.Rows ?? context.Get<Array>();
        foreach (var column in context.Get<Column[]>().Where(x => x.Attributes.OfType<RunningTotalAttribute>().Any()))
        {
            column.EnsureCells(rows);
            var sum = 0m;
            foreach (var row in rows.Cast<object>().Reverse())
                runningTotals[(column, row)] = sum += (decimal)column.GetValue(row);
        }
        base.InnerGet4(context);
    }

    protected override void WriteCell(Column column, object row)
    {
        if (runningTotals.TryGetValue((column, row), out var sum))
            Write(sum.ToNumberString());
        else
            base.WriteCell(column, row);
    }
}
