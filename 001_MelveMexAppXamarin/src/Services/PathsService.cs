/*
 * Builds file paths for app data inside the personal folder from Environment.GetFolderPath, plus
 * one path inside Xamarin.Essentials' AppDataDirectory. Each getter builds its path again on every
 * call, and none of them creates a directory or a file.
 */
using System.IO;
using CalmeTor.Core.Services;
using Xamarin.Essentials;
using Environment = System.Environment;

namespace CalmeTor.Droid.Services
{
	public class PathsService : IPathsService
	{
        public string GetDatabasePath(string databaseName)
        {
            // "../app_database" points to a sibling app_database directory next to the personal
            // folder; Path.Combine keeps the ".." without normalizing it.
            return Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Personal), "../app_database", databaseName);
        }

        public string GetDatabasePreviousAppVersionPath(string databaseName)
        {
            // The suffix is added to the full database path, so "x.db" becomes "x.db-appversion"
            // in the same directory.
            return GetDatabasePath(databaseName) + "-appversion";
        }

        public string GetFailedLoginAttemptsPath()
        {
            return Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Personal), "failedLoginAttempts.dat");
        }

        public string GetTelemetryIdPath()
        {
            return Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Personal), "telemetryId.dat");
        }

        public string EncryptedCrashReport =>
			Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Personal), "encryptedEventsPush.txt");

        public string AesKeyPath =>
            Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Personal), "AesKey.json");
        public string SentryEventsPath =>
            Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Personal), "SentryEvent.json");

        /// <summary>
        /// This path alone is based on AppDataDirectory rather than the personal folder.
        /// </summary>
        public string GarleLixQrCodePath =>
            Path.Combine(FileSystem.AppDataDirectory, "qrcode.png");
    }
}
