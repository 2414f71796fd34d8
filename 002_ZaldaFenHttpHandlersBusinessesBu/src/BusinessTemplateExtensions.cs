using TwoAccountsWebdotNet;
using TwoAccountsWebdotNet.Globalization;
using TwoAccountsWebdotNet.Model;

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
    /// The buttons that print the record (key) the page shows, make a PDF of it (Pdf, named subject)
    /// and send it by e-mail (SendEmail) with the recipient, subject (emailSubject) and body filled in
    /// and the record's attachments to choose: what they send is the page's #printable-content.
    /// </summary>
    internal static void PrintEmailButtons(this BusinessTemplate page, string emailSubject, string subject, string recipient = null, string body = null, Guid key = default)
    {
        const string button = "btn btn-default btn-sm", style = "font-weight: bold; margin-right: 5px";
        using (page.A("javascript:print()", @class: button, style: style))
            page.Write(Strings.Print);
        using (page.A("javascript:printEmail.pdf()", @class: button, style: style))
            page.Write("PDF");
        using (page.A("javascript:printEmail.form.classList.toggle('hidden')", @class: button, style: style))
            page.Write(Strings.Email);
        var database = ApplicationData.Get(page.FileID);
        using (page.Element("form", ("id", "email-form"), ("class", "hidden print:hidden"), ("action", new SendEmail { FileID = page.FileID }.ToUrl()), ("onsubmit", "return printEmail.send()")))
        {
            page.InputText("To", Strings.To, recipient);
            page.InputText("Subject", null, emailSubject);
            page.Textarea("Body", value: body);
            foreach (var attachment in database.OfType<Attachment>().Where(x => x.Object == key))
                page.InputCheckbox(Name: "Attachments", Value: attachment.Key.ToString(), Label: attachment.Name);
            page.InputHidden("PDFsettings", (database.OfType<PDFsettings>().FirstOrDefault()?.Enabled == true).ToString().ToLowerInvariant());
            page.InputHidden("Source", key.ToString());
            using (page.Button(@class: "btn btn-primary btn-sm"))
                page.Write(Strings.Send);
        }
        using (page.Script())
            page.Write($$"""
                var printEmail = {
                    form: document.getElementById('email-form'),
                    html: function () { return document.getElementById('printable-content').innerHTML; },
                    pdf: function () {
                        var data = new FormData();
                        data.append('Html', printEmail.html());
                        fetch('{{new Pdf { FileID = page.FileID, Name = subject }.ToUrl()}}', { method: 'POST', body: data }).then(function (r) { return r.text(); }).then(function (url) { location.href = url; });
                    },
                    send: function () {
                        var data = new FormData(printEmail.form);
                        data.append('Html', printEmail.html());
                        fetch(printEmail.form.action, { method: 'POST', body: data }).then(function (r) { return r.text().then(function (t) { alert(r.ok ? '{{Strings.Sent}}' : t); }); });
                        return false;
                    }
                };
                """);
    }
}
