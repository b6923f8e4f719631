/*
 * Contract for turning MvvmCross view model requests into Xamarin.Forms pages, or finding the page
 * type for a request, instance or type.
 */
using MvvmCross.ViewModels;
using System;
using Xamarin.Forms;

namespace CalmeTor.Forms.Presenters
{
    public interface IMvxFormsPageLoader
    {
        Page LoadPage(MvxViewModelRequest request);

        Type GetPageType(MvxViewModelRequest request);

        Type GetPageType(IMvxViewModel viewModel);

        Type GetPageType(Type viewModelType);
    }
}
