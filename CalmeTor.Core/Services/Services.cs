/*
 * Declares the service contracts that core code uses for platform features such as alerts,
 * licensing, paths, device data, permissions, location, external apps, telemetry and error
 * reports. It also adds an extension that shows a confidentiality alert before a mail is started.
 * An abstract location base adds a user-facing name for the device's location service, and an
 * exception signals that location services are switched off.
 */
using System;
using System.Threading.Tasks;
using System.Collections.Generic;
using CalmeTor.Core.Models;
using Sentry;

namespace CalmeTor.Core.Services
{
    public interface IAlertsService
    {
        void DisplayToast(string message);
        Task DisplayAlertAsync(string title, string message, string button);
        Task<bool> DisplayAlertAsync(string title, string message, string accept, string cancel);
        Task<string> Display(string title, string message, string firstButton, string secondButton, string cancel);
    }

    public interface ILocalisationService
    {
        bool IsLanguageChoiceAvailable { get; }
    }

    public interface ILoginSsoService
    {
        Task<bool> LoginAsync(bool refresh = false);
    }

    public interface ILicenseSystemService
    {
        string FirstName { get; }
        string LastName { get; }
        string EmailAddress { get; }
        string GarleLixLicenseCode { get; }
        string GetCurrentStatusDescription();
        bool IsSubscribed();
        bool IsUserHaveingNonDemoLicense();
        Task<bool> RequestLicenseUpdateAsync();
    }

    public interface IVersionService
    {
        string VersionString { get; }
    }

    public interface INumberPickerService
    {
        Task<decimal?> ShowNumberPicker(decimal initialValue, int digits, int decimals = 0, string title = null);
    }

    public interface ILocationService
    {
        Task<Location> GetCurrentLocation();
    }

    public interface IExternalApplicationsService
    {
        Task<bool> DialAsync(string phoneNumber);
        Task<bool> SendMailToAsync(string emailAddress);
        Task<bool> ShowOnMapTaskAsync(Patient patient);
        Task<bool> ShareFile(string path, string title, string contentType = null);
        Task<bool> OpenFileAsync(string path);
        Task<bool> OpenUriAsync(Uri uri);
    }

    public static class ExternalApplicationsServiceExtensions
    {
        /// <summary>Writes a mail to the address; first, unless switched off, a reminder of confidentiality.</summary>
        public static async Task SendMailWithHintAsync(this IExternalApplicationsService service, IOptionsService optionsService, IAlertsService alertsService, string email)
        {
            // The hint appears only while this option is on. The read uses the cached value, so a
            // change made through SetOption on the same options service takes effect at once.
            if (optionsService.GetOption(OptionIdentifiers.ShowEmailConfidentialityHint))
            {
                // Awaiting the alert means the mail app opens only after the user has closed the
                // hint.
                await alertsService.DisplayAlertAsync(Resources.Contacts.Mail,
                    "Bitte beachten Sie die Schweigepflicht: schreiben Sie keine Gesundheitsdaten in eine unverschlüsselte E-Mail.", Resources.General.Ok);
            }
            // The bool that SendMailToAsync returns is not passed on, so the caller doesn't learn
            // whether a mail app was opened.
            await service.SendMailToAsync(email);
        }
    }

    public interface IUptimeService
    {
        TimeSpan Uptime { get; }
    }

    public interface IPathsService
    {
        string GetDatabasePath(string databaseName);
        string GetFailedLoginAttemptsPath();
        string GetTelemetryIdPath();
        string SentryEventsPath { get; }
        string GarleLixQrCodePath { get; }
    }

    public interface IRequestPermissionService
    {
        Task<bool> RequestCameraAccess();
        Task<bool> RequestBluetoothAccess();
    }

    public interface IStartupService
    {
        void VerifySystemRequirements();
    }

    public interface IBarcodeService
    {
        /// <summary>Writes the text as a QR code picture (PNG) to the path.</summary>
        void CreateQrCode(string text, string path);
    }

    /// <summary>
    /// These are the network states that IDeviceService.NetworkAccess reports, from Unknown and
    /// None up to full Internet access.
    /// </summary>
    public enum NetworkAccess
    {
        Unknown,
        None,
        Local,
        ConstrainedInternet,
        Internet,
    }

    public interface IDeviceService
    {
        Task<Guid> GetDeviceId();
        string GetDeviceName();
        string GetDeviceType();
        string GetOSInfo();
        NetworkAccess NetworkAccess { get; }
    }

    public interface IReleaseNotesService
    {
        IList<ReleaseNote> GetReleaseNotes();
    }

    public interface ITelemetryIdService
    {
        string TelemetryId { get; }
        void ResetTelemetryId();
    }

    public interface IGarleLixAuthenticationService
    {
        bool CheckUserAuthentication(GarleLixOperationType operationType);
        Task Authenticate();
    }

    /// <summary>
    /// SendFeedback attaches the user's email and description to an event that was already
    /// reported, identified by its SentryId.
    /// </summary>
    public interface ISentryService
    {
        Task ShareDataWithMelveMex();
        void SendMelvemexDataToSentry();
        void SendFeedback(SentryId eventId, string email, string description);
    }
}

namespace CalmeTor.Core.Services
{
    /// <summary>
    /// Adds to ILocationService a name for the device's location service. Each platform subclass
    /// supplies both that name and GetCurrentLocation.
    /// </summary>
    public abstract class AbstractLocationService : ILocationService
    {
        /// <summary>The name of the device's location service, as the user knows it.</summary>
        public abstract string LocationServiceName { get; }

        public abstract Task<Location> GetCurrentLocation();
    }
}

namespace CalmeTor.Core.Services.Exceptions
{
    /// <summary>
    /// Thrown when location services are switched off. ContactListViewModelBase catches it in
    /// FilterAsync and shows its message in an alert.
    /// </summary>
    public class LocationServiceDisabledException : Exception
    {
        /// <summary>
        /// The message is fixed and is what the user sees in that alert.
        /// </summary>
        public LocationServiceDisabledException() : base("Die Standortdienste sind ausgeschaltet.")
        {
        }
    }
}
