using System.Net;
using TwoAccountsWebdotNet;
using TwoAccountsWebdotNet.Model;
using ZaldaFen.HttpHandlers.Businesses;
using ZaldaFen.HttpHandlers.Businesses.Business;
using ZaldaFen.HttpHandlers.Businesses.Business.Folders;

[Collection(nameof(Server))]
public class FoldersTests(Server server)
{
    async Task<string> NewBusiness()
    {
        var name = Guid.NewGuid().ToString();
        await server.Client.PostAsync(new Businesses().ToUrl(), new FormUrlEncodedContent(new Dictionary<string, string> { ["Name"] = name }));
        return ApplicationData.GetAll().Single(x => ApplicationData.Get(x).OfType<BusinessDetails>().Any(d => d.Name == name));
    }

    Task<HttpResponseMessage> Save(FolderForm form, string json) =>
        server.Client.PostAsync(form.ToUrl(), new FormUrlEncodedContent(new Dictionary<string, string> { ["Json"] = json }));

    [Fact]
    public async Task ANewFolderIsListedAndCanBeEditedCopiedAndDeleted()
    {
        var business = await NewBusiness();
        Assert.Contains(new Folders { FileID = business }.ToUrl().Split('?')[0], await server.Client.GetStringAsync(new TwoAccountsInit { FileID = business }.ToUrl()));
        var list = new Folders { FileID = business }.ToUrl();
        var created = await Save(new FolderForm { FileID = business, Referrer = list }, "{\"Description\":\"Invoices 2026\"}");
        Assert.Equal(list, created.Headers.Location?.ToString());
        var folder = ApplicationData.Get(business).OfType<Folder>().Single();
        Assert.Contains("Invoices 2026", await server.Client.GetStringAsync(list));

        var edit = new FolderForm { FileID = business, Key = folder.Key };
        Assert.Contains("Invoices 2026", await server.Client.GetStringAsync(edit.ToUrl()));
        await Save(edit, "{\"Description\":\"Bills 2026\"}");
        Assert.Equal("Bills 2026", ApplicationData.Get(business).SingleOrDefault<Folder>(folder.Key).Description);

        Assert.Contains("Bills 2026", await server.Client.GetStringAsync(new FolderForm { FileID = business, Clone = folder.Key }.ToUrl()));
        await Save(new FolderForm { FileID = business, Clone = folder.Key }, "{\"Description\":\"Bills 2027\"}");
        Assert.Equal(2, ApplicationData.Get(business).OfType<Folder>().Length);

        await server.Client.PostAsync(edit.ToUrl(), new FormUrlEncodedContent(new Dictionary<string, string> { ["Delete"] = "true" }));
        Assert.Equal(["Bills 2027"], ApplicationData.Get(business).OfType<Folder>().Select(x => x.Description));
    }

    [Fact]
    public async Task TheListSortsAndPages()
    {
        var business = await NewBusiness();
        ApplicationData.Process(business, Enumerable.Range(1, 101).Select(i => (TwoAccountsWebdotNet.Model.Object)new Folder { Key = Guid.NewGuid(), Description = $"F{i}" }).ToArray());
        var descriptionColumn = typeof(Folders).GetMethod(nameof(Folders.GetDescription))!.GetCustomAttributes(true).OfType<NakedObjects.GuidAttribute>().Single().Value;
        var page = await server.Client.GetStringAsync(new Folders { FileID = business, SortBy = descriptionColumn, SortDesc = true }.ToUrl());
        Assert.True(page.IndexOf(">F99<") < page.IndexOf(">F98<"));
        Assert.Contains("1–100 / 101", page);
        var second = await server.Client.GetStringAsync(new Folders { FileID = business, SortBy = descriptionColumn, Skip = 100 }.ToUrl());
        Assert.Contains(">F99<", second);
        Assert.DoesNotContain(">F98<", second);
    }

    [Fact]
    public async Task TheListKeepsTheRowsHoldingEveryWordSearched()
    {
        var business = await NewBusiness();
        ApplicationData.Process(business, new[] { "Bank statements 2026", "Bank letters", "Tax 2026" }.Select(x => (TwoAccountsWebdotNet.Model.Object)new Folder { Key = Guid.NewGuid(), Description = x }).ToArray());
        var search = await server.Client.PostAsync(new Folders { FileID = business }.ToUrl(), new FormUrlEncodedContent(new Dictionary<string, string> { ["Term"] = "2026 bank" }));
        var page = await server.Client.GetStringAsync(search.Headers.Location!.ToString());
        Assert.Contains("Bank statements 2026", page);
        Assert.DoesNotContain("Bank letters", page);
        Assert.DoesNotContain("Tax 2026", page);
    }
}
