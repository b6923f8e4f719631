/*
 * Asks for camera or Bluetooth permissions through MainActivity's RequestPermissionAsync and
 * reports whether they were granted. If the current activity is not MainActivity, both methods
 * return false without asking.
 */
using System.Threading.Tasks;
using Android.Content.PM;
using CalmeTor.Core.Services;
using Plugin.CurrentActivity;

namespace CalmeTor.Droid.Services
{
    public class RequestPermissionService : IRequestPermissionService
    {
        public async Task<bool> RequestCameraAccess()
        {
            if (CrossCurrentActivity.Current.Activity is MainActivity mainActivity)
            {
                // Any result other than Denied counts as granted.
                if (await mainActivity.RequestPermissionAsync(Android.Manifest.Permission.Camera) == Permission.Denied) return false;
                return true;
            }
            return false;
        }

        public async Task<bool> RequestBluetoothAccess()
        {
            if (CrossCurrentActivity.Current.Activity is MainActivity mainActivity)
            {
                // The three Bluetooth permissions are requested one after another; the first
                // denial returns false, so the later ones are never requested.
                if (await mainActivity.RequestPermissionAsync(Android.Manifest.Permission.Bluetooth) == Permission.Denied) return false;
                if (await mainActivity.RequestPermissionAsync(Android.Manifest.Permission.BluetoothAdmin) == Permission.Denied) return false;
                if (await mainActivity.RequestPermissionAsync(Android.Manifest.Permission.BluetoothConnect) == Permission.Denied) return false;
                return true;
            }
            return false;
        }
    }
}
