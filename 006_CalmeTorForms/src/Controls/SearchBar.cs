/*
 * Subclasses the Xamarin.Forms search bar so that, on Android, a measurement that returns zero for
 * both requested and minimum height gets 48 for both instead.
 */
using Xamarin.Forms;

namespace CalmeTor.Forms.Controls
{
    public class SearchBar : Xamarin.Forms.SearchBar
    {
        protected override SizeRequest OnMeasure(
            double widthConstraint,
            double heightConstraint)
        {
            var req = base.OnMeasure(widthConstraint, heightConstraint);
            if (Xamarin.Forms.Device.RuntimePlatform == Xamarin.Forms.Device.Android)
            {
                if (req.Request.Height == 0)
                {
                    // Both heights must be zero; a zero request with a nonzero minimum passes
                    // through unchanged, and widths are always kept.
                    if (req.Minimum.Height == 0)
                    {
                        req.Request = new Size(req.Request.Width, 48);
                        req.Minimum = new Size(req.Minimum.Width, 48);
                    }
                }
            }

            return req;
        }
    }
}
