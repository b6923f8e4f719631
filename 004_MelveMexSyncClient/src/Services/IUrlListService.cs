/*
 * Holds the URL list as a settable string.
 */
namespace MelveMex.Sync.Client.Services
{
    public interface IUrlListService
    {
        string UrlList { get; set; }
    }
}
