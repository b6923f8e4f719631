// Stand-in for the Sentry server that receives the app's error reports, backups and feedback: it takes the SDK's
// envelopes and prints each item that arrived. In memory, on 127.0.0.1 only. Usage: SentryServer [port]
// The app's DSN is then http://key@127.0.0.1:PORT/1 (the host's option --sentry).
using System;
using System.Collections.Concurrent;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.Hosting;
using Microsoft.Extensions.Logging;
using System.Text.Json.Nodes;

namespace SentryServer
{
    public class Program
    {
        /// <summary>What arrived, an item a line: its type and its text (message, feedback or attachment name).</summary>
        public static ConcurrentQueue<string> Received { get; } = new ConcurrentQueue<string>();

        public static async Task Main(string[] args)
        {
            var app = Build(args.Length > 0 ? int.Parse(args[0]) : 5070);
            await app.StartAsync();
            Console.WriteLine($"Sentry: DSN http://key@{app.Urls.First().Substring("http://".Length)}/1");
            await app.WaitForShutdownAsync();
        }

        /// <summary>Builds the stand-in on 127.0.0.1 at the port (0: any free one).</summary>
        public static WebApplication Build(int port)
        {
            var builder = WebApplication.CreateBuilder();
            builder.Logging.SetMinimumLevel(LogLevel.Warning);
            var app = builder.Build();
            app.Urls.Add($"http://127.0.0.1:{port}");
            app.MapPost("/api/{project}/envelope/", async (HttpRequest request) =>
            {
                var body = request.Headers.ContentEncoding.ToString().Contains("gzip")
                    ? new GZipStream(request.Body, CompressionMode.Decompress) : request.Body;
                var envelope = new MemoryStream();
                await body.CopyToAsync(envelope);
                foreach (var item in Items(envelope.ToArray()))
                {
                    Received.Enqueue(item);
                    Console.WriteLine("Sentry: " + item);
                }
                return Results.Ok(new { });
            });
            return app;
        }

        /// <summary>The items of an envelope: a header line, then each item's header line and its payload (of the length the header gives, or a line).</summary>
        private static System.Collections.Generic.IEnumerable<string> Items(byte[] envelope)
        {
            var position = Array.IndexOf(envelope, (byte)'\n') + 1;
            while (position > 0 && position < envelope.Length)
            {
                var headerEnd = Array.IndexOf(envelope, (byte)'\n', position);
                var header = JsonNode.Parse(Encoding.UTF8.GetString(envelope, position, headerEnd - position));
                var start = headerEnd + 1;
                var length = (int?)header["length"] ?? ((Array.IndexOf(envelope, (byte)'\n', start) is var end && end < 0 ? envelope.Length : end) - start);
                var payload = Encoding.UTF8.GetString(envelope, start, length);
                position = start + length + 1;
                yield return (string)header["type"] switch
                {
                    "event" => "event: " + Message(JsonNode.Parse(payload)),
                    "feedback" => "feedback: " + (string)JsonNode.Parse(payload)["contexts"]?["feedback"]?["message"]
                                  + " (" + (string)JsonNode.Parse(payload)["contexts"]?["feedback"]?["contact_email"] + ")",
                    "attachment" => "attachment: " + (string)header["filename"],
                    var type => type,
                };
            }
        }

        private static string Message(JsonNode sentryEvent)
            => (sentryEvent["logentry"] ?? sentryEvent["message"]) is JsonObject message ? (string)message["formatted"] ?? (string)message["message"] : (string)sentryEvent["message"];
    }
}
