using Newtonsoft.Json.Linq;
using TwoAccountsWebdotNet;
using TwoAccountsWebdotNet.Model;
using ZaldaFen;
using ZaldaFen.HttpHandlers;
using ZaldaFen.HttpHandlers.Businesses;
using ZaldaFen.HttpHandlers.Businesses.Business.Settings.TaxCodes;

/// <summary>/export, which Program.cs opens with -discourse: the settings records of every business, as JSON.</summary>
[Collection(nameof(Server))]
public class ExportTests(Server server)
{
    [Fact]
    public async Task ExportWritesATaxCodeMadeInABusinessUnderThatBusiness()
    {
        var business = await server.NewBusiness();
        await server.Client.PostAsync(new TaxCodeForm { FileID = business }.ToUrl(), new FormUrlEncodedContent(new Dictionary<string, string>
            { ["Json"] = "{\"Name\":\"GST 15%\",\"Type\":\"SingleRate\",\"TaxRate\":\"CustomRate\",\"Rate\":15}" }));
        var taxCode = ApplicationData.Get(business).OfType<TaxCode>().Single();

        Program.DiscourseContext = true; // as Program.cs does with -discourse <secret>
        try
        {
            var response = await server.Client.GetAsync(new Export().ToUrl());
            Assert.Equal("application/json", response.Content.Headers.ContentType?.MediaType);
            var record = JObject.Parse(await response.Content.ReadAsStringAsync())[business]![TwoAccountsWebdotNet.Model.Object.GetGuidByType(typeof(TaxCode)).ToString()]![taxCode.Key.ToString()]!;
            Assert.Equal("GST 15%", (string)record["Name"]!);
            Assert.Equal(15m, (decimal)record["Rate"]!);
            // The record as it is stored: its computed name with code is no part of it.
            Assert.Null(record["NameWithCode"]);
        }
        finally
        {
            Program.DiscourseContext = false;
        }
    }

    // Without -discourse the handler writes nothing.
    [Fact]
    public async Task WithoutDiscourseExportAnswersEmpty()
    {
        var response = await server.Client.GetAsync(new Export().ToUrl());
        Assert.Equal(System.Net.HttpStatusCode.OK, response.StatusCode);
        Assert.Equal("", await response.Content.ReadAsStringAsync());
    }
}
