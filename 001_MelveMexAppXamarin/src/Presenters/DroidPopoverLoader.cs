/*
 * Builds the popover for a request and binds it to the request's view model, or to one the
 * container constructs; when no popover type matches it returns null.
 */
using System;
using System.Linq;
using CalmeTor.Forms.Popovers;
using CalmeTor.Forms.Presenters;
using MvvmCross;
using MvvmCross.ViewModels;

namespace CalmeTor.Droid.Presenters
{
    /// <summary>Finds the popover of a view model by name (XViewModel → XPopover) and binds it to the view model.</summary>
    public class DroidPopoverLoader : IMvxFormsPopoverLoader
    {
        public Popover LoadPopover(MvxViewModelRequest request)
        {
            // The last nine characters are cut whatever they are, so TourViewModel gives
            // TourPopover.
            var name = request.ViewModelType.Name.Substring(0, request.ViewModelType.Name.Length - "ViewModel".Length) + "Popover";
            var type = typeof(Popover).Assembly.GetTypes().FirstOrDefault(t => t.Name == name && typeof(Popover).IsAssignableFrom(t));
            if (type == null)
            {
                // The presenter treats null as not shown and logs a warning.
                return null;
            }
            var popover = (Popover)Activator.CreateInstance(type);
            popover.BindingContext = (request as MvxViewModelInstanceRequest)?.ViewModelInstance ?? Mvx.IoCProvider.IoCConstruct(request.ViewModelType);
            return popover;
        }
    }
}
