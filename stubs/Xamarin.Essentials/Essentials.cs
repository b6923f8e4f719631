// Stand-in for Xamarin.Essentials: device information, connectivity, app files, preferences and secure storage
// (kept in the app data folder), and launcher, browser and share requests, which the host shows instead of opening them;
// the file picker picks the file the host is given.
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading.Tasks;
using Newtonsoft.Json;

namespace Xamarin.Essentials
{
    public enum NetworkAccess
    {
        Unknown,
        None,
        Local,
        ConstrainedInternet,
        Internet,
    }

    public static class Connectivity
    {
        /// <summary>Set by the host: what the device's network offers.</summary>
        public static NetworkAccess NetworkAccess { get; set; } = NetworkAccess.Internet;
    }

    public readonly struct DevicePlatform : IEquatable<DevicePlatform>
    {
        private readonly string _name;

        private DevicePlatform(string name) => _name = name;

        public static DevicePlatform Android { get; } = new DevicePlatform(nameof(Android));
        public static DevicePlatform iOS { get; } = new DevicePlatform(nameof(iOS));
        public static DevicePlatform UWP { get; } = new DevicePlatform(nameof(UWP));

        public bool Equals(DevicePlatform other) => _name == other._name;
        public override bool Equals(object obj) => obj is DevicePlatform other && Equals(other);
        public override int GetHashCode() => _name?.GetHashCode() ?? 0;
        public static bool operator ==(DevicePlatform left, DevicePlatform right) => left.Equals(right);
        public static bool operator !=(DevicePlatform left, DevicePlatform right) => !left.Equals(right);
        public override string ToString() => _name;
    }

    public readonly struct DeviceIdiom : IEquatable<DeviceIdiom>
    {
        private readonly string _name;

        private DeviceIdiom(string name) => _name = name;

        public static DeviceIdiom Phone { get; } = new DeviceIdiom(nameof(Phone));
        public static DeviceIdiom Tablet { get; } = new DeviceIdiom(nameof(Tablet));

        public bool Equals(DeviceIdiom other) => _name == other._name;
        public override bool Equals(object obj) => obj is DeviceIdiom other && Equals(other);
        public override int GetHashCode() => _name?.GetHashCode() ?? 0;
        public static bool operator ==(DeviceIdiom left, DeviceIdiom right) => left.Equals(right);
        public static bool operator !=(DeviceIdiom left, DeviceIdiom right) => !left.Equals(right);
        public override string ToString() => _name;
    }

    public static class DeviceInfo
    {
        /// <summary>
        /// Model, manufacturer, version, platform and idiom are fixed values here, and Name is the
        /// host machine's name, whereas Xamarin.Essentials reads all of these from the device.
        /// </summary>
        public static string Name => Environment.MachineName;
        public static string Model => "Android-Emulator";
        public static string Manufacturer => "MelveMex";
        public static string VersionString => "13";
        public static DevicePlatform Platform => DevicePlatform.Android;
        public static DeviceIdiom Idiom => DeviceIdiom.Phone;
    }

    public static class FileSystem
    {
        public static string AppDataDirectory => Environment.GetFolderPath(Environment.SpecialFolder.Personal);
    }

    /// <summary>Key/value settings of the app, kept in a JSON file of the app's data folder.</summary>
    internal static class Store
    {
        public static Dictionary<string, string> Load(string name)
        {
            var path = Path.Combine(FileSystem.AppDataDirectory, name);
            return File.Exists(path) ? JsonConvert.DeserializeObject<Dictionary<string, string>>(File.ReadAllText(path)) : new Dictionary<string, string>();
        }

        public static void Save(string name, Dictionary<string, string> values)
        {
            Directory.CreateDirectory(FileSystem.AppDataDirectory);
            File.WriteAllText(Path.Combine(FileSystem.AppDataDirectory, name), JsonConvert.SerializeObject(values));
        }
    }

    public static class Preferences
    {
        private const string FileName = "preferences.json";
        private static readonly object Lock = new object();

        public static string Get(string key, string defaultValue)
        {
            lock (Lock)
            {
                return Store.Load(FileName).TryGetValue(key, out var value) ? value : defaultValue;
            }
        }

        public static void Set(string key, string value)
        {
            lock (Lock)
            {
                var values = Store.Load(FileName);
                values[key] = value;
                Store.Save(FileName, values);
            }
        }

        public static void Remove(string key)
        {
            lock (Lock)
            {
                var values = Store.Load(FileName);
                values.Remove(key);
                Store.Save(FileName, values);
            }
        }

        public static bool ContainsKey(string key)
        {
            lock (Lock)
            {
                return Store.Load(FileName).ContainsKey(key);
            }
        }
    }

    /// <summary>
    /// Values are kept as plain JSON text in the app data folder, unlike Xamarin.Essentials, which
    /// encrypts them with the platform's key store.
    /// </summary>
    public static class SecureStorage
    {
        private const string FileName = "securestorage.json";

        public static Task<string> GetAsync(string key)
            => Task.FromResult(Store.Load(FileName).TryGetValue(key, out var value) ? value : null);

        public static Task SetAsync(string key, string value)
        {
            var values = Store.Load(FileName);
            values[key] = value;
            Store.Save(FileName, values);
            return Task.CompletedTask;
        }
    }

    /// <summary>Set by the host: what the device does with a request to open or share something.</summary>
    public static class Launcher
    {
        /// <summary>
        /// Requests reach only this handler, as text, and the default handler ignores them, whereas
        /// Xamarin.Essentials hands them to the system to open or share.
        /// </summary>
        public static Func<string, Task> Handler { get; set; } = _ => Task.CompletedTask;

        public static Task OpenAsync(Uri uri) => Handler("Öffnen: " + uri);

        public static Task OpenAsync(OpenFileRequest request) => Handler("Datei öffnen: " + request.File.FullPath);
    }

    public static class Browser
    {
        /// <summary>
        /// Passes the text to the launcher handler without awaiting it and always reports true,
        /// whereas Xamarin.Essentials opens the page and reports whether it could.
        /// </summary>
        public static Task<bool> OpenAsync(Uri uri)
        {
            Launcher.Handler("Browser: " + uri);
            return Task.FromResult(true);
        }
    }

    public static class Share
    {
        public static Task RequestAsync(ShareFileRequest request) => Launcher.Handler("Teilen: " + request.Title + " " + request.File.FullPath);
    }

    public class FileBase
    {
        public FileBase(string fullPath) => FullPath = fullPath;
        public string FullPath { get; }
        public string FileName => System.IO.Path.GetFileName(FullPath);
    }

    public class FileResult : FileBase
    {
        public FileResult(string fullPath) : base(fullPath) { }
    }

    public class PickOptions
    {
        public string PickerTitle { get; set; }
    }

    /// <summary>The phone's file picker: it offers the one file on the phone (the host's <c>--file</c>); without one the pick is cancelled.</summary>
    public static class FilePicker
    {
        public static string File { get; set; }

        public static Task<FileResult> PickAsync(PickOptions options = null) => Task.FromResult(File == null ? null : new FileResult(File));
    }

    public class ReadOnlyFile : FileBase
    {
        public ReadOnlyFile(string fullPath) : base(fullPath) { }
    }

    public class ShareFile : FileBase
    {
        public ShareFile(string fullPath, string contentType = null) : base(fullPath) => ContentType = contentType;
        public string ContentType { get; }
    }

    public class OpenFileRequest
    {
        public string Title { get; set; }
        public ReadOnlyFile File { get; set; }
    }

    public class ShareFileRequest
    {
        public string Title { get; set; }
        public ShareFile File { get; set; }
        public System.Drawing.Rectangle PresentationSourceBounds { get; set; }
    }

    public static class Platform
    {
        /// <summary>
        /// Empty body: this stub drops the results, whereas Xamarin.Essentials forwards them to its
        /// pending permission requests.
        /// </summary>
        public static void OnRequestPermissionsResult(int requestCode, string[] permissions, Android.Content.PM.Permission[] grantResults) { }
    }
}
