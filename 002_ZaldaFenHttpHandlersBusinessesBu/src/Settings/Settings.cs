using System.Linq;
using System.Reflection;
using TwoAccountsWebdotNet.Globalization;
using ZaldaFen.Attributes;
using ZaldaFen.Extensions;

namespace ZaldaFen.HttpHandlers.Businesses.Business.Settings;

/// <summary>
/// The business's Settings: a link to each settings item, the pages marked [SettingsItemScreenshot], but not to those whose tab
/// ([IfTab]) the business hides. An item is the page of its name where there is one (Mushaks for a Mushak form), else the page marked.
/// </summary>
[ProtoBuf.ProtoContract]
internal sealed class Settings : BusinessTemplate
{
    internal override string GetTitle() => Strings.GetPropertyValue(nameof(Settings));

    protected override void InnerGet2()
    {
        var tabs = this.GetTabs(true);
        var pages = GetType().Assembly.GetTypes().Where(x => !x.IsAbstract && typeof(BusinessTemplate).IsAssignableFrom(x)).ToArray();
        var items = pages
            .Where(x => x.GetCustomAttribute<SettingsItemScreenshotAttribute>() != null)
            .Where(x => x.GetCustomAttribute<IfTabAttribute>() is not { } tab || tabs.FirstOrDefault(y => y.Name == tab.Tab)?.Visible != false)
            .GroupBy(x => x.GetCustomAttribute<SettingsItemScreenshotAttribute>().Name)
            .Select(x => (Name: Strings.GetPropertyValue(x.Key), Page: (BusinessTemplate)System.Activator.CreateInstance(pages.FirstOrDefault(y => y.Name == x.Key) ?? x.First())))
            .OrderBy(x => x.Name)
            .ToArray();
        using (Ul())
            foreach (var (name, page) in items)
                using (Li())
                {
                    page.FileID = FileID;
                    page.Referrer = ToUrl();
                    using (A(page.ToUrl()))
                        Write(name);
                }
    }
}
