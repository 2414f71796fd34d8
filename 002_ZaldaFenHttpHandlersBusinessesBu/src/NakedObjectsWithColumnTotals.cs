/*
 * Sums each column marked Sum over the rows it is handed and writes the sums as a bold footer row,
 * with blank cells under the columns that are not summed.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ZaldaFen.Extensions;

namespace ZaldaFen.HttpHandlers.Businesses.Business;

/// <summary>A column marked Sum has the total of all its rows, on every page, below the table.</summary>
internal abstract class NakedObjectsWithColumnTotals : NakedObjectsWithSorting
{
    public sealed class SumAttribute : Attribute;

    /// <summary>
    /// Keyed by column reference, since Column does not override equality.
    /// </summary>
    readonly Dictionary<Column, decimal> sums = new();

    protected override void InnerGet4(Context context)
    {
        var rows = context.Get<Array>();
        foreach (var column in context.Get<Column[]>().Where(x => x.Attributes.OfType<SumAttribute>().Any()))
        {
            column.EnsureCells(rows);
            // Amount and quantity tuples add their number, and any other value goes through
            // Convert.ToDecimal with null counting as 0: values 2, null and 3.5 give 5.5.
            sums[column] = rows.Cast<object>().Sum(x => column.GetValue(x) switch { Tuple<decimal, TwoAccountsWebdotNet.Model.Currency> amount => amount.Item1, Tuple<decimal, BusinessTemplate> qty => qty.Item1, var value => Convert.ToDecimal(value ?? 0m) });
        }
        base.InnerGet4(context);
    }

    protected override void OnFooterSection(Context context, Column[] columns, Array rows)
    {
        // With no Sum column, no footer row is written.
        if (sums.Count > 0)
            using (Tr(@class: "font-bold"))
                foreach (var column in columns)
                    using (Td(style: "text-align: right"))
                        Write(sums.TryGetValue(column, out var sum) ? sum.ToNumberString() : "");
        base.OnFooterSection(context, columns, rows);
    }
}
