/*
 * Sorts the rows by a chosen column or by the attachment column, can jump straight to one row's
 * detail view, and otherwise pages the sorted rows before the base rendering. Sort state lives in
 * the serialized fields. The header writer builds its sort links by cloning the table and changing
 * those fields.
 */
using System;
using System.Linq;
namespace ZaldaFen.HttpHandlers.Businesses.Business;

using TwoAccountsWebdotNet.Model;
using ZaldaFen.Attributes;

abstract class NakedTable28<T> :
        NakedTable27<T>
{
    /// <summary>
    /// Key of the column to sort by. When set, it takes precedence over SortByAttachmentDescending.
    /// </summary>
    [InheritedProtoMember(220)] public System.Guid? SortBy;
    [InheritedProtoMember(221)] public bool SortDesc;
    /// <summary>
    /// Index into the full sorted row list, not the current page.
    /// </summary>
    [InheritedProtoMember(222)] public int? Redirect;
    [InheritedProtoMember(223)] public bool? SortByAttachmentDescending;

    protected override void InnerGet3()
    {
        var rows = this.Rows;
        if (this.SortBy != null)
        {
            if (this.Columns.SingleOrDefault(x => x.GetKey() == this.SortBy.Value) is { } sortColumn)
            {
                // Runs the column's method over all rows so every value exists before it is read
                // as a sort key.
                this.Invoke(sortColumn.GetMethod(), sortColumn.GetMethodParameter(), this.Rows, this.Columns);
                var sorted = this.Rows.Select(x => new Tuple<object?, T>(sortColumn.GetUnwrappedRowValue(x), x)).ToArray();
                // Reference strings are left-padded to the longest length, so with a maximum of 3
                // the value "7" becomes "  7". The Any check keeps Max from throwing on no rows.
                if (sortColumn is StringColumn { IsReference: true } && sorted.Any())
                {
                    var max = sorted.Select(x => x.Item1 as string ?? string.Empty).Max(x => x.Length);
                    sorted = sorted
                        .Select(x => new Tuple<object?, T>((x.Item1 as string ?? string.Empty).PadLeft(max), x.Item2)).ToArray();
                }

                // For Object rows, the IsInactive() result is ordered ascending before the value,
                // so that grouping is the same whichever way SortDesc points.
                rows = typeof(T).IsSubclassOf(typeof(Object)) ? this.SortDesc ? sorted.OrderBy(x => (x.Item2 as Object)!.IsInactive()).ThenByDescending(x => x.Item1).Select(x => x.Item2).ToArray() : sorted.OrderBy(x => (x.Item2 as Object)!.IsInactive()).ThenBy(x => x.Item1).Select(x => x.Item2).ToArray() : this.SortDesc ? sorted.OrderByDescending(x => x.Item1).Select(x => x.Item2).ToArray() : sorted.OrderBy(x => x.Item1).Select(x => x.Item2).ToArray();
            }
        }
        else if (this.SortByAttachmentDescending != null)
        {
            // Reached only when SortBy is null, so a column sort overrides an attachment sort.
            if (this.Columns.SingleOrDefault(x => x is NakedTable23<T>.AttachmentColumn) is { } sortColumn)
            {
                this.Invoke(sortColumn.GetMethod(), sortColumn.GetMethodParameter(), this.Rows, this.Columns);
                var sorted = this.Rows.Select(x => new Tuple<object?, T>(sortColumn.GetUnwrappedRowValue(x), x)).ToArray();
                rows = typeof(T).IsSubclassOf(typeof(Object)) ? this.SortByAttachmentDescending.Value ? sorted.OrderBy(x => (x.Item2 as Object)!.IsInactive()).ThenByDescending(x => x.Item1).Select(x => x.Item2).ToArray() : sorted.OrderBy(x => (x.Item2 as Object)!.IsInactive()).ThenBy(x => x.Item1).Select(x => x.Item2).ToArray() : this.SortByAttachmentDescending.Value ? sorted.OrderByDescending(x => x.Item1).Select(x => x.Item2).ToArray() : sorted.OrderBy(x => x.Item1).Select(x => x.Item2).ToArray();
            }
        }

        if (this.Redirect != null)
        {
            // A negative or too-large index gives the default, and the page then renders normally.
            if (rows.ElementAtOrDefault(this.Redirect.Value) is { } row)
            {
                if (this.Columns.OfType<ViewColumn>().SingleOrDefault() is { } viewColumn)
                {
                    this.Invoke(viewColumn.GetMethod(), default, new[] { row }, this.Columns);
                    if (viewColumn.GetRowValue(row) is BaseView view)
                    {
                        view.MaxPosition = rows.Length - 1;
                        view.Position = this.Redirect.Value;
                        // Cleared before ToUrl so the referrer leads back to the list without
                        // redirecting again.
                        this.Redirect = default;
                        view.Referrer = this.ToUrl();
                        using (this.Script())
                        {
                            this.Write($"window.location.href = '{view.ToUrl()}';");
                        }

                        // The response holds only the navigation script, so paging and table
                        // rendering are skipped.
                        return;
                    }
                }
            }
        }

        this.Rows = rows.Skip(this.Skip).Take(this.GetTakeOrDefault()).ToArray();
        // Keeps the unpaged count: 45 rows with Skip 40 leave a 5-row page but a Total of 45.
        this.Total = rows.Length;
        this.OnColumnHeaderCell = this.WriteColumnHeaderCell;
        base.InnerGet3();
    }

    void WriteColumnHeaderCell(Column column)
    {
        if (column.GetKey() is { } key)
        {
            // The shallow copy keeps every other field, such as paging, in the link while only the
            // sort fields change.
            var copy = (NakedTable28<T>)this.MemberwiseClone();
            copy.SortBy = key;
            copy.SortByAttachmentDescending = default;
            // Clicking the active column flips its direction, and any other column starts
            // ascending.
            if (this.SortBy == key)
            {
                copy.SortDesc = !this.SortDesc;
            }
            else
            {
                copy.SortDesc = false;
            }

            using (this.A(copy.ToUrl(), className: "text-neutral-500"))
            {
                this.Write(column.GetLabel());
            }

            if (this.SortBy == key)
            {
                this.Write("&nbsp;&nbsp;");
                if (this.SortDesc)
                {
                    this.I("fas fa-caret-down text-neutral-500");
                }
                else
                {
                    this.I("fas fa-caret-up text-neutral-500");
                }
            }
        }
        else if (column is NakedTable23<T>.AttachmentColumn)
        {
            var copy = (NakedTable28<T>)this.MemberwiseClone();
            // Cleared because SortBy would otherwise win in InnerGet3. The first click sorts
            // descending, and later clicks toggle.
            copy.SortBy = default;
            if (this.SortByAttachmentDescending != null)
            {
                copy.SortByAttachmentDescending = !this.SortByAttachmentDescending.Value;
            }
            else
            {
                copy.SortByAttachmentDescending = true;
            }

            using (this.A(copy.ToUrl(), className: "text-neutral-500"))
            {
                this.Write(column.GetLabel());
            }

            if (this.SortByAttachmentDescending != null)
            {
                if (this.SortByAttachmentDescending.Value)
                {
                    this.I("fas fa-caret-down text-neutral-300");
                }
                else
                {
                    this.I("fas fa-caret-up text-neutral-300");
                }
            }
        }
        else
        {
            // Columns without a key, other than the attachment column, cannot be sorted.
            this.Write(column.GetLabel());
        }
    }
}
