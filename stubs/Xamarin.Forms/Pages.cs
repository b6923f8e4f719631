// Stand-in for Xamarin.Forms' pages, navigation, toolbar items, the application and the device services.
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;

namespace Xamarin.Forms
{
    /// <summary>
    /// Keeps navigation and modal stacks, app lifecycle and device services in plain lists and
    /// static hooks, so pushes, pops and appearing events happen at once on the calling thread.
    /// Dialogs go through the Dialogs delegates, and the platform is fixed to an Android phone.
    /// </summary>
    public interface INavigation
    {
        IReadOnlyList<Page> NavigationStack { get; }
        IReadOnlyList<Page> ModalStack { get; }
        Task PushAsync(Page page);
        Task PushAsync(Page page, bool animated);
        Task<Page> PopAsync();
        Task<Page> PopAsync(bool animated);
        Task PopToRootAsync();
        Task PopToRootAsync(bool animated);
        void InsertPageBefore(Page page, Page before);
        void RemovePage(Page page);
        Task PushModalAsync(Page page);
        Task<Page> PopModalAsync();
    }

    public enum ToolbarItemOrder
    {
        Default,
        Primary,
        Secondary,
    }

    public class MenuItem : Element
    {
        public static readonly BindableProperty TextProperty = BindableProperty.Create(nameof(Text), typeof(string), typeof(MenuItem));
        public static readonly BindableProperty CommandProperty = BindableProperty.Create(nameof(Command), typeof(ICommand), typeof(MenuItem));
        public static readonly BindableProperty CommandParameterProperty = BindableProperty.Create(nameof(CommandParameter), typeof(object), typeof(MenuItem));
        public static readonly BindableProperty IconImageSourceProperty = BindableProperty.Create(nameof(IconImageSource), typeof(ImageSource), typeof(MenuItem));

        public string Text { get => (string)GetValue(TextProperty); set => SetValue(TextProperty, value); }
        public ICommand Command { get => (ICommand)GetValue(CommandProperty); set => SetValue(CommandProperty, value); }
        public object CommandParameter { get => GetValue(CommandParameterProperty); set => SetValue(CommandParameterProperty, value); }
        public ImageSource IconImageSource { get => (ImageSource)GetValue(IconImageSourceProperty); set => SetValue(IconImageSourceProperty, value); }

        public event EventHandler Clicked;

        /// <summary>A tap on the item: raises Clicked and runs the command.</summary>
        public void Activate()
        {
            Clicked?.Invoke(this, EventArgs.Empty);
            if (Command?.CanExecute(CommandParameter) == true)
            {
                Command.Execute(CommandParameter);
            }
        }
    }

    public class ToolbarItem : MenuItem
    {
        public ToolbarItem() { }

        public ToolbarItem(string name, string icon, Action activated, ToolbarItemOrder order = ToolbarItemOrder.Default, int priority = 0)
        {
            Text = name;
            if (icon != null)
            {
                IconImageSource = new FileImageSource { File = icon };
            }
            Clicked += (s, e) => activated();
            Order = order;
            Priority = priority;
        }

        public ToolbarItemOrder Order { get; set; }
        public int Priority { get; set; }
    }

    public class Page : VisualElement
    {
        public static readonly BindableProperty TitleProperty = BindableProperty.Create(nameof(Title), typeof(string), typeof(Page));
        public static readonly BindableProperty IsBusyProperty = BindableProperty.Create(nameof(IsBusy), typeof(bool), typeof(Page), false);
        public static readonly BindableProperty PaddingProperty = BindableProperty.Create(nameof(Padding), typeof(Thickness), typeof(Page), default(Thickness));

        public Page()
        {
            ToolbarItems = new ElementCollection<ToolbarItem>(this);
        }

        public string Title { get => (string)GetValue(TitleProperty); set => SetValue(TitleProperty, value); }
        public bool IsBusy { get => (bool)GetValue(IsBusyProperty); set => SetValue(IsBusyProperty, value); }
        public Thickness Padding { get => (Thickness)GetValue(PaddingProperty); set => SetValue(PaddingProperty, value); }
        public IList<ToolbarItem> ToolbarItems { get; }

        internal INavigation NavigationProxy => (Parent as NavigationPage) ?? (INavigation)(this as NavigationPage);

        public event EventHandler Appearing;
        public event EventHandler Disappearing;

        protected virtual void OnAppearing() { }
        protected virtual void OnDisappearing() { }
        protected virtual bool OnBackButtonPressed() => false;

        /// <summary>A page is laid out on the phone's screen (411 wide) when it first appears.</summary>
        public void SendAppearing()
        {
            // Gives a page that was never laid out a width of 411 when it first appears.
            // Xamarin.Forms sets no size here, since the platform renderer lays the page out.
            if (Width < 0)
            {
                SetValue(WidthProperty, 411d);
            }
            OnAppearing();
            Appearing?.Invoke(this, EventArgs.Empty);
        }

        public void SendDisappearing()
        {
            OnDisappearing();
            Disappearing?.Invoke(this, EventArgs.Empty);
        }

        /// <summary>The back button: true when the page handled it.</summary>
        public bool SendBackButtonPressed() => OnBackButtonPressed();

        public Task DisplayAlert(string title, string message, string cancel) => DisplayAlert(title, message, null, cancel);

        /// <summary>
        /// No native dialog is shown. The answer comes from Dialogs.Alert, which by default gives
        /// false at once, whereas Xamarin.Forms waits for the user's tap.
        /// </summary>
        public Task<bool> DisplayAlert(string title, string message, string accept, string cancel)
            => Platform.Android.Dialogs.Alert(title, message, accept, cancel);

        public Task<string> DisplayActionSheet(string title, string cancel, string destruction, params string[] buttons)
            => Platform.Android.Dialogs.ActionSheet(title, cancel, destruction, buttons);
    }

    [ContentProperty(nameof(Content))]
    public class ContentPage : Page
    {
        public static readonly BindableProperty ContentProperty = BindableProperty.Create(nameof(Content), typeof(View), typeof(ContentPage), null,
            propertyChanged: (b, o, n) => ((Element)b).AdoptChild((Element)n));

        public View Content { get => (View)GetValue(ContentProperty); set => SetValue(ContentProperty, value); }

        public override IEnumerable<Element> LogicalChildren => Content == null ? Enumerable.Empty<Element>() : new[] { Content };
    }

    public class NavigationPage : Page, INavigation
    {
        public static readonly BindableProperty HasNavigationBarProperty = BindableProperty.CreateAttached("HasNavigationBar", typeof(bool), typeof(NavigationPage), true);
        public static readonly BindableProperty HasBackButtonProperty = BindableProperty.CreateAttached("HasBackButton", typeof(bool), typeof(NavigationPage), true);

        private readonly List<Page> _stack = new List<Page>();
        private readonly List<Page> _modals = new List<Page>();

        public NavigationPage() { }

        public NavigationPage(Page root)
        {
            Push(root);
        }

        public static void SetHasNavigationBar(BindableObject page, bool value) => page.SetValue(HasNavigationBarProperty, value);
        public static bool GetHasNavigationBar(BindableObject page) => (bool)page.GetValue(HasNavigationBarProperty);
        public static void SetHasBackButton(BindableObject page, bool value) => page.SetValue(HasBackButtonProperty, value);
        public static bool GetHasBackButton(BindableObject page) => (bool)page.GetValue(HasBackButtonProperty);

        public Page CurrentPage => _modals.LastOrDefault() ?? _stack.LastOrDefault();
        public Page RootPage => _stack.FirstOrDefault();
        public IReadOnlyList<Page> NavigationStack => _stack.AsReadOnly();
        public IReadOnlyList<Page> ModalStack => _modals.AsReadOnly();

        public override IEnumerable<Element> LogicalChildren => _stack.Concat(_modals);

        public event EventHandler<NavigationEventArgs> Pushed;
        public event EventHandler<NavigationEventArgs> Popped;

        public Task PushAsync(Page page) => PushAsync(page, true);

        /// <summary>
        /// The animated flag is ignored and the returned task is already complete, unlike
        /// Xamarin.Forms, which animates the transition on the platform.
        /// </summary>
        public Task PushAsync(Page page, bool animated)
        {
            CurrentPage?.SendDisappearing();
            Push(page);
            page.SendAppearing();
            Pushed?.Invoke(this, new NavigationEventArgs(page));
            return Task.CompletedTask;
        }

        public Task<Page> PopAsync() => PopAsync(true);

        public Task<Page> PopAsync(bool animated)
        {
            if (_stack.Count <= 1)
            {
                return Task.FromResult<Page>(null);
            }
            var page = _stack.Last();
            _stack.Remove(page);
            page.SendDisappearing();
            page.Parent = null;
            CurrentPage?.SendAppearing();
            Popped?.Invoke(this, new NavigationEventArgs(page));
            return Task.FromResult(page);
        }

        public Task PopToRootAsync() => PopToRootAsync(true);

        public async Task PopToRootAsync(bool animated)
        {
            while (_stack.Count > 1)
            {
                await PopAsync(animated);
            }
        }

        public void InsertPageBefore(Page page, Page before)
        {
            _stack.Insert(_stack.IndexOf(before), page);
            page.Parent = this;
        }

        public void RemovePage(Page page)
        {
            if (page == CurrentPage)
            {
                PopAsync();
                return;
            }
            _stack.Remove(page);
            page.Parent = null;
        }

        public Task PushModalAsync(Page page)
        {
            CurrentPage?.SendDisappearing();
            _modals.Add(page);
            page.Parent = this;
            page.SendAppearing();
            return Task.CompletedTask;
        }

        public Task<Page> PopModalAsync()
        {
            var page = _modals.LastOrDefault();
            if (page != null)
            {
                _modals.Remove(page);
                page.SendDisappearing();
                page.Parent = null;
                CurrentPage?.SendAppearing();
            }
            return Task.FromResult(page);
        }

        protected override bool OnBackButtonPressed()
        {
            if (CurrentPage?.SendBackButtonPressed() == true)
            {
                return true;
            }
            if (_modals.Count > 0)
            {
                PopModalAsync();
                return true;
            }
            if (_stack.Count > 1)
            {
                PopAsync();
                return true;
            }
            return false;
        }

        private void Push(Page page)
        {
            _stack.Add(page);
            page.Parent = this;
        }
    }

    public class NavigationEventArgs : EventArgs
    {
        public NavigationEventArgs(Page page) => Page = page;
        public Page Page { get; }
    }

    public enum OSAppTheme
    {
        Unspecified,
        Light,
        Dark,
    }

    public class Application : Element
    {
        private Page _mainPage;

        public Application()
        {
            Current = this;
        }

        public static Application Current { get; set; }

        public OSAppTheme UserAppTheme { get; set; }
        /// <summary>
        /// Unspecified is reported as Light, where Xamarin.Forms reports the operating system's
        /// current theme.
        /// </summary>
        public OSAppTheme RequestedTheme => UserAppTheme == OSAppTheme.Unspecified ? OSAppTheme.Light : UserAppTheme;

        public Page MainPage
        {
            get => _mainPage;
            set
            {
                _mainPage?.SendDisappearing();
                _mainPage = value;
                if (value != null)
                {
                    value.Parent = this;
                    (value is NavigationPage navigation ? navigation.CurrentPage ?? value : value).SendAppearing();
                }
            }
        }

        public override IEnumerable<Element> LogicalChildren => _mainPage == null ? Enumerable.Empty<Element>() : new[] { _mainPage };

        protected virtual void OnStart() { }
        protected virtual void OnSleep() { }
        protected virtual void OnResume() { }

        public void SendStart() => OnStart();
        public void SendSleep() => OnSleep();
        public void SendResume() => OnResume();
    }

    public enum TargetIdiom
    {
        Unsupported,
        Phone,
        Tablet,
        Desktop,
        TV,
        Watch,
    }

    public static class Device
    {
        public const string Android = "Android";
        public const string iOS = "iOS";
        public const string UWP = "UWP";

        /// <summary>
        /// Fixed to Android and, below, to Phone, while Xamarin.Forms reports the platform and
        /// device it actually runs on.
        /// </summary>
        public static string RuntimePlatform => Android;
        public static TargetIdiom Idiom => TargetIdiom.Phone;

        /// <summary>Set by the host: runs an action on the UI thread.</summary>
        public static Action<Action> MainThreadInvoker { get; set; }

        public static void BeginInvokeOnMainThread(Action action)
        {
            // With no invoker set, the action runs at once on the calling thread, while
            // Xamarin.Forms always posts it to the UI thread.
            if (MainThreadInvoker != null)
            {
                MainThreadInvoker(action);
            }
            else
            {
                action();
            }
        }

        public static Task InvokeOnMainThreadAsync(Action action) => InvokeOnMainThreadAsync(() =>
        {
            action();
            return Task.CompletedTask;
        });

        public static Task InvokeOnMainThreadAsync(Func<Task> funcTask)
        {
            var done = new TaskCompletionSource<bool>(TaskCreationOptions.RunContinuationsAsynchronously);
            BeginInvokeOnMainThread(async () =>
            {
                try
                {
                    await funcTask();
                    done.SetResult(true);
                }
                catch (Exception e)
                {
                    done.SetException(e);
                }
            });
            return done.Task;
        }

        /// <summary>
        /// These are fixed sizes, and the target type is ignored. Xamarin.Forms asks the platform,
        /// so real sizes can differ from these.
        /// </summary>
        public static double GetNamedSize(NamedSize size, Type targetElementType)
            => size switch
            {
                NamedSize.Micro => 10,
                NamedSize.Small => 14,
                NamedSize.Medium => 17,
                NamedSize.Large => 22,
                NamedSize.Title => 24,
                NamedSize.Subtitle => 16,
                NamedSize.Header => 14,
                NamedSize.Caption => 12,
                _ => 14,
            };

        public static double GetNamedSize(NamedSize size, Element targetElement) => GetNamedSize(size, targetElement?.GetType());
    }

    public static class DependencyService
    {
        private static readonly List<Type> Types = new List<Type>();
        private static readonly Dictionary<Type, object> Instances = new Dictionary<Type, object>();

        public static void Register<T>() where T : class => Types.Add(typeof(T));

        /// <summary>
        /// Only types added with Register are found. Xamarin.Forms also finds implementations
        /// marked with the Dependency assembly attribute.
        /// </summary>
        public static T Get<T>() where T : class
        {
            var type = Types.LastOrDefault(t => typeof(T).IsAssignableFrom(t));
            if (type == null)
            {
                return null;
            }
            if (!Instances.TryGetValue(type, out var instance))
            {
                Instances[type] = instance = Activator.CreateInstance(type);
            }
            return (T)instance;
        }
    }
}

namespace Xamarin.Forms.PlatformConfiguration.iOSSpecific
{
    public static class Page
    {
        public static readonly BindableProperty UseSafeAreaProperty = BindableProperty.CreateAttached("UseSafeArea", typeof(bool), typeof(Page), false);
    }
}

namespace Xamarin.Forms.Platform.Android
{
    /// <summary>Set by the host: shows alerts and action sheets and returns the choice.</summary>
    public static class Dialogs
    {
        public static Func<string, string, string, string, Task<bool>> Alert { get; set; } = (t, m, a, c) => Task.FromResult(false);
        public static Func<string, string, string, string[], Task<string>> ActionSheet { get; set; } = (t, c, d, b) => Task.FromResult(c);
    }
}

namespace Xamarin.Forms.Internals
{
    public static class Log
    {
        /// <summary>
        /// Writes straight to standard error, while Xamarin.Forms passes the message to registered
        /// log listeners.
        /// </summary>
        public static void Warning(string category, string message) => System.Console.Error.WriteLine($"[{category}] {message}");
    }
}
