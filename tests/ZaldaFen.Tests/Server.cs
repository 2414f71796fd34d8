using System.Net;
using System.Net.Sockets;
using Microsoft.Extensions.Hosting;
using TwoAccountsWebdotNet;
using ZaldaFen;
using ZaldaFen.Attributes;

/// <summary>The program's own server, started once in this process on a free local port.</summary>
public sealed class Server : IDisposable
{
    public readonly HttpClient Client;
    readonly IHost host;

    public Server()
    {
        ApplicationData.BaseDirectory = Directory.CreateTempSubdirectory().FullName;
        InheritedProtoMemberAttribute.AddInheritedMembersIn(ProtoBuf.Meta.RuntimeTypeModel.Default);
        var listener = new TcpListener(IPAddress.Loopback, 0);
        listener.Start();
        var port = ((IPEndPoint)listener.LocalEndpoint).Port;
        listener.Stop();
        host = HttpServer.Start("localhost", port);
        Client = new HttpClient(new HttpClientHandler { AllowAutoRedirect = false }) { BaseAddress = new Uri($"http://localhost:{port}") };
    }

    /// <summary>Creates a business through the businesses page, as a user does, and gives its file id.</summary>
    public async Task<string> NewBusiness()
    {
        var name = Guid.NewGuid().ToString();
        await Client.PostAsync(new ZaldaFen.HttpHandlers.Businesses.Businesses().ToUrl(), new FormUrlEncodedContent(new Dictionary<string, string> { ["Name"] = name }));
        return ApplicationData.GetAll().Single(x => ApplicationData.Get(x).OfType<TwoAccountsWebdotNet.Model.BusinessDetails>().Any(d => d.Name == name));
    }

    /// <summary>Posts a record to its form as the page's script does: the record as JSON in the field Json.</summary>
    public Task<HttpResponseMessage> Save(HttpFramework.HttpHandler form, string json) =>
        Client.PostAsync(form.ToUrl(), new FormUrlEncodedContent(new Dictionary<string, string> { ["Json"] = json }));

    public void Dispose() => host.StopAsync().Wait();
}

[CollectionDefinition(nameof(Server))]
public sealed class ServerCollection : ICollectionFixture<Server>;
