/*
 * A ViewCell whose label and editor come from XAML, exposing Text, Label and Keyboard as bindable
 * properties. Each property's change callback copies the new value onto the matching child
 * control, and skips the copy if that control does not exist yet. Typing writes the editor's text
 * back into Text. On iOS the editor's requested height follows the cell's height, minus 48 units.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace CalmeTor.Forms.Controls
{
    public partial class ExpandingEditorCell : ViewCell
    {

        /// <summary>
        /// The default binding mode is two-way, so text typed into the editor and stored in Text
        /// flows back to the bound source.
        /// </summary>
        public static readonly BindableProperty TextProperty =
            BindableProperty.Create(nameof(ExpandingEditorCell.Text), typeof(string), typeof(ExpandingEditorCell), default(string),
                BindingMode.TwoWay,
                propertyChanged: OnTextChanged);

        public string Text
        {
            get { return (string)GetValue(ExpandingEditorCell.TextProperty); }
            set { SetValue(ExpandingEditorCell.TextProperty, value); }
        }

        public static readonly BindableProperty LabelProperty =
            BindableProperty.Create(nameof(ExpandingEditorCell.Label), typeof(string), typeof(ExpandingEditorCell), default(string),
                BindingMode.OneWay,
                propertyChanged: OnLabelChanged);

        public string Label
        {
            get { return (string)GetValue(ExpandingEditorCell.LabelProperty); }
            set { SetValue(ExpandingEditorCell.LabelProperty, value); }
        }

     
        public static readonly BindableProperty KeyboardProperty =
            BindableProperty.Create(nameof(ExpandingEditorCell.Keyboard), typeof(Keyboard), typeof(ExpandingEditorCell), default(Keyboard),
                BindingMode.OneWay,
                propertyChanged: OnKeyboardChanged);

        public Keyboard Keyboard
        {
            get { return (Keyboard)GetValue(ExpandingEditorCell.KeyboardProperty); }
            set { SetValue(ExpandingEditorCell.KeyboardProperty, value); }
        }

        

        static void OnTextChanged(BindableObject bindable, object oldvalue, object newvalue)
        {
            var control = bindable as ExpandingEditorCell;
            // Returns early when the editor has not been created yet, so the value is kept only on
            // the property.
            if (control?.Editor == null) return;

            control.Editor.Text = (string)newvalue;

        }

        static void OnKeyboardChanged(BindableObject bindable, object oldvalue, object newvalue)
        {
            var control = bindable as ExpandingEditorCell;
            if (control?.Editor == null) return;

            control.Editor.Keyboard = (Keyboard)newvalue;

        }

        static void OnLabelChanged(BindableObject bindable, object oldvalue, object newvalue)
        {

            var control = bindable as ExpandingEditorCell;
            if (control?.LabelControl == null) return;

            control.LabelControl.Text = (string)newvalue;

        }

        public ExpandingEditorCell()
        {
            InitializeComponent();

            this.Editor.TextChanged += (sender, args) =>
            {
                // Setting Text runs OnTextChanged, which writes the same string back into the
                // editor; an equal value raises no further change, so the round trip ends there.
                Text = this.Editor.Text;
            };

            if (Device.RuntimePlatform == "iOS")
            {
                this.PropertyChanged += (sender, args) =>
                {
                    if (args.PropertyName == "Height")
                    {
                        // For example, a cell 148 units tall gives the editor a requested height
                        // of 100, leaving the other 48 units outside it.
                        Editor.HeightRequest = this.Height - 48;
                    }

                };
            }
        }
    }
}
