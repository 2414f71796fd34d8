namespace ZaldaFen.Attributes
{
    /// <summary>A page whose guide the page carrying this attribute links to.</summary>
    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public sealed class LinkGuideAttribute(Type type) : Attribute
    {
        public Type Type { get; } = type;
    }
}
