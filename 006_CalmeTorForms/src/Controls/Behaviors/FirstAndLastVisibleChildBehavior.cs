/*
 * Attached properties that, once IdentifyFirstAndLastChild is set to true on a layout, recompute
 * on each LayoutChanged event which visible child comes first and which comes last. The results
 * are written as boolean attached properties on each visible child, where styles or triggers can
 * read them. Setting the flag to anything but true unsubscribes the handler. Hidden children are
 * skipped by the update, so they keep whatever flags they last received.
 */
using System.Linq;
using Xamarin.Forms;

namespace CalmeTor.Forms.Controls.Behaviors
{
    /// <summary>
    /// Detects visible child status in Xamarin.Forms layouts and sets "IsFirstVisibleChild" and "IsLastVisibleChild" in its children
    /// </summary>
    public class FirstAndLastVisibleChildBehavior
    {
        public static readonly BindableProperty IdentifyFirstAndLastChildProperty =
            BindableProperty.CreateAttached("IdentifyFirstAndLastChild", typeof(bool), typeof(FirstAndLastVisibleChildBehavior), false,
                propertyChanged: OnIdentifyFirstAndLastChildPropertyChanged);

        public static readonly BindableProperty IsFirstVisibleChildProperty =
            BindableProperty.CreateAttached("IsFirstVisibleChild", typeof(bool), typeof(FirstAndLastVisibleChildBehavior), false);

        public static readonly BindableProperty IsLastVisibleChildProperty =
            BindableProperty.CreateAttached("IsLastVisibleChild", typeof(bool), typeof(FirstAndLastVisibleChildBehavior), false);

        /// <summary>
        /// Public so callers can refresh the flags directly instead of waiting for the next layout
        /// pass.
        /// </summary>
        public static void UpdateChildFirstLastProperties(Layout<View> layout)
        {
            // Filtering before indexing makes positions count only visible children; with children
            // A (hidden), B, C, B gets first true and last false, and C gets first false and last
            // true.
            var visibleChildren = layout.Children.Where(c => c.IsVisible).ToArray();

            for (var i = 0; i < visibleChildren.Length; i++)
            {
                var child = visibleChildren[i];

                SetIsFirstVisibleChild(child, i == 0);
                // A lone visible child is both first and last, because index 0 equals Length - 1.
                SetIsLastVisibleChild(child, i == visibleChildren.Length - 1);
            }
        }

        public static bool GetIdentifyFirstAndLastChild(Layout<View> layout)
            => (bool)layout.GetValue(IdentifyFirstAndLastChildProperty);

        public static void SetIdentifyFirstAndLastChild(Layout<View> layout, bool value)
            => layout.SetValue(IdentifyFirstAndLastChildProperty, value);

        private static void OnIdentifyFirstAndLastChildPropertyChanged(BindableObject d, object oldValue, object newValue)
        {
            // False or null removes the handler; removing a delegate that was never added leaves
            // the event unchanged.
            if (newValue is bool value && value)
            {
                ((Layout<View>)d).LayoutChanged += OnLayoutChanged;
            }
            else
            {
                ((Layout<View>)d).LayoutChanged -= OnLayoutChanged;
            }
        }

        /// <summary>
        /// The sender is the layout this handler was subscribed to, so the cast matches the cast
        /// made when subscribing.
        /// </summary>
        private static void OnLayoutChanged(object sender, System.EventArgs eventArgs)
            => UpdateChildFirstLastProperties((Layout<View>)sender);

        public static bool GetIsFirstVisibleChild(View obj)
            => (bool)obj.GetValue(IsFirstVisibleChildProperty);

        public static void SetIsFirstVisibleChild(View obj, bool value)
            => obj.SetValue(IsFirstVisibleChildProperty, value);

        public static bool GetIsLastVisibleChild(View obj)
            => (bool)obj.GetValue(IsLastVisibleChildProperty);

        public static void SetIsLastVisibleChild(View obj, bool value)
            => obj.SetValue(IsLastVisibleChildProperty, value);
    }
}
