using System.Threading.Tasks;
using Android.Content;
using Java.Lang;

namespace CalmeTor.Droid.Services.NumberPicker
{
    /// <summary>
    /// Listens for the cancel event of the <see cref="Android.App.AlertDialog.Builder"/>
    /// </summary>
    public class OnCancelListener : Object, IDialogInterfaceOnCancelListener
    {
        /// <summary>
        /// This class derives from Java.Lang.Object so Android can hold it as a native listener.
        /// </summary>
        private readonly TaskCompletionSource<decimal?> _taskCompletionSource;

        /// <summary>
        /// Constructs a new <see cref="OnCancelListener"/>.
        /// </summary>
        /// <param name="taskCompletionSource"></param>
        public OnCancelListener(TaskCompletionSource<decimal?> taskCompletionSource)
        {
            _taskCompletionSource = taskCompletionSource;
        }

        /// <inheritdoc />
        /// <summary>
        /// Sets a <see cref="Task"/> to completed.
        /// </summary>
        /// <param name="dialog" />
        public void OnCancel(IDialogInterface dialog)
        {
            // TrySetResult leaves an already completed task as it is instead of throwing.
            _taskCompletionSource.TrySetResult(null);
        }
    }
}
