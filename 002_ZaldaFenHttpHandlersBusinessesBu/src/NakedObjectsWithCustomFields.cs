using System;
using System.Linq;

namespace ZaldaFen.HttpHandlers.Businesses.Business;

/// <summary>A list of rows of type T, which may carry the custom fields defined for a record type.</summary>
internal abstract class NakedObjectsWithCustomFields<T> : NakedObjectsWithSearch
{
    /// <summary>The record type whose custom fields the rows carry.</summary>
    protected virtual Type GetCustomFieldsType() => typeof(T);

    /// <summary>Each row's edit form (of the record it is).</summary>
    [NakedObjects.Default, NakedObjects.Priority(-1), NakedObjects.Guid("5e922d35-77db-4aef-943c-53c77e4408a9")]
    public virtual BusinessTemplate[] GetEdit(T[] rows) => rows.Select(x => (BusinessTemplate)ZaldaFen.HttpHandlers.Businesses.Business.Form.GetEdit(x as TwoAccountsWebdotNet.Model.Object, FileID, ToUrl())).ToArray();

    /// <summary>Each row's view page (of the record it is), which the list's rows open and its views step through.</summary>
    [NakedObjects.Default, ViewRedirect, NakedObjects.Priority(-1), NakedObjects.Guid("33e29010-a086-4b0d-93c4-d4b1081121db")]
    public virtual BusinessTemplate[] GetView(T[] rows) => rows.Select(x => (BusinessTemplate)BaseView.GetView(x as TwoAccountsWebdotNet.Model.Object, FileID, ToUrl())).ToArray();

    /// <summary>
    /// The columns of the custom fields of GetCustomFieldsType(). Custom field definitions
    /// (ICustomField records) are not written in this build, so a list has none.
    /// </summary>
    internal virtual Column[] GetCustomFieldColumns() => [];
}
