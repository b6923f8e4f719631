/*
 * Stack layout built from XAML whose label shows "Version " followed by the version string from
 * the IVersionService resolved through MvvmCross's IoC provider at construction.
 */
using System;
using CalmeTor.Core.Services;
using MvvmCross;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace CalmeTor.Forms.Controls
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class VersionLogo : StackLayout
    {
        public VersionLogo()
        {
            InitializeComponent();
            VersionLabel.Text = "Version " + Mvx.IoCProvider.Resolve<IVersionService>().VersionString;
        }
    }
}
