/*
 * Hides the soft keyboard as soon as the user starts dragging a TableView. After the base setup,
 * it subscribes to the native list's scroll-state changes. On a touch scroll it clears focus from
 * the activity's focused view and asks the input method manager to hide the keyboard for that
 * view's window.
 */
using Android.Content;
using Android.Views.InputMethods;
using Android.Widget;
using Xamarin.Forms.Platform.Android;
using TableView = Xamarin.Forms.TableView;

namespace CalmeTor.Droid.Renderers
{
    public class CustomTableViewRenderer : TableViewRenderer
    {
        private readonly Context _context;

        public CustomTableViewRenderer(Context context) : base(context) {
            _context = context;
        }

        protected override void OnElementChanged(ElementChangedEventArgs<TableView> args)
        {
            base.OnElementChanged(args);
            Control.ScrollStateChanged += (sender, e) =>
            {
                if (e.ScrollState == ScrollState.TouchScroll)
                {
                    // The cast needs the renderer's context to be an Activity; any other context
                    // throws InvalidCastException when the first touch scroll happens.
                    var activity = (Android.App.Activity)_context;
                    var view = activity.CurrentFocus;
                    // When nothing has focus there is no window token to hide the keyboard for, so
                    // the event is ignored.
                    if (view != null)
                    {
                        view.ClearFocus();
                        ((InputMethodManager) activity.GetSystemService(Context.InputMethodService))
                            .HideSoftInputFromWindow(view.WindowToken, 0);
                    }
                }
            };
        }
    }
}
