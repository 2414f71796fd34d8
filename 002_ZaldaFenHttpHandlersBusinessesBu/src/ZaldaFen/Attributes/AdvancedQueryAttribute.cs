namespace ZaldaFen.Attributes
{
    /// <summary>An advanced query the guides show for a list page: its columns and filters.</summary>
    [AttributeUsage(AttributeTargets.Class)]
    public sealed class AdvancedQueryAttribute(string[] columns, string description, string filter, string[] filters) : Attribute
    {
        public string[] Columns { get; } = columns;
        public string Description { get; } = description;
        public string Filter { get; } = filter;
        public string[] Filters { get; } = filters;
    }
}
