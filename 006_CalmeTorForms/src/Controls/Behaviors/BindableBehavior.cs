/*
 * Generic Xamarin.Forms behavior that records the object it is attached to and keeps its own
 * binding context matched to that object's, so bindings declared on the behavior resolve against
 * the host's view model.
 */
using Xamarin.Forms;

namespace CalmeTor.Forms.Controls.Behaviors
{
    public class BindableBehavior<T> : Behavior<T> where T : BindableObject
    {
        public T AssociatedObject { get; private set; }

        protected override void OnAttachedTo(T bindable)
        {
            base.OnAttachedTo(bindable);

            AssociatedObject = bindable;

            // A null context is not copied here; the first non-null one arrives through
            // BindingContextChanged.
            if (bindable.BindingContext != null)
            {
                BindingContext = bindable.BindingContext;
            }

            bindable.BindingContextChanged += OnAttachedObjectBindingContextChanged;
        }

        protected override void OnDetachingFrom(T bindable)
        {
            bindable.BindingContextChanged -= OnAttachedObjectBindingContextChanged;
        }

        private void OnAttachedObjectBindingContextChanged(object sender, System.EventArgs e)
        {
            BindingContext = AssociatedObject.BindingContext;
        }
    }
}
