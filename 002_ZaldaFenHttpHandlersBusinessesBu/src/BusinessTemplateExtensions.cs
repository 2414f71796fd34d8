using TwoAccountsWebdotNet.Globalization;

namespace ZaldaFen.HttpHandlers.Businesses.Business;

/// <summary>What the document and record views write with their own page: the page they came from, their Print button.</summary>
internal static class BusinessTemplateExtensions
{
    /// <summary>The page of the page's Referrer (a URL this program made), or null when it has none.</summary>
    internal static HttpHandler GetHttpHandlerFromReferrer(this BusinessTemplate page)
    {
        if (string.IsNullOrWhiteSpace(page.Referrer) || !page.Referrer.Contains("&Array="))
            return null;
        var name = page.Referrer.Split('?')[0].TrimStart('/');
        if (!Assembly.ContainsHttpHandler(name))
            return null;
        return (HttpHandler)Serialization.Deserialize2(Assembly.GetHttpHandlerType(name), page.Referrer.Split("&Array=")[1].Split('&')[0]);
    }

    /// <summary>
    /// The buttons that print the record (key) the page shows. The subjects, recipient and body
    /// are those of the e-mail a document is sent with; sending and PDF come with the e-mail pages.
    /// </summary>
    internal static void PrintEmailButtons(this BusinessTemplate page, string emailSubject, string subject, string recipient, string body, Guid key)
    {
        using (page.A("javascript:print()", @class: "btn btn-default btn-sm", style: "font-weight: bold; margin-right: 5px"))
            page.Write(Strings.Print);
    }
}
