/*
 * Subclass of EditEncounterPage adding nothing; its constructor only calls the parameterless base
 * constructor.
 */
using Xamarin.Forms;

namespace CalmeTor.Forms.Pages.Documentation.Encounter
{
    public class NewEncounterPage : EditEncounterPage
    {
        public NewEncounterPage() : base ()
        {

        }
    }
}
