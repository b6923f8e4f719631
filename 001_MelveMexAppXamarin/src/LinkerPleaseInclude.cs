/*
 * Holds methods that subscribe to widget events and read or reassign widget properties, plus
 * MvvmCross and binding interface members, so that each of these members is referenced from
 * compiled code. The handler bodies only need to touch the member; what they do at run time does
 * not matter to that purpose.
 */
using System;
using System.Collections.Specialized;
using System.Windows;
using System.Windows.Input;
using Android.Views;
using Android.Widget;
using Java.Lang;
using MvvmCross;
using MvvmCross.Commands;
using MvvmCross.IoC;
using Java.Util;


namespace CalmeTor.Droid
{
    /// <summary>
    /// This object is never used - it's only here to "include" or "preserve" members
    /// that are only used through bindings or reflection, so that code trimming/linking
    /// does not remove them.
    /// </summary>
    public class LinkerPleaseInclude
    {
        /// <summary>
        /// Each overload takes one type and references the event or property that bindings use on
        /// it, such as Click, Text, Checked or Hint. A new bound member needs a matching reference
        /// here.
        /// </summary>
        public void Include(global::Android.Widget.Button button)
        {
            button.Click += delegate { button.Text = $"{button.Text}"; };
        }

        public void Include(global::Android.Widget.CheckBox checkBox)
        {
            checkBox.CheckedChange += (sender, args) => { checkBox.Checked = !checkBox.Checked; };
        }

        public void Include(global::Android.Widget.Switch @switch)
        {
            @switch.CheckedChange += (sender, args) => { @switch.Checked = !@switch.Checked; };
        }

        public void Include(global::Android.Views.View view)
        {
            view.Click += delegate { view.ContentDescription = $"{view.ContentDescription}"; };
        }

        public void Include(global::Android.Widget.TextView text)
        {
            // Both the TextChanged subscription and the Hint read and write are needed, because
            // each line keeps a different member referenced.
            text.TextChanged += (sender, args) => { text.Text = $"{text.Text}"; };
            text.Hint = $"{text.Hint}";
        }

        public void Include(global::Android.Widget.CheckedTextView text)
        {
            text.TextChanged += (sender, args) => { text.Text = $"{text.Text}"; };
            text.Hint = $"{text.Hint}";
        }

        public void Include(global::Android.Widget.CompoundButton cb)
        {
            cb.CheckedChange += (sender, args) => { cb.Checked = !cb.Checked; };
        }

        public void Include(global::Android.Widget.SeekBar sb)
        {
            sb.ProgressChanged += (object sender, global::Android.Widget.SeekBar.ProgressChangedEventArgs args) =>
            {
                sb.Progress = sb.Progress + 1;
            };
        }

        public void Include(global::Android.App.Activity act)
        {
            act.Title = $"{act.Title}";
        }

        public void Include(System.Collections.Specialized.INotifyCollectionChanged changed)
        {
            // The interpolated string reads all five NotifyCollectionChangedEventArgs members that
            // collection bindings consume, so each of them stays referenced.
            changed.CollectionChanged += (s, e) => {
                var f = $"{e.Action}{e.NewItems}{e.NewStartingIndex}{e.OldItems}{e.OldStartingIndex}";
            };
        }

        public void Include(ICommand command)
        {
            // CanExecuteChanged, CanExecute and Execute are all touched in one handler, so the
            // command interface members used by command bindings stay referenced together.
            command.CanExecuteChanged += (s, e) =>
            {
                if (command.CanExecute(null))
                    command.Execute(null);
            };
        }

        public void Include(MvxPropertyInjector injector)
        {
            // Constructing MvxPropertyInjector references its parameterless constructor. Assigning
            // the result to the parameter has no effect outside this method.
            injector = new MvxPropertyInjector();
        }

        public void Include(System.ComponentModel.INotifyPropertyChanged changed)
        {
            changed.PropertyChanged += (sender, e) =>
            {
                var name = e.PropertyName;
            };
        }
    }
}
