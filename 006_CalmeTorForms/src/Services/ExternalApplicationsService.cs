/*
 * Hands work to other apps through Xamarin.Essentials' Launcher and Share: dialling, mail, maps,
 * sharing or opening a file, and opening any URI. Each method catches exceptions and reports
 * success as a bool, which is true only when the launch call completed without throwing. Callers
 * get no error detail.
 */
using System;
using System.Globalization;
using System.IO;
using System.Runtime.Serialization.Json;
using System.Threading.Tasks;

using CalmeTor.Core.Models;
using CalmeTor.Core.Services;

using Xamarin.Essentials;

using Xamarin.Forms;

using Device = Xamarin.Forms.Device;

namespace CalmeTor.Forms.Services
{
    public class ExternalApplicationsService : IExternalApplicationsService
    {
        public ExternalApplicationsService(IAlertsService alertsService)
        {
            AlertsService = alertsService;
        }

        protected IAlertsService AlertsService { get; }

        public async Task<bool> DialAsync(string phoneNumber)
        {
            try
            {
                // EscapeUriString escapes spaces but keeps characters such as +, so "+12 345"
                // becomes "tel:+12%20345".
                await Launcher.OpenAsync(new Uri("tel:" + Uri.EscapeUriString(phoneNumber)));
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }

        public async Task<bool> SendMailToAsync(string emailAddress)
        {
            try
            {
                // The address is appended without escaping.
                await Launcher.OpenAsync(new Uri("mailto:" + emailAddress));
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }


        public async Task<bool> ShowOnMapTaskAsync(Patient patient)
        {
            string searchTerm;
            // A postal address wins over coordinates, and a postal code or a city alone is enough.
            // The street is prefixed only when present: street "Main St 1", postal code "12345"
            // and an empty city give "Main St 1, 12345 ". With no address and no Location the
            // method returns false before launching anything.
            if (!string.IsNullOrWhiteSpace(patient.PostalCode) || !string.IsNullOrWhiteSpace(patient.City))
            {
                searchTerm = string.IsNullOrWhiteSpace(patient.Street)  
                    ? $"{patient.PostalCode ?? string.Empty} {patient.City ?? string.Empty}" 
                    : $"{patient.Street ?? string.Empty}, {patient.PostalCode ?? string.Empty} {patient.City ?? string.Empty}" ;
            }
            else if(patient.Location is var location && location != null)
            {
                // Invariant culture keeps the decimal point, so the result reads like "52.52,13.4"
                // even on locales that use a decimal comma.
                searchTerm = $"{location.Latitude.ToString(CultureInfo.InvariantCulture)},{location.Longitude.ToString(CultureInfo.InvariantCulture)}";
            }
            else
            {
                return false;
            }

            try
            {
                // iOS opens an Apple Maps query and other platforms a Google Maps query. The term
                // is data-escaped, so commas and spaces survive as part of the query value.
                await Launcher.OpenAsync(Device.RuntimePlatform == Device.iOS
                    ? new Uri("http://maps.apple.com?q=" + System.Uri.EscapeDataString(searchTerm))
                    : new Uri("http://maps.google.de/maps?q=" + System.Uri.EscapeDataString(searchTerm)));
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }

        public async Task<bool> ShareFile(string path, string title, string contentType = null)
        {
            try
            {
                // On iOS tablets the share sheet gets a zero-size anchor rectangle at x 0, y 20;
                // every other device passes Rectangle.Empty.
                var request = new ShareFileRequest
                {
                    File = new ShareFile(path, contentType),
                    Title = title,
                    PresentationSourceBounds =
                        DeviceInfo.Platform == DevicePlatform.iOS && DeviceInfo.Idiom == DeviceIdiom.Tablet
                            ? new System.Drawing.Rectangle(0, 20, 0, 0)
                            : System.Drawing.Rectangle.Empty
                };

                await Share.RequestAsync(request);

                return true;
            }
            catch
            {
                return false;
            }
        }

        public async Task<bool> OpenFileAsync(string path)
        {
            try
            {
                // The file is handed to the launcher, which opens it with whichever app the
                // operating system picks for it.
                var request = new OpenFileRequest
                {
                    File = new ReadOnlyFile(path)
                };
                await Launcher.OpenAsync(request);

                return true;
            }
            catch
            {
                return false;
            }
        }

        public async Task<bool> OpenUriAsync(Uri uri)
        {
            try
            {
                await Launcher.OpenAsync(uri);

                return true;
            }
            catch
            {
                return false;
            }
        }
    }
}
