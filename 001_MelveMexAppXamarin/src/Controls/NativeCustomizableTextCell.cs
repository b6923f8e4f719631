using Android.Content;
using Android.Widget;

namespace CalmeTor.Droid.Controls
{
    /// <summary>The native view of a text cell: its main text above its detail.</summary>
    public class NativeCustomizableTextCell : LinearLayout
    {
        public NativeCustomizableTextCell(Context context) : base(context)
        {
            Orientation = Orientation.Vertical;
            MainTextView = new TextView(context);
            DetailTextView = new TextView(context);
            AddView(MainTextView);
            AddView(DetailTextView);
        }

        public TextView MainTextView { get; }
        public TextView DetailTextView { get; }
    }
}
