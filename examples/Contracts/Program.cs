// Registers two devices of one user at a SyncServer, pushes an end-to-end encrypted stream event from the first
// and pulls and decrypts it on the second. Usage: Contracts [SYNCSERVER_URL]
using System;
using System.Linq;
using System.Threading.Tasks;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging.Abstractions;
using SyncServer.Contracts.Rest;
using SyncServer.Contracts.Services;
using SyncServer.Contracts.Services.Streams;

namespace SyncServer.Contracts.Example
{
    public static class Program
    {
        public static async Task Main(string[] args)
        {
            RestClientBase.BaseUrl = args.Length > 0 ? args[0].TrimEnd('/') + "/" : "http://127.0.0.1:5090/";
            RestClientBase.RequestTimeoutInSeconds = 30;
            // The service provider is built only to get an IHttpClientFactory from AddHttpClient,
            // and both REST clients share that factory.
            var http = new ServiceCollection().AddHttpClient().BuildServiceProvider().GetRequiredService<System.Net.Http.IHttpClientFactory>();
            var serialization = new SerializationService();
            var aes = new AesEncryptionService(serialization);
            var rsa = new RsaEncryptionService();
            var rights = new RightsRestClient(NullLogger<RestClientBase>.Instance, http);
            var streams = new StreamRestClient(NullLogger<RestClientBase>.Instance, http);
            var registration = new StreamRegistrationService(NullLogger<StreamRegistrationService>.Instance, rights, serialization, aes, new SimpleEncryptionService(), rsa);

            // Two separate in-memory stores play the two devices, so the update can reach the
            // phone only through the server.
            var tablet = new MemoryUnitOfWork();
            var phone = new MemoryUnitOfWork();
            var userId = Guid.NewGuid();
            // The token from registering the user is reused for both device registrations, which
            // places both devices under userId. Each device gets its own newly generated RSA key
            // pair.
            var token = await registration.RegisterUserBySyncServerAsync(tablet, userId, "");
            await registration.RegisterDeviceBySyncServerAsync(tablet, Guid.NewGuid(), "Tablet", "Android", token, rsa.GenerateRsaKeys());
            await registration.RegisterDeviceBySyncServerAsync(phone, Guid.NewGuid(), "Handy", "Android", token, rsa.GenerateRsaKeys());
            Console.WriteLine($"Benutzer {userId} mit zwei Geräten registriert.");

            // Adding to PushUpdates only queues the event in the tablet's store; nothing is sent
            // until the tablet synchronizes.
            tablet.PushUpdates.Add(new Update
            {
                Id = Guid.NewGuid(), StreamId = Guid.NewGuid(), SessionId = Guid.NewGuid(), CreatedAt = DateTime.UtcNow,
                Change = new Change { Text = "Wochenbettbesuch bei Familie Weißenfels, 14:00 Uhr" }
            });
            // The tablet synchronizes first so that the event is on the server when the phone
            // pulls. Each service reaches its device's store through the lambda it is given.
            await new StreamSynchronizationService<Update, Update, Change>(() => tablet, serialization, aes, rsa, streams, rights).SynchronizeAsync();
            await new StreamSynchronizationService<Update, Update, Change>(() => phone, serialization, aes, rsa, streams, rights).SynchronizeAsync();

            // Single throws unless the phone holds exactly one update, so a pull that brought
            // nothing, or more than one update, fails here instead of printing.
            var received = phone.Updates.Single();
            Console.WriteLine($"Handy hat entschlüsselt (Index {received.ServerIndex}, Stream {received.StreamId}): {received.Change.Text}");
        }
    }
}
