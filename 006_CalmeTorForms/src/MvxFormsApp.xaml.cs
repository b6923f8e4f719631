/*
 * Raises Start, Sleep, Resume and BackPressed events from the Forms lifecycle callbacks, and
 * leaves a breadcrumb for each lifecycle step. Sleep records the current uptime. Resume compares
 * that stored time with the uptime now and, past TimeBeforeLogout, asks navigation to present a
 * LogoutHint.
 */
using System;
using System.Threading;
using Xamarin.Forms;
using MvvmCross.Navigation;
using MvvmCross.ViewModels;
using CalmeTor.Core.Services;
using CalmeTor.Core.Presentation;
using MvvmCross;
using Sentry;

namespace CalmeTor.Forms
{

	public partial class MvxFormsApp : Application
	{
		/// <summary>
		/// Holds a value only between sleep and resume. While it is null, a resume skips the logout
		/// check.
		/// </summary>
		protected TimeSpan? LastSleepTime { get; set; }

		public Size ScreenSize { get; set; }

		public event EventHandler Start;

		public event EventHandler Sleep;

		public event EventHandler Resume;

		public event EventHandler BackPressed;

		public MvxFormsApp()
		{
			InitializeComponent();
		}

		protected override void OnStart()
		{
			SentrySdk.AddBreadcrumb("Application starting", "Lifetime");
			Start?.Invoke(this, EventArgs.Empty);
		}

		protected override void OnSleep()
		{
			SentrySdk.AddBreadcrumb("Application going to sleep", "Lifetime");
			Sleep?.Invoke(this, EventArgs.Empty);
			var uptimeService = Mvx.IoCProvider.Resolve<IUptimeService>();
			LastSleepTime = uptimeService.Uptime;
		}

		protected override void OnResume()
		{
			SentrySdk.AddBreadcrumb("Application resuming", "Lifetime");
			Resume?.Invoke(this, EventArgs.Empty);

			if (LastSleepTime is { } lastSleepTime)
			{
				var uptimeService = Mvx.IoCProvider.Resolve<IUptimeService>();
				// For example, sleeping at 100s and resuming at 400s gives 300s, which is then
				// compared with the threshold.
				if (uptimeService.Uptime - lastSleepTime >= TimeBeforeLogout)
				{
					SentrySdk.AddBreadcrumb("Application was asleep for too long, requesting pin", "Lifetime");
					Mvx.IoCProvider.Resolve<IMvxNavigationService>()
						.ChangePresentation(new LogoutHint(), default(CancellationToken));
				}
			}

			// Cleared so that a later resume cannot reuse an old sleep time.
			LastSleepTime = null;
		}

		public void OnBackPressed()
		{
			BackPressed?.Invoke(this, EventArgs.Empty);
		}
	}
}
