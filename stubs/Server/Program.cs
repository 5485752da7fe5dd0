// Stand-in of the back-end service and of the web app, hosts these machines lack: a plain console
// program that answers ClientManager's calls (through stubs/NetRpc) on one port and WebAppClient's
// api/App/ requests on another, both on 127.0.0.1, for the users in settings.json. It is no
// translator: a part's translation is its own text, and each tool's result is its input's bytes.
// Start: dotnet run --project stubs/Server -- <port> <webPort>
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Text.Json;
using System.Text.Json.Serialization;
using System.Threading;
using System.Threading.Tasks;
using Core.Model;
using Microsoft.AspNetCore.Builder;
using NetRpc;

namespace Server
{
    public class User
    {
        public string Name { get; set; }
        public string Password { get; set; }
        public UserEncryptionType EncryptionType { get; set; }
        public string DonglePassword { get; set; }
        public int SecretLevel { get; set; }
        public string FingerFeature { get; set; }
        public List<DomainType> DomainTypes { get; set; } = new List<DomainType>();
    }

    public class Settings
    {
        public int PartSize { get; set; }
        public int TranslatesPerSecond { get; set; }
        public List<string> Engines { get; set; } = new List<string>();
        public bool FingerEnabled { get; set; }
        public List<User> Users { get; set; } = new List<User>();

        public static Settings Load() => JsonSerializer.Deserialize<Settings>(
            File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "settings.json")),
            new JsonSerializerOptions { Converters = { new JsonStringEnumConverter() } });
    }

    public sealed class StandIn : IDisposable
    {
        private readonly ServiceHost _service;
        private readonly WebApplication _web;

        private StandIn(ServiceHost service, WebApplication web)
        {
            _service = service;
            _web = web;
        }

        public static StandIn Start(int port, int webPort)
        {
            var settings = Settings.Load();
            var webApp = $"http://127.0.0.1:{webPort}/";
            var service = new Service(settings, webApp);
            var host = new ServiceHost(service, IPAddress.Loopback, port, service.Check);
            var web = WebApp.Create(settings, webApp);
            web.StartAsync().GetAwaiter().GetResult();
            return new StandIn(host, web);
        }

        public void Dispose()
        {
            _service.Dispose();
            _web.StopAsync().GetAwaiter().GetResult();
            _web.DisposeAsync().AsTask().GetAwaiter().GetResult();
        }

        /// <summary>
        /// A link on the web app to page, built from the given query values; empty ones are left out.
        /// </summary>
        public static string Link(string webApp, string page, params (string Key, object Value)[] query)
        {
            var parts = new List<string>();
            foreach (var (key, value) in query)
            {
                if (value != null && value.ToString() != "")
                {
                    parts.Add(key + "=" + Uri.EscapeDataString(value.ToString()));
                }
            }

            return webApp + page + "?" + string.Join("&", parts);
        }

        public static async Task Main(string[] args)
        {
            using (Start(int.Parse(args[0]), int.Parse(args[1])))
            {
                Console.WriteLine($"Service on 127.0.0.1:{args[0]}, web app on 127.0.0.1:{args[1]}. Ctrl+C stops.");
                var stop = new TaskCompletionSource();
                Console.CancelKeyPress += (_, e) =>
                {
                    e.Cancel = true;
                    stop.TrySetResult();
                };
                await stop.Task;
            }
        }
    }
}
