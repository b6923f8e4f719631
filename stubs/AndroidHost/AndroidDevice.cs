// Stand-in for Android and the phone's screen and touch: starts the app's Application and launcher activity,
// runs activities through their lifecycle on one UI thread, prints the current page and performs the user's taps,
// typing, picks, back presses and sleeps; alerts, action sheets and toasts are printed and answered.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using System.Xml.Linq;
using Android.App;
using Android.Content;
using Android.OS;
using Xamarin.Forms;
using Application = Android.App.Application;
using Page = Xamarin.Forms.Page;

namespace AndroidHost
{
    public class AndroidDevice
    {
        private const string InBackground = "(Die App ist im Hintergrund.)";

        private readonly BlockingCollection<Action> _uiQueue = new BlockingCollection<Action>();
        private readonly Assembly _app;
        private readonly List<Activity> _activities = new List<Activity>();
        private readonly List<Element> _numbered = new List<Element>();
        private Thread _uiThread;
        private int _busy;
        private bool _menuOpen;
        private (string Text, string[] Choices, TaskCompletionSource<string> Answer)? _dialog;
        private Android.Views.ViewGroup _numberPicker;

        public AndroidDevice(Assembly app)
        {
            _app = app;
        }

        /// <summary>What the device shows besides the page: toasts, dialogs, opened links.</summary>
        public StringBuilder Messages { get; } = new StringBuilder();

        public Activity ForegroundActivity => _activities.LastOrDefault(a => !a.IsFinishing);

        /// <summary>Boots the app: its Application, then its launcher activity.</summary>
        public void Start()
        {
            _uiThread = new Thread(() =>
            {
                foreach (var action in _uiQueue.GetConsumingEnumerable())
                {
                    try
                    {
                        action();
                    }
                    catch (Exception e)
                    {
                        // An exception in a UI action is caught and shown as a "Fehler:" line,
                        // using the inner exception's message where there is one, and the UI
                        // thread goes on. On Android, an uncaught exception on the main thread
                        // ends the app's process.
                        Messages.AppendLine("Fehler: " + (e.InnerException ?? e).Message);
                    }
                    finally
                    {
                        Interlocked.Decrement(ref _busy);
                    }
                }
            }) { IsBackground = true, Name = "UI" };
            _uiThread.Start();

            Looper.MainThreadInvoker = Post;
            Device.MainThreadInvoker = Post;
            Context.ActivityStarter = (context, intent) => Post(() =>
            {
                if (intent.Component == null)
                {
                    Browse(intent.DataString);
                }
                else
                {
                    Launch(intent);
                }
            });
            Activity.TaskMovedToBack = activity =>
            {
                if (!Messages.ToString().EndsWith(InBackground + Environment.NewLine))
                {
                    Messages.AppendLine(InBackground);
                }
            };
            Android.Widget.Toast.Presenter = text => Messages.AppendLine("Hinweis: " + text);
            Xamarin.Essentials.Launcher.Handler = text =>
            {
                Messages.AppendLine(text);
                return Task.CompletedTask;
            };
            Xamarin.Forms.Platform.Android.Dialogs.Alert = async (title, message, accept, cancel) =>
                await Ask($"{title}: {message}", new[] { accept, cancel }.Where(b => b != null).ToArray()) == accept;
            Xamarin.Forms.Platform.Android.Dialogs.ActionSheet = (title, cancel, destruction, buttons)
                => Ask(title, new[] { destruction }.Concat(buttons).Concat(new[] { cancel }).Where(b => b != null).ToArray());
            AlertDialog.Presenter = dialog =>
            {
                _numberPicker = dialog.View as Android.Views.ViewGroup;
                return Ask($"{dialog.Title}: {dialog.Message}", dialog.Buttons.Select(b => b.Text).ToArray());
            };

            var manifest = XDocument.Load(System.IO.Path.Combine(AppContext.BaseDirectory, "AndroidManifest.xml"));
            Android.Content.PM.PackageManager.VersionName = (string)manifest.Root.Attribute(XName.Get("versionName", "http://schemas.android.com/apk/res/android"));

            Run(() =>
            {
                // Single throws unless exactly one Application subclass carries
                // ApplicationAttribute and exactly one activity is marked MainLauncher. Android,
                // by contrast, falls back to the plain Application class when the app declares
                // none, and it allows several launcher activities.
                var applicationType = _app.GetTypes().Single(t => typeof(Application).IsAssignableFrom(t) && t.GetCustomAttribute<ApplicationAttribute>() != null);
                var application = (Application)Activator.CreateInstance(applicationType, IntPtr.Zero, Android.Runtime.JniHandleOwnership.DoNotTransfer);
                Application.Context = application;
                application.OnCreate();
                var launcher = _app.GetTypes().Single(t => t.GetCustomAttribute<ActivityAttribute>()?.MainLauncher == true);
                Launch(new Intent(application, launcher));
            });
        }

        /// <summary>Runs an action on the UI thread and waits until the app has settled.</summary>
        public void Run(Action action)
        {
            Post(action);
            Settle();
        }

        /// <summary>Waits until the UI thread and the app's background work are idle for a moment.</summary>
        public void Settle()
        {
            var quietSince = DateTime.UtcNow;
            var deadline = DateTime.UtcNow.AddSeconds(30);
            while (DateTime.UtcNow < deadline)
            {
                Thread.Sleep(20);
                if (Volatile.Read(ref _busy) > 0 || _dialog == null && (!ThreadPoolIdle() || ShowsActivity()))
                {
                    quietSince = DateTime.UtcNow;
                }
                else if (DateTime.UtcNow - quietSince > TimeSpan.FromMilliseconds(400))
                {
                    return;
                }
            }
        }

        public string Screen()
        {
            var text = new StringBuilder();
            text.Append(Messages);
            Messages.Clear();
            _numbered.Clear();
            if (_dialog is { } dialog)
            {
                text.AppendLine("*** " + dialog.Text);
                if (NumberPickerDigits().Any(d => d != null))
                {
                    text.AppendLine($"  Zahl: {string.Concat(NumberPickerDigits().Select(d => d?.Value.ToString() ?? ","))}  (zahl WERT)");
                }
                for (var i = 0; i < dialog.Choices.Length; i++)
                {
                    text.AppendLine($"  [{i + 1}] {dialog.Choices[i]}");
                }
                return text.ToString();
            }

            var page = CurrentPage;
            if (page == null)
            {
                return text.AppendLine("(kein Bildschirm)").ToString();
            }
            text.AppendLine("=== " + (NavigationPage.GetHasNavigationBar(page) ? page.Title : null) + " ===");
            foreach (var item in page.ToolbarItems.Where(i => i.Order != ToolbarItemOrder.Secondary))
            {
                text.AppendLine($"  [{Number(item)}] (Symbolleiste) {item.Text}");
            }
            if (page.ToolbarItems.Any(i => i.Order == ToolbarItemOrder.Secondary))
            {
                text.AppendLine(_menuOpen ? "  Menü:" : "  (Menü: menu)");
                if (_menuOpen)
                {
                    foreach (var item in page.ToolbarItems.Where(i => i.Order == ToolbarItemOrder.Secondary).OrderBy(i => i.Priority))
                    {
                        text.AppendLine($"    [{Number(item)}] {item.Text}");
                    }
                }
            }
            Describe(page, text, "  ");
            return text.ToString();
        }

        /// <summary>The user's command: tap N, type N TEXT, pick N ITEM, menu, back, wait, sleep MINUTES; during a dialog the answer.</summary>
        public void Input(string line)
        {
            var parts = line.Trim().Split(' ', 3, StringSplitOptions.RemoveEmptyEntries);
            if (parts.FirstOrDefault() == "wait")
            {
                // the app works on (e.g. a network call): look again after a moment, a dialog left open
                Thread.Sleep(1000);
                Settle();
                return;
            }
            if (_dialog != null && parts.FirstOrDefault() == "zahl")
            {
                SetNumber(decimal.Parse(parts.ElementAtOrDefault(1)?.Replace(',', '.') ?? "0", System.Globalization.CultureInfo.InvariantCulture));
                return;
            }
            if (_dialog is { } dialog)
            {
                _numberPicker = null;
                // A reply that is not a valid choice number is passed on as the typed text. An
                // alert or action sheet can thus get an answer that none of its buttons gives,
                // which the real dialogs cannot.
                var answer = int.TryParse(parts.FirstOrDefault(), out var choice) && choice >= 1 && choice <= dialog.Choices.Length
                    ? dialog.Choices[choice - 1] : line.Trim();
                _dialog = null;
                dialog.Answer.TrySetResult(answer);
                Settle();
                return;
            }
            var command = parts.FirstOrDefault()?.ToLowerInvariant();
            Element Target() => int.TryParse(parts.ElementAtOrDefault(1), out var n) && n >= 1 && n <= _numbered.Count ? _numbered[n - 1] : throw new ArgumentException("Kein Element " + parts.ElementAtOrDefault(1) + ".");
            var wasMenuOpen = _menuOpen;
            _menuOpen = false;
            switch (command)
            {
                case "tap":
                    var target = Target();
                    Run(() => Tap(target));
                    break;
                case "type":
                    var field = Target();
                    var typed = parts.ElementAtOrDefault(2) ?? string.Empty;
                    if (field is DatePicker datePicker)
                    {
                        var date = DateTime.ParseExact(typed, "dd.MM.yyyy", System.Globalization.CultureInfo.InvariantCulture);
                        Run(() => datePicker.Pick(date));
                        break;
                    }
                    var entry = (Entry)field;
                    Run(() => entry.Text = typed);
                    break;
                case "pick":
                    var picker = (Picker)Target();
                    var wanted = parts.ElementAtOrDefault(2);
                    Run(() => picker.SelectedIndex = Enumerable.Range(0, picker.ShownItems.Count).First(i => picker.ShownItems[i]?.ToString() == wanted || (i + 1).ToString() == wanted));
                    break;
                case "menu":
                    _menuOpen = !wasMenuOpen;
                    break;
                case "back":
                    Run(() => ForegroundActivity?.OnBackPressed());
                    break;
                case "sleep":
                    var minutes = double.Parse(parts.ElementAtOrDefault(1) ?? "1", System.Globalization.CultureInfo.InvariantCulture);
                    // Only the Forms application is sent to sleep and resumed; the foreground
                    // activity gets none of the pause and stop that Android gives it when the
                    // screen goes off. The minutes pass at once by moving SystemClock's offset, so
                    // "sleep 90" adds ninety minutes between the two calls.
                    Run(() => Xamarin.Forms.Application.Current?.SendSleep());
                    SystemClock.Offset += TimeSpan.FromMinutes(minutes);
                    Run(() => Xamarin.Forms.Application.Current?.SendResume());
                    break;
                default:
                    throw new ArgumentException("Befehle: tap N, type N TEXT, pick N EINTRAG, menu, back, wait, sleep MINUTEN, quit");
            }
        }

        /// <summary>The digit wheels of a number dialog, a null for the decimal separator.</summary>
        private IEnumerable<Android.Widget.NumberPicker> NumberPickerDigits()
            => _numberPicker?.Children.Select(c => c as Android.Widget.NumberPicker) ?? Enumerable.Empty<Android.Widget.NumberPicker>();

        /// <summary>Turns the wheels of a number dialog to a value.</summary>
        private void SetNumber(decimal value)
        {
            var wheels = NumberPickerDigits().ToList();
            var digits = wheels.TakeWhile(w => w != null).Count();
            var decimals = wheels.Count - digits - (wheels.Count > digits ? 1 : 0);
            var text = Math.Round(value * (decimal)Math.Pow(10, decimals)).ToString("0", System.Globalization.CultureInfo.InvariantCulture).PadLeft(digits + decimals, '0');
            if (text.Length > digits + decimals)
            {
                throw new ArgumentException($"Höchstens {digits} Stellen vor dem Komma.");
            }
            foreach (var (wheel, digit) in wheels.Where(w => w != null).Zip(text, (w, d) => (w, d - '0')))
            {
                wheel.Value = digit;
            }
        }

        private Page CurrentPage
        {
            get
            {
                var page = Xamarin.Forms.Application.Current?.MainPage;
                while (page is NavigationPage navigation && navigation.CurrentPage != null)
                {
                    page = navigation.CurrentPage;
                }
                return page;
            }
        }

        private void Post(Action action)
        {
            if (Thread.CurrentThread == _uiThread)
            {
                action();
                return;
            }
            Interlocked.Increment(ref _busy);
            _uiQueue.Add(action);
        }

        /// <summary>No work queued in the thread pool, and none of its threads at work.</summary>
        private static bool ThreadPoolIdle()
        {
            ThreadPool.GetMaxThreads(out var maxWorkers, out _);
            ThreadPool.GetAvailableThreads(out var availableWorkers, out _);
            return ThreadPool.PendingWorkItemCount == 0 && maxWorkers == availableWorkers;
        }

        /// <summary>Whether the page shows that the app is at work (a running activity indicator).</summary>
        private bool ShowsActivity()
            => CurrentPage?.DescendantsAndSelf().OfType<ActivityIndicator>().Any(i => i.IsRunning && Shown(i)) == true;

        private static bool Shown(Element element)
        {
            for (; element != null; element = element.Parent)
            {
                if (element is VisualElement visual && !visual.IsVisible)
                {
                    return false;
                }
            }
            return true;
        }

        private Task<string> Ask(string text, string[] choices)
        {
            var answer = new TaskCompletionSource<string>(TaskCreationOptions.RunContinuationsAsynchronously);
            _dialog = (text, choices, answer);
            return answer.Task;
        }

        /// <summary>Starts an activity as Android does: create, start, resume; the activity before it pauses (and ends if it keeps no history).</summary>
        private void Launch(Intent intent)
        {
            var previous = ForegroundActivity;
            var activity = (Activity)Activator.CreateInstance(intent.Component);
            activity.Intent = intent;
            _activities.Add(activity);
            var application = (Application)Application.Context;
            foreach (var callback in application.LifecycleCallbacks)
            {
                callback.OnActivityCreated(activity, null);
            }
            activity.PerformCreate(null);
            foreach (var callback in application.LifecycleCallbacks)
            {
                callback.OnActivityStarted(activity);
                callback.OnActivityResumed(activity);
            }
            activity.PerformResume();
            // The previous activity is paused only after the new one has resumed, and it is never
            // stopped. Android pauses it before creating the new activity and stops it once the
            // new one is shown.
            if (previous != null)
            {
                previous.PerformPause();
                if (previous.GetType().GetCustomAttribute<ActivityAttribute>()?.NoHistory == true)
                {
                    previous.Finish();
                }
            }
            if (activity is Xamarin.Forms.Platform.Android.FormsApplicationActivity forms && forms.CurrentApplication != null)
            {
                forms.CurrentApplication.SendStart();
            }
        }

        /// <summary>The phone's browser: requests the address and follows its redirects; an address of a scheme that an activity's
        /// intent filter names starts that activity with the address as its data, as Android does; any other is shown.</summary>
        private void Browse(string address) => Task.Run(async () =>
        {
            using var client = new System.Net.Http.HttpClient(new System.Net.Http.HttpClientHandler { AllowAutoRedirect = false });
            try
            {
                while (address.StartsWith("http://") || address.StartsWith("https://"))
                {
                    using var response = await client.GetAsync(address);
                    if (response.Headers.Location is not { } location)
                    {
                        break;
                    }
                    address = location.IsAbsoluteUri ? location.OriginalString : new Uri(new Uri(address), location).AbsoluteUri;
                }
            }
            catch (System.Net.Http.HttpRequestException)
            {
            }
            var scheme = address.Split(':')[0];
            // Only the data scheme is compared, and the first matching activity wins. Android's
            // resolution also checks the filter's host, path and BROWSABLE category, and it offers
            // a choice when several activities match.
            var activity = _app.GetTypes().FirstOrDefault(t => t.GetCustomAttributes<IntentFilterAttribute>().Any(f => f.DataScheme == scheme));
            if (activity == null)
            {
                Messages.AppendLine("Öffnen: " + address);
                return;
            }
            Post(() => Launch(new Intent(Application.Context, activity) { Action = Intent.ActionView, DataString = address }));
        });

        private void Tap(Element element)
        {
            switch (element)
            {
                case Button button:
                    button.SendClicked();
                    break;
                case Xamarin.Forms.MenuItem item:
                    item.Activate();
                    break;
                case Switch toggle:
                    toggle.IsToggled = !toggle.IsToggled;
                    break;
                case RadioButton radio:
                    radio.IsChecked = true;
                    break;
                case Entry entry:
                    entry.Focus();
                    break;
                case Cell cell:
                    cell.SendTapped();
                    break;
                case View view when view.GestureRecognizers.Count > 0:
                    foreach (var recognizer in view.GestureRecognizers)
                    {
                        recognizer.SendTapped(view);
                    }
                    break;
            }
        }

        private int Number(Element element)
        {
            _numbered.Add(element);
            return _numbered.Count;
        }

        private void Describe(Element element, StringBuilder text, string indent)
        {
            if (element is VisualElement visual && !visual.IsVisible)
            {
                return;
            }
            if (element is View tappable && tappable.GestureRecognizers.Count > 0 || element is Cell cell && cell.IsTappable)
            {
                text.AppendLine($"{indent}[{Number(element)}] (antippen)");
                indent += "  ";
            }
            switch (element)
            {
                case TableSection section when !string.IsNullOrEmpty(section.Title):
                    text.AppendLine(indent + "— " + section.Title);
                    break;
                case SwitchCell switchCell:
                    text.AppendLine($"{indent}{switchCell.Text}: {(switchCell.On ? "an" : "aus")}");
                    break;
                case WebView webView when webView.Source is HtmlWebViewSource html:
                    text.AppendLine(indent + System.Text.RegularExpressions.Regex.Replace(System.Text.RegularExpressions.Regex.Replace(html.Html, "<[^>]+>", " "), @"\s+", " ").Trim());
                    break;
                case TextCell textCell:
                    text.AppendLine(indent + textCell.Text + (string.IsNullOrEmpty(textCell.Detail) ? "" : " · " + textCell.Detail));
                    break;
                case DatePicker datePicker:
                    text.AppendLine($"{indent}[{Number(datePicker)}] Datum{(datePicker.IsEnabled ? "" : " (gesperrt)")}: {datePicker.DisplayText}");
                    break;
                case Label label when !string.IsNullOrEmpty(label.Text):
                    text.AppendLine(indent + label.Text);
                    break;
                case Entry entry:
                    var shown = entry.IsPassword ? new string('•', entry.Text?.Length ?? 0) : entry.Text;
                    text.AppendLine($"{indent}[{Number(entry)}] Eingabe{(entry.IsEnabled ? "" : " (gesperrt)")}: {shown}{(string.IsNullOrEmpty(entry.Placeholder) ? "" : "  (" + entry.Placeholder + ")")}");
                    break;
                case ImageButton imageButton when imageButton.Text == null:
                    text.AppendLine($"{indent}[{Number(imageButton)}] (Bild {imageButton.Source})");
                    break;
                case Button button:
                    text.AppendLine($"{indent}[{Number(button)}] ({button.Text}){(button.IsEnabled ? "" : " (gesperrt)")}");
                    break;
                case Switch toggle:
                    text.AppendLine($"{indent}[{Number(toggle)}] Schalter: {(toggle.IsToggled ? "an" : "aus")}");
                    break;
                case RadioButton radio:
                    text.AppendLine($"{indent}[{Number(radio)}] ({(radio.IsChecked ? "•" : " ")}) {radio.Content}");
                    break;
                case Microcharts.Forms.ChartView chart:
                    text.AppendLine(indent + "Diagramm:");
                    foreach (var series in chart.Describe())
                    {
                        text.AppendLine(indent + "  " + series);
                    }
                    break;
                case Picker picker:
                    var items = picker.ShownItems.Cast<object>().Select(i => i?.ToString());
                    text.AppendLine($"{indent}[{Number(picker)}] Auswahl {picker.Title}: {picker.SelectedItem}  ({string.Join(" | ", items)})");
                    break;
                case ActivityIndicator indicator when indicator.IsRunning:
                    text.AppendLine(indent + "(bitte warten …)");
                    break;
                case Image image when image.Source != null:
                    text.AppendLine(indent + "(Bild " + image.Source + ")");
                    break;
            }
            foreach (var child in element.LogicalChildren.Where(c => c != null))
            {
                Describe(child, text, indent);
            }
        }
    }
}
