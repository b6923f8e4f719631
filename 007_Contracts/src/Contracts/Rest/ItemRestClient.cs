/*
 * Client for items: it posts item queries and item uploads through RestClientBase, which handles
 * authentication and errors.
 */
using Microsoft.Extensions.Logging;
using SyncServer.Contracts.Dtos;
using SyncServer.Contracts.Interfaces;
using System.Net.Http;
using System.Threading.Tasks;

namespace SyncServer.Contracts.Rest
{
    public class ItemRestClient : RestClientBase, IItemRestClient
    {
        #region P U B L I C

        public ItemRestClient(ILogger<RestClientBase> logger, IHttpClientFactory httpClientFactory)
            : base(BaseUrl, logger, httpClientFactory)
        {
        }

        /// <summary>
        /// nameof(Item) yields "Item", so the route is "Item/GetItems"; renaming Item or this
        /// method changes the URL.
        /// </summary>
        public async Task<GetItemsResponse> GetItemsAsync(GetItemsRequest request)
        {
            return await PostAsync<GetItemsRequest, GetItemsResponse>($"{nameof(Item)}/{nameof(GetItemsAsync).Replace("Async", "")}", request);
        }

        /// <summary>
        /// Route "Item/AddUpdateItems"; the response body is deserialized as a bool, and errors
        /// surface as exceptions, not as false.
        /// </summary>
        public async Task<bool> AddUpdateItemsAsync(AddUpdateItemsRequest request)
        {
            return await PostAsync<AddUpdateItemsRequest, bool>($"{nameof(Item)}/{nameof(AddUpdateItemsAsync).Replace("Async", "")}", request);
        }

        #endregion P U B L I C
    }
}
