/*
 * Gives core code device identity, description and connectivity through Xamarin.Essentials.
 * GetDeviceId keeps one GUID in SecureStorage and creates and saves it when the entry is missing
 * or blank. If reading, writing or parsing fails, it returns a fresh random GUID that is not
 * stored, so the id can then differ between calls. NetworkAccess maps the Essentials enum onto the
 * core enum value by value.
 */
using System;
using System.Threading.Tasks;

using CalmeTor.Core.Services;

using Xamarin.Essentials;

using NetworkAccess = CalmeTor.Core.Services.NetworkAccess;

namespace CalmeTor.Forms.Services
{
    public class DeviceService : IDeviceService
    {
        private const string DeviceIdKey = "DeviceId";

        public async Task<Guid> GetDeviceId()
        {
            try
            {
                var deviceId = await SecureStorage.GetAsync(DeviceIdKey);
                if (string.IsNullOrWhiteSpace(deviceId))
                {
                    deviceId = Guid.NewGuid().ToString();
                    await SecureStorage.SetAsync(DeviceIdKey, deviceId);
                }
                // Guid.Parse throws on stored text that is not a GUID; the catch below handles
                // that case too.
                return Guid.Parse(deviceId);
            }
            catch
            {
                return Guid.NewGuid();
            }
        }

        public string GetDeviceName()
        {
            return DeviceInfo.Name;
        }

        public string GetDeviceType()
        {
            var model = DeviceInfo.Model;
            var manufacturer = DeviceInfo.Manufacturer;
            // Produces "manufacturer, model", joined by a comma and a space.
            return $"{manufacturer}, {model}";
        }

        public string GetOSInfo()
        {
            var version = DeviceInfo.VersionString;
            var platform = DeviceInfo.Platform;
            // Gives "platform, version", for example "Android, 13".
            return $"{platform}, {version}";
        }

        public NetworkAccess NetworkAccess
        {
            get
            {
                switch (Connectivity.NetworkAccess)
                {
                    case Xamarin.Essentials.NetworkAccess.Unknown:
                        return NetworkAccess.Unknown;
                    case Xamarin.Essentials.NetworkAccess.None:                        
                        return NetworkAccess.None;
                    case Xamarin.Essentials.NetworkAccess.Local:
                        return NetworkAccess.Local;
                    case Xamarin.Essentials.NetworkAccess.ConstrainedInternet:
                        return NetworkAccess.ConstrainedInternet;
                    case Xamarin.Essentials.NetworkAccess.Internet:
                        return NetworkAccess.Internet;
                    default:
                        // Any Essentials value outside the five mapped ones throws instead of
                        // falling back to Unknown.
                        throw new ArgumentOutOfRangeException();
                }
            }
        }
    }
}
