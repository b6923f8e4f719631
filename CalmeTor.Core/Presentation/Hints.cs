using MvvmCross.Presenters;

namespace CalmeTor.Core.Presentation
{
    /// <summary>Closes the session: the database locks and the PIN page shows.</summary>
    public class LogoutHint : MvxPresentationHint
    {
    }

    /// <summary>Sends the app to the background, as the back button does on the first page.</summary>
    public class MinimizeAppHint : MvxPresentationHint
    {
    }
}
