/*
 * Adds batch deletion to a list of records. When BatchOperations is on, InnerGet4 puts a keys
 * column built from GetKeys in front of the other columns, and its cells become checkboxes named
 * Item. OnHeaderSection writes a link into batch mode, or Delete and Cancel buttons plus a script
 * that posts the ticked values, comma-joined as Keys, to BatchDelete and then reloads the list.
 * The keys field links InnerGet4 to the header and cell overrides, which recognise the column by
 * reference.
 */
using System;
using System.Linq;
using System.Reflection;
using TwoAccountsWebdotNet.Globalization;
using ZaldaFen.Attributes;

namespace ZaldaFen.HttpHandlers.Businesses.Business;

/// <summary>
/// The layer of a list page that acts on several of its rows at once. A list of records links to its
/// batch mode, where each row has a checkbox and Delete posts the keys of the ticked rows (Keys) to BatchDelete.
/// </summary>
internal abstract class NakedObjectsWithBatchOperations : NakedObjectsWithViewRedirects
{
    [InheritedProtoMember(260)] public bool BatchOperations;

    /// <summary>
    /// Set only in batch mode; while it is null, no column equals it, so every header and cell is
    /// written as usual.
    /// </summary>
    Column keys;

    /// <summary>The key of each row that is a record.</summary>
    [NakedObjects.Default]
    Guid?[] GetKeys(object[] rows) => rows.Select(x => (x as TwoAccountsWebdotNet.Model.Object)?.Key).ToArray();

    /// <summary>
    /// True only when the rows array's element type is a record type; a missing array gives false.
    /// </summary>
    bool IsOfRecords(Context context) => context.Get<Array>()?.GetType().GetElementType().IsAssignableTo(typeof(TwoAccountsWebdotNet.Model.Object)) == true;

    protected override void InnerGet4(Context context)
    {
        if (BatchOperations && IsOfRecords(context))
        {
            // GetKeys is private, so it needs NonPublic binding here; GetColumns lists only public
            // methods.
            keys = new Column(this, typeof(NakedObjectsWithBatchOperations).GetMethod(nameof(GetKeys), BindingFlags.Instance | BindingFlags.NonPublic));
            context.Set(context.Get<Column[]>().Prepend(keys).ToArray());
        }
        base.InnerGet4(context);
    }

    protected override void OnHeaderSection(Context context)
    {
        if (IsOfRecords(context))
            using (Div(@class: "mb-4 print:hidden"))
            {
                // Flipped so that ToUrl links to the other mode, then flipped back after the
                // buttons so the rest of the page sees the real state.
                BatchOperations = !BatchOperations;
                if (BatchOperations)
                    using (A(ToUrl(), @class: "btn btn-default"))
                        Write(Strings.GetPropertyValue(nameof(BatchDelete)));
                else
                {
                    var list = ToUrl();
                    using (Button(type: "button", @class: "btn btn-danger", onclick: $"batchDelete(this, '{new BatchDelete { FileID = FileID }.ToUrl()}', '{list}')"))
                        Write(Strings.Delete);
                    using (A(list, @class: "btn btn-default"))
                        Write(Strings.Cancel);
                    using (Script())
                        Write(@"function batchDelete(button, url, list) {
    var keys = Array.from(document.getElementsByName('Item')).filter(x => x.checked).map(x => x.value);
    var data = new FormData();
    data.append('Keys', keys.join(','));
    button.disabled = true;
    fetch(url, { method: 'POST', body: data }).then(() => window.location = list);
}");
                }
                BatchOperations = !BatchOperations;
            }
        base.OnHeaderSection(context);
    }

    protected override void OnColumnHeader(Column column)
    {
        if (column != keys)
            base.OnColumnHeader(column);
    }

    protected override void WriteCell(Column column, object row)
    {
        if (column != keys)
            base.WriteCell(column, row);
        else if (column.GetValue(row) is Guid key)
            Write(HttpFramework.Html.Element.StartTag("input", ("type", "checkbox"), ("name", "Item"), ("value", key)));
    }
}
