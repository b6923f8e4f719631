/*
 * Tests the sync client against an in-process relay that is shared by all tests of the class, and
 * against small HttpListener servers that script relay answers for the failure cases. App and PC
 * pairing, and app and PC transfer, are started together and awaited together, because each side
 * waits for packets from the other through the relay. Every exchange gets a cancellation token
 * that fires after a set number of seconds, so a stalled handshake ends the test instead of
 * hanging it. The last test checks the RSA and AES round trips of CryptoService and the exceptions
 * it throws on wrong keys and damaged ciphertext.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using MelveMex.Sync.AppData;
using MelveMex.Sync.Client.Connection;
using MelveMex.Sync.Client.Data;
using MelveMex.Sync.Client.Data.DataPackets;
using MelveMex.Sync.Client.Exceptions;
using MelveMex.Sync.Client.Services;
using MelveMex.Sync.Common.Responses;
using Microsoft.AspNetCore.Builder;
using Newtonsoft.Json;

namespace MelveMex.Sync.Client.Tests
{
    /// <summary>
    /// Starts one relay for every test of SyncClientTests and stops it once they are done; the
    /// tests only see its address.
    /// </summary>
    public class RelayFixture : IDisposable
    {
        private readonly WebApplication _relay;

        public RelayFixture()
        {
            _relay = RelayServer.Program.Build(0);
            // A fixture constructor can't await, so the start is blocked on here before any test
            // reads BaseUrl.
            _relay.StartAsync().GetAwaiter().GetResult();
            // The first address the started app reports is used, with "/appsync" appended, so no
            // test hard-codes a port.
            BaseUrl = _relay.Urls.First() + "/appsync";
        }

        public string BaseUrl { get; }

        public void Dispose() => _relay.StopAsync().GetAwaiter().GetResult();
    }

    public class SyncClientTests : IClassFixture<RelayFixture>
    {
        /// <summary>
        /// Holds the URL list JSON that HttpConnectionsService reads; the service can also write
        /// it, and UrlListSettingPicksTheNewerList checks that the newer list ends up here.
        /// </summary>
        private class UrlListService : IUrlListService
        {
            public string UrlList { get; set; }
        }

        private readonly RelayFixture _relay;
        /// <summary>
        /// xUnit builds a new test class instance per test, so each test gets its own
        /// CryptoService.
        /// </summary>
        private readonly CryptoService _crypto = new CryptoService();

        public SyncClientTests(RelayFixture relay)
        {
            _relay = relay;
        }

        private static string List(string timestamp, string[] urls, params string[] hosts)
            => JsonConvert.SerializeObject(new { timestamp, urls, hosts });

        private HttpConnectionsService Connections() => Connections(_relay.BaseUrl);

        /// <summary>
        /// Stamps the list with the current UTC time as yyyyMMddHHmmss, with no further list URLs
        /// and the given relay as the only host; each call builds a separate service, so app and PC
        /// sides get separate connection services.
        /// </summary>
        private static HttpConnectionsService Connections(string relay)
            => new HttpConnectionsService(new UrlListService { UrlList = List(DateTime.UtcNow.ToString("yyyyMMddHHmmss"), new string[0], relay) });

        /// <summary>A server on a free loopback port that answers each request as the function does; its address.</summary>
        private static string Serve(HttpListener server, Func<HttpListenerContext, Task> answer)
        {
            // Binding a TcpListener to port 0 lets the OS pick a free port; the probe is stopped
            // again so the HttpListener can register that port.
            var probe = new System.Net.Sockets.TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            var port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            server.Prefixes.Add($"http://127.0.0.1:{port}/");
            server.Start();
            // The accept loop runs on the thread pool and hands each context to the answer
            // function without awaiting it, so a slow answer, such as the delayed first poll in
            // PollingGoesOnAfterARequestTimedOut, doesn't hold up later requests.
            _ = Task.Run(async () =>
            {
                while (server.IsListening)
                {
                    var context = await server.GetContextAsync();
                    _ = answer(context);
                }
            });
            return $"http://127.0.0.1:{port}";
        }

        private static async Task Answer(HttpListenerContext context, int status, object response)
        {
            context.Response.StatusCode = status;
            // A string is sent as it is, so a list already built by List isn't serialized a second
            // time into a quoted JSON string; any other object goes through Newtonsoft.
            var bytes = Encoding.UTF8.GetBytes(response as string ?? JsonConvert.SerializeObject(response));
            await context.Response.OutputStream.WriteAsync(bytes, 0, bytes.Length);
            // Closing the response ends the body so the client can finish reading it.
            context.Response.Close();
        }

        /// <summary>
        /// The default of 30 seconds bounds a full pairing or transfer; the failure tests pass
        /// shorter limits.
        /// </summary>
        private static CancellationToken Timeout(int seconds = 30) => new CancellationTokenSource(TimeSpan.FromSeconds(seconds)).Token;

        /// <summary>
        /// App-specific data callback that accepts whatever the peer sends.
        /// </summary>
        private static Task Accept(Dictionary<string, object> data) => Task.CompletedTask;

        /// <summary>
        /// Both sides are started before either is awaited, since each one's handshake waits for
        /// the other's packets.
        /// </summary>
        private Task<(AppPairingResult, PcPairingResult)> Pair(string customerId, string appCode, string pcCode, CancellationToken token)
        {
            var app = new AppPairingService(_crypto, Connections()).PairAsync(customerId, appCode, "uuid-1", "Pixel 7", "Android",
                new Dictionary<string, object> { { "app", "CalmeTor" } }, Accept, token);
            var pc = new PcPairingService(_crypto, Connections()).PairAsync(customerId, pcCode,
                new Dictionary<string, object> { { "pc", "MelveMex" } }, Accept, token);
            // The continuation reads both Result properties; if either side faulted, reading its
            // Result throws and the returned task faults as well.
            return Task.WhenAll(app, pc).ContinueWith(t => (app.Result, pc.Result), token);
        }

        [Fact]
        public async Task AppAndPcPairWithMatchingResults()
        {
            // Both sides use the same pairing code "123";
            // WrongPairingCodeFailsToDecryptOnBothSides covers codes that differ.
            var (app, pc) = await Pair("customer-pair", "123", "123", Timeout());

            Assert.Equal(app.TransferConnectionId, pc.TransferConnectionId);
            // Each side keeps a private key whose modulus matches the public key the other side
            // received.
            Assert.Equal(pc.PcPrivateKey.Modulus, app.PcPublicKey.Modulus);
            Assert.Equal(app.AppPrivateKey.Modulus, pc.AppPublicKey.Modulus);
            Assert.Equal(app.Nonce, pc.Nonce);
            Assert.Equal(("uuid-1", "Pixel 7", "Android"), (pc.DeviceUuid, pc.DeviceModel, pc.DevicePlatform));
            // The app-specific data crosses over: each side receives the dictionary the other one
            // passed in.
            Assert.Equal("MelveMex", app.ApplicationSpecificData["pc"]);
            Assert.Equal("CalmeTor", pc.ApplicationSpecificData["app"]);
        }

        [Fact]
        public async Task TransfersAppDataToPcAndPcDataBack()
        {
            // These keys are generated here instead of by pairing; the transfer only needs a
            // shared connection id, its own private key and the peer's public key on each side.
            _crypto.GenerateRsaKeys(2048, out var appPrivate, out var appPublic);
            _crypto.GenerateRsaKeys(2048, out var pcPrivate, out var pcPublic);
            // A fresh connection id per run keeps this exchange apart from others on the shared
            // relay.
            var connectionId = Guid.NewGuid().ToString();
            var appData = new AppTransferData { SyncId = 3, AppVersion = "2.1" };
            appData.Patients.Add(new Patient { Id = Guid.NewGuid(), FirstName = "Jördis", LastName = "Weißenfels", Birthday = new DateTime(1988, 3, 16) });
            var pcData = new PcTransferData { SyncId = 4, MelveMexVersion = "4.7" };
            pcData.MaterialTypes.Add(new MaterialType { MelveMexId = "M-17", Name = "Stilleinlagen" });
            AppTransferData receivedByPc = null;
            PcTransferData receivedByApp = null;
            var token = Timeout();

            // The PC callback gets the app's bytes and returns the bytes of its reply; the app
            // callback then receives that reply.
            var pc = new PcTransferService(_crypto, Connections()).TransferAsync("customer-transfer", connectionId, appPublic, pcPrivate, (data, t) =>
            {
                receivedByPc = JsonConvert.DeserializeObject<AppTransferData>(Encoding.UTF8.GetString(data));
                return Task.FromResult(Encoding.UTF8.GetBytes(JsonConvert.SerializeObject(pcData)));
            }, token);
            var app = new AppTransferService(_crypto, Connections()).TransferAsync("customer-transfer", connectionId,
                Encoding.UTF8.GetBytes(JsonConvert.SerializeObject(appData)), pcPublic, appPrivate, (data, t) =>
                {
                    receivedByApp = JsonConvert.DeserializeObject<PcTransferData>(Encoding.UTF8.GetString(data));
                    return Task.CompletedTask;
                }, token);
            await Task.WhenAll(app, pc);

            // Comparing the JSON forms checks every serialized field without relying on Equals of
            // the data classes.
            Assert.Equal(JsonConvert.SerializeObject(appData), JsonConvert.SerializeObject(receivedByPc));
            Assert.Equal(JsonConvert.SerializeObject(pcData), JsonConvert.SerializeObject(receivedByApp));
        }

        [Fact]
        public async Task UrlListSettingPicksTheNewerList()
        {
            using var listServer = new HttpListener();
            // The served list carries a later timestamp and points at the working relay.
            var newer = List("20991231000000", new string[0], _relay.BaseUrl);
            var address = Serve(listServer, context => Answer(context, 200, newer));
            // The stored list is older, names only a host on port 1 that nothing in the test
            // serves, and gives the list server as a URL to fetch a newer list from.
            var setting = new UrlListService { UrlList = List("20980101000000", new[] { $"{address}/appurllist.php" }, "http://127.0.0.1:1/appsync") };

            var connection = await new HttpConnectionsService(setting).CreateConnection("customer-urls", "mobile", Timeout());

            Assert.NotNull(((HttpConnection)connection).ConnectionId);
            // The test expects the stored setting to have been replaced by the exact text of the
            // newer list.
            Assert.Equal(newer, setting.UrlList);
            await connection.Close();
        }

        [Fact]
        public async Task PairingAndTransferFailWhenTheRelayRefusesTheirPackets()
        {
            using var server = new HttpListener();
            // Scripted relay: any request whose form body contains "to=pc" gets status 500, all
            // others 200. URLs with more than four segments get an empty DataResponse and shorter
            // ones a ConnectionResponse; e.g. "/appsync/a/b" splits into "/", "appsync/", "a/",
            // "b", which is four segments.
            var relay = Serve(server, async context =>
            {
                var form = await new System.IO.StreamReader(context.Request.InputStream).ReadToEndAsync();
                await Answer(context, form.Contains("to=pc") ? 500 : 200,
                    context.Request.Url.Segments.Length > 4 ? new DataResponse(new string[0]) : new ConnectionResponse("verbindung-1"));
            }) + "/appsync";
            // One generated pair fills both key arguments of the transfer below.
            _crypto.GenerateRsaKeys(2048, out var appPrivate, out var pcPublic);

            // Both the pairing and the transfer must surface the refused send as a
            // ConnectionException within the 10-second limit.
            await Assert.ThrowsAsync<ConnectionException>(() => new AppPairingService(_crypto, Connections(relay)).PairAsync("customer-refused", "12345", "u", "m", "p", null, Accept, Timeout(10)));
            await Assert.ThrowsAsync<ConnectionException>(() => new AppTransferService(_crypto, Connections(relay)).TransferAsync("customer-refused", "verbindung-1",
                new byte[] { 1 }, pcPublic, appPrivate, (data, t) => Task.CompletedTask, Timeout(10)));
        }

        /// <summary>
        /// An HttpConnection whose HttpClient gives up after 1 second, shorter than the 3-second
        /// delay the test's server puts on its first answer; the trailing slash on the base address
        /// keeps relative request paths under the relay path.
        /// </summary>
        private class ImpatientConnection : HttpConnection
        {
            public ImpatientConnection(string relay)
                : base(new System.Net.Http.HttpClient { BaseAddress = new Uri(relay + "/"), Timeout = TimeSpan.FromSeconds(1) }, "customer-slow", "verbindung-1", "mobile")
            {
            }
        }

        [Fact]
        public async Task PollingGoesOnAfterARequestTimedOut()
        {
            // Answers run concurrently, so the request counter is raised with Interlocked.
            var polls = 0;
            using var server = new HttpListener();
            var relay = Serve(server, async context =>
            {
                // Only the first request is delayed, so only the first poll times out.
                if (Interlocked.Increment(ref polls) == 1)
                {
                    await Task.Delay(3000);
                }
                await Answer(context, 200, new DataResponse(new[] { "paket" }));
            });
            var connection = new ImpatientConnection(relay) { PollingInterval = 100 };
            // Every later poll returns "paket", so the event can fire more than once; TrySetResult
            // keeps the first value and ignores the rest.
            var received = new TaskCompletionSource<string>();
            connection.PacketReceived += (sender, args) => received.TrySetResult(args.Data);

            await connection.Open();

            // Passes only if a poll after the timed-out one still raises PacketReceived within 10
            // seconds, so the timeout must not end polling.
            Assert.Equal("paket", await received.Task.WaitAsync(TimeSpan.FromSeconds(10)));
            await connection.Close();
        }

        [Fact]
        public async Task WrongPairingCodeFailsToDecryptOnBothSides()
        {
            var token = Timeout();
            // The two pairing codes differ, and the test expects each side to end with
            // DecryptFailedException rather than pair.
            var app = new AppPairingService(_crypto, Connections()).PairAsync("customer-code", "11111", "u", "m", "p", null, Accept, token);
            var pc = new PcPairingService(_crypto, Connections()).PairAsync("customer-code", "22222", null, Accept, token);

            await Assert.ThrowsAsync<DecryptFailedException>(() => app);
            await Assert.ThrowsAsync<DecryptFailedException>(() => pc);
        }

        [Fact]
        public async Task PacketOfAnotherProtocolVersionIsRejected()
        {
            // A raw connection sends a "sendkey" packet to "pc" before the PC side starts pairing;
            // the 1 passed to DataPacket is what comes back as ReceivedVersion.
            var app = await HttpConnection.CreateConnection(_relay.BaseUrl + "/", "customer-version", "mobile", Timeout());
            await app.SendDataAsync("pc", new DataPacket("sendkey", 1));

            var pc = new PcPairingService(_crypto, Connections()).PairAsync("customer-version", "12345", null, Accept, Timeout(5));

            var error = await Assert.ThrowsAsync<UnexpectedProtocolVersionException>(() => pc);
            // The PC side expects version 2 and reports the 1 it received.
            Assert.Equal((2, 1), (error.ExpectedVersion, error.ReceivedVersion));
        }

        [Fact]
        public void CryptoServiceRejectsWrongKeysAndCiphertexts()
        {
            _crypto.GenerateRsaKeys(2048, out var privateKey, out var publicKey);
            _crypto.GenerateRsaKeys(2048, out var otherPrivateKey, out _);
            var secret = _crypto.RsaPublicEncrypt("geheim", publicKey);
            Assert.Equal("geheim", _crypto.RsaPrivateDecryptToString(secret, privateKey));
            // Decrypting with a key other than the matching private key must be reported as
            // DecryptFailedException.
            Assert.Throws<DecryptFailedException>(() => _crypto.RsaPrivateDecrypt(secret, otherPrivateKey));
            // A public key with a three-byte zero modulus must fail with some
            // CryptographicException; ThrowsAny also accepts subclasses.
            Assert.ThrowsAny<CryptographicException>(() => _crypto.RsaPublicEncrypt("geheim", new RsaKey { Modulus = new byte[3], Exponent = new byte[] { 1, 0, 1 } }));

            // A 32-byte key and a 16-byte IV for the AES round trip.
            var key = _crypto.GenerateRandom(32);
            var iv = _crypto.GenerateRandom(16);
            var cipher = _crypto.AesEncrypt("geheim", key, iv);
            Assert.Equal("geheim", _crypto.AesDecryptToString(cipher, key, iv));
            // Dropping the last byte of the ciphertext must make decryption fail with
            // DecryptFailedException.
            Assert.Throws<DecryptFailedException>(() => _crypto.AesDecrypt(cipher.Take(cipher.Length - 1).ToArray(), key, iv));
        }
    }
}
