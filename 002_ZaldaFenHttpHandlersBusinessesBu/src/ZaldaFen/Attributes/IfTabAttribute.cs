namespace ZaldaFen.Attributes
{
    /// <summary>The tab (a field name of the Tabs record, e.g. "Receipts") that must show for the page to be offered.</summary>
    [AttributeUsage(AttributeTargets.Class)]
    public sealed class IfTabAttribute(string tab) : Attribute
    {
        public string Tab { get; } = tab;
    }
}
