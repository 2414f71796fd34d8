namespace ZaldaFen.Attributes
{
    /// <summary>Marks the entry page of a namespace (a tab or settings item); NakedTable20 shows related-view links on it.</summary>
    [AttributeUsage(AttributeTargets.Class)]
    public sealed class NamespaceEntryAttribute : Attribute
    {
    }
}
