/*
 * Subclasses Xamarin.Forms.TextCell unchanged; its only constructor just calls the base
 * constructor.
 */
namespace CalmeTor.Forms.Controls
{
    public class CustomizableTextCell : Xamarin.Forms.TextCell
    {
        public CustomizableTextCell() : base()
        {
        }
    }
}
