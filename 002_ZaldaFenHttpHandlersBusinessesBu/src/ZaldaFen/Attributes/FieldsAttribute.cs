namespace ZaldaFen.Attributes
{
    /// <summary>Marks a form whose fields the guides describe (a documentation marker; nothing reads it).</summary>
    [AttributeUsage(AttributeTargets.Class)]
    public sealed class FieldsAttribute : Attribute
    {
    }
}
