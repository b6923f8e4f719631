using System.Runtime.CompilerServices;
using System.Text;

namespace MelveMex.SmartCard.Core.Helpers
{
    /// <summary>
    /// Makes the card texts' code pages (ISO-8859-15, DIN 66003) known once, when the library is loaded.
    /// </summary>
    internal static class EncodingRegistration
    {
        /// <summary>
        /// Runs when the module loads, so the code pages exist before any parser field calls
        /// Encoding.GetEncoding.
        /// </summary>
        [ModuleInitializer]
        internal static void Register()
        {
            // Without this provider, .NET Core has no code-page encodings such as "x-IA5-German".
            Encoding.RegisterProvider(CodePagesEncodingProvider.Instance);
        }
    }
}
