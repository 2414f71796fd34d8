/*
 * Drives the folders list and the folder form over HTTP, each test against a fresh business.
 * Covered are creating, editing, copying and deleting a folder, sorting and paging, plain and
 * advanced search, blank descriptions, and batch deletion, including a batch that meets the lock
 * date. Records are either saved through a form via Server.Save or written straight through
 * ApplicationData.Process when only the list is under test, and each check reads back the page
 * HTML or the stored records. The last test checks that a sales invoice form offers customers by
 * key and name.
 */
using System.Net;
using System.Text.RegularExpressions;
using TwoAccountsWebdotNet;
using TwoAccountsWebdotNet.Model;
using ZaldaFen.HttpHandlers.Businesses;
using ZaldaFen.HttpHandlers.Businesses.Business;
using ZaldaFen.HttpHandlers.Businesses.Business.Folders;

[Collection(nameof(Server))]
public class FoldersTests(Server server)
{
    Task<string> NewBusiness() => server.NewBusiness();

    /// <summary>
    /// Posts json as the form's Json field and returns the response, so a test can read the
    /// redirect's Location.
    /// </summary>
    Task<HttpResponseMessage> Save(FolderForm form, string json) => server.Save(form, json);

    [Fact]
    public async Task ANewFolderIsListedAndCanBeEditedCopiedAndDeleted()
    {
        var business = await NewBusiness();
        // The business's start page must link to the folders list; only the path is compared,
        // since the query may differ.
        Assert.Contains(new Folders { FileID = business }.ToUrl().Split('?')[0], await server.Client.GetStringAsync(new TwoAccountsInit { FileID = business }.ToUrl()));
        var list = new Folders { FileID = business }.ToUrl();
        // Referrer is where the save redirects to, which the Location header must equal.
        var created = await Save(new FolderForm { FileID = business, Referrer = list }, "{\"Description\":\"Invoices 2026\"}");
        Assert.Equal(list, created.Headers.Location?.ToString());
        var folder = ApplicationData.Get(business).OfType<Folder>().Single();
        Assert.Contains("Invoices 2026", await server.Client.GetStringAsync(list));

        var edit = new FolderForm { FileID = business, Key = folder.Key };
        Assert.Contains("Invoices 2026", await server.Client.GetStringAsync(edit.ToUrl()));
        await Save(edit, "{\"Description\":\"Bills 2026\"}");
        Assert.Equal("Bills 2026", ApplicationData.Get(business).SingleOrDefault<Folder>(folder.Key).Description);

        // Clone opens the form with the source's values, and saving it adds a new folder instead
        // of changing the old one, so two folders then exist.
        Assert.Contains("Bills 2026", await server.Client.GetStringAsync(new FolderForm { FileID = business, Clone = folder.Key }.ToUrl()));
        await Save(new FolderForm { FileID = business, Clone = folder.Key }, "{\"Description\":\"Bills 2027\"}");
        Assert.Equal(2, ApplicationData.Get(business).OfType<Folder>().Length);

        // Delete posted to the edit URL removes the edited folder, leaving only the copy.
        await server.Client.PostAsync(edit.ToUrl(), new FormUrlEncodedContent(new Dictionary<string, string> { ["Delete"] = "true" }));
        Assert.Equal(["Bills 2027"], ApplicationData.Get(business).OfType<Folder>().Select(x => x.Description));
    }

    [Fact]
    public async Task TheListSortsAndPages()
    {
        var business = await NewBusiness();
        // There are 101 folders, one more than the first page holds.
        ApplicationData.Process(business, Enumerable.Range(1, 101).Select(i => (TwoAccountsWebdotNet.Model.Object)new Folder { Key = Guid.NewGuid(), Description = $"F{i}" }).ToArray());
        // A list column is identified by the GUID attribute on its getter, and that value is what
        // SortBy and the advanced filters take.
        var descriptionColumn = typeof(Folders).GetMethod(nameof(Folders.GetDescription))!.GetCustomAttributes(true).OfType<NakedObjects.GuidAttribute>().Single().Value;
        var page = await server.Client.GetStringAsync(new Folders { FileID = business, SortBy = descriptionColumn, SortDesc = true }.ToUrl());
        // Descriptions sort as text, so in descending order F99 comes before F98, and the first
        // page reports 100 of the 101 rows.
        Assert.True(page.IndexOf(">F99<") < page.IndexOf(">F98<"));
        Assert.Contains("1–100 / 101", page);
        // Ascending text order runs F1, F10, F100, F101, F11 and so on, and ends with F99. With
        // Skip 100, the second page therefore holds only F99, while F98 ended the first page.
        var second = await server.Client.GetStringAsync(new Folders { FileID = business, SortBy = descriptionColumn, Skip = 100 }.ToUrl());
        Assert.Contains(">F99<", second);
        Assert.DoesNotContain(">F98<", second);
    }

    [Fact]
    public async Task TheListKeepsTheRowsHoldingEveryWordSearched()
    {
        var business = await NewBusiness();
        ApplicationData.Process(business, new[] { "Bank statements 2026", "Bank letters", "Tax 2026" }.Select(x => (TwoAccountsWebdotNet.Model.Object)new Folder { Key = Guid.NewGuid(), Description = x }).ToArray());
        // The search term is posted and the answer redirects to a list URL. A row is kept only if
        // it holds both words, whatever their case: "Bank letters" lacks 2026 and "Tax 2026" lacks
        // bank.
        var search = await server.Client.PostAsync(new Folders { FileID = business }.ToUrl(), new FormUrlEncodedContent(new Dictionary<string, string> { ["Term"] = "2026 bank" }));
        var page = await server.Client.GetStringAsync(search.Headers.Location!.ToString());
        Assert.Contains("Bank statements 2026", page);
        Assert.DoesNotContain("Bank letters", page);
        Assert.DoesNotContain("Tax 2026", page);
    }

    [Fact]
    public async Task AnEmptyDescriptionIsSavedAsItIsAndTheViewLeavesItOut()
    {
        var business = await NewBusiness();
        var list = new Folders { FileID = business }.ToUrl();
        // An empty description is accepted, and the save still redirects to the list.
        var saved = await Save(new FolderForm { FileID = business, Referrer = list }, "{\"Description\":\"\"}");
        Assert.Equal(list, saved.Headers.Location?.ToString());
        var folder = ApplicationData.Get(business).OfType<Folder>().Single();
        Assert.Equal("", folder.Description);
        // A folder with no description still gets a row with a link to its view.
        Assert.Contains("href=\"/folder-view", await server.Client.GetStringAsync(list));
        // View.cs writes the description only when it is not blank.
        var view = new FolderView { FileID = business, Key = folder.Key }.ToUrl();
        // This is the div the view wraps a description in. It is absent while the description is
        // blank and present once "Deeds" is saved.
        const string description = "<div style=\"font-size: 14px; font-weight: bold; margin-bottom: 20px\">";
        Assert.DoesNotContain(description, await server.Client.GetStringAsync(view));
        await Save(new FolderForm { FileID = business, Key = folder.Key }, "{\"Description\":\"Deeds\"}");
        Assert.Contains(description + "Deeds", await server.Client.GetStringAsync(view));
    }

    [Fact]
    public async Task TheAdvancedSearchKeepsTheRowsThatMatchTheFilterOfEachColumn()
    {
        var business = await NewBusiness();
        // One folder has a null description, to see how the filter treats a missing value.
        ApplicationData.Process(business, new[] { "Bank statements 2026", "Tax 2026", null }.Select(x => (TwoAccountsWebdotNet.Model.Object)new Folder { Key = Guid.NewGuid(), Description = x }).ToArray());
        var description = typeof(Folders).GetMethod(nameof(Folders.GetDescription))!.GetCustomAttributes(true).OfType<NakedObjects.GuidAttribute>().Single().Value;
        var advanced = new Folders { FileID = business, AdvancedSearch = true }.ToUrl();
        // The Vue app edits a filter for each column and posts them all as JSON.
        Assert.Contains($"v-model=\"filters[&#39;{description}&#39;].StringFilter\"", await server.Client.GetStringAsync(advanced));
        // Filters maps a column's GUID to its filter. With the text BANK, this filter keeps "Tax
        // 2026" and the folder without a description, and drops "Bank statements 2026", so the
        // text is matched in any case.
        var search = await server.Client.PostAsync(advanced, new FormUrlEncodedContent(new Dictionary<string, string> { ["Filters"] = $"{{\"{description}\":{{\"StringFilter\":\"2\",\"Text\":\"BANK\"}}}}" }));
        var page = await server.Client.GetStringAsync(search.Headers.Location!.ToString());
        Assert.Contains("Tax 2026", page);
        Assert.DoesNotContain("Bank statements", page);
        // A folder without a description does not contain "bank" either.
        Assert.Equal(2, Regex.Matches(page, "href=\"/folder-view").Count);
    }

    [Fact]
    public async Task BatchDeleteRemovesTheTickedRows()
    {
        var business = await NewBusiness();
        var folders = new[] { "A", "B", "C" }.Select(x => new Folder { Key = Guid.NewGuid(), Description = x }).ToArray();
        ApplicationData.Process(business, folders);
        var page = await server.Client.GetStringAsync(new Folders { FileID = business, BatchOperations = true }.ToUrl());
        // With batch operations on, each row gets a checkbox named Item whose value is the
        // folder's key.
        Assert.All(folders, x => Assert.Contains($"name=\"Item\" value=\"{x.Key}\"", page));
        var batchDelete = new BatchDelete { FileID = business }.ToUrl();
        // The batch delete URL sits in an attribute, so the page holds it HTML-encoded.
        Assert.Contains(WebUtility.HtmlEncode(batchDelete), page);
        // The keys are posted comma-separated; A and C are removed and B remains.
        await server.Client.PostAsync(batchDelete, new FormUrlEncodedContent(new Dictionary<string, string> { ["Keys"] = $"{folders[0].Key},{folders[2].Key}" }));
        Assert.Equal(["B"], ApplicationData.Get(business).OfType<Folder>().Select(x => x.Description));
    }

    [Fact]
    public async Task BatchDeleteKeepsTheTransactionsOnOrBeforeTheLockDate()
    {
        var business = await NewBusiness();
        // The lock date is a single record stored under its type's key, set to 31 January 2026
        // with accounting periods locked.
        ApplicationData.Process(business, new LockDate { Key = TwoAccountsWebdotNet.Model.Object.GetGuidByType(typeof(LockDate)), LockAccountingPeriods = true, Date = new DateTime(2026, 1, 31) });
        // AddDays(x - 1) from 1 January puts 31 on 31 January and 32 on 1 February, one entry on
        // the lock date and one after it. Each entry balances a debit of 5 against a credit of 5.
        var entries = new[] { 31, 32 }.Select(x => new JournalEntry { Key = Guid.NewGuid(), Date = new DateTime(2026, 1, 1).AddDays(x - 1), Lines = [new() { Debit = 5 }, new() { Credit = 5 }] }).ToArray();
        ApplicationData.Process(business, entries);
        await server.Client.PostAsync(new BatchDelete { FileID = business }.ToUrl(), new FormUrlEncodedContent(new Dictionary<string, string> { ["Keys"] = string.Join(",", entries.Select(x => x.Key)) }));
        // Only the 31 January entry survives, so an entry dated on the lock date itself counts as
        // locked.
        Assert.Equal([entries[0].Key], ApplicationData.Get(business).OfType<JournalEntry>().Select(x => x.Key));
    }

    [Fact]
    public async Task AFormOffersTheRecordsAKeyFieldNames()
    {
        var business = await NewBusiness();
        var customer = new Customer { Key = Guid.NewGuid(), Name = "Acme Buyer" };
        ApplicationData.Process(business, customer);
        var page = await server.Client.GetStringAsync(new ZaldaFen.HttpHandlers.Businesses.Business.SalesInvoices.SalesInvoiceForm { FileID = business }.ToUrl());
        // The customer appears as an option whose value is its key and whose text is its name.
        Assert.Contains($"<option value=\"{customer.Key}\">Acme Buyer</option>", page);
    }
}
