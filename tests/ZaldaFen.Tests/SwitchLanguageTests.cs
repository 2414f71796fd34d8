/*
 * Tests the language switch by posting a form with a language and a return location to the shared
 * test server, then reading the redirect's Location header. They check that the chosen language
 * takes effect, that the page frame's form posts back the page it is on, and that locations off
 * this host go to the root. Tests that switch to another language switch back to English in a
 * finally block, because the language is read back through Languages.GetLanguage.
 */
using System.Net;
using System.Text.RegularExpressions;
using TwoAccountsWebdotNet.Globalization;
using ZaldaFen.HttpHandlers;

[Collection(nameof(Server))]
public class SwitchLanguageTests(Server server)
{
    async Task<string> Switch(string language, string location)
    {
        var form = new FormUrlEncodedContent(new Dictionary<string, string> { ["Language"] = language, ["Location"] = location });
        var response = await server.Client.PostAsync(new SwitchLanguage().ToUrl(), form);
        // Gives null when the response carries no Location header.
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

    [Fact]
    public async Task TheFramesLanguageChoicePostsThePageItIsOn()
    {
        var page = await server.Client.GetStringAsync("/users");
        // Group 1 captures the form's action and group 2 its hidden Location value, both
        // HTML-encoded in the page.
        var form = Regex.Match(page, "<form method=\"POST\" action=\"([^\"]+)\"[^>]*><input type=\"hidden\" name=\"Location\" value=\"([^\"]+)\"");
        Assert.Equal(new SwitchLanguage().ToUrl(), WebUtility.HtmlDecode(form.Groups[1].Value));
        Assert.Contains("<option value=\"English\" selected>", page);
        try
        {
            Assert.Equal("/users", await Switch("বাংলা", WebUtility.HtmlDecode(form.Groups[2].Value)));
            Assert.Contains("<option value=\"বাংলা\" selected>", await server.Client.GetStringAsync("/users"));
        }
        finally
        {
            await Switch("English", "/");
        }
    }

    /// <summary>
    /// Covers protocol-relative, backslash-led, absolute other-host and newline-holding locations;
    /// each must redirect to "/".
    /// </summary>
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
        // An absolute URL built on the client's own base address is returned unchanged.
        var here = server.Client.BaseAddress + "businesses";
        Assert.Equal(here, await Switch("English", here));
    }
}
