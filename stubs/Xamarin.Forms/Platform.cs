// Stand-in for Xamarin.Forms.Platform.Android: initialisation and the activity that hosts the Forms application.
using System;
using Android.App;
using Android.Content;
using Android.OS;

namespace Xamarin.Forms
{
    /// <summary>
    /// Android start-up reduced to storing values: Forms.Init keeps only the context and sets
    /// IsInitialized, LoadApplication keeps only the application, ViewInitialized is never raised
    /// here, and the renderers are plain objects, not Android views.
    /// </summary>
    public class ViewInitializedEventArgs : EventArgs
    {
        public VisualElement View { get; set; }
        public Android.Views.View NativeView { get; set; }
    }

    public static class Forms
    {
        public static bool IsInitialized { get; private set; }
        public static string[] Flags { get; private set; } = new string[0];
        public static Context Context { get; private set; }

        public static event EventHandler<ViewInitializedEventArgs> ViewInitialized;

        public static void SetFlags(params string[] flags) => Flags = flags;

        public static void Init(Context activity, Bundle bundle)
        {
            Context = activity;
            IsInitialized = true;
        }
    }
}

namespace Xamarin.Forms.Platform.Android
{
    public class FormsApplicationActivity : Activity
    {
        public global::Xamarin.Forms.Application CurrentApplication { get; private set; }

        public override void OnBackPressed()
        {
            if (CurrentApplication?.MainPage?.SendBackButtonPressed() != true)
            {
                MoveTaskToBack(true);
            }
        }

        /// <summary>
        /// Unlike Xamarin.Forms, nothing is put on screen here: the main page gets no renderer and
        /// no content view.
        /// </summary>
        protected void LoadApplication(global::Xamarin.Forms.Application application)
        {
            CurrentApplication = application;
            global::Xamarin.Forms.Application.Current = application;
        }
    }
}

namespace Xamarin.Forms.Platform.Android
{
    using System.ComponentModel;
    using global::Android.Content;

    public class ElementChangedEventArgs<TElement> : EventArgs where TElement : Element
    {
        public ElementChangedEventArgs(TElement oldElement, TElement newElement)
        {
            OldElement = oldElement;
            NewElement = newElement;
        }

        public TElement OldElement { get; }
        public TElement NewElement { get; }
    }

    /// <summary>The native view of a Forms view; nothing is drawn here.</summary>
    public class ViewRenderer<TView, TNativeView> where TView : View where TNativeView : global::Android.Views.View
    {
        public ViewRenderer(Context context) { }

        public TView Element { get; private set; }
        public TNativeView Control { get; private set; }

        protected virtual void OnElementChanged(ElementChangedEventArgs<TView> e) { }

        protected virtual void OnElementPropertyChanged(object sender, PropertyChangedEventArgs e) { }

        protected void SetNativeControl(TNativeView control) => Control = control;
    }

    public class EntryRenderer : ViewRenderer<Entry, global::Android.Widget.EditText>
    {
        public EntryRenderer(Context context) : base(context) { }
    }

    public static class ColorExtensions
    {
        public static global::Android.Graphics.Color ToAndroid(this Color color)
            => global::Android.Graphics.Color.Argb((int)(color.A * 255), (int)(color.R * 255), (int)(color.G * 255), (int)(color.B * 255));
    }

    public class TableViewRenderer : ViewRenderer<TableView, global::Android.Widget.ListView>
    {
        public TableViewRenderer(Context context) : base(context) { }
    }

    public class TextCellRenderer
    {
        protected virtual void OnCellPropertyChanged(object sender, PropertyChangedEventArgs args) { }
    }
}
