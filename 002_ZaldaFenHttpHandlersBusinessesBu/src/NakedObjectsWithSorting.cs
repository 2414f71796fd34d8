/*
 * Reorders a table's rows by the column whose key matches SortBy, and turns sortable column
 * headers into sort links. InnerGet4 looks up that column in the context, sorts the context's row
 * array ascending or descending by SortDesc, and puts a new array back before the base class runs.
 * OnColumnHeader builds each header link from the same two fields plus Skip, briefly changed for
 * the link and then restored.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using ZaldaFen.Attributes;

namespace ZaldaFen.HttpHandlers.Businesses.Business;

/// <summary>Sorts the rows by the column whose header was clicked; a second click reverses the order.</summary>
internal abstract class NakedObjectsWithSorting : NakedObjectsWithPagination
{
    /// <summary>The column's text is compared with its numbers padded, so "INV-9" comes before "INV-10".</summary>
    public sealed class PaddedSortingAttribute : Attribute;

    /// <summary>
    /// Key of the column to sort by; null matches no column, so the rows keep the order they came
    /// in.
    /// </summary>
    [InheritedProtoMember(241)] public Guid? SortBy;
    [InheritedProtoMember(242)] public bool SortDesc;

    protected override void InnerGet4(Context context)
    {
        // The Key != null test stops a null SortBy from matching columns that have no key.
        var column = context.Get<Column[]>().FirstOrDefault(x => x.Key != null && x.Key == SortBy);
        if (column != null)
        {
            var rows = context.Get<Array>();
            // Cells must be filled before GetValue or GetValueAsPlainText can read them.
            column.EnsureCells(rows);
            // Each run of digits is left-padded to 20 characters, so "INV-9" gives 19 zeros then 9
            // and sorts before "INV-10" as text.
            Func<object, object> key = column.Attributes.OfType<PaddedSortingAttribute>().Any()
                ? x => Regex.Replace(column.GetValueAsPlainText(x), @"\d+", m => m.Value.PadLeft(20, '0'))
                : column.GetValue;
            // LINQ ordering is stable, so rows with equal keys keep their incoming order.
            var sorted = SortDesc ? rows.Cast<object>().OrderByDescending(key, Comparer<object>.Default) : rows.Cast<object>().OrderBy(key, Comparer<object>.Default);
            // The new array has the source's element type, so later Get<Array> readers still get
            // an array of the row type rather than object[].
            var array = Array.CreateInstance(rows.GetType().GetElementType(), rows.Length);
            Array.Copy(sorted.ToArray(), array, rows.Length);
            context.Set(array);
        }
        base.InnerGet4(context);
    }

    protected override void OnColumnHeader(Column column)
    {
        // Headers with no key or no plain-text form are written without a link.
        if (column.Key == null || !column.CanConvertToPlainText)
        {
            base.OnColumnHeader(column);
            return;
        }
        // The link URL is built while the fields hold the next state: the same column toggles
        // SortDesc (ascending becomes descending), another column starts ascending, and Skip
        // returns to the first page; the saved values are then put back so other links are not
        // affected.
        var (sortBy, sortDesc, skip) = (SortBy, SortDesc, Skip);
        (SortDesc, SortBy, Skip) = (SortBy == column.Key && !SortDesc, column.Key, 0);
        using (A(ToUrl()))
            base.OnColumnHeader(column);
        (SortBy, SortDesc, Skip) = (sortBy, sortDesc, skip);
    }
}
