/*
 * Reads the app's versionName from the package manager through the current activity, and exposes
 * it as raw text, as a labeled string and as a parsed System.Version.
 */
using CalmeTor.Core;
using CalmeTor.Core.Services;
using Plugin.CurrentActivity;

namespace CalmeTor.Droid.Services
{
    public class VersionService : IVersionService
    {
        public string VersionString => VersionNumber + " für Android";

        public string VersionNumber
        {
            get
            {
                var context = CrossCurrentActivity.Current.Activity;
                return context.PackageManager.GetPackageInfo(context.PackageName, 0).VersionName;
            }
        }

        public System.Version Version
        {
            get
            {
                var context = CrossCurrentActivity.Current.Activity;
                // System.Version needs two to four numeric parts: "1.2.3" parses, while "1.2-beta"
                // throws.
                return new System.Version(context.PackageManager.GetPackageInfo(context.PackageName, 0).VersionName);
            }
        }
    }
}
