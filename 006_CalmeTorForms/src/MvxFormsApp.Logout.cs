/*
 * Declares a shared constant five-minute span, named as the time before logout.
 */
using System;

using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace CalmeTor.Forms
{
	public partial class MvxFormsApp : Application
	{
        public static readonly TimeSpan TimeBeforeLogout = TimeSpan.FromMinutes(5);
    }
}
