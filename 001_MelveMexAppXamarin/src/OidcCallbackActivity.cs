/*
 * Receives VIEW intents for the registered URI scheme, passes the full callback URI string to
 * subscribers of the static Callbacks event, and closes itself straight away.
 * ChromeCustomTabsBrowser subscribes before launching the login page.
 */
using System;
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.Net;
using Android.OS;
using Android.Util;
using Android.Webkit;
using Android.Widget;

namespace CalmeTor.Droid
{
    [Activity(
       Label = "OidcCallbackActivity",
       Exported = true
   )]
    [IntentFilter(new[] { Intent.ActionView },
        Categories = new[] { Intent.CategoryDefault, Intent.CategoryBrowsable },
        DataScheme = "xamarinformsclients")]
    public class OidcCallbackActivity : Activity
    {
        public static event Action<string> Callbacks;

        public OidcCallbackActivity()
        {
            Log.Debug("OidcCallbackActivity", "constructing OidcCallbackActivity");
        }

        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);

            // If no handler is subscribed, the URI is discarded. Finish runs either way.
            Callbacks?.Invoke(this.Intent.DataString);
            Finish();
        }

    }
}
