using Microsoft.AspNetCore.Hosting;
using Microsoft.Extensions.Hosting;
using Microsoft.Extensions.Logging;

namespace ZaldaFen
{
    /// <summary>Hosts <see cref="Startup"/> on Kestrel.</summary>
    public static class HttpServer
    {
        static IHost Build(string host, int port) => Host.CreateDefaultBuilder()
            .ConfigureLogging(logging => logging.SetMinimumLevel(LogLevel.Warning))
            .ConfigureWebHostDefaults(web => web.UseStartup<Startup>().UseUrls($"http://{host}:{port}"))
            .Build();

        /// <summary>Starts serving and returns the running host, which StopAsync stops.</summary>
        public static IHost Start(string host, int port)
        {
            var server = Build(host, port);
            server.Start();
            return server;
        }

        /// <summary>Serves until the process is stopped.</summary>
        public static void Run(string host, int port) => Build(host, port).Run();
    }
}
