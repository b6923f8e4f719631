/*
 * Subclasses Xamarin.Forms.Entry, adding nothing beyond a parameterless constructor that calls the
 * base one.
 */
namespace CalmeTor.Forms.Controls
{
    public class CustomizableEntryCellEntry : Xamarin.Forms.Entry
    {
        public CustomizableEntryCellEntry() : base()
        { }
    }
}
