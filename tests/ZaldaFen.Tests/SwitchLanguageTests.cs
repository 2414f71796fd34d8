using TwoAccountsWebdotNet.Globalization;
using ZaldaFen.HttpHandlers;

[Collection(nameof(Server))]
public class SwitchLanguageTests(Server server)
{
    async Task<string> Switch(string language, string location)
    {
        var form = new FormUrlEncodedContent(new Dictionary<string, string> { ["Language"] = language, ["Location"] = location });
        var response = await server.Client.PostAsync(new SwitchLanguage().ToUrl(), form);
        return response.Headers.Location?.ToString();
    }

    [Fact]
    public async Task SwitchingLanguageSetsItAndReturnsToTheLocalPage()
    {
        try
        {
            Assert.Equal("/businesses?x=1", await Switch("বাংলা", "/businesses?x=1"));
            Assert.Equal("bn", Languages.GetLanguage());
        }
        finally
        {
            await Switch("English", "/");
        }
        Assert.Equal("en", Languages.GetLanguage());
    }

    [Theory]
    [InlineData("//evil.example/")]
    [InlineData("/\\evil.example")]
    [InlineData("\\evil.example")]
    [InlineData("http://evil.example/")]
    [InlineData("/a\nb")]
    public async Task ARedirectOffThisHostGoesToTheRoot(string location) => Assert.Equal("/", await Switch("English", location));

    [Fact]
    public async Task AnAbsoluteUrlOnThisHostIsKept()
    {
        var here = server.Client.BaseAddress + "businesses";
        Assert.Equal(here, await Switch("English", here));
    }
}
