/*
 * Base for the REST clients: it sends JSON POST and GET requests to a base URL on HttpClients from
 * the factory and turns responses into typed results or exceptions. The bearer token, the
 * credentials and the retry counter are static, so every client instance shares them.
 * ExecuteQueryAsync applies the timeout and token and runs the request; when
 * GetResponseOrRaiseException turns a 401 into UnauthorizedAccessException, it logs in again with
 * the stored credentials and repeats the request. BaseUrl and RequestTimeoutInSeconds must be set
 * before clients are created and used.
 */
using Microsoft.Extensions.Logging;
using Newtonsoft.Json;
using SyncServer.Contracts.Dtos;
using System;
using System.IdentityModel.Tokens.Jwt;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text;
using System.Threading;
using System.Threading.Tasks;

namespace SyncServer.Contracts.Rest
{
    public abstract class RestClientBase
    {
        #region P R I V A T E
        /// <summary>
        /// Set by DoLoginAsync and cleared by ResetAuthentication; one login authenticates every
        /// client.
        /// </summary>
        private static string _bearerToken;
        private static Guid _userId;
        private static Guid _registrationToken;

        private readonly string _baseUrl; // The base URL of the service to connect the rest service.
        protected readonly ILogger<RestClientBase> _logger;
        private readonly IHttpClientFactory _httpClientFactory;
        private readonly CancellationTokenSource _cancellationTokenSource;

        private const int MAX_LOGIN_RETRY = 3;
        /// <summary>
        /// Starts at 0 and reaches 3 only through ResetLoginRetry after a successful query, so a
        /// 401 before any success is rethrown without a new login.
        /// </summary>
        private static int _loginRetry;

        #endregion P R I V A T E

        #region P U B L I C

        /// <summary>
        /// Sent as IdentityToken with every login request.
        /// </summary>
        public static string OpenIdToken { get; set; }


        public static string BaseUrl { get; set; }
        /// <summary>
        /// Must be positive before the first request, since HttpClient rejects a zero or negative
        /// timeout.
        /// </summary>
        public static int RequestTimeoutInSeconds { get; set; }

        /// <summary>
        /// Subclasses pass the static BaseUrl, so each instance keeps the value that was current
        /// when it was constructed.
        /// </summary>
        public RestClientBase(string baseUrl, ILogger<RestClientBase> logger, IHttpClientFactory httpClientFactory)
        {
            _baseUrl = baseUrl;
            _logger = logger;
            _httpClientFactory = httpClientFactory;
            _cancellationTokenSource = new CancellationTokenSource();
        }

        #endregion P U B L I C

        #region PROTECTED
        /// <summary>
        /// Serializes the body once and reuses that content if the request is repeated after a new
        /// login. Failures are logged with the full URL and rethrown.
        /// </summary>
        protected async Task<TResult> PostAsync<TRequestBody, TResult>(string uri, TRequestBody requestBody)
        {
            StringContent stringContent;
            string requestUri = _baseUrl + uri;
            try
            {
                var jsonString = JsonConvert.SerializeObject(requestBody);
                stringContent = new StringContent(jsonString, Encoding.UTF8, "application/json");
                _logger?.LogDebug("POST {RequestUri}", requestUri);

                return await ExecuteQueryAsync<TResult>(async httpClient =>
                    {
                        using (var response = await httpClient.PostAsync(requestUri, stringContent, _cancellationTokenSource.Token).ConfigureAwait(false))
                        {
                            return await GetResponseOrRaiseException<TResult>(response);
                        }
                    });
            }
            catch (Exception ex)
            {
                _logger?.LogError(ex, "HTTP POST Fehler: {Request}", "POST " + requestUri + ": " + ex.Message + ".");
                throw;
            }
        }

        /// <summary>
        /// Appends path parameters joined by slashes, e.g. "Rights/GetDevices" plus one id becomes
        /// base + "Rights/GetDevices/&lt;id&gt;"; the log shows the URL without the parameters.
        /// </summary>
        protected async Task<TResult> GetAsync<TResult>(string uri, params string[] uriParameters)
        {
            string requestUri = _baseUrl + uri;
            try
            {
                requestUri = BuildGetParameters(uriParameters, requestUri);
                _logger?.LogDebug("GET {RequestUri}", _baseUrl + uri);

                return await ExecuteQueryAsync(async httpClient => await GetResponseOrRaiseException<TResult>(await httpClient.GetAsync(requestUri, _cancellationTokenSource.Token).ConfigureAwait(false)));
            }
            catch (Exception ex)
            {
                _logger?.LogError(ex, "HTTP GET Fehler: {Request}", "GET " + _baseUrl + uri + ": " + ex.Message + ".");
                throw;
            }
        }

        /// <summary>
        /// An empty array adds nothing; empty entries still add slashes, e.g. ["a", ""] appends
        /// "/a/".
        /// </summary>
        private static string BuildGetParameters(string[] uriParameters, string requestUri)
        {
            var parameters = string.Join("/", uriParameters);
            if (!string.IsNullOrEmpty(parameters))
            {
                requestUri += "/" + parameters;
            }
            return requestUri;
        }

        private async Task<TResult> ExecuteQueryAsync<TResult>(Func<HttpClient, Task<TResult>> query)
        {
            var httpClient = _httpClientFactory.CreateClient();

            try
            {
                SetTimeoutAndAuthentication(httpClient);

                var result = await query(httpClient);

                ResetLoginRetry();

                return result;
            }
            catch (UnauthorizedAccessException)
            {
                // Example after a success (counter 3): the first 401 drops it to 2 and logs in,
                // the second drops it to 1 and logs in again, and the third drops it to 0 and is
                // rethrown.
                if (--_loginRetry > 0)
                {
                    // The login runs its own successful query, which resets the counter to 3;
                    // restoring the saved value keeps retries bounded.
                    int loginRetry = _loginRetry;
                    await DoLoginAsync();
                    _loginRetry = loginRetry;
                    return await ExecuteQueryAsync(query);
                }
                throw;
            }
        }

        private static void ResetLoginRetry()
        {
            _loginRetry = MAX_LOGIN_RETRY;
        }

        /// <summary>
        /// Maps failures: a 401 becomes UnauthorizedAccessException for the retry logic; a JSON
        /// error body supplies ErrorResponse.Message; otherwise the raw body is used, e.g. 404 with
        /// body "gone" gives "NotFound: gone".
        /// </summary>
        public static async Task<TResult> GetResponseOrRaiseException<TResult>(HttpResponseMessage response)
        {
            try
            {
                var responseBody = await response.Content.ReadAsStringAsync();
                if (!response.IsSuccessStatusCode)
                {
                    if (response.StatusCode == HttpStatusCode.Unauthorized)
                    {
                        throw new UnauthorizedAccessException();
                    }

                    if (response.Content.Headers.ContentType?.MediaType == "application/json") {
                        var exceptionResponded = JsonConvert.DeserializeObject<ErrorResponse>(responseBody);
                        throw new HttpRequestException($"{response.StatusCode}: {exceptionResponded?.Message}");
                    }

                    throw new HttpRequestException($"{response.StatusCode}: {responseBody}");
                }

                // String results are the raw body without JSON parsing, which is how DoLoginAsync
                // receives the token.
                if (typeof(TResult) == typeof(string))
                {
                    return (TResult)Convert.ChangeType(responseBody, typeof(TResult));
                }

                return JsonConvert.DeserializeObject<TResult>(responseBody);
            }
            catch (UnauthorizedAccessException)
            {
                // Both exception types pass through unchanged; any other error, such as invalid
                // JSON, is wrapped in a general Exception.
                throw;
            }
            catch (HttpRequestException)
            {
                throw;
            }
            catch (Exception e)
            {
                throw new Exception("Fehler bei HttpResponseMessage parsen.", e);
            }
        }
        #endregion PROTECTED

        #region INTERNAL
        /// <summary>
        /// Clears only the token; the stored credentials stay for a later re-login.
        /// </summary>
        public static void ResetAuthentication()
        {
            _bearerToken = null;
        }

        public bool IsAuthenticated()
        {
            return IsJwtTokenExpirationOk(_bearerToken);
        }

        /// <summary>
        /// True only for a parseable JWT that expires more than 30 seconds from now; a token
        /// expiring in 20 seconds counts as expired, and blank or malformed input gives false.
        /// </summary>
        public static bool IsJwtTokenExpirationOk(string jwtToken)
        {
            if (string.IsNullOrWhiteSpace(jwtToken))
            {
                return false;
            }

            try
            {
                var jwtSecurityToken = new JwtSecurityToken(jwtToken);
                return jwtSecurityToken.ValidTo > DateTime.UtcNow.AddSeconds(30);
            }
            catch (Exception)
            {
                return false;
            }
        }

        /// <summary>
        /// Returns at once while the token is valid, keeping the old credentials. registrationToken
        /// must be Guid-formatted, or new Guid throws FormatException.
        /// </summary>
        public async Task LoginAsync(Guid userId, string registrationToken)
        {
            if (IsAuthenticated())
            {
                return;
            }

            _userId = userId;
            _registrationToken = new Guid(registrationToken);

            await DoLoginAsync();
        }

        /// <summary>
        /// Posts to "Authentication" and keeps the raw response body as the shared bearer token; on
        /// failure the previous token stays.
        /// </summary>
        private async Task DoLoginAsync()
        {
            _bearerToken = await PostAsync<Login, string>("Authentication", new Login() { UserId = _userId, Token = _registrationToken, IdentityToken = OpenIdToken });
        }
        #endregion INTERNAL

        #region H E L P E R

        /// <summary>
        /// Applied on every request because each call gets a new client; with no token, no
        /// Authorization header is sent.
        /// </summary>
        private static void SetTimeoutAndAuthentication(HttpClient httpClient)
        {
            if (httpClient.Timeout.TotalSeconds != RequestTimeoutInSeconds)
            {
                httpClient.Timeout = TimeSpan.FromSeconds(RequestTimeoutInSeconds);
            }

            if (!string.IsNullOrWhiteSpace(_bearerToken))
            {
                httpClient.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", _bearerToken);
            }
        }

        #endregion H E L P E R
    }
}
