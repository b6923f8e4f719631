/*
 * Keeps the app's license state and checks it against a license web service. Status, code, names
 * and counter dates are not held in fields but read and written through the options service on
 * each property access. The names and subject id share option keys with LoginSsoService, so the
 * check request uses the data stored at sign-in. RequestLicenseUpdateAsync sends a check request;
 * when the server reports an invalid license code it opens a popup and retries as a validate
 * request, and a success stores the returned type and code. IsUpdateFromServerRequired decides
 * from the stored status and a day counter whether such a request is due.
 */
using CalmeTor.Core.Models;
using CalmeTor.Core.Services;
using CalmeTor.Core.Util;
using CalmeTor.Core.ViewModels;
using MvvmCross.Navigation;
using MvvmCross.ViewModels;
using Newtonsoft.Json;
using Sentry;
using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Http;
using System.Threading.Tasks;
using Xamarin.Essentials;
using NetworkAccess = Xamarin.Essentials.NetworkAccess;

namespace CalmeTor.Forms.Services
{
    public class LicenseSystemService : ILicenseSystemService
    {
        /// <summary>
        /// Read from the options on each use; the check and validate paths are appended directly,
        /// so the value needs its own trailing slash to form a separate path segment.
        /// </summary>
        private string LicenseServiceBaseUri => _optionsService.GetOption(OptionIdentifiers.LicenseServiceBaseUri);

        /// <summary>
        /// Created lazily by GetClient and then shared by all requests of this instance, including
        /// IsServerReachableAsync.
        /// </summary>
        private HttpClient _client;
        private HttpClientHandler _clientHandler;

        private readonly IOptionsService _optionsService;
        private IMvxNavigationService NavigationService { get; }

        public LicenseSystemService(IOptionsService optionsService, IMvxNavigationService navigationService)
        {
            _optionsService = optionsService;
            NavigationService = navigationService;
        }
        
        /// <summary>
        /// Maps the stored status through the helper on each call, so a change made by
        /// StoreLicenseStatus shows on the next call.
        /// </summary>
        public string GetCurrentStatusDescription()
        {
            return GarleLixLicenseTypeHelper.GetDescription(GarleLixLicenseStatus);
        }

        /// <summary>
        /// Opens the license info view as a popover, pre-filled with the stored names and license
        /// code, and waits for the view model's result; the caller treats a null result as the user
        /// giving no data.
        /// </summary>
        public async Task<LicenseInfoRequestFields> ShowLicenseInformationPopup()
        {
            var info = await NavigationService.Navigate<LicenseInfoViewModel, LicenseInfoRequestFields, LicenseInfoRequestFields>(
                new LicenseInfoRequestFields
                {
                    FirstName = FirstName,
                    LastName = LastName,
                    LicenseCode = GarleLixLicenseCode
                }, new MvxBundle(new Dictionary<string, string>
                {
                    { "mode", "popover" }
                }));

            return info;
        }

        /// <summary>
        /// Returns true only when a response was successful and its license was stored. A 404 whose
        /// problem type is Invalid_License_Code triggers the popup and a validate request with the
        /// entered data. Every other status, a cancelled popup, no internet access or any exception
        /// ends in false; exceptions include a timeout, bad JSON, a missing key or a null subject
        /// id during escaping.
        /// </summary>
        public async Task<bool> RequestLicenseUpdateAsync()
        {
            if (!IsInternetConnectionAvilable())
            {
                return false;
            }

            try
            {
                // The first attempt sends only the stored subject id and names, without a license
                // code, to the check path.
                var requestUri = ConstructUri(SubjectId,FirstName, LastName);

                var client = GetClient();
                using var response = await client.GetAsync(requestUri);

                if (response.IsSuccessStatusCode)
                {
                    await StoreLicenseInformation(response.Content);

                    return true;
                }

                // Only a 404 is inspected further; its body must be a JSON object with a type
                // member, otherwise GetProblemType throws and the catch returns false.
                if (response.StatusCode.Equals(HttpStatusCode.NotFound))
                {
                    var problemType = await GetProblemType(response.Content);
                    if (problemType.Equals("Invalid_License_Code"))
                    {
                        var info = await ShowLicenseInformationPopup();
                        if (info != null)
                        {
                            // Arguments follow the overload's order of lastName, then firstName;
                            // the overload writes them to the stored names only if the server
                            // accepts them.
                            var result =
                                await RequestLicenseUpdateAsync(info.LastName, info.FirstName, info.LicenseCode);

                            return result;
                        }
                    }
                }
            }
            catch
            {
                return false;
            }

            return false;
        }
        
        /// <summary>
        /// Sends a validate request with the code and names the user entered. FirstName and
        /// LastName are persisted only after a successful status, so a rejected attempt leaves the
        /// stored names as they were.
        /// </summary>
        private async Task<bool> RequestLicenseUpdateAsync(string lastName, string firstName, string licenseCode)
        {
            if (!IsInternetConnectionAvilable())
            {
                return false;
            }

            try
            {
                var requestUri = ConstructUri(SubjectId, licenseCode, firstName, lastName);

                var client = GetClient();
                using var response = await client.GetAsync(requestUri);

                if (response.IsSuccessStatusCode)
                {
                    FirstName = firstName;
                    LastName = lastName;

                    await StoreLicenseInformation(response.Content);

                    return true;
                }
            }
            catch
            {
                return false;
            }

            return false;
        }

        #region auxilliary methods

        /// <summary>
        /// The body is read once and parsed twice. The status is stored before the code, so if
        /// license_code is missing, the status has already been written when the lookup throws.
        /// </summary>
        private async Task StoreLicenseInformation(HttpContent httpContent)
        {
            var content = await httpContent.ReadAsStringAsync();

            StoreLicenseStatus(GarleLixLicenseTypeHelper.GetEnumValue(GetLicenseTypeFromJsonString(content)));
            StoreLicenseCode(GetLicenseCodeFromJsonString(content));
        }

        /// <summary>
        /// Expects a flat JSON object of string values and returns its type member; a missing
        /// member throws KeyNotFoundException.
        /// </summary>
        private async Task<string> GetProblemType(HttpContent httpContent)
        {
            var content = await httpContent.ReadAsStringAsync();

            var problem = JsonConvert.DeserializeObject<Dictionary<string, string>>(content);

            return problem["type"];
        }

        /// <summary>
        /// Counts whole days from today to the valid-to date. For example, a valid-to date of 31
        /// Dec and today 29 Dec gives 2, and any day on or after valid-to gives 0 or less.
        /// Recording today's date lets IsUpdateFromServerRequired skip the recount for the rest of
        /// the day.
        /// </summary>
        private void UpdateCounter()
        {
            LicenseCounter = (LicenseCounterValidToDate.Date - DateTime.Now.Date).Days;
            LicenseCounterLastUpdateDate = DateTime.Now.Date;
        }

        /// <summary>
        /// Parses the whole body again for the single license_type member; a missing member throws.
        /// </summary>
        private static string GetLicenseTypeFromJsonString(string content)
        {
            var license = JsonConvert.DeserializeObject<Dictionary<string, string>>(content);
            
            return license["license_type"];
        }

        private static string GetLicenseCodeFromJsonString(string content)
        {
            var license = JsonConvert.DeserializeObject<Dictionary<string, string>>(content);
            
            return license["license_code"];
        }

        private string ConstructUri(string subId, string fName, string lName)
        {
            // Each value is escaped so spaces, ampersands and similar characters stay inside their
            // query parameter, e.g. "a b&c" becomes "a%20b%26c"; a null value makes
            // EscapeDataString throw.
            subId = Uri.EscapeDataString(subId);
            fName = Uri.EscapeDataString(fName);
            lName = Uri.EscapeDataString(lName);

            return $"{LicenseServiceBaseUri}check?subject_id={subId}&first_name={fName}&last_name={lName}&product=de.melvemex.garlelix";
        }

        /// <summary>
        /// Same escaping as the check overload, but it targets the validate path and adds the
        /// license code entered in the popup.
        /// </summary>
        private string ConstructUri(string subId, string licenseCode, string fName, string lName)
        {
            subId = Uri.EscapeDataString(subId);
            licenseCode = Uri.EscapeDataString(licenseCode);
            fName = Uri.EscapeDataString(fName);
            lName = Uri.EscapeDataString(lName);

            return $"{LicenseServiceBaseUri}validate?subject_id={subId}&first_name={fName}&last_name={lName}&license_code={licenseCode}";
        }

        /// <summary>
        /// Builds a single client on first use. Requests taking longer than five seconds are
        /// cancelled and surface as exceptions, which the callers turn into false.
        /// </summary>
        private HttpClient GetClient()
        {
            if (_client != null)
            {
                return _client;
            }

            _clientHandler = new HttpClientHandler();

            _client = new HttpClient(_clientHandler)
            {
                Timeout = TimeSpan.FromSeconds(5)
            };
            
            return _client;
        }

        /// <summary>
        /// Only full internet access counts; constrained, local-only, absent or unknown access
        /// returns false.
        /// </summary>
        private static bool IsInternetConnectionAvilable()
        {
            var current = Connectivity.NetworkAccess;

            return current.Equals(NetworkAccess.Internet);
        }

        #endregion

        #region license

        /// <summary>
        /// Like the other license properties, the value lives in the options service rather than in
        /// this object, and the private setter means only this class changes it.
        /// </summary>
        public GarleLixLicenseType GarleLixLicenseStatus
        {
            get => _optionsService.GetOption<GarleLixLicenseType>(OptionIdentifiers.GarleLixLicenseStatus, true);
            private set => _optionsService.SetOption(OptionIdentifiers.GarleLixLicenseStatus, value);
        }
        
        public string FirstName
        {
            get => _optionsService.GetOption(OptionIdentifiers.FirstName, true);
            private set => _optionsService.SetOption(OptionIdentifiers.FirstName, value);
        }

        public string LastName
        {
            get => _optionsService.GetOption(OptionIdentifiers.LastName, true);
            private set => _optionsService.SetOption(OptionIdentifiers.LastName, value);
        }

        public string SubjectId
        {
            get => _optionsService.GetOption(OptionIdentifiers.SubjectId, false);
            private set => _optionsService.SetOption(OptionIdentifiers.SubjectId, value);
        }

        public string EmailAddress
        {
            get => _optionsService.GetOption(OptionIdentifiers.EmailAddress, false);
            private set => _optionsService.SetOption(OptionIdentifiers.EmailAddress, value);
        }

        public string GarleLixLicenseCode
        {
            get => _optionsService.GetOption(OptionIdentifiers.GarleLixLicenseCode, true);
            private set => _optionsService.SetOption(OptionIdentifiers.GarleLixLicenseCode, value);
        }

        /// <summary>
        /// Days left until LicenseCounterValidToDate as of LicenseCounterLastUpdateDate; written by
        /// UpdateCounter and reset to 0 by ResetGarleLixLicense.
        /// </summary>
        private int LicenseCounter
        {
            get => _optionsService.GetOption(OptionIdentifiers.LicenseCounter);
            set => _optionsService.SetOption(OptionIdentifiers.LicenseCounter, value);
        }

        private DateTime LicenseCounterValidToDate
        {
            get => _optionsService.GetOption(OptionIdentifiers.LicenseCounterValidToDate);
            set => _optionsService.SetOption(OptionIdentifiers.LicenseCounterValidToDate, value);
        }

        private DateTime LicenseCounterLastUpdateDate
        {
            get => _optionsService.GetOption(OptionIdentifiers.LicenseCounterLastUpdateDate);
            set => _optionsService.SetOption(OptionIdentifiers.LicenseCounterLastUpdateDate, value);
        }

        public bool IsUndefined()
        {
            return GarleLixLicenseStatus == GarleLixLicenseType.Undefined;
        }

        public bool IsDemo()
        {
            return GarleLixLicenseStatus.Equals(GarleLixLicenseType.Demo);
        }

        public bool IsLicensed()
        {
            return GarleLixLicenseStatus == GarleLixLicenseType.Licensed;
        }

        public bool IsSubscribed()
        {
            return GarleLixLicenseStatus == GarleLixLicenseType.Subscribed;
        }

        public bool IsTeamMember()
        {
            return GarleLixLicenseStatus == GarleLixLicenseType.Team;
        }

        public bool IsRetired()
        {
            return GarleLixLicenseStatus == GarleLixLicenseType.Retired;
        }

        public bool IsQuit()
        {
            return GarleLixLicenseStatus == GarleLixLicenseType.Quit;
        }

        /// <summary>
        /// True for every status other than Undefined and Demo, including Retired and Quit.
        /// </summary>
        public bool IsUserHaveingNonDemoLicense()
        {
            return GarleLixLicenseStatus != GarleLixLicenseType.Undefined
                   && GarleLixLicenseStatus != GarleLixLicenseType.Demo;
        }

        /// <summary>
        /// Undefined and Demo never need the server, while Licensed, Retired and Quit always do.
        /// Subscribed and Team depend on the counter, which is refreshed at most once per calendar
        /// day. With a valid-to date of 31 Dec, the counter is 1 on 30 Dec (no update) and 0 on 31
        /// Dec (update). Any other status returns false.
        /// </summary>
        public bool IsUpdateFromServerRequired()
        {
            if (IsUndefined() || IsDemo())
            {
                return false;
            }

            if (IsLicensed() || IsRetired() || IsQuit())
            {
                return true;
            }

            if (!(IsSubscribed() || IsTeamMember())) return false;
            if (!DateTime.Now.Date.Equals(LicenseCounterLastUpdateDate.Date))
            {
                UpdateCounter();
            }

            return LicenseCounter <= 0;
        }

        /// <summary>
        /// Any HTTP response, whatever its status code, counts as reachable; only an exception such
        /// as a timeout or a failed connection yields false.
        /// </summary>
        public async Task<bool> IsServerReachableAsync()
        {
            try
            {
                var client = GetClient();
                using var response = await client.GetAsync("https://www.portal.example");
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }

        /// <summary>
        /// Subscribed and Team also get a valid-to date of 31 Dec of the current year, which
        /// UpdateCounter counts down to; other statuses leave that date as it was. Each change is
        /// logged as a Sentry breadcrumb.
        /// </summary>
        public void StoreLicenseStatus(GarleLixLicenseType licenseType)
        {
            GarleLixLicenseStatus = licenseType;

            if (licenseType == GarleLixLicenseType.Subscribed
                || licenseType == GarleLixLicenseType.Team)
            {
                LicenseCounterValidToDate = new DateTime(DateTime.Now.Year, 12,31);
            }

            SentrySdk.AddBreadcrumb($"StoreLicenseStatus: {licenseType.ToString()}", "LicenseSystemService");
        }

        private void StoreLicenseCode(string licenseCode)
        {
            GarleLixLicenseCode = licenseCode;
        }

        /// <summary>
        /// Goes through StoreLicenseStatus so the reset is logged too; LicenseCounterValidToDate
        /// and LicenseCounterLastUpdateDate keep their values.
        /// </summary>
        public void ResetGarleLixLicense()
        {
            StoreLicenseStatus(GarleLixLicenseType.Undefined);
            StoreLicenseCode(string.Empty);
            FirstName = string.Empty;
            LastName = string.Empty;
            SubjectId = string.Empty;
            EmailAddress = string.Empty;
            LicenseCounter = 0;
        }

        #endregion
    }
}
