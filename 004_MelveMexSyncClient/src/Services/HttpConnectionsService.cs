/*
 * Picks a relay base URL and opens HttpConnection instances through it. GetBaseUrl starts from the
 * URL list stored by IUrlListService and falls back to the built-in DefaultUrlList when none is
 * stored, the stored one cannot be parsed, or it is older. It then asks the list URLs, in random
 * order, for a fresh list, adopts and stores a newer one, and returns a random host. Each public
 * method resolves the base URL anew before creating or getting a connection, then sets its polling
 * interval to 1000.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using MelveMex.Sync.Client.Connection;
using MelveMex.Sync.Client.Util;
using Newtonsoft.Json;

namespace MelveMex.Sync.Client.Services
{
    public sealed class HttpConnectionsService : IConnectionsService
    {
        private static readonly UrlList DefaultUrlList = new UrlList {
            Timestamp = "20201201000000",
            Urls = new[] {
                "https://www.urllist-one.example/appurllist.php",
                "https://cloudservices.urllist-two.example/appurllist.php"
            },
            Hosts = new[] {
                "https://www.relay-host.example/appsync"
            },
        };

        private readonly IUrlListService _urlListService;

        /// <summary>
        /// JSON shape of a URL list: Urls are where newer lists are fetched from, and Hosts are the
        /// relay bases that connections use.
        /// </summary>
        private class UrlList
        {
            [JsonProperty("timestamp")]
            public string Timestamp { get; set; }

            [JsonProperty("urls")]
            public IEnumerable<string> Urls { get; set; }

            [JsonProperty("hosts")]
            public IEnumerable<string> Hosts { get; set; }
        }

        public HttpConnectionsService(IUrlListService urlListService)
        {
            _urlListService = urlListService;
        }

        public async Task<IConnection> CreateConnection(
            string customerId,
            string role,
            CancellationToken cancellationToken = default)
        {
            var baseUrl = await GetBaseUrl(cancellationToken);
            var connection = await HttpConnection.CreateConnection(baseUrl, customerId, role, cancellationToken);
            connection.PollingInterval = 1000;
            return connection;
        }

        public async Task<IConnection> GetConnection(
            string customerId,
            string role,
            CancellationToken cancellationToken = default)
        {
            var baseUrl = await GetBaseUrl(cancellationToken);
            var connection = await HttpConnection.GetConnection(baseUrl, customerId, role, cancellationToken);
            connection.PollingInterval = 1000;
            return connection;
        }

        public async Task<IConnection> GetConnection(
            string customerId,
            string connectionId,
            string role,
            CancellationToken cancellationToken = default)
        {
            var baseUrl = await GetBaseUrl(cancellationToken);
            var connection = HttpConnection.GetConnection(baseUrl, customerId, connectionId, role, cancellationToken);
            connection.PollingInterval = 1000;
            return connection;
        }

        private async Task<string> GetBaseUrl(CancellationToken cancellationToken = default)
        {
            UrlList urlListToUse;
            try {
                var storedUrlList = _urlListService.UrlList;
                urlListToUse = storedUrlList is null ? DefaultUrlList : JsonConvert.DeserializeObject<UrlList>(storedUrlList);
                // Timestamps are compared as ordinal strings, which orders fixed-width digit
                // stamps chronologically; a stored list older than the built-in one is discarded.
                if (string.Compare(DefaultUrlList.Timestamp, urlListToUse.Timestamp, StringComparison.Ordinal) > 0)
                    urlListToUse = DefaultUrlList;
            } catch (JsonException) {
                urlListToUse = DefaultUrlList;
            }

            using var client = new HttpClient();
            // Candidates are tried in random order, and the loop stops at the first successful,
            // parseable response, whether or not it is newer. Failures move on to the next URL.
            foreach (var url in EnumerableExtensions.Shuffle(urlListToUse.Urls)) {
                try {
                    using var response = await client.GetAsync(url, cancellationToken);
                    if (!response.IsSuccessStatusCode)
                        continue;

                    var newUrlListRaw = await response.Content.ReadAsStringAsync();
                    var newUrlList = JsonConvert.DeserializeObject<UrlList>(newUrlListRaw);
                    if (string.Compare(newUrlList.Timestamp, urlListToUse.Timestamp, StringComparison.Ordinal) > 0) {
                        urlListToUse = newUrlList;
                        // The raw response text is what gets stored, so the next call parses it as
                        // the stored list.
                        _urlListService.UrlList = newUrlListRaw;
                    }

                    break;
                } catch (JsonException) {
                } catch (WebException) {
                } catch (HttpRequestException) {
                } catch (IOException) {
                }

                // Reached only after a caught error, so cancellation stops the search between
                // failing URLs.
                cancellationToken.ThrowIfCancellationRequested();
            }

            // If no fetch succeeded, the host comes from the stored or default list. A trailing
            // slash is added so the result always ends in "/".
            var baseUrl = urlListToUse.Hosts.PickRandom();
            if (!baseUrl.EndsWith("/"))
                baseUrl += "/";
            return baseUrl;
        }
    }
}
