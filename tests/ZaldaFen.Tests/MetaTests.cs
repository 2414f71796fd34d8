[Collection(nameof(Server))]
public class MetaTests(Server server)
{
    // Startup.cs closes /meta with 404 before any handler is asked.
    [Fact]
    public async Task MetaIsNotFound() => Assert.Equal(System.Net.HttpStatusCode.NotFound, (await server.Client.GetAsync("/meta")).StatusCode);
}
