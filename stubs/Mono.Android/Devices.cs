// Stand-in for Android's views and widgets (kept as plain objects), location, USB and Bluetooth managers,
// logging, URIs and the OS name. The USB manager lists a device that the host hands in (the stand-in card reader).
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Android.Content;

namespace Android.Views
{
    [Flags]
    public enum WindowManagerFlags
    {
        DrawsSystemBarBackgrounds = unchecked((int)0x80000000),
    }

    public class Window
    {
        public WindowManagerFlags Flags { get; private set; }
        public void AddFlags(WindowManagerFlags flags) => Flags |= flags;
    }

    public interface IMenuItem
    {
        int ItemId { get; }
    }

    public class ViewConfiguration : Java.Lang.Object
    {
        private bool sHasPermanentMenuKey = true;

        /// <summary>
        /// Gives a new object on each call, unlike Android, which hands back one cached object per
        /// display context; the menu-key flag starts true on every object, whatever the device.
        /// </summary>
        public static ViewConfiguration Get(Context context) => new ViewConfiguration();

        public bool HasPermanentMenuKey => sHasPermanentMenuKey;
    }

    [Flags]
    public enum GravityFlags
    {
        Center = 0x11,
        CenterHorizontal = 0x01,
        Start = 0x00800003,
        End = 0x00800005,
    }

    public enum DescendantFocusability
    {
        BeforeDescendants,
        AfterDescendants,
        BlockDescendants,
    }

    public class View : Java.Lang.Object
    {
        public View(Context context) => Context = context;

        public Context Context { get; }
        public string ContentDescription { get; set; }
        public bool Focusable { get; set; }
        public Java.Lang.Object WindowToken { get; } = new Java.Lang.Object();

        /// <summary>
        /// None of this stub's events (Click, TextChanged, CheckedChange, ProgressChanged,
        /// ScrollStateChanged) is ever raised, while Android raises them on user input and, for
        /// text and checked state, when code sets the value.
        /// </summary>
        public event EventHandler Click;

        public void ClearFocus() { }
        public ViewGroup.LayoutParams LayoutParameters { get; set; }
        public bool FocusableInTouchMode { get; set; }
        public DescendantFocusability DescendantFocusability { get; set; }

        public void SetPadding(int left, int top, int right, int bottom) { }
        public void SetBackgroundColor(Android.Graphics.Color color) { }
    }

    public class ViewGroup : View
    {
        public ViewGroup(Context context) : base(context) { }

        public IList<View> Children { get; } = new List<View>();

        public void AddView(View child) => Children.Add(child);

        public class LayoutParams
        {
            public const int MatchParent = -1;
            public const int WrapContent = -2;

            public LayoutParams(int width, int height)
            {
                Width = width;
                Height = height;
            }

            public int Width { get; }
            public int Height { get; }
        }
    }
}

namespace Android.Widget
{
    using Android.Views;

    public enum Orientation
    {
        Horizontal,
        Vertical,
    }

    public class LinearLayout : ViewGroup
    {
        public LinearLayout(Context context) : base(context) { }

        public Orientation Orientation { get; set; }

        public void SetGravity(GravityFlags gravity) { }

        public new class LayoutParams : ViewGroup.LayoutParams
        {
            public LayoutParams(int width, int height, float weight) : base(width, height) => Weight = weight;
            public float Weight { get; }
        }
    }

    public class TextView : View
    {
        public TextView(Context context) : base(context) { }

        public string Text { get; set; }
        public string Hint { get; set; }
        public GravityFlags Gravity { get; set; }
        public Android.Text.Method.ITransformationMethod TransformationMethod { get; set; }

        public event EventHandler<Android.Text.TextChangedEventArgs> TextChanged;

        public void SetTypeface(Android.Graphics.Typeface typeface, Android.Graphics.TypefaceStyle style) { }
    }

    public class EditText : TextView
    {
        public EditText(Context context) : base(context) { }

        public Java.Lang.Object KeyListener { get; set; }
    }

    public enum ScrollState
    {
        Idle,
        TouchScroll,
        Fling,
    }

    public class ListView : ViewGroup
    {
        public ListView(Context context) : base(context) { }

        public event EventHandler<ScrollStateChangedEventArgs> ScrollStateChanged;

        public class ScrollStateChangedEventArgs : EventArgs
        {
            public ScrollState ScrollState { get; set; }
        }
    }

    public class DatePicker : View
    {
        public DatePicker(Context context) : base(context) { }

        public long MinDate { get; set; }
        public long MaxDate { get; set; }
    }

    public class Button : TextView
    {
        public Button(Context context) : base(context) { }
    }

    public class CheckedTextView : TextView
    {
        public CheckedTextView(Context context) : base(context) { }
    }

    public class CompoundButton : Button
    {
        public CompoundButton(Context context) : base(context) { }

        public bool Checked { get; set; }

        public event EventHandler<CheckedChangeEventArgs> CheckedChange;

        public class CheckedChangeEventArgs : EventArgs
        {
        }
    }

    public class CheckBox : CompoundButton
    {
        public CheckBox(Context context) : base(context) { }
    }

    public class Switch : CompoundButton
    {
        public Switch(Context context) : base(context) { }
    }

    public class SeekBar : View
    {
        public SeekBar(Context context) : base(context) { }

        public int Progress { get; set; }

        public event EventHandler<ProgressChangedEventArgs> ProgressChanged;

        public class ProgressChangedEventArgs : EventArgs
        {
        }
    }

    public class NumberPicker : LinearLayout
    {
        public NumberPicker(Context context) : base(context) { }

        public int MinValue { get; set; }
        public int MaxValue { get; set; }
        public int Value { get; set; }
    }

    public enum ToastLength
    {
        Short,
        Long,
    }

    public class Toast : Java.Lang.Object
    {
        /// <summary>Set by the host: shows a toast's text.</summary>
        public static Action<string> Presenter { get; set; } = _ => { };

        private readonly string _text;

        private Toast(string text) => _text = text;

        /// <summary>
        /// Context and duration are ignored; Show hands the text straight to the host's Presenter
        /// instead of queuing a toast on screen.
        /// </summary>
        public static Toast MakeText(Context context, string text, ToastLength duration) => new Toast(text);

        public void Show() => Presenter(_text);
    }
}

namespace Android.Locations
{
    public enum Availability
    {
        OutOfService,
        TemporarilyUnavailable,
        Available,
    }

    public class Location : Java.Lang.Object
    {
        public Location(double latitude, double longitude)
        {
            Latitude = latitude;
            Longitude = longitude;
        }

        public double Latitude { get; }
        public double Longitude { get; }
    }

    public interface ILocationListener
    {
        void OnLocationChanged(Location location);
        void OnProviderDisabled(string provider);
        void OnProviderEnabled(string provider);
        void OnStatusChanged(string provider, Availability status, Android.OS.Bundle extras);
    }

    /// <summary>Answers location requests with the position the host sets; without one no provider is enabled.</summary>
    public class LocationManager : Java.Lang.Object
    {
        public const string GpsProvider = "gps";
        public const string NetworkProvider = "network";

        public Location Position { get; set; }

        /// <summary>
        /// Ignores which provider is asked: every provider counts as enabled once the host has set
        /// a Position, unlike Android, which checks each provider on its own.
        /// </summary>
        public bool IsProviderEnabled(string provider) => Position != null;

        /// <summary>
        /// Unlike Android, which keeps reporting fixes on the listener's looper until
        /// RemoveUpdates, this stub makes one callback on a thread-pool thread with the Position
        /// read at call time and ignores minTime and minDistance, so RemoveUpdates has nothing to
        /// stop.
        /// </summary>
        public void RequestLocationUpdates(string provider, long minTime, float minDistance, ILocationListener listener)
        {
            var position = Position;
            Task.Run(() =>
            {
                if (position == null)
                {
                    listener.OnProviderDisabled(provider);
                }
                else
                {
                    listener.OnLocationChanged(position);
                }
            });
        }

        public void RemoveUpdates(ILocationListener listener) { }
    }
}

namespace Android.Hardware.Usb
{
    public enum UsbClass
    {
        Cscid = 11,
    }

    public enum UsbAddressing
    {
        Out = 0,
        XferBulk = 2,
        In = 0x80,
    }

    /// <summary>The host side of a USB device: bulk OUT takes bytes, bulk IN gives up to a buffer's worth, or none after the timeout.</summary>
    public interface IUsbBulkDevice
    {
        void WriteBulk(byte[] data);
        byte[] ReadBulk(int maxLength, int timeoutMilliseconds);
    }

    public class UsbEndpoint : Java.Lang.Object
    {
        public UsbEndpoint(UsbAddressing direction, int maxPacketSize)
        {
            Direction = direction;
            MaxPacketSize = maxPacketSize;
        }

        public UsbAddressing Direction { get; }
        public UsbAddressing Type => UsbAddressing.XferBulk;
        public int MaxPacketSize { get; }
    }

    public class UsbInterface : Java.Lang.Object
    {
        /// <summary>
        /// Every interface here is a CCID interface with one bulk OUT and one bulk IN endpoint of
        /// 64 bytes, whatever the attached device.
        /// </summary>
        private readonly UsbEndpoint[] _endpoints = { new UsbEndpoint(UsbAddressing.Out, 64), new UsbEndpoint(UsbAddressing.In, 64) };

        public UsbClass InterfaceClass => UsbClass.Cscid;
        public int EndpointCount => _endpoints.Length;
        public UsbEndpoint GetEndpoint(int index) => _endpoints[index];
    }

    public class UsbDevice : Java.Lang.Object
    {
        private readonly UsbInterface _interface = new UsbInterface();

        public UsbDevice(string deviceName, int vendorId, IUsbBulkDevice device)
        {
            DeviceName = deviceName;
            VendorId = vendorId;
            Device = device;
        }

        public string DeviceName { get; }
        public int VendorId { get; }
        public IUsbBulkDevice Device { get; }
        public int InterfaceCount => 1;
        public UsbInterface GetInterface(int index) => _interface;
    }

    public class UsbDeviceConnection : Java.Lang.Object
    {
        private readonly IUsbBulkDevice _device;

        public UsbDeviceConnection(IUsbBulkDevice device) => _device = device;

        public Task<int> BulkTransferAsync(UsbEndpoint endpoint, byte[] buffer, int length, int timeout)
            => Task.Run(() =>
            {
                if (endpoint.Direction == UsbAddressing.Out)
                {
                    _device.WriteBulk(buffer.Take(length).ToArray());
                    return length;
                }
                // A read asks the device for at most one packet (64 bytes) even when length is
                // larger, unlike Android, which can fill the whole length in one transfer.
                var data = _device.ReadBulk(Math.Min(length, endpoint.MaxPacketSize), timeout == 0 ? int.MaxValue : timeout);
                data.CopyTo(buffer, 0);
                return data.Length;
            });

        public bool ClaimInterface(UsbInterface usbInterface, bool force) => true;

        public void Close()
        {
        }
    }

    /// <summary>Lists the attached devices; asking for permission is answered by the user (the host) through a broadcast.</summary>
    public class UsbManager : Java.Lang.Object
    {
        public const string ExtraDevice = "device";
        public const string ExtraPermissionGranted = "permission";

        private readonly HashSet<string> _permitted = new HashSet<string>();

        /// <summary>Set by the host: whether the user allows access to a device.</summary>
        public Func<UsbDevice, bool> PermissionPrompt { get; set; } = _ => true;

        public IDictionary<string, UsbDevice> DeviceList { get; } = new Dictionary<string, UsbDevice>();

        public bool HasPermission(UsbDevice device) => _permitted.Contains(device.DeviceName);

        /// <summary>
        /// Asks the host's PermissionPrompt synchronously before returning and sends the answer
        /// broadcast from a thread-pool thread, where Android shows a dialog and answers later; a
        /// granted device name is remembered for HasPermission.
        /// </summary>
        public void RequestPermission(UsbDevice device, Android.App.PendingIntent intent)
        {
            var granted = PermissionPrompt(device);
            if (granted)
            {
                _permitted.Add(device.DeviceName);
            }
            var answer = new Intent(intent.Intent.Action).PutExtra(ExtraDevice, device).PutExtra(ExtraPermissionGranted, granted);
            Task.Run(() => intent.Context.SendBroadcast(answer));
        }

        public UsbDeviceConnection OpenDevice(UsbDevice device)
            => DeviceList.ContainsKey(device.DeviceName) && HasPermission(device) ? new UsbDeviceConnection(device.Device) : null;
    }
}

namespace Android.Bluetooth
{
    public class BluetoothSocket : Java.Lang.Object
    {
        /// <summary>
        /// Always fails, and throws at the call rather than through the returned task because the
        /// method is not async; no paired device is listed either.
        /// </summary>
        public Task ConnectAsync() => throw new Java.IO.IOException("Keine Bluetooth-Verbindung möglich.");
        public void Close() { }
    }

    public class BluetoothDevice : Java.Lang.Object
    {
        public string Name { get; set; }
        public BluetoothSocket CreateRfcommSocketToServiceRecord(Java.Util.UUID uuid) => new BluetoothSocket();
    }

    /// <summary>This device has no Bluetooth card reader paired.</summary>
    public class BluetoothAdapter : Java.Lang.Object
    {
        public static BluetoothAdapter DefaultAdapter { get; set; } = new BluetoothAdapter();
        public ICollection<BluetoothDevice> BondedDevices { get; } = new List<BluetoothDevice>();
    }
}

namespace Android.Util
{
    public class TypedValue : Java.Lang.Object
    {
        public int Data { get; set; }
    }

    public static class Log
    {
        public static int Debug(string tag, string message)
        {
            System.Diagnostics.Debug.WriteLine($"[{tag}] {message}");
            return 0;
        }
    }
}

namespace Android.Net
{
    public class Uri : Java.Lang.Object
    {
        private readonly string _value;

        private Uri(string value) => _value = value;

        public static Uri Parse(string uriString) => new Uri(uriString);

        public override string ToString() => _value;
    }
}

namespace Android.Systems
{
    public class StructUtsname
    {
        public string Machine { get; set; }
        public string Release { get; set; }
        public string Sysname { get; set; }
        public string Version { get; set; }
    }

    public static class Os
    {
        public static StructUtsname Uname() => new StructUtsname
        {
            Machine = System.Runtime.InteropServices.RuntimeInformation.OSArchitecture.ToString(),
            Release = Environment.OSVersion.Version.ToString(),
            Sysname = "Linux",
            Version = Environment.OSVersion.VersionString,
        };
    }
}

namespace Android.Graphics
{
    public readonly struct Color
    {
        public Color(int argb) => ToArgb = argb;
        public int ToArgb { get; }
        public byte A => (byte)(ToArgb >> 24);
        public byte R => (byte)(ToArgb >> 16);
        public byte G => (byte)(ToArgb >> 8);
        public byte B => (byte)ToArgb;
        public static Color Argb(int a, int r, int g, int b) => new Color(a << 24 | r << 16 | g << 8 | b);
    }

    public sealed class Typeface
    {
        public static Typeface Default { get; } = new Typeface();
    }

    public enum TypefaceStyle
    {
        Normal,
        Bold,
        Italic,
    }
}

namespace Android.Text.Method
{
    public interface ITransformationMethod
    {
    }

    /// <summary>Shows a password's characters as dots.</summary>
    public class PasswordTransformationMethod : Java.Lang.Object, ITransformationMethod
    {
    }
}

namespace Android.Webkit
{
    public class WebView : Android.Views.View
    {
        public WebView(Context context) : base(context) { }
    }
}

namespace AndroidX.Browser.CustomTabs
{
    public class CustomTabsSession : Java.Lang.Object
    {
    }

    public class CustomTabsActivityManager : Java.Lang.Object
    {
        public CustomTabsActivityManager(Android.App.Activity activity) { }
        public CustomTabsSession Session { get; } = new CustomTabsSession();
    }

    /// <summary>Opens a page in the browser: the host shows the address (this device has no browser).</summary>
    public class CustomTabsIntent : Java.Lang.Object
    {
        public Intent Intent { get; } = new Intent(Intent.ActionView);

        public void LaunchUrl(Context context, Android.Net.Uri url)
        {
            Intent.DataString = url.ToString();
            context.StartActivity(Intent);
        }

        public class Builder
        {
            public Builder(CustomTabsSession session) { }
            public Builder SetToolbarColor(Android.Graphics.Color color) => this;
            public Builder SetShowTitle(bool showTitle) => this;
            public Builder EnableUrlBarHiding() => this;
            public CustomTabsIntent Build() => new CustomTabsIntent();
        }
    }
}

namespace Android.Text
{
    public class TextChangedEventArgs : System.EventArgs
    {
    }
}

namespace Android.Views.InputMethods
{
    public class InputMethodManager : Java.Lang.Object
    {
        public bool HideSoftInputFromWindow(Java.Lang.Object windowToken, int flags) => true;
    }
}
