/*
 * Gets a single location fix from Android's LocationManager and gives it to every caller waiting
 * at that moment. GetCurrentLocation checks permission, picks an enabled provider (network or
 * GPS), adds a TaskCompletionSource to a shared list under a Mutex, and starts updates on the main
 * thread. The nested listener sends the first fix to OnLocationChanged, which completes every
 * pending source, empties the list and stops updates. If the active provider is disabled,
 * OnProviderDisabled faults them all instead. The Mutex guards the list, which is shared between
 * callers and listener callbacks.
 */
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using Android.Content;
using Android.Content.PM;
using Android.Locations;
using CalmeTor.Core.Models;
using CalmeTor.Core.Services;
using CalmeTor.Core.Services.Exceptions;
using Java.Lang;
using Plugin.CurrentActivity;
using Exception = System.Exception;
using Location = CalmeTor.Core.Models.Location;

namespace CalmeTor.Droid.Services
{
    public class LocationService : AbstractLocationService
    {
        public override string LocationServiceName => "Standortdienste";

        protected string Provider { get; set; }

        public LocationService()
        {
            LocationManager =
                CrossCurrentActivity.Current.Activity.GetSystemService(Context.LocationService) as LocationManager;
            TaskCompletionSources = new List<TaskCompletionSource<Location>>();
            Mutex = new Mutex();
            // Network is the starting provider; the switch in GetCurrentLocation changes it, and
            // the last choice stays for later calls.
            Provider = LocationManager.NetworkProvider;
            Listener = new LocationListener(this);
        }

        protected ICollection<TaskCompletionSource<Location>> TaskCompletionSources { get; }
        protected LocationManager LocationManager { get; }
        protected Mutex Mutex { get; }
        protected LocationListener Listener { get; }

        public override async Task<Location> GetCurrentLocation()
        {
            // The `as` cast in the constructor leaves this null when the service is not a
            // LocationManager, and then callers get null rather than a location.
            if (LocationManager == null)
            {
                return null;
            }
            if (CrossCurrentActivity.Current.Activity is MainActivity mainActivity)
            {
                // Permission is requested only when the current activity is MainActivity; a denial
                // returns null rather than throwing.
                if (await mainActivity.RequestPermissionAsync(Android.Manifest.Permission.AccessFineLocation) == Permission.Denied)
                    return null;
            }

            if (LocationManager.IsProviderEnabled(Provider) == false)
            {
                // Switches from GPS to network, or from any other provider to GPS; if that one is
                // also disabled, the next check throws.
                Provider = (Provider == LocationManager.GpsProvider) ? LocationManager.NetworkProvider : LocationManager.GpsProvider;
            }

            if (LocationManager.IsProviderEnabled(Provider) == false)
            {
                throw new LocationServiceDisabledException();
            }

            // There is no await between WaitOne and ReleaseMutex, so the Mutex is released on the
            // thread that took it, as System.Threading.Mutex requires.
            Mutex.WaitOne();
            var locationRequest = new TaskCompletionSource<Location>();
            Xamarin.Forms.Device.BeginInvokeOnMainThread(() =>
            {
                try
                {
                    // The listener is registered on the main thread, where a looper exists, asking
                    // for updates at 2000 ms and 1 m minimums; a SecurityException faults only
                    // this call's source.
                    LocationManager.RequestLocationUpdates(Provider, 2000, 1, Listener);
                }
                catch (SecurityException)
                {
                    locationRequest.TrySetException(new LocationServiceDisabledException());
                }
            });

            // The Mutex is still held here, so a fix that arrives at once waits in
            // OnLocationChanged until this source is in the list.
            TaskCompletionSources.Add(locationRequest);
            Mutex.ReleaseMutex();
            // Waits for the first fix or a provider-disabled fault; there is no timeout.
            return await locationRequest.Task;
        }

        protected virtual void OnLocationChanged(Location location)
        {
            Mutex.WaitOne();
            foreach (TaskCompletionSource<Location> taskCompletionSource in TaskCompletionSources)
            {
                // TrySetResult skips sources that are already finished, such as one faulted by a
                // SecurityException.
                taskCompletionSource.TrySetResult(location);
            }

            TaskCompletionSources.Clear();
            // Removing updates after the first fix makes each request one-shot; the next call
            // registers the listener again.
            LocationManager.RemoveUpdates(Listener);
            Mutex.ReleaseMutex();
        }

        protected virtual void OnProviderDisabled()
        {
            Mutex.WaitOne();
            foreach (TaskCompletionSource<Location> taskCompletionSource in TaskCompletionSources)
            {
                taskCompletionSource.TrySetException(new LocationServiceDisabledException());
            }

            TaskCompletionSources.Clear();
            LocationManager.RemoveUpdates(Listener);
            Mutex.ReleaseMutex();
        }

        protected sealed class LocationListener : Object, ILocationListener
        {
            private readonly LocationService _parent;

            public LocationListener(LocationService parent)
            {
                _parent = parent;
            }

            public void OnLocationChanged(Android.Locations.Location location)
            {
                _parent.OnLocationChanged(new Location(location.Latitude, location.Longitude));
            }

            public void OnProviderDisabled(string provider)
            {
                // Pending requests fail only when the provider in use is disabled; other providers
                // are ignored.
                if (provider == _parent.Provider)
                    _parent.OnProviderDisabled();
            }

            public void OnProviderEnabled(string provider)
            {
            }

            public void OnStatusChanged(string provider, Availability status, Android.OS.Bundle extras)
            {
            }
        }
    }
}
