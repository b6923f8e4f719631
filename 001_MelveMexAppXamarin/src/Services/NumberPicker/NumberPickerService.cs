/*
 * Shows an Android alert dialog holding a NumberPickerView and returns the chosen number through a
 * task. OK completes the task with the view's Value. Cancel, the back key or a tap outside
 * complete it with null, the last two through OnCancelListener. TrySetResult lets a second signal
 * pass without throwing, and only these dialog callbacks complete the task.
 */
using System.Threading.Tasks;
using CalmeTor.Core.Resources;
using CalmeTor.Core.Services;
using Plugin.CurrentActivity;

namespace CalmeTor.Droid.Services.NumberPicker
{
    /// <summary>
    /// Shows a number picker.
    /// </summary>
    public class NumberPickerService : INumberPickerService
    {
        /// <inheritdoc />
        public Task<decimal?> ShowNumberPicker(decimal initialValue, int digits, int decimals = 0, string title = null)
        {
            var taskCompletionSource = new TaskCompletionSource<decimal?>();

            var currentActivity = CrossCurrentActivity.Current.Activity;
            var view = new NumberPickerView(currentActivity, initialValue, digits, decimals);
            var alert = new Android.App.AlertDialog
                .Builder(currentActivity, Resource.Style.MelveMexAppDataTheme_Dialog)
                .SetTitle(title)
                .SetView(view)
                .SetPositiveButton(General.Ok , (sender, args) => taskCompletionSource.TrySetResult(view.Value))
                .SetNegativeButton(General.Cancel, (sender, args) => taskCompletionSource.TrySetResult(null))
                .Create();

            alert.SetCancelable(true);
            alert.SetOnCancelListener(new OnCancelListener(taskCompletionSource));

            alert.Show();
            return taskCompletionSource.Task;
        }
    }
}
