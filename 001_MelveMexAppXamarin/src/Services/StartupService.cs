/*
 * Implements IStartupService for Android and keeps the alerts service passed to its constructor.
 */
using CalmeTor.Core.Services;

namespace CalmeTor.Droid.Services
{
    public class StartupService : IStartupService
    {
        private readonly IAlertsService _alertsService;

        public StartupService(IAlertsService alertsService)
        {
            _alertsService = alertsService;
        }

        public void VerifySystemRequirements()
        {

        }
    }
}
