// Stand-in for ZXing.Net.Mobile's Android set-up calls (the camera scanner needs a device this machine lacks).
using Android.App;
using Android.Content.PM;

namespace ZXing.Net.Mobile.Forms.Android
{
    public static class Platform
    {
        public static bool IsInitialized { get; private set; }
        public static void Init() => IsInitialized = true;
    }
}

namespace ZXing.Mobile
{
    public static class MobileBarcodeScanner
    {
        public static Application Application { get; private set; }
        public static void Initialize(Application application) => Application = application;
    }
}

namespace ZXing.Net.Mobile.Android
{
    public static class PermissionsHandler
    {
        /// <summary>
        /// Does nothing here; ZXing's real handler completes the scanner's pending permission
        /// request.
        /// </summary>
        public static void OnRequestPermissionsResult(int requestCode, string[] permissions, Permission[] grantResults) { }
    }
}
