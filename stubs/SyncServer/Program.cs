// Stand-in for the SyncServer: registration, rights, end-to-end encrypted streams and models, and items,
// in memory on 127.0.0.1 only. Usage: SyncServer [port]  (base URL http://127.0.0.1:PORT/)
using System;
using System.Collections.Generic;
using System.IdentityModel.Tokens.Jwt;
using System.IO;
using System.Linq;
using System.Net;
using System.Security.Claims;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.Hosting;
using Microsoft.Extensions.Logging;
using Microsoft.IdentityModel.Tokens;
using Newtonsoft.Json;
using SyncServer.Contracts.Dtos;
using SyncServer.Contracts.Entities;

namespace SyncServer
{
    public class Program
    {
        public class User
        {
            public Guid Id { get; set; }
            public string RegistrationToken { get; set; }
            public string LicenceId { get; set; }
            public bool Deactivated { get; set; }
            public string KeyContainer { get; set; }
        }

        private class Grant
        {
            public HashSet<Guid> Users { get; } = new HashSet<Guid>();
            public string Type { get; set; }
        }

        private static readonly object Lock = new object();
        private static readonly SymmetricSecurityKey SigningKey = new SymmetricSecurityKey(Guid.NewGuid().ToByteArray().Concat(Guid.NewGuid().ToByteArray()).ToArray());
        private static readonly Dictionary<string, Guid> Sessions = new Dictionary<string, Guid>();
        private static readonly Dictionary<Guid, Grant> Grants = new Dictionary<Guid, Grant>();
        private static readonly List<EncryptedUpdateEvent> Events = new List<EncryptedUpdateEvent>();
        private static readonly Dictionary<Guid, EncryptedModel> Models = new Dictionary<Guid, EncryptedModel>();
        private static readonly List<EncryptedAesKey> Keys = new List<EncryptedAesKey>();
        private static readonly Dictionary<Guid, (Guid UserId, Item Item)> Items = new Dictionary<Guid, (Guid, Item)>();
        private static long _index;

        public static Dictionary<Guid, User> Users { get; } = new Dictionary<Guid, User>();
        public static Dictionary<Guid, (Device Device, PublicKey Key)> Devices { get; } = new Dictionary<Guid, (Device, PublicKey)>();

        public static async Task Main(string[] args)
        {
            var app = Build(args.Length > 0 ? int.Parse(args[0]) : 5090);
            await app.StartAsync();
            Console.WriteLine($"SyncServer: {app.Urls.First()}/");
            await app.WaitForShutdownAsync();
        }

        /// <summary>Builds the server on 127.0.0.1 at the port (0: any free one).</summary>
        public static WebApplication Build(int port)
        {
            var builder = WebApplication.CreateBuilder();
            builder.Logging.SetMinimumLevel(LogLevel.Warning);
            var app = builder.Build();
            app.Urls.Add($"http://127.0.0.1:{port}");

            Post<object>(app, "Ping", false, (user, _) => null);
            Post<Login>(app, "Authentication", false, (_, login) =>
            {
                if (!Users.TryGetValue(login.UserId, out var user) || user.Deactivated || user.RegistrationToken != login.Token.ToString())
                {
                    throw new UnauthorizedAccessException();
                }
                var jwt = new JwtSecurityTokenHandler().WriteToken(new JwtSecurityToken(claims: new[] { new Claim("sub", user.Id.ToString()) },
                    expires: DateTime.UtcNow.AddHours(1), signingCredentials: new SigningCredentials(SigningKey, SecurityAlgorithms.HmacSha256)));
                Sessions[jwt] = user.Id;
                return new Text(jwt);
            });

            Post<RegisterUserRequest>(app, "Rights/RegisterUser", false, (_, request) =>
            {
                if (!Users.TryGetValue(request.UserId, out var user))
                {
                    Users[request.UserId] = user = new User { Id = request.UserId, RegistrationToken = Guid.NewGuid().ToString() };
                }
                user.LicenceId = request.LicenceId;
                return new Text(user.RegistrationToken);
            });
            Post<RegisterDeviceRequest>(app, "Rights/RegisterDevice", false, (_, request) =>
            {
                var user = ByToken(request.RegistrationToken);
                request.Device.UserId = user.Id;
                request.Device.RegistrationAt = DateTime.UtcNow;
                request.PublicKey.UserId = user.Id;
                Devices[request.Device.Id] = (request.Device, request.PublicKey);
                return user.Id;
            });
            Get(app, "Rights/GetKeyContainer/{token}", false, (_, values) =>
                new Text(ByToken(values("token")).KeyContainer ?? throw new KeyNotFoundException("Kein Schlüsselcontainer hinterlegt.")));

            Post<UpdateUserLicenceRequest>(app, "Rights/UpdateUserLicence", true, (_, request) => (ByToken(request.RegistrationToken).LicenceId = request.LicenceId) != null);
            Post<SaveKeyContainerRequest>(app, "Rights/SaveKeyContainer", true, (_, request) => (ByToken(request.RegistrationToken).KeyContainer = request.EncryptedKey) != null);
            Post<CreateStreamRequest>(app, "Rights/CreateStream", true, (user, request) => Grants.ContainsKey(request.StreamId) ? Grants[request.StreamId].Users.Contains(user) : GrantFor(request.StreamId).Users.Add(user));
            Post<CreateModelRequest>(app, "Rights/CreateModel", true, (user, request) => GrantFor(request.ModelId).Users.Add(user) || true);
            Post<AddStreamRoleRequest>(app, "Rights/AddStreamRole", true, (_, request) => GrantFor(request.Role.StreamId).Users.Add(request.Role.UserId) || true);
            Post<AddModelRoleRequest>(app, "Rights/AddModelRole", true, (_, request) => GrantFor(request.Role.StreamId).Users.Add(request.Role.UserId) || true);
            Get(app, "Rights/GetPublicKeysForStream/{userId}/{id}", true, (_, values) => PublicKeys(Guid.Parse(values("id"))));
            Get(app, "Rights/GetPublicKeysForModel/{userId}/{id}", true, (_, values) => PublicKeys(Guid.Parse(values("id"))));
            Get(app, "Rights/IsDeviceRegistered/{userId}", true, (_, values) => Devices.Values.Any(d => d.Device.UserId == Guid.Parse(values("userId"))));
            Get(app, "Rights/GetDevices/{userId}", true, (_, values) => Devices.Values.Where(d => d.Device.UserId == Guid.Parse(values("userId"))).Select(d => d.Device).ToList());
            Post<string>(app, "Rights/DeleteDevice", true, (_, deviceId) => Devices.Remove(Guid.Parse(deviceId)));
            Post<string>(app, "Rights/DeactivateUser", true, (_, token) => ByToken(token).Deactivated = true);
            Post<SearchModelsRequest>(app, "Rights/SearchModels", true, (_, request) => Grants
                .Where(g => g.Value.Users.Contains(request.UserId) && (g.Value.Type == null || request.ModelTypes.Contains(g.Value.Type)))
                .Select(g => new ModelEntity { Id = g.Key, ModelId = g.Key, CustomerId = request.UserId }).ToList());

            Post<AddUpdateEventsRequest>(app, "Stream/PostList", true, (user, request) =>
            {
                foreach (var updateEvent in request.EncryptedUpdateEvents)
                {
                    if (!GrantFor(updateEvent.StreamId).Users.Contains(user))
                    {
                        throw new UnauthorizedAccessException();
                    }
                    updateEvent.ServerIndex = ++_index;
                    updateEvent.SynchronizedAt = DateTime.UtcNow;
                    Events.Add(updateEvent);
                }
                Keys.AddRange(request.AesKeys);
                return true;
            });
            Post<GetStreamUpdatesRequest>(app, "Stream/Get", true, (user, request) =>
            {
                var keys = new List<EncryptedAesKey>();
                var events = Events.Where(e => e.ServerIndex > request.LastSynchronizedServerIndex && GrantFor(e.StreamId).Users.Contains(user))
                    .Where(e => DeviceKey(request.DeviceId, e.Id, e.Id, keys)).ToList();
                return new GetStreamUpdatesResponse { EncryptedUpdateEvents = events, EncryptedAesKeys = keys };
            });

            Post<UpdateModelsRequest>(app, "Model/PostList", true, (user, request) =>
            {
                var lastIndexes = new Dictionary<Guid, string>();
                foreach (var model in request.EncryptedModels)
                {
                    model.Index = ++_index;
                    model.SynchronizedAt = DateTime.UtcNow;
                    GrantFor(model.ModelId).Users.Add(user);
                    Grants[model.ModelId].Type = model.ModelType;
                    Keys.RemoveAll(k => k.EncryptedUpdateEventId == model.ModelId);
                    Models[model.ModelId] = model;
                    lastIndexes[model.ModelId] = model.SynchronizedAt.Value.ToString("s");
                }
                Keys.AddRange(request.AesKeys ?? new List<EncryptedAesKey>());
                return new UpdateModelsResponse { LastIndexes = lastIndexes };
            });
            Post<GetModelsRequest>(app, "Model/GetModels", true, (user, request) =>
            {
                var keys = new List<EncryptedAesKey>();
                var models = Models.Values.Where(m => m.UserId == request.CustomerId && GrantFor(m.ModelId).Users.Contains(user))
                    .Where(m => request.LastSyncTime == null || !request.LastSyncTime.TryGetValue(m.ModelId, out var syncedAt)
                                || string.CompareOrdinal(m.SynchronizedAt.Value.ToString("s"), syncedAt) > 0)
                    .Where(m => DeviceKey(request.DeviceId, m.ModelId, m.Id, keys)).ToList();
                return new GetModelsResponse { EncryptedModels = models, EncryptedAesKeys = keys };
            });

            Post<AddUpdateItemsRequest>(app, "Item/AddUpdateItems", true, (user, request) =>
            {
                foreach (var item in request.Items)
                {
                    item.ServerIndex = (int)++_index;
                    Items[item.Id] = (user, item);
                }
                return true;
            });
            Post<GetItemsRequest>(app, "Item/GetItems", true, (user, request) => new GetItemsResponse
            {
                Items = Items.Values.Where(i => i.UserId == user).Select(i => i.Item).Where(i => request.Filters.Any(f => f.ItemType == i.ItemType
                    && i.ServerIndex > f.MaxServerIndex && (f.FilterId == null || f.FilterId == i.FilterId) && (f.ItemId == null || f.ItemId == i.Id)))
                    .OrderBy(i => i.ServerIndex).ToList()
            });

            return app;
        }

        private class Text
        {
            public Text(string value) => Value = value;
            public string Value { get; }
        }

        private class SearchModelsRequest
        {
            public Guid UserId { get; set; }
            public List<string> ModelTypes { get; set; }
        }

        private static User ByToken(string registrationToken)
            => Users.Values.FirstOrDefault(u => u.RegistrationToken == registrationToken) ?? throw new KeyNotFoundException("Unbekannter Registrierungstoken.");

        private static Grant GrantFor(Guid id)
        {
            if (!Grants.TryGetValue(id, out var grant))
            {
                Grants[id] = grant = new Grant();
            }
            return grant;
        }

        private static List<PublicKey> PublicKeys(Guid id)
            => Grants.TryGetValue(id, out var grant)
                ? Devices.Values.Where(d => grant.Users.Contains(d.Device.UserId)).Select(d => d.Key).GroupBy(k => k.Id).Select(g => g.First()).ToList()
                : null;

        /// <summary>Adds the asking device's key of an event or model, re-addressed to what the device receives; false if it has none.</summary>
        private static bool DeviceKey(Guid deviceId, Guid encryptedFor, Guid deliveredAs, List<EncryptedAesKey> keys)
        {
            var key = Devices.TryGetValue(deviceId, out var device)
                ? Keys.LastOrDefault(k => k.EncryptedUpdateEventId == encryptedFor && k.PublicKeyId == device.Key.Id)
                : null;
            if (key == null)
            {
                return false;
            }
            keys.Add(new EncryptedAesKey { Id = key.Id, PublicKeyId = key.PublicKeyId, EncryptedUpdateEventId = deliveredAs, EncryptedKey = key.EncryptedKey, IV = key.IV });
            return true;
        }

        private static void Get(WebApplication app, string path, bool authorized, Func<Guid, Func<string, string>, object> handle)
            => app.MapGet("/" + path, (HttpContext context) => Answer(context, authorized, user => handle(user, key => (string)context.Request.RouteValues[key])));

        private static void Post<TRequest>(WebApplication app, string path, bool authorized, Func<Guid, TRequest, object> handle)
            => app.MapPost("/" + path, async (HttpContext context) =>
            {
                var body = await new StreamReader(context.Request.Body).ReadToEndAsync();
                await Answer(context, authorized, user => handle(user, JsonConvert.DeserializeObject<TRequest>(body)));
            });

        private static async Task Answer(HttpContext context, bool authorized, Func<Guid, object> handle)
        {
            object result;
            var status = HttpStatusCode.OK;
            lock (Lock)
            {
                try
                {
                    var user = Guid.Empty;
                    var bearer = context.Request.Headers.Authorization.ToString().Replace("Bearer ", "");
                    if (authorized && (!Sessions.TryGetValue(bearer, out user) || new JwtSecurityToken(bearer).ValidTo < DateTime.UtcNow || Users[user].Deactivated))
                    {
                        throw new UnauthorizedAccessException();
                    }
                    result = handle(user);
                }
                catch (UnauthorizedAccessException)
                {
                    (status, result) = (HttpStatusCode.Unauthorized, null);
                }
                catch (KeyNotFoundException e)
                {
                    (status, result) = (HttpStatusCode.NotFound, new ErrorResponse { StatusCode = HttpStatusCode.NotFound, Message = e.Message });
                }
                catch (Exception e)
                {
                    (status, result) = (HttpStatusCode.BadRequest, new ErrorResponse { StatusCode = HttpStatusCode.BadRequest, Message = e.Message });
                }
            }

            context.Response.StatusCode = (int)status;
            if (result is Text text)
            {
                context.Response.ContentType = "text/plain";
                await context.Response.WriteAsync(text.Value);
            }
            else if (status != HttpStatusCode.Unauthorized)
            {
                context.Response.ContentType = "application/json";
                await context.Response.WriteAsync(JsonConvert.SerializeObject(result));
            }
        }
    }
}
