/*
 * Runs the contract-side REST clients and services against an in-process sync server, with
 * MemoryUnitOfWork objects in place of each device's store. RestClientBase keeps its base URL,
 * timeout and login in static state, so the fixture sets it once and each test and login helper
 * resets the login; the device that logged in last is the identity for later calls. Helpers set up
 * either a service with one customer or one user with two registered devices. The tests then cover
 * registration, QR code handover, device and user administration, stream events, item sync with
 * filters, model sync and error reporting.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Builder;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging.Abstractions;
using SyncServer.Contracts.Dtos;
using SyncServer.Contracts.Example;
using SyncServer.Contracts.Entities;
using SyncServer.Contracts.Rest;
using SyncServer.Contracts.Services;
using SyncServer.Contracts.Services.Items;
using SyncServer.Contracts.Services.Models;
using SyncServer.Contracts.Services.Streams;

namespace SyncServer.Contracts.Tests
{
    /// <summary>
    /// Starts one sync server for every test of the class and points the static RestClientBase
    /// settings at it.
    /// </summary>
    public class SyncServerFixture : IDisposable
    {
        private readonly WebApplication _server = global::SyncServer.Program.Build(0);

        public SyncServerFixture()
        {
            _server.StartAsync().GetAwaiter().GetResult();
            // The trailing slash keeps relative request paths under the server address.
            RestClientBase.BaseUrl = _server.Urls.First() + "/";
            RestClientBase.RequestTimeoutInSeconds = 30;
        }

        /// <summary>
        /// One IHttpClientFactory, from a service collection that holds only AddHttpClient, is
        /// shared by all REST clients in the tests.
        /// </summary>
        public IHttpClientFactory Http { get; } = new ServiceCollection().AddHttpClient().BuildServiceProvider().GetRequiredService<IHttpClientFactory>();

        public void Dispose() => _server.StopAsync().GetAwaiter().GetResult();
    }

    public class SyncServerContractsTests : IClassFixture<SyncServerFixture>
    {
        /// <summary>
        /// Stub configuration: the service model list can be set per test and is empty by default,
        /// and the app model list is always empty.
        /// </summary>
        private class ModelSyncConfig : IModelSyncConfigService
        {
            public IEnumerable<object> ServiceModels { get; set; } = new object[0];
            public IEnumerable<object> GetDefaultServiceModels() => ServiceModels;
            public IEnumerable<object> GetDefaultAppModels() => new object[0];
        }

        private readonly SyncServerFixture _fixture;
        private readonly SerializationService _serialization = new SerializationService();
        private readonly RsaEncryptionService _rsa = new RsaEncryptionService();
        /// <summary>
        /// _aes needs _serialization, so it is assigned in the constructor instead of in a field
        /// initializer.
        /// </summary>
        private readonly AesEncryptionService _aes;
        private readonly RightsRestClient _rights;

        public SyncServerContractsTests(SyncServerFixture fixture)
        {
            _fixture = fixture;
            _aes = new AesEncryptionService(_serialization);
            _rights = new RightsRestClient(NullLogger<RestClientBase>.Instance, fixture.Http);
            // The login is static, so it is cleared to keep a login from an earlier test from
            // carrying over.
            RestClientBase.ResetAuthentication();
        }

        /// <summary>
        /// Each call builds a new service over the shared crypto services and rights client.
        /// </summary>
        private ModelRegistrationService ModelRegistration() => new ModelRegistrationService(NullLogger<ModelRegistrationService>.Instance,
            _rights, _serialization, _aes, new SimpleEncryptionService(), _rsa);

        private StreamRegistrationService StreamRegistration() => new StreamRegistrationService(NullLogger<StreamRegistrationService>.Instance,
            _rights, _serialization, _aes, new SimpleEncryptionService(), _rsa);

        /// <summary>
        /// Clears the static login and then authenticates from the given unit of work, so later
        /// calls run as that device.
        /// </summary>
        private async Task Login(MemoryUnitOfWork unitOfWork)
        {
            RestClientBase.ResetAuthentication();
            await _rights.TryAuthenticateAsync(unitOfWork);
        }

        /// <summary>
        /// Registers one user and then two devices with the user's registration token, each with
        /// fresh RSA keys and its own store, and logs in as the first device. The returned
        /// credentials come from the first store; RegistersAndAuthenticatesServiceAndUserDevices
        /// checks that the second store holds the same UserId.
        /// </summary>
        private async Task<(MemoryUnitOfWork, MemoryUnitOfWork, SyncCredentialsEntity)> TwoDevicesOfOneUser()
        {
            var registration = StreamRegistration();
            var first = new MemoryUnitOfWork();
            var second = new MemoryUnitOfWork();
            var token = await registration.RegisterUserBySyncServerAsync(first, Guid.NewGuid(), "");
            await registration.RegisterDeviceBySyncServerAsync(first, Guid.NewGuid(), "Tablet", "Android", token, _rsa.GenerateRsaKeys());
            await registration.RegisterDeviceBySyncServerAsync(second, Guid.NewGuid(), "Handy", "Android", token, _rsa.GenerateRsaKeys());
            await Login(first);
            return (first, second, await first.Repository<SyncCredentialsEntity>().GetSingleOrDefaultAsync());
        }

        /// <summary>
        /// Registers a customer with licence "LIC-1" into a fresh service store; the returned
        /// entity carries the QR code, PIN and RSA keys used for the handover.
        /// </summary>
        private async Task<(MemoryUnitOfWork, CustomerCredentialsEntity)> ServiceWithCustomer(Guid customerId)
        {
            var service = new MemoryUnitOfWork();
            var customer = await ModelRegistration().RegisterCustomerBySyncServerAsync(service, customerId, "LIC-1");
            return (service, customer);
        }

        [Fact]
        public async Task PingsTheServer()
        {
            await new PingRestClient(NullLogger<RestClientBase>.Instance, _fixture.Http).PingAsync();
        }

        [Fact]
        public async Task RegistersAndAuthenticatesServiceAndUserDevices()
        {
            var service = new MemoryUnitOfWork();
            await ModelRegistration().TryRegisterAndAuthenticateServiceBySyncServerAsync(service, "LIC-1");
            // The second call runs on the same store; the single device asserted below shows that
            // repeating it doesn't register another device.
            await ModelRegistration().TryRegisterAndAuthenticateServiceBySyncServerAsync(service, "LIC-1");
            var credentials = await service.Repository<SyncCredentialsEntity>().GetSingleOrDefaultAsync();
            Assert.True(_rights.IsAuthenticated());
            Assert.Equal(ModelRegistrationService.BRANCH_DEVICE, Assert.Single(await _rights.GetDevicesAsync(credentials.UserId)).DeviceName);

            // After the helper the login belongs to the first user device, and the second device
            // counts as registered.
            var (first, second, user) = await TwoDevicesOfOneUser();
            Assert.True(await StreamRegistration().IsDeviceRegisteredBySyncServer(second));
            Assert.Equal(user.UserId, (await second.Repository<SyncCredentialsEntity>().GetSingleOrDefaultAsync()).UserId);
            Assert.True(_rights.IsAuthenticated());
        }

        [Fact]
        public async Task UpdatesTheUserLicence()
        {
            var service = new MemoryUnitOfWork();
            await ModelRegistration().TryRegisterAndAuthenticateServiceBySyncServerAsync(service, "LIC-1");

            await ModelRegistration().UpdateUserLicenseAsync(service, "LIC-2");

            var credentials = await service.Repository<SyncCredentialsEntity>().GetSingleOrDefaultAsync();
            // The new licence is read straight from the server's static Users table instead of
            // through a client.
            Assert.Equal("LIC-2", global::SyncServer.Program.Users[credentials.UserId].LicenceId);
        }

        [Fact]
        public async Task HandsTheCustomerOverByQrCodeAndPin()
        {
            var customerId = Guid.NewGuid();
            var (_, customer) = await ServiceWithCustomer(customerId);
            // The PIN is four characters long.
            Assert.Equal(4, customer.QrCodePin.Length);

            // QR code and PIN return the customer's key pair and a registration token, which then
            // registers a device under that customer; the call returns the customer id.
            var (rsaKeys, registrationToken) = await ModelRegistration().GetRsaKeysAsync(customer.QrCode, customer.QrCodePin);
            Assert.Equal((customer.PublicKeyId, customer.PrivateRsaKey), (rsaKeys.PublicKeyId, rsaKeys.PrivateRsaKey));

            var device = new MemoryUnitOfWork();
            Assert.Equal(customerId, await ModelRegistration().RegisterCustomerDeviceBySyncServerAsync(device, Guid.NewGuid(), "Handy", "Android", registrationToken, rsaKeys));
            // Logging in as the new device is needed before the registration check, which runs
            // under the current login.
            await Login(device);
            Assert.True(await _rights.IsDeviceRegistered(customerId));
        }

        [Fact]
        public async Task ListsDeletesDevicesAndDeactivatesUsers()
        {
            var (first, second, user) = await TwoDevicesOfOneUser();
            var devices = await _rights.GetDevicesAsync(user.UserId);
            // Device names are sorted before comparing, since no order is asserted.
            Assert.Equal(new[] { "Handy", "Tablet" }, devices.Select(d => d.DeviceName).OrderBy(n => n));

            Assert.True(await _rights.DeleteDeviceAsync(devices.Single(d => d.DeviceName == "Handy").Id));
            Assert.Equal("Tablet", Assert.Single(await _rights.GetDevicesAsync(user.UserId)).DeviceName);

            // Deactivating by registration token makes both further calls with the old login and a
            // new login fail with UnauthorizedAccessException.
            Assert.True(await _rights.DeactivateUserAsync(user.RegistrationToken));
            await Assert.ThrowsAsync<UnauthorizedAccessException>(() => _rights.GetDevicesAsync(user.UserId));
            await Assert.ThrowsAsync<UnauthorizedAccessException>(() => Login(first));
        }

        [Fact]
        public async Task PushesStreamEventsThatTheOtherDeviceDecrypts()
        {
            var (first, second, user) = await TwoDevicesOfOneUser();
            var streamId = Guid.NewGuid();
            // The first device queues one update to push; the second device has nothing queued.
            first.PushUpdates.Add(new Update { Id = Guid.NewGuid(), StreamId = streamId, SessionId = Guid.NewGuid(), CreatedAt = DateTime.UtcNow, Change = new Change { Text = "Hausbesuch 14 Uhr" } });
            var streamClient = new StreamRestClient(NullLogger<RestClientBase>.Instance, _fixture.Http);
            // Builds a stream sync service whose factory always hands out the same unit of work.
            StreamSynchronizationService<Update, Update, Change> Sync(MemoryUnitOfWork unitOfWork)
                => new StreamSynchronizationService<Update, Update, Change>(() => unitOfWork, _serialization, _aes, _rsa, streamClient, _rights);

            await Sync(first).SynchronizeAsync();
            await Sync(second).SynchronizeAsync();

            // A successful push empties the queue, and the pull adds the decrypted update to the
            // second device's Updates with the sender's user id and a server index above zero.
            Assert.Empty(first.PushUpdates);
            var update = Assert.Single(second.Updates);
            Assert.Equal(("Hausbesuch 14 Uhr", streamId, user.UserId), (update.Change.Text, update.StreamId, update.UserId));
            Assert.True(update.ServerIndex > 0);
            var replayed = new List<string>();
            // Replaying the pulled updates through ChangeLog rebuilds the list of texts.
            new ChangeLog().ReplayEvents(replayed, second.Updates);
            Assert.Equal(new[] { "Hausbesuch 14 Uhr" }, replayed);
        }

        /// <summary>
        /// Pulls through the real client but reports every push as not saved.
        /// </summary>
        private class RefusingStreamClient : Interfaces.IStreamRestClient
        {
            private readonly StreamRestClient _server;
            public RefusingStreamClient(StreamRestClient server) => _server = server;
            public Task<GetStreamUpdatesResponse> GetUpdatesAsync(GetStreamUpdatesRequest request) => _server.GetUpdatesAsync(request);
            public Task<bool> SaveStreamUpdateAsync(AddUpdateEventsRequest addUpdateEventsRequest) => Task.FromResult(false);
        }

        /// <summary>
        /// Fails the test if it runs longer than 30 seconds.
        /// </summary>
        [Fact(Timeout = 30000)]
        public async Task KeepsTheUpdatesThatTheServerRefuses()
        {
            var (first, _, _) = await TwoDevicesOfOneUser();
            var streamClient = new StreamRestClient(NullLogger<RestClientBase>.Instance, _fixture.Http);
            // A direct save with a fresh stream id and no AES keys must be refused with
            // UnauthorizedAccessException.
            await Assert.ThrowsAsync<UnauthorizedAccessException>(() => streamClient.SaveStreamUpdateAsync(new AddUpdateEventsRequest
            {
                EncryptedUpdateEvents = new List<EncryptedUpdateEvent> { new EncryptedUpdateEvent { StreamId = Guid.NewGuid() } }, AesKeys = new List<EncryptedAesKey>()
            }));

            first.PushUpdates.Add(new Update { Id = Guid.NewGuid(), StreamId = Guid.NewGuid(), SessionId = Guid.NewGuid(), CreatedAt = DateTime.UtcNow, Change = new Change { Text = "Anruf" } });
            await new StreamSynchronizationService<Update, Update, Change>(() => first, _serialization, _aes, _rsa, new RefusingStreamClient(streamClient), _rights).SynchronizeAsync();
            // When the server reports the push as not saved, the update stays queued.
            Assert.Single(first.PushUpdates);
        }

        /// <summary>
        /// Replays each event by appending its text, so the list shows the order of replay.
        /// </summary>
        private class ChangeLog : EventStoreBase<List<string>, Change>
        {
            public override void ReplayEvent(List<string> model, Interfaces.IUpdateEvent<Change> updateEvent) => model.Add(updateEvent.Change.Text);
        }

        [Fact]
        public async Task PushesAndPullsItemsWithFilters()
        {
            var (first, second, _) = await TwoDevicesOfOneUser();
            // Each push and pull below is passed its own unit of work, first for pushing and
            // second for pulling.
            var service = new ItemSynchronisationService(NullLogger<ItemSynchronisationService>.Instance, _rights,
                new ItemRestClient(NullLogger<RestClientBase>.Instance, _fixture.Http), _serialization, second);
            // Both notes are pushed under this filter id; pulls under another id get nothing.
            var filterId = Guid.NewGuid();
            var notes = first.Repository<Note>();
            var visit = new Note { Id = Guid.NewGuid(), ShouldSync = true, Text = "Besuch" };
            await notes.InsertAsync(visit);
            await notes.InsertAsync(new Note { Id = Guid.NewGuid(), ShouldSync = true, Text = "Anruf" });
            var errors = new List<Exception>();

            await service.PushItemsToServerAsync<Note>(first, filterId, errors);
            // A pull with an item id returns only that note; a pull with null returns every note
            // under the filter.
            await service.GetItemsFromServerAsync<Note>(second, filterId, visit.Id, errors);
            Assert.Equal("Besuch", Assert.Single(await second.Repository<Note>().GetAllAsync()).Text);
            await service.GetItemsFromServerAsync<Note>(second, Guid.NewGuid(), null, errors);
            Assert.Single(await second.Repository<Note>().GetAllAsync());

            await service.GetItemsFromServerAsync<Note>(second, filterId, null, errors);
            Assert.Equal(new[] { "Anruf", "Besuch" }, (await second.Repository<Note>().GetAllAsync()).Select(n => n.Text).OrderBy(t => t));
            // Pulled notes arrive with ShouldSync false.
            Assert.All(await second.Repository<Note>().GetAllAsync(), n => Assert.False(n.ShouldSync));

            // Both changes are made on the stored objects without a repository call; after the
            // next push and pull the deleted note is gone on the second device and only the edited
            // text remains.
            visit.Text = "Besuch verschoben";
            (await notes.GetAllAsync()).Single(n => n.Text == "Anruf").IsDeleted = true;
            await service.PushItemsToServerAsync<Note>(first, filterId, errors);
            await service.GetItemsFromServerAsync<Note>(second, filterId, null, errors);
            Assert.Equal("Besuch verschoben", Assert.Single(await second.Repository<Note>().GetAllAsync()).Text);
            // Errors from every push and pull are collected in one list, which must stay empty.
            Assert.Empty(errors);
        }

        [Fact]
        public async Task PushesModelsThatTheCustomerDevicePulls()
        {
            var customerId = Guid.NewGuid();
            var (service, customer) = await ServiceWithCustomer(customerId);
            var (rsaKeys, registrationToken) = await ModelRegistration().GetRsaKeysAsync(customer.QrCode, customer.QrCodePin);
            var device = new MemoryUnitOfWork();
            await ModelRegistration().RegisterCustomerDeviceBySyncServerAsync(device, Guid.NewGuid(), "Handy", "Android", registrationToken, rsaKeys);
            var credentials = await service.Repository<SyncCredentialsEntity>().GetSingleOrDefaultAsync();
            ModelSynchronisationService Sync() => new ModelSynchronisationService(NullLogger<ModelSynchronisationService>.Instance, new ModelSyncConfig(),
                _rights, new ModelRestClient(NullLogger<RestClientBase>.Instance, _fixture.Http), _serialization, _aes, _rsa, service);

            var birth = new Birth { Id = Guid.NewGuid(), CustomerId = customerId, ShouldSync = true, CreatedAt = DateTime.UtcNow, ChildName = "Ida" };
            await service.Repository<Birth>().InsertAsync(birth);
            // The service creates the model and gives the customer a role on the stream with the
            // birth's id before uploading to the public keys of that model.
            Assert.True(await _rights.CreateModelAsync(new CreateModelRequest { Id = Guid.NewGuid(), UserId = credentials.UserId, DeviceId = credentials.DeviceId, ModelId = birth.Id }));
            Assert.True(await _rights.AddModelRoleAsync(new AddModelRoleRequest { Id = Guid.NewGuid(), UserId = credentials.UserId, Role = new Role { UserId = customerId, StreamId = birth.Id } }));
            // The upload returns the types it pushed and marks the birth as synchronized:
            // ShouldSync false and SynchronizedAt set.
            var pushed = await Sync().UploadModelsAsync(service, customerId, new[] { birth }, await _rights.GetPublicKeysForModelAsync(credentials.UserId, birth.Id));
            Assert.Equal(new[] { typeof(Birth) }, pushed);
            Assert.False(birth.ShouldSync);
            Assert.NotNull(birth.SynchronizedAt);

            // Clearing the static login leaves the app sync to log in with the device's own
            // credentials; a null result means no error.
            RestClientBase.ResetAuthentication();
            Assert.Null(await Sync().SynchronizeAppAsync(device));

            var pulled = Assert.Single(await device.Repository<Birth>().GetAllAsync());
            // The pulled copy keeps the server-side SynchronizedAt and arrives with ShouldSync
            // false.
            Assert.Equal(("Ida", birth.SynchronizedAt, false), (pulled.ChildName, pulled.SynchronizedAt, pulled.ShouldSync));
        }

        [Fact]
        public async Task SynchronizesTheServiceModelsOfItsConfiguredTypes()
        {
            var customerId = Guid.NewGuid();
            var (service, customer) = await ServiceWithCustomer(customerId);
            // LastSyncedAt is moved a day back so the assertion below can see it updated.
            customer.LastSyncedAt = DateTime.UtcNow.AddDays(-1);
            var birth = new Birth { Id = Guid.NewGuid(), CustomerId = customerId, ShouldSync = true, CreatedAt = DateTime.UtcNow, ChildName = "Ida" };
            await service.Repository<Birth>().InsertAsync(birth);
            // Service models are configured by example instances; one Birth instance makes Birth
            // the only configured type.
            var sync = new ModelSynchronisationService(NullLogger<ModelSynchronisationService>.Instance, new ModelSyncConfig { ServiceModels = new object[] { new Birth() } },
                _rights, new ModelRestClient(NullLogger<RestClientBase>.Instance, _fixture.Http), _serialization, _aes, _rsa, service);

            // Returns an error, null on success, and the types that were synced.
            var (error, types) = await sync.SynchronizeServiceAsync(service, customerId);

            Assert.Null(error);
            Assert.Equal(new[] { typeof(Birth) }, types);
            Assert.True(customer.LastSyncedAt > DateTime.Now.AddMinutes(-1));
        }

        [Fact]
        public async Task FailsOnServerErrorsAndWrongPin()
        {
            // Server errors come back as HttpRequestException with a message of the form "status:
            // server text".
            var error = await Assert.ThrowsAsync<HttpRequestException>(() => _rights.RegisterDeviceAsync(new RegisterDeviceRequest
            {
                RegistrationToken = Guid.NewGuid().ToString(), Device = new Device { Id = Guid.NewGuid() }, PublicKey = new PublicKey()
            }));
            Assert.Equal("NotFound: Unbekannter Registrierungstoken.", error.Message);

            var (_, customer) = await ServiceWithCustomer(Guid.NewGuid());
            // Adding 1111 modulo 10000 changes every digit, so the PIN never matches; e.g. "0950"
            // becomes 950 + 1111 = 2061, "2061", and "9999" becomes 11110 % 10000 = 1110, "1110".
            var wrongPin = ((int.Parse(customer.QrCodePin) + 1111) % 10000).ToString("D4");
            var refused = await Record.ExceptionAsync(() => ModelRegistration().GetRsaKeysAsync(customer.QrCode, wrongPin));
            // Either a JSON error or an exception whose message starts with "NotFound" counts as
            // refused; the exception text is the failure message.
            Assert.True(refused is Newtonsoft.Json.JsonException || refused?.Message.StartsWith("NotFound") == true, refused?.ToString());
        }
    }
}
