namespace ZaldaFen.HttpHandlers.Businesses.Business;

/// <summary>
/// The link between the batch operation (NakedTable32) and the reflection column builder
/// (NakedTable34); it gives the tables Copy.
/// </summary>
abstract class NakedTable33<T> : NakedTable32<T>
{
    /// <summary>Copies the fields that <paramref name="to"/> has of the same name and type (a bank rule's line onto a receipt's).</summary>
    protected static void Copy(object from, object to)
    {
        foreach (var field in from.GetType().GetFields())
            if (to.GetType().GetField(field.Name) is { } target && target.FieldType == field.FieldType && field.Name != "Key")
                target.SetValue(to, field.GetValue(from));
    }
}
