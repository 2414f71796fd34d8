namespace ZaldaFen.Attributes
{
    // Markers for the screenshots of the guides: what to show of a page. Nothing in the program reads them.

    /// <summary>The tab of a page: its icon (Font Awesome class) and its name in Globalization.Strings.</summary>
    [AttributeUsage(AttributeTargets.Class)]
    public sealed class TabScreenshotAttribute(string icon, string name) : Attribute
    {
        public string Icon { get; } = icon;
        public string Name { get; } = name;
    }

    /// <summary>The large button of a tab, e.g. ("InventoryWriteOffs", "NewInventoryWriteOff").</summary>
    [AttributeUsage(AttributeTargets.Class)]
    public sealed class HeroButtonScreenshotAttribute(string tab, string button) : Attribute
    {
        public string Tab { get; } = tab;
        public string Button { get; } = button;
    }

    /// <summary>A column of a list page, and the row count to show.</summary>
    [AttributeUsage(AttributeTargets.Class)]
    public sealed class ColumnScreenshotAttribute(string column, int rows) : Attribute
    {
        public string Column { get; } = column;
        public int Rows { get; } = rows;
    }

    /// <summary>The item of a page in Settings: its icon and its name.</summary>
    [AttributeUsage(AttributeTargets.Class)]
    public sealed class SettingsItemScreenshotAttribute(string icon, string name) : Attribute
    {
        public string Icon { get; } = icon;
        public string Name { get; } = name;
    }

    /// <summary>A checkbox of a form, by its field name.</summary>
    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public sealed class CheckboxScreenshotAttribute(string field) : Attribute
    {
        public string Field { get; } = field;
    }

    /// <summary>The green button of a form, by its text in Globalization.Strings.</summary>
    [AttributeUsage(AttributeTargets.Class)]
    public sealed class SuccessButtonScreenshotAttribute(string button) : Attribute
    {
        public string Button { get; } = button;
    }

    /// <summary>A plain button of a page, by its text in Globalization.Strings.</summary>
    [AttributeUsage(AttributeTargets.Class)]
    public sealed class DefaultButtonScreenshotAttribute(string button) : Attribute
    {
        public string Button { get; } = button;
    }

    /// <summary>A small button at the bottom of a list page, by its text in Globalization.Strings.</summary>
    [AttributeUsage(AttributeTargets.Class)]
    public sealed class SmallBottomButtonScreenshotAttribute(string button) : Attribute
    {
        public string Button { get; } = button;
    }

    /// <summary>The business's default tabs with the Customize button.</summary>
    [AttributeUsage(AttributeTargets.Class)]
    public sealed class DefaultTabsAndCustomizeScreenshotAttribute : Attribute
    {
    }
}
