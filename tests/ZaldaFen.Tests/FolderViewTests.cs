/*
 * Exercises the folder pages and the record machinery they share with other records, entirely over
 * HTTP through the shared server's client. Covered are viewing a folder, its edit history and
 * undo, file attachments, stepping between list rows, a form prefilled from another record, and a
 * document printed through a theme. Each test makes a fresh business, builds request URLs from
 * handler objects with ToUrl, and checks both the HTML returned and the records read back through
 * ApplicationData.Get. Links and Path pull the hrefs out of a page, so a test follows the link the
 * page actually offers instead of building that URL itself.
 */
using System.Net;
using System.Text.RegularExpressions;
using TwoAccountsWebdotNet;
using TwoAccountsWebdotNet.Model;
using ZaldaFen.Extensions;
using ZaldaFen.HttpHandlers.Businesses;
using ZaldaFen.HttpHandlers.Businesses.Business;
using ZaldaFen.HttpHandlers.Businesses.Business.Attachments;
using ZaldaFen.HttpHandlers.Businesses.Business.Folders;
using ZaldaFen.HttpHandlers.Businesses.Business.JournalEntries;
using ZaldaFen.HttpHandlers.Businesses.Business.Reports.CustomerStatementsTransactions;

/// <summary>
/// Every class in the Server collection shares one running server and its client, and xUnit does
/// not run the tests of one collection in parallel.
/// </summary>
[Collection(nameof(Server))]
public class FolderViewTests(Server server)
{
    Task<string> NewBusiness() => server.NewBusiness();

    /// <summary>
    /// Posts the folder form with its data in the Json field, as the browser does, then reads the
    /// folder back from storage by its description. Single throws unless exactly one folder of the
    /// business has that description, so each test gives its folders distinct descriptions.
    /// </summary>
    async Task<Folder> NewFolder(string business, string description)
    {
        await server.Client.PostAsync(new FolderForm { FileID = business }.ToUrl(), new FormUrlEncodedContent(new Dictionary<string, string> { ["Json"] = $"{{\"Description\":\"{description}\"}}" }));
        return ApplicationData.Get(business).OfType<Folder>().Single(x => x.Description == description);
    }

    /// <summary>
    /// Drops the query string, so a link is matched by its handler path whatever parameters it
    /// carries.
    /// </summary>
    static string Path(string url) => url.Split('?')[0];

    /// <summary>
    /// Takes every href value out of the HTML and decodes entities such as &amp;amp;, so each link
    /// can be requested exactly as the page gives it.
    /// </summary>
    static string[] Links(string page) => Regex.Matches(page, "href=\"([^\"]*)\"").Select(x => WebUtility.HtmlDecode(x.Groups[1].Value)).ToArray();

    /// <summary>
    /// The folder page must link to its history and offer the folder form three times. The last of
    /// those links is fetched to check that it opens filled with this folder's description, and the
    /// page must also carry the upload input.
    /// </summary>
    [Fact]
    public async Task AFolderIsViewedWithEditHistoryAndCopy()
    {
        var business = await NewBusiness();
        var folder = await NewFolder(business, "Contracts 2026");
        var page = await server.Client.GetStringAsync(new FolderView { FileID = business, Key = folder.Key }.ToUrl());
        Assert.Contains("Contracts 2026", page);
        var links = Links(page);
        Assert.Contains(links, x => Path(x) == "/history");
        // Edit, In-line edit, then Copy (Clone), open the folder's form.
        Assert.Equal(3, links.Count(x => Path(x) == "/folder-form"));
        Assert.Contains("Contracts 2026", await server.Client.GetStringAsync(links.Last(x => Path(x) == "/folder-form")));
        Assert.Contains("id=\"fileupload\"", page);
        // The attachments script the page carries posts the chosen file with its name.
        Assert.Contains("X-File-Name", page);
    }

    /// <summary>
    /// Creating the folder and then editing it make two commits. A restricted user's undo leaves
    /// the edit in place, while the full user's undo restores "Receipts" and is itself recorded, so
    /// the history then lists three changes.
    /// </summary>
    [Fact]
    public async Task HistoryListsEachChangeAndUndoRestoresTheEarlierVersion()
    {
        var business = await NewBusiness();
        var folder = await NewFolder(business, "Receipts");
        await server.Client.PostAsync(new FolderForm { FileID = business, Key = folder.Key }.ToUrl(), new FormUrlEncodedContent(new Dictionary<string, string> { ["Json"] = "{\"Description\":\"Old receipts\"}" }));
        var history = await server.Client.GetStringAsync(new History { FileID = business, Object = folder.Key }.ToUrl());
        var changes = Links(history).Where(x => Path(x) == "/history-view").ToArray();
        Assert.Equal(2, changes.Length);
        // Newest first: the edit, which the commit's page shows before and after.
        var latest = await server.Client.GetStringAsync(changes[0]);
        Assert.Contains("Receipts", latest);
        Assert.Contains("Old receipts", latest);
        // A user of the business without full access cannot undo it.
        var session = Guid.NewGuid();
        // The user is written straight into the users store with one business and one session, and
        // is given the Restricted type, so the business is open to him but not with full access.
        var user = new User { Key = Guid.NewGuid(), Name = "Ron", Username = "ron", Type = UserType.Restricted, Businesses = [new() { FileID = business }], Sessions = [new() { Key = session }] };
        ApplicationData.Process(ApplicationData.Users, user);
        // The session cookie is the user's key and the session's key in short form, run together.
        // Cookies and redirects are both off, so this header alone identifies Ron and any redirect
        // comes back as the answer.
        using var ron = new HttpClient(new HttpClientHandler { AllowAutoRedirect = false, UseCookies = false }) { BaseAddress = server.Client.BaseAddress, DefaultRequestHeaders = { { "Cookie", "session=" + user.Key.ToShortString() + session.ToShortString() } } };
        await ron.PostAsync(changes[0], null);
        // Ron's undo must leave the edited description unchanged.
        Assert.Equal("Old receipts", ApplicationData.Get(business).SingleOrDefault<Folder>(folder.Key).Description);
        // The undo by the business's full user is answered with a redirect and puts the earlier
        // description back.
        var undo = await server.Client.PostAsync(changes[0], null);
        Assert.Equal(HttpStatusCode.Redirect, undo.StatusCode);
        Assert.Equal("Receipts", ApplicationData.Get(business).SingleOrDefault<Folder>(folder.Key).Description);
        Assert.Equal(3, Links(await server.Client.GetStringAsync(new History { FileID = business, Object = folder.Key }.ToUrl())).Count(x => Path(x) == "/history-view"));
    }

    [Fact]
    public async Task AFileAttachedToAFolderIsViewedDownloadedAndRemoved()
    {
        var business = await NewBusiness();
        var folder = await NewFolder(business, "Scans");
        // The request body is the file's raw bytes. Its name travels URI-escaped in a header, so
        // "scan 1.pdf" is sent as "scan%201.pdf".
        var upload = new ByteArrayContent("%PDF-1.4 scan"u8.ToArray());
        upload.Headers.Add("X-File-Name", Uri.EscapeDataString("scan 1.pdf"));
        upload.Headers.Add("X-File-Type", "application/pdf");
        // Source names the record the file is attached to, and the stored attachment's Object must
        // be that folder's key.
        var uploaded = await server.Client.PostAsync(new NewAttachment { FileID = business, Source = folder.Key }.ToUrl(), upload);
        Assert.Equal(HttpStatusCode.OK, uploaded.StatusCode);
        var attachment = ApplicationData.Get(business).OfType<Attachment>().Single();
        Assert.Equal(folder.Key, attachment.Object);

        var view = await server.Client.GetStringAsync(new FolderView { FileID = business, Key = folder.Key }.ToUrl());
        Assert.Contains("scan 1.pdf", view);
        // The page writes its hrefs HTML-encoded, so it is decoded before the attachment's URL is
        // searched for.
        Assert.Contains(new ViewAttachment { FileID = business, Key = attachment.Key }.ToUrl(), WebUtility.HtmlDecode(view));
        var file = await server.Client.GetAsync(new ViewAttachment { FileID = business, Key = attachment.Key }.ToUrl());
        Assert.Equal("application/pdf", file.Content.Headers.ContentType?.MediaType);
        Assert.Equal("%PDF-1.4 scan", await file.Content.ReadAsStringAsync());

        // Removal is a POST with no body, after which the attachment is gone from storage and from
        // the folder page.
        await server.Client.PostAsync(new RemoveAttachment { FileID = business, Key = attachment.Key }.ToUrl(), null);
        Assert.Empty(ApplicationData.Get(business).OfType<Attachment>());
        Assert.DoesNotContain("scan 1.pdf", await server.Client.GetStringAsync(new FolderView { FileID = business, Key = folder.Key }.ToUrl()));
    }

    [Fact]
    public async Task TheListsRowsOpenTheirViewsWhoseButtonsStepThroughTheList()
    {
        var business = await NewBusiness();
        // The three folders are stored directly through ApplicationData.Process, bypassing the
        // form, because only the list and views are under test.
        ApplicationData.Process(business, new[] { "A", "B", "C" }.Select(x => (TwoAccountsWebdotNet.Model.Object)new Folder { Key = Guid.NewGuid(), Description = x }).ToArray());
        var list = await server.Client.GetStringAsync(new Folders { FileID = business }.ToUrl());
        var views = Links(list).Where(x => Path(x) == "/folder-view").ToArray();
        Assert.Equal(3, views.Length);
        // The second row's view: its next button opens the list at the third row, which sends the browser to that row's view.
        var second = await server.Client.GetStringAsync(views[1]);
        Assert.Contains("2 / 3", second);
        // The view's step buttons are links back to the folders list carrying a Redirect index.
        // Four are expected, and the third one, at index 2, is taken as the next button.
        var steps = Links(second).Where(x => Path(x) == "/folders" && Regex.IsMatch(x, "Redirect=[0-9]")).ToArray();
        Assert.Equal(4, steps.Length);
        var next = await server.Client.GetStringAsync(steps[2]);
        // The list answers a step with a script that sets window.location.href, and the URL it
        // sets carries the record as its serialized Array parameter.
        var target = Regex.Match(next, "window.location.href = '([^']*)'").Groups[1].Value;
        // Deserialize2 rebuilds a FolderView both from the redirect target's Array parameter and
        // from the third row's link. Matching keys prove the step landed on the third row,
        // whatever else the two URLs carry.
        var third = (FolderView)HttpFramework.Serialization.Deserialize2(typeof(FolderView), target.Split("&Array=")[1].Split('&')[0]);
        Assert.Equal(((FolderView)HttpFramework.Serialization.Deserialize2(typeof(FolderView), Regex.Match(views[2], "Array=([^&]*)").Groups[1].Value)).Key, third.Key);
        Assert.Contains("3 / 3", await server.Client.GetStringAsync(target));
    }

    [Fact]
    public async Task AFormWithLinesMadeFromAnotherRecordCarriesItsLinesThroughItsUrl()
    {
        var business = await NewBusiness();
        var recurring = new RecurringJournalEntry
        {
            Key = Guid.NewGuid(),
            Narration = "Rent",
            Lines = [new JournalEntry.Line { LineDescription = "Rent due", Debit = 500 }, new JournalEntry.Line { LineDescription = "Rent paid", Credit = 500 }],
        };
        ApplicationData.Process(business, recurring);
        // Source prefills the new journal entry from the recurring entry, and Referrer is where
        // the save redirects afterwards.
        var form = new JournalEntryForm { FileID = business, Source = recurring.Key, Referrer = "/folders" };
        var page = await server.Client.GetStringAsync(form.ToUrl());
        // The page embeds the form's data as a string literal passed to JSON.parse. The lazy match
        // stops at the first closing quote and parenthesis, and Regex.Unescape turns its escapes
        // back into JSON text, which is then posted back unchanged as if the user had saved the
        // form.
        var json = Regex.Unescape(Regex.Match(page, @"JSON\.parse\(""(.*?)""\)").Groups[1].Value);
        Assert.Contains("Rent due", json);
        var saved = await server.Client.PostAsync(form.ToUrl(), new FormUrlEncodedContent(new Dictionary<string, string> { ["Json"] = json }));
        Assert.Equal("/folders", saved.Headers.Location?.ToString());
        var entry = ApplicationData.Get(business).OfType<JournalEntry>().Single();
        Assert.Equal("Rent", entry.Narration);
        // The debits come back as 500 and 0, the credit line's debit being zero, and the lines
        // keep their original order.
        Assert.Equal([500m, 0m], entry.Lines.Select(x => x.Debit));
        Assert.Equal(["Rent due", "Rent paid"], entry.Lines.Select(x => x.LineDescription));
    }

    [Fact]
    public async Task ADocumentPrintsThroughItsThemeWhichReadsTheViewData()
    {
        var business = await NewBusiness();
        var customer = new Customer { Key = Guid.NewGuid(), Name = "Acme Ltd", Email = "ap@acme.test" };
        // The template prints the title, the recipient's name, each table column's label followed
        // by a comma, and the business's name, separated by bars, so one Contains below checks
        // every part of the view data.
        var theme = new Theme { Key = Guid.NewGuid(), Name = "Plain", Template = "<p id=\"t\">{{ title }}|{{ recipient.name }}|{% for c in table.columns %}{{ c.label }},{% endfor %}|{{ business.name }}</p>" };
        // The e-mail the statement is sent with, which its page fills from the same view data.
        var email = new EmailTemplateForCustomerStatement { Key = TwoAccountsWebdotNet.Model.Object.GetGuidByType(typeof(EmailTemplateForCustomerStatement)), Subject = "Statement for {{ recipient.name }}" };
        ApplicationData.Process(business, [customer, theme, email]);
        var page = await server.Client.GetStringAsync(new CustomerStatementsTransactionsView { FileID = business, Key = customer.Key, From = new DateTime(2026, 1, 1), To = new DateTime(2026, 12, 31), Theme = theme.Key }.ToUrl());
        // The business's name is read from storage rather than written into the expected text.
        var name = ApplicationData.Get(business).Single<BusinessDetails>().Name;
        Assert.Contains($"<p id=\"t\">Customer statements (transactions)|Acme Ltd|Date,Description,Debit,Credit,Balance,|{name}</p>", page);
    }
}
