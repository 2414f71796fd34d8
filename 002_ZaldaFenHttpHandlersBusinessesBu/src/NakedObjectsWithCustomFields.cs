using System;

namespace ZaldaFen.HttpHandlers.Businesses.Business;

/// <summary>A list of rows of type T, which may carry the custom fields defined for a record type.</summary>
internal abstract class NakedObjectsWithCustomFields<T> : NakedObjectsWithSearch
{
    /// <summary>The record type whose custom fields the rows carry.</summary>
    protected virtual Type GetCustomFieldsType() => typeof(T);
}
