/*
 * Signs the user in through OpenID Connect with IdentityModel's OidcClient and a platform browser,
 * then persists the identity claims and tokens through the options service. The name, subject id
 * and email share option keys with LicenseSystemService, which reads them for its license
 * requests. LoginAsync checks connectivity, runs the browser login and hands the result to
 * StoreUser. In refresh mode, StoreUser refuses a login for a different subject.
 */
using CalmeTor.Core.Models;
using CalmeTor.Core.Services;
using IdentityModel.OidcClient;
using Sentry;
using System;
using System.Net;
using System.Net.Http;
using System.Security.Claims;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Essentials;
using NetworkAccess = Xamarin.Essentials.NetworkAccess;
using IdentityModel.OidcClient.Browser;

namespace CalmeTor.Forms.Services
{
    public class LoginSsoService : ILoginSsoService
    {
        private readonly OidcClient _client;
        private readonly IOptionsService _optionsService;

        public string FirstName
        {
            get => _optionsService.GetOption(OptionIdentifiers.FirstName, true);
            set => _optionsService.SetOption(OptionIdentifiers.FirstName, value);
        }

        public string LastName
        {
            get => _optionsService.GetOption(OptionIdentifiers.LastName, true);
            set => _optionsService.SetOption(OptionIdentifiers.LastName, value);
        }

        public string SubjectId
        {
            get => _optionsService.GetOption(OptionIdentifiers.SubjectId, false);
            set => _optionsService.SetOption(OptionIdentifiers.SubjectId, value);
        }

        public string AccessToken
        {
            get => _optionsService.GetOption(OptionIdentifiers.AccessToken, false);
            set => _optionsService.SetOption(OptionIdentifiers.AccessToken, value);
        }

        public string IdentityToken
        {
            get => _optionsService.GetOption(OptionIdentifiers.IdentityToken, false);
            set => _optionsService.SetOption(OptionIdentifiers.IdentityToken, value);
        }

        public string RefreshToken
        {
            get => _optionsService.GetOption(OptionIdentifiers.RefreshToken, false);
            set => _optionsService.SetOption(OptionIdentifiers.RefreshToken, value);
        }

        public string EmailAddress
        {
            get => _optionsService.GetOption(OptionIdentifiers.EmailAddress, false);
            set => _optionsService.SetOption(OptionIdentifiers.EmailAddress, value);
        }

        public DateTime AccessTokenExpiration
        {
            get => _optionsService.GetOption(OptionIdentifiers.AccessTokenExpiration);
            set => _optionsService.SetOption(OptionIdentifiers.AccessTokenExpiration, value);
        }

        public LoginSsoService(IOptionsService optionsService)
        {
            _optionsService = optionsService;

            // Returns whatever IBrowser implementation the platform project registered with the
            // Xamarin DependencyService; OidcClient uses it to show the login page.
            IBrowser browser = DependencyService.Get<IBrowser>();

            // The profile and email scopes supply the given_name, family_name and email claims
            // that StoreUser reads. The redirect URI has to match the one registered with the
            // identity provider.
            var options = new OidcClientOptions
            {
                Authority = optionsService.GetOption(OptionIdentifiers.SsoAuthority),
                ClientId = "YOUR_CLIENT_ID",
                Scope = "openid profile email",
                RedirectUri = "xamarinformsclients://callback",
                Browser = browser,
                ResponseMode = OidcClientOptions.AuthorizeResponseMode.Redirect,
                BackchannelHandler = new HttpClientHandler()
            };

            _client = new OidcClient(options);
        }

        /// <summary>
        /// Returns false without starting a login when there is no full internet access. It also
        /// returns false, with a warning breadcrumb, when the OIDC result carries an error.
        /// Otherwise the result of StoreUser decides.
        /// </summary>
        public async Task<bool> LoginAsync(bool refresh = false)
        {
            // Check for internet connection
            var current = Connectivity.NetworkAccess;

            if (!current.Equals(NetworkAccess.Internet))
            {
                SentrySdk.AddBreadcrumb($"Error current != NetworkAccess.Internet", "Authenticate.LoginAsync", null, null, BreadcrumbLevel.Warning);

                return false;
            }

            var result = await _client.LoginAsync(new LoginRequest());

            if (result.Error != null)
            {
                SentrySdk.AddBreadcrumb($"Error Message:{result.Error}", "Authenticate.LoginAsync", null, null, BreadcrumbLevel.Warning);
                return false;
            }

            var success = StoreUser(result, refresh);

            return success;
        }

        /// <summary>
        /// With refresh set, the new sub claim and the stored SubjectId are both parsed as GUIDs
        /// and compared. A login by another account returns false and leaves every stored value
        /// unchanged, and a value not in GUID form makes the Guid constructor throw. Otherwise all
        /// fields are overwritten, and a missing claim stores null.
        /// </summary>
        public bool StoreUser(LoginResult loginResult, bool refresh = false)
        {
            var userFromForm = loginResult.User;

            var userSubjectId = GetClaimValue(userFromForm, "sub");
            
            if (refresh)
            {
                if (new Guid(userSubjectId) != new Guid(SubjectId))
                {
                    return false;
                }
            }

            SubjectId = GetClaimValue(userFromForm, "sub");
            FirstName = GetClaimValue(userFromForm, "given_name");
            LastName = GetClaimValue(userFromForm, "family_name");
            EmailAddress = GetClaimValue(userFromForm, "email");
            AccessToken = loginResult.AccessToken;
            IdentityToken = loginResult.IdentityToken;
            // A refresh token is present only when the provider issues one, so an empty string is
            // stored instead of null.
            RefreshToken = loginResult.RefreshToken ?? string.Empty;
            AccessTokenExpiration = loginResult.AccessTokenExpiration;

            return true;
        }

        /// <summary>
        /// Returns the value of the first claim of the given type, or null when the principal has
        /// none.
        /// </summary>
        private static string GetClaimValue(ClaimsPrincipal userPrincipal, string claimType)
        {
            var identity = userPrincipal.FindFirst(claimType);
            return identity?.Value;
        }
    }
}
