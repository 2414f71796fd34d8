/*
 * Exercises business-level pages through the shared Server fixture's HTTP client, then checks the
 * effects directly in ApplicationData and in each business's SQLite file. Every test first calls
 * CreateBusiness, which returns the file ID that later URLs and connections address.
 */
using TwoAccountsWebdotNet;
using ZaldaFen.HttpHandlers.Businesses;

[Collection(nameof(Server))]
public class BusinessesTests(Server server)
{
    async Task<string> CreateBusiness(string name)
    {
        var response = await server.Client.PostAsync(new Businesses().ToUrl(), new FormUrlEncodedContent(new Dictionary<string, string> { ["Name"] = name }));
        Assert.Equal(System.Net.HttpStatusCode.Redirect, response.StatusCode);
        // Finds the business by its BusinessDetails name. Single throws when no business or more
        // than one carries that name, so names must stay distinct across tests sharing the server.
        return ApplicationData.GetAll().Single(x => ApplicationData.Get(x).OfType<TwoAccountsWebdotNet.Model.BusinessDetails>().Any(d => d.Name == name));
    }

    [Fact]
    public async Task ANewBusinessIsListedAndSurvivesARestart()
    {
        await CreateBusiness("Acme Traders");
        // Refreshing the application data plays the part of a restart, so the listing must come
        // from what was saved.
        ApplicationData.Refresh();
        Assert.Contains("Acme Traders", await server.Client.GetStringAsync("/"));
    }

    [Fact]
    public async Task RebuildDropsBlobsNoAttachmentUses()
    {
        var business = await CreateBusiness("Rebuilt");
        // A blob whose key no attachment refers to, which the rebuild is expected to remove.
        ApplicationData.InsertOrReplaceBlob(business, Guid.NewGuid(), [1, 2, 3]);
        // The handler's URL carries its Business field through Startup.
        Assert.Contains(business, await server.Client.GetStringAsync(new Rebuild { Business = business }.ToUrl()));
        var response = await server.Client.PostAsync(new Rebuild { Business = business }.ToUrl(), null);
        // Only the path of the redirect is compared, since the query string is cut off at '?'.
        Assert.Equal("/businesses", response.Headers.Location?.ToString().Split('?')[0]);
        using var connection = ApplicationData.SQLiteConnection(business);
        Assert.Empty(connection.QueryScalars<Guid>("SELECT Key FROM Blobs"));
    }

    [Fact]
    public async Task ABusinessFileOfALaterUpgradeStepAsksForANewerProgram()
    {
        var business = await CreateBusiness("From the future");
        // A user_version one past Upgrade.Last marks the file as written by a later upgrade step
        // than the program knows.
        using (var connection = ApplicationData.SQLiteConnection(business))
            connection.Execute($"PRAGMA user_version = {Upgrade.Last + 1}");
        var response = await server.Client.GetAsync(new ZaldaFen.HttpHandlers.Businesses.Business.TwoAccountsInit { FileID = business }.ToUrl());
        Assert.StartsWith("/new-version-required", response.Headers.Location?.ToString());
        Assert.Contains(TwoAccountsWebdotNet.Globalization.Strings.Upgrade_necessary, await server.Client.GetStringAsync(response.Headers.Location.ToString()));
    }

    [Fact]
    public async Task ReindexAndLicenseInformationAnswer()
    {
        var business = await CreateBusiness("Reindexed");
        var response = await server.Client.PostAsync(new Reindex { Business = business }.ToUrl(), null);
        Assert.Equal(System.Net.HttpStatusCode.Redirect, response.StatusCode);
        Assert.Contains("Trial Subscription", await server.Client.GetStringAsync(new LicenseInformation().ToUrl()));
    }
}
