/*
 * Android side of the alert service. It shows long toasts, and dialogs with up to three buttons,
 * on the UI thread. Dialogs hand the user's choice back as an awaited string.
 */
using System.Threading.Tasks;
using Android.Content;
using Android.OS;
using Android.Runtime;
using Android.Views;
using Android.Widget;
using CalmeTor.Forms.Services;
using Plugin.CurrentActivity;
using Xamarin.Forms;

namespace CalmeTor.Droid.Services
{
    [Preserve]
    public class AlertsService : AbstractAlertsService
    {
        public AlertsService(Application application) : base(application)
        {
        }

        public override void DisplayToast(string message)
        {
            // Toasts must be created on the main thread, so the call is posted there and returns
            // at once.
            Device.BeginInvokeOnMainThread(() =>
            {
                Toast.MakeText(Android.App.Application.Context, message, ToastLength.Long)?.Show();
            });
        }

        /// <summary>
        /// Returns immediately; the dialog is built later on the main looper, and the task
        /// completes with the label of whichever button was pressed.
        /// </summary>
        public override Task<string> Display(string title, string message, string firstButton, string secondButton, string cancel)
        {
            var tcs = new TaskCompletionSource<string>();

            var looper = Looper.MainLooper;

            if (looper != null)
            {
                new Handler(looper).Post(() =>
                {
                    var alert = new Android.App.AlertDialog.Builder(CrossCurrentActivity.Current.Activity)
                        .SetTitle(title)
                        .SetMessage(message);

                    if (firstButton != null)
                    {
                        // Each handler completes the task with its own label, so callers compare
                        // the returned string to know which button was chosen.
                        alert.SetPositiveButton(firstButton, (senderAlert, args) => tcs.SetResult(firstButton));
                    }

                    if (secondButton != null)
                    {
                        alert.SetNegativeButton(secondButton, (senderAlert, args) => tcs.SetResult(secondButton));
                    }

                    if (cancel != null)
                    {
                        alert.SetNeutralButton(cancel, (senderAlert, args) => tcs.SetResult(cancel));
                    }

                    var dialog = alert.Create();
                    // Dismissing without a button, for example with the back key, completes the
                    // task with the cancel label, which is null when no cancel button was given.
                    dialog.CancelEvent += (senderAlert, args) => tcs.SetResult(cancel);
                    dialog.Show();
                });
            }

            return tcs.Task;
        }
    }
}
