/*
 * Maintains a client session with a relay server over HTTP. The static factories create or claim a
 * connection id under connections/{customerId}, and the instance then posts form-encoded messages
 * to connections/{customerId}/{connectionId}. The JSON reply to each post may carry pending
 * strings, and each one is raised through PacketReceived. This is why the background loop that
 * Open starts keeps posting empty messages to fetch incoming data. Close cancels that loop,
 * disposes the HTTP client and waits for the loop to end.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq.Expressions;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using MelveMex.Sync.Client.Data;
using MelveMex.Sync.Client.Exceptions;
using MelveMex.Sync.Common.Responses;
using Newtonsoft.Json;

namespace MelveMex.Sync.Client.Connection
{
    /// <summary>
    /// Owns its HttpClient whichever constructor made it, and both Close and Dispose dispose it.
    /// </summary>
    public class HttpConnection : IConnection, IDisposable
    {
        /// <summary>
        /// Retry budget for InitializeConnection: tries runs from 0 through 120, so up to 121
        /// requests are made with a 1000 ms delay between them, which is about two minutes of
        /// waiting for a free connection.
        /// </summary>
        private const int GetConnectionMaxTries = 120;
        private const int GetConnectionDelay = 1000;

        /// <summary>
        /// Open sets this and Close awaits it; the token source below is shared by Poll and Close,
        /// and cancelling it stops both the pending request and the delay between polls.
        /// </summary>
        private Task _pollingTask;
        private readonly CancellationTokenSource _pollingCancellationTokenSource = new CancellationTokenSource();

        protected HttpConnection(string baseUrl, string customerId, string connectionId, string role)
        {
            CustomerId = customerId;
            ConnectionId = connectionId;
            Role = role;
            HttpClient = new HttpClient
            {
                BaseAddress = new Uri(baseUrl)
            };
        }

        /// <summary>
        /// InitializeConnection uses this constructor so the connection takes over the client that
        /// already carried the handshake request.
        /// </summary>
        protected HttpConnection(HttpClient client, string customerId, string connectionId, string role)
        {
            CustomerId = customerId;
            ConnectionId = connectionId;
            Role = role;
            HttpClient = client;
        }

        protected HttpClient HttpClient { get; set; }

        public string CustomerId { get; }

        public string ConnectionId { get; }

        public string Role { get; }
        
        /// <summary>
        /// Milliseconds between polls; if left at 0, each poll follows the previous one with no
        /// pause.
        /// </summary>
        public int PollingInterval { get; set; }

        public event EventHandler<PacketReceivedEventArgs> PacketReceived;

        /// <summary>
        /// Returns at once while polling runs on the thread pool, so PacketReceived handlers for
        /// polled data run there too.
        /// </summary>
        public Task Open()
        {
            _pollingTask = Task.Run(Poll);
            return Task.CompletedTask;
        }

        public async Task SendDataAsync(string to, object data)
        {
            await SendDataAsync(to, data, CancellationToken.None);
        }

        public async Task SendDataAsync(string to, object data, CancellationToken cancellationToken)
        {
            string dataAsString = JsonConvert.SerializeObject(data);
            await SendDataAsync(to, dataAsString, cancellationToken);
        }

        public Task SendDataAsync(string to, string data)
        {
            return SendDataAsync(to, data, CancellationToken.None);
        }

        /// <summary>
        /// Every post also acts as a receive: the Data entries in the reply are raised in order
        /// before the method returns. A null to or null data is sent as an empty field.
        /// </summary>
        public async Task SendDataAsync(string to, string data, CancellationToken cancellationToken)
        {
            string path = $"connections/{CustomerId}/{ConnectionId}";
            var sendData = new Dictionary<string, string>
            {
                {"role", Role},
                {"to", to},
                {"data", data ?? string.Empty}
            };

            HttpContent content = MakeHttpContent(sendData);

            try
            {
                using HttpResponseMessage response = await HttpClient.PostAsync(path, content, cancellationToken);

                content.Dispose();

                if (response.IsSuccessStatusCode)
                {
                    string responseString = await response.Content.ReadAsStringAsync();
                    // The body is read twice: first as DataResponse for Status and the Data list,
                    // then, in the error case, as ErrorResponse for Code and Message.
                    var dataResponse = JsonConvert.DeserializeObject<DataResponse>(responseString);

                    switch (dataResponse.Status)
                    {
                        case ResponseStatus.Success:
                        {
                            foreach (string receivedData in dataResponse.Data)
                            {
                                PacketReceived?.Invoke(this, new PacketReceivedEventArgs(receivedData));
                            }
                            break;
                        }
                        case ResponseStatus.Error:
                        {
                            var errorResponse = JsonConvert.DeserializeObject<ErrorResponse>(responseString);
                            throw new ConnectionException($"Server sent an error {errorResponse.Code}: {errorResponse.Message}");
                        }
                        default:
                        {
                            throw new ConnectionException($"Invalid response status {dataResponse.Status}");
                        }
                    }
                }
                else
                {
                    // A non-2xx HTTP status is reported by its reason phrase only, and the body is
                    // not read.
                    throw new ConnectionException(response.ReasonPhrase);
                }
            }
            catch (WebException e)
            {
                // Transport failures are wrapped, while cancellation exceptions pass through
                // unwrapped.
                throw new ConnectionException("Could not send data", e);
            }
            catch (HttpRequestException e)
            {
                throw new ConnectionException("Could not send data", e);
            }
        }

        private static HttpContent MakeHttpContent(IDictionary<string, string> data)
        {
            // Builds an application/x-www-form-urlencoded body of key=value pairs joined by &; for
            // example, role a, a null to and data {} give role=a, to= and data=%7B%7D.
            var formEncBuilder = new StringBuilder();
            foreach (KeyValuePair<string, string> kvp in data)
            {
                if (formEncBuilder.Length != 0) formEncBuilder.Append("&");
                formEncBuilder.Append(UrlEncode(kvp.Key));
                formEncBuilder.Append("=");
                formEncBuilder.Append(UrlEncode(kvp.Value));
            }
            return new StringContent(formEncBuilder.ToString(), Encoding.UTF8, "application/x-www-form-urlencoded");
        }

        // https://stackoverflow.com/a/4471895/13199677
        private static string UrlEncode(string data)
        {
            if (data == null)
            {
                return string.Empty;
            }

            var escaped = new StringBuilder();
            // Escapes the text in chunks of 10000 characters. For 25000 characters lengthLimit is
            // 2, giving chunks 0–9999, 10000–19999 and the last 5000. For exactly 20000 characters
            // the third chunk is empty and adds nothing.
            var lengthLimit = data.Length / 10000;
            for (var i = 0; i <= lengthLimit; i++)
            {
                escaped.Append(Uri.EscapeDataString(i < lengthLimit ? data.Substring(10000 * i, 10000) : data.Substring(10000 * i)));
            }
            return escaped.ToString();
        }
        
        private async Task Poll()
        {
            try
            {
                // Each pass posts an empty message to collect queued data and then waits
                // PollingInterval. A ConnectionException from a poll ends the loop and faults the
                // task, so Close rethrows it when it awaits the task.
                while (!_pollingCancellationTokenSource.IsCancellationRequested)
                {
                    try
                    {
                        // HttpClient reports a timeout as TaskCanceledException, and the filter
                        // tells a timeout apart from a cancel requested by Close. A cancel from
                        // Close falls to the outer handler and ends the task quietly.
                        await SendDataAsync(null, null, _pollingCancellationTokenSource.Token);
                    }
                    catch (TaskCanceledException) when (!_pollingCancellationTokenSource.IsCancellationRequested)
                    {
                        // the request timed out: poll again
                    }
                    await Task.Delay(PollingInterval, _pollingCancellationTokenSource.Token);
                }
            }
            catch (TaskCanceledException)
            {
                // eh, whatever, who cares
            }
        }

        public async Task Close()
        {
            // Cancels first so the pending request and delay stop, then awaits the task so the
            // loop has finished before Close completes.
            _pollingCancellationTokenSource.Cancel();

            HttpClient.Dispose();
            
            if (_pollingTask != null)
            {
                await _pollingTask;
            }
        }

        /// <summary>
        /// Asks the server, by POST, for a new connection id for the customer.
        /// </summary>
        public static async Task<HttpConnection> CreateConnection(string baseUrl, string customerId, string role, CancellationToken cancellationToken = default(CancellationToken))
        {
            return await InitializeConnection(HttpMethod.Post, baseUrl, customerId, role, cancellationToken);
        }

        /// <summary>
        /// Asks, by GET, for an existing connection, retrying while the server answers
        /// NoConnection.
        /// </summary>
        public static async Task<HttpConnection> GetConnection(string baseUrl, string customerId, string role, CancellationToken cancellationToken = default(CancellationToken))
        {
            return await InitializeConnection(HttpMethod.Get, baseUrl, customerId, role, cancellationToken);
        }

        /// <summary>
        /// Makes no request: builds a connection for a known id with a new client and ignores the
        /// token. A call with three strings resolves to the async overload above instead.
        /// </summary>
        public static HttpConnection GetConnection(string baseUrl, string customerId, string connectionId, string role, CancellationToken cancellationToken = default(CancellationToken))
        {
            return new HttpConnection(baseUrl, customerId, connectionId, role);
        }

        protected static async Task<HttpConnection> InitializeConnection(HttpMethod method, string baseUrl, string customerId, string role, CancellationToken cancellationToken = default(CancellationToken))
        {
            // On success this client is handed to the returned connection; the connected flag
            // tells the finally block whether it still owns the client and must dispose it.
            var client = new HttpClient
            {
                BaseAddress = new Uri(baseUrl)
            };
            var path = $"connections/{customerId}";
            var connected = false;
            
            try
            {
                int tries = 0;
                while (true)
                {
                    // Creates a new request message on each pass, because HttpClient will not send
                    // the same HttpRequestMessage twice.
                    using var message = new HttpRequestMessage(method, path);
                    
                    using HttpResponseMessage response = await client.SendAsync(message, HttpCompletionOption.ResponseContentRead, cancellationToken);

                    if (!response.IsSuccessStatusCode)
                    {
                        throw new ConnectionException(response.ReasonPhrase);
                    }

                    string responseString = await response.Content.ReadAsStringAsync();

                    // Read first as the base Response to check Status, then again as
                    // ConnectionResponse or ErrorResponse for the fields of that case.
                    var responseData = JsonConvert.DeserializeObject<Response>(responseString);

                    if (responseData.Status == ResponseStatus.Success)
                    {
                        var connectionData = JsonConvert.DeserializeObject<ConnectionResponse>(responseString);

                        connected = true;
                        return new HttpConnection(client, customerId, connectionData.ConnectionId, role);
                    }
                    
                    var errorResponse = JsonConvert.DeserializeObject<ErrorResponse>(responseString);
                    // Any error other than NoConnection fails at once; NoConnection is retried
                    // until tries reaches 120.
                    if (errorResponse.Code != ErrorResponse.NoConnection || tries >= GetConnectionMaxTries)
                    {
                        throw new ConnectionException(errorResponse.Message);
                    }

                    // No connection available at this time, wait for a new one
                    cancellationToken.ThrowIfCancellationRequested();
                    await Task.Delay(GetConnectionDelay, cancellationToken);
                    tries++;
                }
            }
            catch (WebException e)
            {
                // Network, stream and JSON parse failures are wrapped, while cancellation passes
                // through unwrapped.
                throw new ConnectionException("Could not initialize a connection", e);
            }
            catch (HttpRequestException e)
            {
                throw new ConnectionException("Could not initialize a connection", e);
            }
            catch (IOException e)
            {
                throw new ConnectionException("Could not initialize a connection", e);
            }
            catch (JsonException e)
            {
                throw new ConnectionException("Could not initialize a connection", e);
            }
            finally
            {
                if (!connected)
                {
                    client.Dispose();
                }
            }
        }
        
        #region IDisposable Support
        
        /// <summary>
        /// Disposes the HttpClient and the polling token source; stopping and awaiting the loop is
        /// done by Close.
        /// </summary>
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        protected virtual void Dispose(bool disposing)
        {
            if (disposing)
            {
                HttpClient?.Dispose();
                _pollingCancellationTokenSource.Dispose();
            }
        }

        #endregion
    }
}
