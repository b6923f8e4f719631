/*
 * Reports the time since boot from SystemClock.ElapsedRealtime, in milliseconds and counting deep
 * sleep.
 */
using System;
using Android.OS;
using CalmeTor.Core.Services;

namespace CalmeTor.Droid.Services
{
    public class UptimeService : IUptimeService
    {
        public TimeSpan Uptime => TimeSpan.FromMilliseconds(SystemClock.ElapsedRealtime());
    }
}
