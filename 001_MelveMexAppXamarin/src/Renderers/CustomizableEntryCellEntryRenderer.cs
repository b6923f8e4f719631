/*
 * Sets text alignment and password display for an Entry shown inside a CustomizableEntryCell. The
 * alignment comes from the cell's XAlign, found by walking up the Entry's parents, and is mapped
 * to an Android gravity. It is applied when the element attaches and again when an XAlign change
 * arrives. Password entries get the default typeface and a password transformation, and background
 * color changes are copied onto the native control.
 */
using System;
using System.ComponentModel;
using Android.Content;
using Android.Graphics;
using Android.Text.Method;
using Android.Views;
using Android.Widget;
using CalmeTor.Forms.Controls;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;
using TextAlignment = Xamarin.Forms.TextAlignment;

namespace CalmeTor.Droid.Renderers
{
    /// <summary>
    /// Renders the <see cref="Entry"/> inside a <see cref="CustomizableEntryCell"/>.
    /// </summary>
    public class CustomizableEntryCellEntryRenderer : EntryRenderer
    {
        /// <inheritdoc />
        public CustomizableEntryCellEntryRenderer(Context context) : base(context)
        {
        }

        /// <inheritdoc />
        protected override void OnElementChanged(ElementChangedEventArgs<Entry> e)
        {
            base.OnElementChanged(e);
            var entry = Element;
            if (Control != null && e.NewElement != null && e.NewElement.IsPassword)
            {
                // Resetting the typeface to the default normal style and setting
                // PasswordTransformationMethod mask the characters while keeping the regular font.
                Control.SetTypeface(Typeface.Default, TypefaceStyle.Normal);
                Control.TransformationMethod = new PasswordTransformationMethod();
            }

            // With no element there is nothing to align, so after the password step the method
            // stops.
            if(entry == null) return;

            SetTextAlignment(entry);
        }

        /// <inheritdoc />
        protected override void OnElementPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // The match is by property name only, and this branch returns before the base handler
            // runs, so the base never sees an XAlign change.
            if (e.PropertyName == CustomizableEntryCell.XAlignProperty.PropertyName)
            {
                // Element is the Entry inside the CustomizableEntryCell
                SetTextAlignment(Element);
                return;
            }
            base.OnElementPropertyChanged(sender, e);

            // After the base handler runs, the background color is also set on the native control
            // directly.
            if (e.PropertyName == VisualElement.BackgroundColorProperty.PropertyName)
            {
                Control.SetBackgroundColor(Element.BackgroundColor.ToAndroid());
            }
        }

        private void SetTextAlignment(CustomizableEntryCell cell)
        {
            // Only Start, Center and End are mapped to a gravity; any other value throws
            // ArgumentOutOfRangeException.
            switch (cell.XAlign)
            {
                case TextAlignment.Center:
                    Control.Gravity = GravityFlags.CenterHorizontal;
                    break;
                case TextAlignment.End:
                    Control.Gravity = GravityFlags.End;
                    break;
                case TextAlignment.Start:
                    Control.Gravity = GravityFlags.Start;
                    break;
                default:
                    throw new ArgumentOutOfRangeException();
            }
        }

        private void SetTextAlignment(Entry entry)
        {
            // Element is the Entry, so we need to get the CustomizableEntryCell as parent to read XAlign
            Element parent = entry.Parent;
            // Climbs until a CustomizableEntryCell or the root is reached; when no such cell is
            // found, the alignment is left as it was.
            while (parent != null && !(parent is CustomizableEntryCell))
            {
                parent = parent.Parent;
            }

            // Call SetTextAlignment with XAlign
            if (parent is CustomizableEntryCell cell)
                SetTextAlignment(cell);
        }
    }
}
