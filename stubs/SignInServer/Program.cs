// Stand-in for the portal's sign-in (OpenID Connect) of the GarleLix full version: discovery document, key set,
// authorize (the midwife of the command line signs in at once), token (the code with its PKCE verifier; an identity
// token signed with its RSA key, and an access token) and userinfo, in memory on 127.0.0.1 only.
// Usage: SignInServer [port] [first name] [last name] [e-mail]  (authority http://127.0.0.1:PORT/, the host's option --signin)
using System;
using System.Collections.Concurrent;
using System.IdentityModel.Tokens.Jwt;
using System.Linq;
using System.Security.Claims;
using System.Security.Cryptography;
using System.Text;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.Hosting;
using Microsoft.Extensions.Logging;
using Microsoft.IdentityModel.Tokens;

namespace SignInServer
{
    public class Program
    {
        private record Grant(string ClientId, string RedirectUri, string Nonce, string CodeChallenge);

        private static readonly RsaSecurityKey SigningKey = new RsaSecurityKey(RSA.Create(2048)) { KeyId = Guid.NewGuid().ToString("N") };
        private static readonly ConcurrentDictionary<string, Grant> Codes = new ConcurrentDictionary<string, Grant>();
        private static readonly ConcurrentDictionary<string, DateTime> AccessTokens = new ConcurrentDictionary<string, DateTime>();
        private static readonly TimeSpan Lifetime = TimeSpan.FromHours(1);

        public static async Task Main(string[] args)
        {
            var app = Build(args.Length > 0 ? int.Parse(args[0]) : 5060, args.ElementAtOrDefault(1) ?? "Hanna", args.ElementAtOrDefault(2) ?? "Hebamme",
                args.ElementAtOrDefault(3) ?? "hanna.hebamme@example.org");
            await app.StartAsync();
            Console.WriteLine($"SignInServer: {app.Urls.First()}/");
            await app.WaitForShutdownAsync();
        }

        /// <summary>Builds the stand-in on 127.0.0.1 at the port (0: any free one); the midwife signs in with each request.</summary>
        public static WebApplication Build(int port, string firstName, string lastName, string email)
        {
            var builder = WebApplication.CreateBuilder();
            builder.Logging.SetMinimumLevel(LogLevel.Warning);
            var app = builder.Build();
            app.Urls.Add($"http://127.0.0.1:{port}");
            var subject = Guid.NewGuid().ToString();
            string Issuer(HttpRequest request) => $"{request.Scheme}://{request.Host}/";

            app.MapGet("/.well-known/openid-configuration", (HttpRequest request) => Results.Json(new
            {
                issuer = Issuer(request),
                authorization_endpoint = Issuer(request) + "authorize",
                token_endpoint = Issuer(request) + "token",
                userinfo_endpoint = Issuer(request) + "userinfo",
                jwks_uri = Issuer(request) + "jwks",
                response_types_supported = new[] { "code" },
                subject_types_supported = new[] { "public" },
                id_token_signing_alg_values_supported = new[] { SecurityAlgorithms.RsaSha256 },
                code_challenge_methods_supported = new[] { "S256" },
            }));
            app.MapGet("/jwks", () =>
            {
                var key = SigningKey.Rsa.ExportParameters(false);
                return Results.Json(new
                {
                    keys = new[] { new { kty = "RSA", use = "sig", alg = SecurityAlgorithms.RsaSha256, kid = SigningKey.KeyId, n = Base64UrlEncoder.Encode(key.Modulus), e = Base64UrlEncoder.Encode(key.Exponent) } }
                });
            });
            app.MapGet("/authorize", (HttpRequest request) =>
            {
                var query = request.Query;
                // Any client_id and redirect_uri are accepted here. An OpenID Connect provider
                // redirects only to a URI registered for the client.
                if (query["response_type"] != "code" || string.IsNullOrEmpty(query["redirect_uri"]) || string.IsNullOrEmpty(query["code_challenge"]))
                {
                    return Results.BadRequest(new { error = "invalid_request" });
                }
                var code = Base64UrlEncoder.Encode(RandomNumberGenerator.GetBytes(32));
                Codes[code] = new Grant(query["client_id"], query["redirect_uri"], query["nonce"], query["code_challenge"]);
                Console.WriteLine($"SignInServer: {firstName} {lastName} <{email}> meldet sich an ({query["client_id"]})");
                return Results.Redirect($"{query["redirect_uri"]}?code={code}&state={Uri.EscapeDataString(query["state"].ToString())}");
            });
            app.MapPost("/token", async (HttpRequest request) =>
            {
                var form = await request.ReadFormAsync();
                // code_challenge_method is never read, so every verifier is checked as S256. RFC
                // 7636 has the server use the method the authorize request named, and plain when
                // none is given.
                var challenge = Base64UrlEncoder.Encode(SHA256.HashData(Encoding.ASCII.GetBytes(form["code_verifier"].ToString())));
                if (form["grant_type"] != "authorization_code" || !Codes.TryRemove(form["code"].ToString(), out var grant)
                    || grant.ClientId != form["client_id"] || grant.RedirectUri != form["redirect_uri"] || grant.CodeChallenge != challenge)
                {
                    return Results.BadRequest(new { error = "invalid_grant" });
                }
                var accessToken = Base64UrlEncoder.Encode(RandomNumberGenerator.GetBytes(32));
                AccessTokens[accessToken] = DateTime.UtcNow + Lifetime;
                var identityToken = new JwtSecurityTokenHandler().WriteToken(new JwtSecurityToken(Issuer(request), grant.ClientId, new[]
                {
                    new Claim("sub", subject), new Claim("nonce", grant.Nonce ?? string.Empty),
                    new Claim("iat", EpochTime.GetIntDate(DateTime.UtcNow).ToString(), ClaimValueTypes.Integer64), new Claim("given_name", firstName),
                    new Claim("family_name", lastName), new Claim("email", email),
                }, DateTime.UtcNow, DateTime.UtcNow + Lifetime, new SigningCredentials(SigningKey, SecurityAlgorithms.RsaSha256)));
                return Results.Json(new { id_token = identityToken, access_token = accessToken, token_type = "Bearer", expires_in = (int)Lifetime.TotalSeconds });
            });
            app.MapGet("/userinfo", (HttpRequest request) =>
                AccessTokens.TryGetValue(request.Headers.Authorization.ToString().Replace("Bearer ", ""), out var expires) && expires > DateTime.UtcNow
                    ? Results.Json(new { sub = subject, given_name = firstName, family_name = lastName, email })
                    : Results.Unauthorized());
            return app;
        }
    }
}
