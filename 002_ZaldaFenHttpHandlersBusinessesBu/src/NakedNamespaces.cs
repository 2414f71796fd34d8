using System.Reflection;
using TwoAccountsWebdotNet.Globalization;
using ZaldaFen.Attributes;
using ZaldaFen.Extensions;

namespace ZaldaFen.HttpHandlers.Businesses.Business;

/// <summary>
/// The page of a namespace of settings (Footers, Mushaks, PayslipItems): a link to each page marked
/// [NamespaceEntry] in the namespaces below its own, but not to those whose tab ([IfTab]) the business hides.
/// </summary>
internal abstract class NakedNamespaces : BusinessTemplate
{
    internal override string GetTitle() =>
        string.Join(" — ", (GetType().GetCustomAttribute<TwoAccountsWebdotNet.Attributes.TitleAttribute>()?.Names ?? [GetType().Name]).Select(Strings.GetPropertyValue));

    protected override void InnerGet2()
    {
        var tabs = this.GetTabs(true);
        var pages = GetType().Assembly.GetTypes()
            .Where(x => !x.IsAbstract && x.Namespace?.StartsWith(GetType().Namespace + ".") == true && x.GetCustomAttribute<NamespaceEntryAttribute>() != null)
            .Where(x => x.GetCustomAttribute<IfTabAttribute>() is not { } tab || tabs.FirstOrDefault(y => y.Name == tab.Tab)?.Visible != false)
            .Select(x => (BusinessTemplate)System.Activator.CreateInstance(x))
            .ToArray();
        foreach (var page in pages)
            page.FileID = FileID;
        using (Ul())
            foreach (var page in pages.OrderBy(x => x.GetTitle()))
                using (Li())
                using (A(page.ToUrl()))
                    Write(page.GetTitle());
    }
}
