// Stand-in for the "appsync" relay server through which the app and the MelveMex PC program exchange packets.
// In memory, on 127.0.0.1 only. Usage: RelayServer [port]
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using MelveMex.Sync.Common.Responses;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Http.Features;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Hosting;
using Microsoft.Extensions.Logging;
using Newtonsoft.Json;

namespace RelayServer
{
    public class Program
    {
        /// <summary>A mailbox nobody touched for this long is dropped with what it holds.</summary>
        public static TimeSpan StaleAfter { get; set; } = TimeSpan.FromMinutes(2);

        private static readonly object Lock = new object();
        private static readonly Dictionary<string, Queue<string>> Unclaimed = new Dictionary<string, Queue<string>>();
        private static readonly Dictionary<(string, string, string), Mailbox> Mailboxes = new Dictionary<(string, string, string), Mailbox>();

        private class Mailbox
        {
            public Queue<string> Packets { get; } = new Queue<string>();
            public DateTime Touched { get; set; } = DateTime.UtcNow;
        }

        public static async Task Main(string[] args)
        {
            var app = Build(args.Length > 0 ? int.Parse(args[0]) : 5080);
            await app.StartAsync();
            Console.WriteLine($"Relay: {app.Urls.First()}/appsync");
            await app.WaitForShutdownAsync();
        }

        /// <summary>Builds the relay on 127.0.0.1 at the port (0: any free one); its base URL is Urls + "/appsync".</summary>
        public static WebApplication Build(int port)
        {
            var builder = WebApplication.CreateBuilder();
            builder.Logging.SetMinimumLevel(LogLevel.Warning);
            builder.WebHost.ConfigureKestrel(o => o.Limits.MaxRequestBodySize = null);
            builder.Services.Configure<FormOptions>(o => o.ValueLengthLimit = int.MaxValue);
            var app = builder.Build();
            app.Urls.Add($"http://127.0.0.1:{port}");

            app.MapPost("/appsync/connections/{customerId}", (string customerId) =>
            {
                var connectionId = Guid.NewGuid().ToString();
                lock (Lock)
                {
                    if (!Unclaimed.TryGetValue(customerId, out var queue))
                    {
                        Unclaimed[customerId] = queue = new Queue<string>();
                    }
                    queue.Enqueue(connectionId);
                }
                return Json(new ConnectionResponse(connectionId));
            });

            app.MapGet("/appsync/connections/{customerId}", (string customerId) =>
            {
                lock (Lock)
                {
                    if (Unclaimed.TryGetValue(customerId, out var queue) && queue.Count > 0)
                    {
                        return Json(new ConnectionResponse(queue.Dequeue()));
                    }
                }
                return Json(new ErrorResponse(ErrorResponse.NoConnection, "Keine offene Verbindung für diesen Kunden."));
            });

            app.MapPost("/appsync/connections/{customerId}/{connectionId}", async (string customerId, string connectionId, HttpRequest request) =>
            {
                var form = await request.ReadFormAsync();
                string role = form["role"], to = form["to"], data = form["data"];
                if (string.IsNullOrEmpty(role))
                {
                    return Json(new ErrorResponse(ErrorResponse.InvalidParameters, "Die Rolle fehlt."));
                }

                lock (Lock)
                {
                    foreach (var stale in Mailboxes.Where(m => DateTime.UtcNow - m.Value.Touched > StaleAfter).Select(m => m.Key).ToList())
                    {
                        Mailboxes.Remove(stale);
                    }
                    if (!string.IsNullOrEmpty(to) && !string.IsNullOrEmpty(data))
                    {
                        Box(customerId, connectionId, to).Packets.Enqueue(data);
                    }
                    var own = Box(customerId, connectionId, role);
                    var packets = own.Packets.ToArray();
                    own.Packets.Clear();
                    return Json(new DataResponse(packets));
                }
            });

            return app;
        }

        private static Mailbox Box(string customerId, string connectionId, string role)
        {
            if (!Mailboxes.TryGetValue((customerId, connectionId, role), out var box))
            {
                Mailboxes[(customerId, connectionId, role)] = box = new Mailbox();
            }
            box.Touched = DateTime.UtcNow;
            return box;
        }

        private static IResult Json(Response response)
            => Results.Content(JsonConvert.SerializeObject(response), "application/json");
    }
}
