// Stand-in for the GarleLix licence service, which always refuses: every licence check and validation is answered
// 404 with the problem type Invalid_License_Code and printed with its subject, names and code. In memory, on
// 127.0.0.1 only. Usage: LicenseServer [port]  (the app's address http://127.0.0.1:PORT/api/Licence/, the host's option --license)
using System;
using System.Collections.Concurrent;
using System.Linq;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.Hosting;
using Microsoft.Extensions.Logging;

namespace LicenseServer
{
    public class Program
    {
        /// <summary>What was asked, a request a line: check or validate, the subject, the names and the code.</summary>
        public static ConcurrentQueue<string> Received { get; } = new ConcurrentQueue<string>();

        public static async Task Main(string[] args)
        {
            var app = Build(args.Length > 0 ? int.Parse(args[0]) : 5050);
            await app.StartAsync();
            Console.WriteLine($"LicenseServer: {app.Urls.First()}/api/Licence/");
            await app.WaitForShutdownAsync();
        }

        /// <summary>Builds the stand-in on 127.0.0.1 at the port (0: any free one).</summary>
        public static WebApplication Build(int port)
        {
            var builder = WebApplication.CreateBuilder();
            builder.Logging.SetMinimumLevel(LogLevel.Warning);
            var app = builder.Build();
            app.Urls.Add($"http://127.0.0.1:{port}");
            app.MapGet("/api/Licence/{request:regex(^(check|validate)$)}", (string request, HttpRequest http) =>
            {
                var query = http.Query;
                var received = $"{request}: {query["subject_id"]}, {query["first_name"]} {query["last_name"]}, Code {query["license_code"]}";
                Received.Enqueue(received);
                Console.WriteLine("LicenseServer: " + received + " – abgelehnt");
                return Results.Json(new { type = "Invalid_License_Code", title = "Keine gültige Lizenz" }, statusCode: StatusCodes.Status404NotFound,
                    contentType: "application/problem+json");
            });
            return app;
        }
    }
}
