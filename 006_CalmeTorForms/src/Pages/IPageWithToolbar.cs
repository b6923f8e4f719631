/*
 * Contract for objects that place their own toolbar items onto a given page.
 */
using Xamarin.Forms;

namespace CalmeTor.Forms.Pages
{
    public interface IPageWithToolbar
    {
        void AddToolbarItemsToPage(Page page);
    }
}
