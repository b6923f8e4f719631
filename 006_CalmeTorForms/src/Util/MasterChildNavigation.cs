/*
 * Keeps a stack of Views for a MasterChildPage and shows its top entry in the owner's child slot
 * through SetChildView. The stack is created lazily and seeded with the owner's ChildView on first
 * use. Push, pop, pop-to-root and replace-root are serialized through _currentNavigationTask. A
 * call that finds an unfinished task installs its own task as the current one, awaits the earlier
 * task and then does its work, so overlapping calls run in the order they were made.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

using CalmeTor.Forms.Pages;

using Xamarin.Forms;
using Xamarin.Forms.Internals;

namespace CalmeTor.Forms.Util
{

    public class MasterChildNavigation
    {

        /// <summary>
        /// Task of the latest navigation call; later calls chain behind it. Null or completed means
        /// no navigation is running.
        /// </summary>
        private Task _currentNavigationTask;
        private readonly Lazy<List<View>> _viewStack;

        public MasterChildNavigation(MasterChildPage owner)
        {
            Owner = owner;
            // Lazy, so Owner.ChildView is read on first stack access rather than in the
            // constructor; the stack starts empty if there is no child yet.
            _viewStack = new Lazy<List<View>>(() =>
            {
                if (Owner.ChildView == null)
                    return new List<View>();

                return new List<View> { Owner.ChildView };
            });
        }

        public MasterChildPage Owner { get; }

        public void InsertViewBefore(View view, View before)
        {
            if (view == null)
                throw new ArgumentNullException("view cannot be null.");
            if (before == null)
                throw new ArgumentNullException("before cannot be null.");
            if (_viewStack.Value.Contains(view))
                throw new ArgumentException("Cannot insert view which is already in the navigation stack.");

            // The view takes before's index and before moves up one: InsertViewBefore(X, B) on [A,
            // B] gives [A, X, B].
            var index = _viewStack.Value.IndexOf(before);
            if (index == -1)
                throw new ArgumentException("before must be in the navigation stack.", "before");

            _viewStack.Value.Insert(index, view);

            // The forced layout happens only once the shown child has a positive measured size.
            if (Owner.ChildView.Width > 0 && Owner.ChildView.Height > 0)
                Owner.ForceLayout();
        }

        public Task<View> PopAsync()
        {
            return PopAsync(true);
        }

        public async Task<View> PopAsync(bool animated)
        {
            var tcs = new TaskCompletionSource<bool>();

            try
            {
                List<View> viewStack;
                int count;
                View page;

                // Chaining: this call's task becomes current before awaiting the previous one, so
                // a third call waits on this call rather than on the older task.
                if (_currentNavigationTask != null && !_currentNavigationTask.IsCompleted)
                {
                    var current = _currentNavigationTask;
                    _currentNavigationTask = tcs.Task;
                    await current;
                }
                else
                {
                    _currentNavigationTask = tcs.Task;
                }

                viewStack = _viewStack.Value;
                // count is the index of the top entry; -1 means the stack is empty, and the method
                // returns null without changing anything.
                count = viewStack.Count - 1;
                if (count == -1)
                {
                    tcs.SetResult(true);
                    return null;
                }

                page = viewStack[count];
                viewStack.RemoveAt(count);
                // The new top is shown, and LastOrDefault yields null after the last entry is
                // popped. Popping [A, B] returns B and shows A; popping [A] returns A and clears
                // the child slot.
                Owner.SetChildView(viewStack.LastOrDefault());

                tcs.SetResult(true);
                return page;
            }
            catch (Exception)
            {
                // Clearing the field lets later calls start fresh. Cancelling the source makes any
                // call chained on it throw when it awaits.
                _currentNavigationTask = null;
                tcs.SetCanceled();
                throw;
            }
        }

        public async Task<View> PopToRootAsync(bool animated = true)
        {
            var tcs = new TaskCompletionSource<bool>();

            try
            {
                View rootPage;
                if (_currentNavigationTask != null && !_currentNavigationTask.IsCompleted)
                {
                    var current = _currentNavigationTask;
                    _currentNavigationTask = tcs.Task;
                    await current;
                }
                else
                {
                    _currentNavigationTask = tcs.Task;
                }

                if (_viewStack.Value.Count == 0)
                {
                    tcs.SetResult(true);
                    return null;
                }

                // Only the first entry is kept: [A, B, C] becomes [A], A is shown and returned.
                rootPage = _viewStack.Value.First();

                _viewStack.Value.Clear();
                _viewStack.Value.Add(rootPage);
                Owner.SetChildView(rootPage);

                tcs.SetResult(true);

                return rootPage;
            }
            catch (Exception)
            {
                _currentNavigationTask = null;
                tcs.SetCanceled();
                throw;
            }
        }

        public Task PushAsync(View view)
        {
            return PushAsync(view, true);
        }

        public async Task PushAsync(View view, bool animated)
        {
            if (view.RealParent != null)
                throw new InvalidOperationException("View must not already have a parent.");

            // Unlike the pop methods, the idle path stores the inner task itself as the current
            // navigation.
            if (_currentNavigationTask != null && !_currentNavigationTask.IsCompleted)
            {
                var tcs = new TaskCompletionSource<bool>();
                var current = _currentNavigationTask;
                _currentNavigationTask = tcs.Task;
                await current;
                await PushAsyncInner(view, animated);
                tcs.SetResult(true);
            }
            else
            {
                _currentNavigationTask = PushAsyncInner(view, animated);
                await _currentNavigationTask;
            }
        }

        protected Task PushAsyncInner(View view, bool animated)
        {
            if (view.RealParent != null)
                throw new InvalidOperationException("View must not already have a parent.");


            // A view already on the stack is not moved to the top; the push changes nothing in
            // that case.
            if (!_viewStack.Value.Contains(view))
            {
                _viewStack.Value.Add(view);
                Owner.SetChildView(view);
            }

            return Task.CompletedTask;
        }

        public Task ReplaceRootAsync(View view)
        {
            return ReplaceRootAsync(view, true);
        }

        public async Task ReplaceRootAsync(View view, bool animated)
        {
            if (view.RealParent != null)
                throw new InvalidOperationException("View must not already have a parent.");

            if (_currentNavigationTask != null && !_currentNavigationTask.IsCompleted)
            {
                var tcs = new TaskCompletionSource<bool>();
                var current = _currentNavigationTask;
                _currentNavigationTask = tcs.Task;
                await current;
                await ReplaceRootAsyncInner(view, animated);
                tcs.SetResult(true);
            }
            else
            {
                _currentNavigationTask = ReplaceRootAsyncInner(view, animated);
                await _currentNavigationTask;
            }
        }

        public Task ReplaceRootAsyncInner(View view, bool animated)
        {
            if (view.RealParent != null)
                throw new InvalidOperationException("View must not already have a parent.");

            // The whole stack is discarded, leaving the new view as the only entry and the new
            // root.
            _viewStack.Value.Clear();
            _viewStack.Value.Add(view);

            Owner.SetChildView(view);

            return Task.CompletedTask;
        }

        public void RemoveView(View view)
        {
            if (view == null)
                throw new ArgumentNullException("view cannot be null.");
            // Enumerable.Last throws when the stack is empty.
            var currentPage = _viewStack.Value.Last();

            // Removing the displayed view becomes an un-awaited PopAsync. Removing it when it is
            // also the root is refused.
            if (view == currentPage)
            {
                if (currentPage == _viewStack.Value.First())
                    throw new InvalidOperationException("Cannot remove root view when it is also the currently displayed view.");

                Log.Warning("MasterChildPage", "RemoveView called for current view. This can result in undesired behavior, consider calling PopAsync instead.");

                // ReSharper disable once UnusedVariable
                var ignored = PopAsync();
                return;
            }

            if (!_viewStack.Value.Contains(view))
                throw new ArgumentException("View to remove must be contained on navigation stack.");

            _viewStack.Value.Remove(view);
        }

        /// <summary>
        /// AsReadOnly wraps the live list, so the returned view reflects later pushes and pops.
        /// </summary>
        public IReadOnlyList<View> NavigationStack => _viewStack.Value.AsReadOnly();
    }
}
