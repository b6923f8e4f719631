// Stand-in for Xamarin.CommunityToolkit: its initialisation call (the Markup helpers are in Markup.cs).
namespace Xamarin.CommunityToolkit.Helpers
{
    public static class XCT
    {
        public static bool IsInitialized { get; private set; }
        public static void Init() => IsInitialized = true;
    }
}
