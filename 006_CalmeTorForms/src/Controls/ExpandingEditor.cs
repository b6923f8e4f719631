/*
 * Editor that invalidates its measurement on each text change, prompting a fresh layout pass.
 */
using Xamarin.Forms;

namespace CalmeTor.Forms.Controls
{
    public class ExpandingEditor : Editor
    {
        public ExpandingEditor()
        {
            TextChanged += (sender, args) => InvalidateMeasure();
        }
    }
}
