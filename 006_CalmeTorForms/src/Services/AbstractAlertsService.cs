/*
 * Sends alert, confirm and action-sheet dialogs to the page the application currently shows,
 * running each call on the UI thread through Device.BeginInvokeOnMainThread. The async variants
 * return a TaskCompletionSource task that completes once the dialog is dismissed. The synchronous
 * variants block the caller on a SemaphoreSlim until the main-thread callback has stored the
 * result. GetCurrentPage picks the target page again on every call. Toasts and the three-button
 * Display are left to platform subclasses.
 */
using System;
using System.Threading;
using System.Threading.Tasks;

using CalmeTor.Core.Models;
using CalmeTor.Core.Resources;
using CalmeTor.Core.Services;

using Xamarin.Forms;

namespace CalmeTor.Forms.Services
{
    public abstract class AbstractAlertsService : IAlertsService
    {
        private readonly Application _application;

        protected AbstractAlertsService(Application application)
        {
            _application = application;
        }

        public abstract void DisplayToast(string message);

        public void DisplayAlert(string title, string message, string button)
        {
            Device.BeginInvokeOnMainThread(() =>
            {
                GetCurrentPage().DisplayAlert(title, message, button);
            });
        }

        public Task DisplayAlertAsync(string title, string message, string button)
        {
            // The callback is fire-and-forget, so this source carries completion back to the
            // caller; its task finishes only after the user closes the dialog.
            var taskCompletionSource = new TaskCompletionSource<bool>();
            Device.BeginInvokeOnMainThread(async () =>
            {
                await GetCurrentPage().DisplayAlert(title, message, button);
                taskCompletionSource.SetResult(true);
            });

            return taskCompletionSource.Task;
        }

        public bool DisplayAlert(string title, string message, string accept, string cancel)
        {
            var result = false;
            // Starts at count zero, so the Wait below blocks until the callback releases it once.
            var semaphore = new SemaphoreSlim(0, 1);

            Device.BeginInvokeOnMainThread(async () =>
            {
                var task = GetCurrentPage().DisplayAlert(title, message, accept, cancel);
                result = await task;
                // ReSharper disable once AccessToDisposedClosure
                semaphore.Release();
            });

            // Blocks the calling thread until the main-thread callback has assigned result; result
            // is read only after this returns.
            semaphore.Wait();

            return result;
        }

        public Task<bool> DisplayAlertAsync(string title, string message, string accept, string cancel)
        {
            var taskCompletionSource = new TaskCompletionSource<bool>();
            Device.BeginInvokeOnMainThread(async () =>
            {
                var result = await GetCurrentPage().DisplayAlert(title, message, accept, cancel);
                taskCompletionSource.SetResult(result);
            });

            return taskCompletionSource.Task;
        }

        public string DisplayActionSheet(string title, string cancel, string destruction, string[] buttons)
        {
            string result = null;

            var semaphore = new SemaphoreSlim(0, 1);

            Device.BeginInvokeOnMainThread(async () =>
            {
                // Reuses the async action-sheet method inside the main-thread callback; the
                // awaited button text becomes result.
                var task = DisplayActionSheetAsync(title, cancel, destruction, buttons);
                result = await task;
                // ReSharper disable once AccessToDisposedClosure
                semaphore.Release();
            });

            semaphore.Wait();

            return result;
        }

        public async Task<string> DisplayActionSheetAsync(string title, string cancel, string destruction, string[] buttons)
        {
            return await GetCurrentPage().DisplayActionSheet(title, cancel, destruction, buttons);
        }

        public abstract Task<string> Display(string title, string message, string firstButton, string secondButton, string cancel);

        private Page GetCurrentPage()
        {
            // When the root is a NavigationPage, dialogs go to the top page of its stack;
            // otherwise they go to MainPage itself.
            var navigationPage = _application.MainPage as NavigationPage;
            if (navigationPage != null)
                return navigationPage.CurrentPage;
            return _application.MainPage;
        }
    }
}
