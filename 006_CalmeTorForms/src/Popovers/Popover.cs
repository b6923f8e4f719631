using System.Windows.Input;
using Xamarin.Forms;

namespace CalmeTor.Forms.Popovers
{
    /// <summary>A view shown inside a PopoverPage; its OK button runs the confirm command.</summary>
    public class Popover : ContentView
    {
        /// <summary>
        /// Both commands are bindable so a view model can supply them. They have no default value,
        /// so an unset command is null.
        /// </summary>
        public static readonly BindableProperty ConfirmCommandProperty =
            BindableProperty.Create(nameof(ConfirmCommand), typeof(ICommand), typeof(Popover));

        public static readonly BindableProperty CancelCommandProperty =
            BindableProperty.Create(nameof(CancelCommand), typeof(ICommand), typeof(Popover));

        public ICommand ConfirmCommand
        {
            get => (ICommand)GetValue(ConfirmCommandProperty);
            set => SetValue(ConfirmCommandProperty, value);
        }

        /// <summary>Runs when the popover is left without confirming (the back button).</summary>
        public ICommand CancelCommand
        {
            get => (ICommand)GetValue(CancelCommandProperty);
            set => SetValue(CancelCommandProperty, value);
        }
    }
}
