/*
 * Runs against the shared Server fixture and checks the HTTP framework's plumbing: the status
 * page, routing by a handler type's name in kebab case, no-cache headers, the redirect home for an
 * unknown path, and a handler's fields surviving its URL, both as escaped query values and as a
 * serialized payload.
 */
using HttpFramework;
using ProtoBuf;

[Collection(nameof(Server))]
public class StartTests(Server server)
{
    [Fact]
    public async Task StatusWritesTheMemoryFiguresItBuilds()
    {
        var body = await server.Client.GetStringAsync("/status");
        Assert.Contains("WorkingSet64*", body);
        Assert.Contains("IdleTime", body);
    }

    [Fact]
    public async Task AHandlerIsRoutedByItsKebabCaseName()
    {
        var request = new HttpRequestMessage(HttpMethod.Get, "/headers");
        request.Headers.Add("X-Probe", "42");
        var response = await server.Client.SendAsync(request);
        Assert.Contains("X-Probe: 42", await response.Content.ReadAsStringAsync());
        // The pattern fails if CacheControl is null or either flag is unset.
        Assert.True(response.Headers.CacheControl is { NoCache: true, NoStore: true });
        Assert.Equal("/", (await server.Client.GetAsync("/no-such-page")).Headers.Location?.ToString());
        Assert.Equal("forget-password", HttpHandler.GetPath(typeof(ForgetPassword)));
    }

    [Fact]
    public async Task AHandlerAnswersAQueryWithoutItsPayload() =>
        Assert.Equal(System.Net.HttpStatusCode.OK, (await server.Client.GetAsync("/headers?x=1")).StatusCode);

    [Fact]
    public void AHandlersFieldsSurviveItsUrl()
    {
        // Name holds '&' and '=', so the URL must escape them (%26, %3d) to keep them one value.
        var url = new ForgetPassword { Name = "a&b=c", Count = 7 }.ToUrl();
        Assert.StartsWith("/forget-password?Name=a%26b%3dc&Count=7&Array=", url);
        var payload = url.Split("&Array=")[1];
        // With no '=', the payload reads back as a single query value.
        Assert.DoesNotContain('=', payload);
        var handler = (ForgetPassword)Serialization.Deserialize2(typeof(ForgetPassword), payload);
        Assert.Equal(("a&b=c", 7), (handler.Name, handler.Count));
    }

    [ProtoContract]
    class ForgetPassword : HttpHandler
    {
        [ProtoMember(1)] public string Name;
        [ProtoMember(2)] public int Count;
    }
}
