/*
 * Renders a TextCell and keeps its native text and its color in step with the Forms cell. Text and
 * Detail changes are copied to the views held in _nativeCell. Command and CommandParameter changes
 * recompute the text color from the theme's foreground color, dimmed when the command cannot
 * execute. That color needs a Context, which is looked up per cell in the Contexts weak table.
 */
using System.ComponentModel;
using System.Runtime.CompilerServices;
using Android.Content;
using Android.Graphics;
using Android.Util;
using CalmeTor.Droid.Controls;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;
using Color = Xamarin.Forms.Color;

namespace CalmeTor.Droid.Renderers
{
    public class TextCellRendererWithoutAccent : TextCellRenderer
    {
        private NativeCustomizableTextCell _nativeCell;

        public TextCellRendererWithoutAccent()
        {
            Contexts = new ConditionalWeakTable<TextCell, Context>();
        }

        protected ConditionalWeakTable<TextCell, Context> Contexts { get; }

        protected override void OnCellPropertyChanged(object sender, PropertyChangedEventArgs args)
        {
            var textCell = (TextCell)sender;
            if (args.PropertyName == TextCell.CommandProperty.PropertyName
                || args.PropertyName == TextCell.CommandParameterProperty.PropertyName)
            {
                // If no Context is stored for the cell, GetValue stores and returns null, and
                // SetTextColor then returns without changing the color.
                SetTextColor(textCell, Contexts.GetValue(textCell, key => null));
            }
            else if (args.PropertyName == TextCell.TextProperty.PropertyName)
            {
                _nativeCell.MainTextView.Text = textCell.Text;
            }
            else if (args.PropertyName == TextCell.DetailProperty.PropertyName)
            {
                _nativeCell.DetailTextView.Text = textCell.Detail;
            }
        }

        protected void SetTextColor(TextCell textCell, Context context)
        {
            if (context?.Theme == null) return;

            var value = new TypedValue();
            // With resolveRefs set to true, value.Data holds the resolved packed ARGB color, which
            // the Color constructor then splits into channels.
            context.Theme.ResolveAttribute(global::Android.Resource.Attribute.ColorForeground, value, true);
#pragma warning disable 618
            var textColor = new Android.Graphics.Color(value.Data);
#pragma warning restore 618
            float opacity = 1;

            if (textCell.Command != null && !textCell.Command.CanExecute(textCell.CommandParameter))
            {
                // Only an existing command that reports CanExecute false dims the text; a null
                // command keeps full opacity.
                opacity = 0.2f;
            }

            // Each channel is scaled to 0–1; for example, opaque white on a disabled command gives
            // 1, 1, 1 and an alpha of 255 × 0.2 / 255 = 0.2.
            var color = Color.FromRgba(textColor.R / 255f, textColor.G / 255f, textColor.B / 255f, textColor.A * opacity / 255f);
            textCell.TextColor = color;
        }
    }
}
