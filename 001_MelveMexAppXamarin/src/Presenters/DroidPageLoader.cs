using System;
using System.Linq;
using CalmeTor.Forms.Pages;
using CalmeTor.Forms.Presenters;
using MvvmCross;
using MvvmCross.ViewModels;
using Xamarin.Forms;

namespace CalmeTor.Droid.Presenters
{
    /// <summary>Finds the page of a view model by name (XViewModel → XPage), creates it (with the view model where it takes one) and binds it to the view model.</summary>
    public class DroidPageLoader : IMvxFormsPageLoader
    {
        public Page LoadPage(MvxViewModelRequest request)
        {
            var viewModel = (request as MvxViewModelInstanceRequest)?.ViewModelInstance ?? Mvx.IoCProvider.IoCConstruct(request.ViewModelType);
            var type = GetPageType(request);
            // a page that takes its view model is given it
            var page = (Page)(type.GetConstructor(new[] { viewModel.GetType() })?.Invoke(new[] { viewModel }) ?? Activator.CreateInstance(type));
            page.BindingContext = viewModel;
            return page;
        }

        public Type GetPageType(MvxViewModelRequest request) => GetPageType(request.ViewModelType);

        public Type GetPageType(IMvxViewModel viewModel) => GetPageType(viewModel.GetType());

        public Type GetPageType(Type viewModelType)
        {
            var pageName = viewModelType.Name.Substring(0, viewModelType.Name.Length - "ViewModel".Length) + "Page";
            return typeof(MainPage).Assembly.GetTypes().FirstOrDefault(t => t.Name == pageName && typeof(Page).IsAssignableFrom(t));
        }
    }
}
