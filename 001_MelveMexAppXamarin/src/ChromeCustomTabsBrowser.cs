using System.Threading;
using System.Threading.Tasks;
using Android.App;
using AndroidX.Browser.CustomTabs;
using Android.Content;
using Android.Net;
using IdentityModel.OidcClient.Browser;
using Plugin.CurrentActivity;
using Xamarin.Forms;

namespace CalmeTor.Droid
{
    /// <summary>
    /// Implements the OidcClient browser with a Chrome Custom Tab. The task completes when
    /// OidcCallbackActivity raises Callbacks with the redirect URL.
    /// </summary>
    public class ChromeCustomTabsBrowser : IBrowser
    {
        private readonly Activity _context;
        private readonly CustomTabsActivityManager _manager;

        /// <summary>
        /// Initializes a new instance of the <see cref="ChromeCustomTabsBrowser"/> class.
        /// </summary>
        public ChromeCustomTabsBrowser() : this(CrossCurrentActivity.Current.Activity)
        {
            
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="ChromeCustomTabsBrowser"/> class.
        /// </summary>
        /// <param name="context">Context.</param>
        public ChromeCustomTabsBrowser(Activity context)
        {
            this._context = context;
            this._manager = new CustomTabsActivityManager(this._context);
        }

        /// <summary>
        /// Invokes the system browser and performs a IdentityModel OidcClient login.
        /// </summary>
        /// <returns>The result of the browser flow.</returns>
        /// <param name="options">Options for the browser invocation.</param>
        /// <param name="cancellationToken">A cancellation token to destroy the underlying native browser.</param>
        public Task<BrowserResult> InvokeAsync(BrowserOptions options, CancellationToken cancellationToken = new CancellationToken())
        {

            var task = new TaskCompletionSource<BrowserResult>();

            var customTabsIntent = new CustomTabsIntent.Builder(this._manager.Session)
                .SetToolbarColor(global::Android.Graphics.Color.Argb(255,52,152,219))
                .SetShowTitle(true)
                .EnableUrlBarHiding()
                .Build();
            // NoHistory keeps the tab out of the back stack once the user leaves it.
            customTabsIntent.Intent.AddFlags(ActivityFlags.NoHistory);

            System.Action<string> callback = null;
            // The handler removes itself before completing, so each login call takes exactly one
            // callback and later redirects do not reach this task.
            callback = (url) =>
            {
                OidcCallbackActivity.Callbacks -= callback; 
                task.SetResult(new BrowserResult { Response = url });
            };
            OidcCallbackActivity.Callbacks += callback;
            // Cancelling detaches the handler. TrySetCanceled does nothing if a result was already
            // set.
            cancellationToken.Register(() =>
            {
                OidcCallbackActivity.Callbacks -= callback;
                task.TrySetCanceled();
            });

            customTabsIntent.LaunchUrl(this._context, Uri.Parse(options.StartUrl));

            return task.Task;
        }
    }
}
