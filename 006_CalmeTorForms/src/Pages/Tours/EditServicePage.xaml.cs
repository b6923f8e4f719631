/*
 * Builds one nullable time-picker cell for each visible time wrapper of an EditServiceViewModel
 * and keeps each cell's date in step with the service date. The cells go into the table's second
 * section and are bound to their wrapper and to the view model. They are rebuilt whenever the view
 * model reports a new wrapper list. Any time or date selection then walks the cells in order,
 * advancing the date a day whenever a time falls earlier than the one before it.
 */
using System;
using CalmeTor.Core.Util;
using CalmeTor.Core.ViewModels.Tours;
using CalmeTor.Forms.Controls;
using CalmeTor.Forms.Attributes;
using MvvmCross;
using Xamarin.Forms;

namespace CalmeTor.Forms.Pages.Tours
{
    [PresentedAsChild]
    public partial class EditServicePage : ContentPage
    {
        public EditServicePage()
        {
            InitializeComponent();
            
            Mvx.IoCProvider.Resolve<Services.IToolbarService>().AddDefaultMenu(this,true,true,true,true,true,true,true);
        }

        protected void SetTimePickerCells()
        {
            var section = (TableSection)TableView.Root[1];
            // Emptying the section first keeps a rebuild from stacking new cells on the old ones.
            section.Clear();
            
            var viewModel = (BindingContext as EditServiceViewModel);
            if (viewModel == null)
            {
                return;
            }

            foreach (var wrapper in viewModel.VisibleTimeInputWrappers)
            {
                var cell = new NullableTimePickerCell();
                cell.SetBinding(NullableTimePickerCell.TextProperty, new Binding("Text") { Source = wrapper });
                cell.SetBinding(NullableTimePickerCell.TimeProperty, new Binding("Value", BindingMode.TwoWay) { Source = wrapper });

                cell.SetBinding(Cell.IsEnabledProperty, new Binding("IsEditable") { Source = viewModel });
                cell.SetBinding(NullableTimePickerCell.IsNullableProperty, new Binding("FieldRequirementState") { Source = wrapper, Converter = Converters.Converters.FieldRequirementToNullableConverter });

                // Each picked time re-runs the date walk over all cells.
                cell.TimeSelected += OnTimeChanged;
                
                section.Add(cell);
            }

            // Removing before adding keeps the handler attached once, since this method runs on
            // every rebuild.
            DatePicker.DateSelected -= OnTimeChanged;
            DatePicker.DateSelected += OnTimeChanged;
            // Dates for the freshly built cells are set at once; the handler does not use its
            // arguments.
            OnTimeChanged(this, null);
        }
        
        protected override void OnBindingContextChanged()
        {
            base.OnBindingContextChanged();
            
            var viewModel = BindingContext as EditServiceViewModel;
            if (viewModel == null)
            {
                return;
            }

            viewModel.PropertyChanged += OnViewModelPropertyChanged;
            SetTimePickerCells();
        }
        
        private void OnViewModelPropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs args)
        {
            // A view model that is no longer the binding context detaches itself on its next
            // change.
            if (sender != BindingContext)
            {
                ((System.ComponentModel.INotifyPropertyChanged)sender).PropertyChanged -= OnViewModelPropertyChanged;
                return;
            }

            if (args.PropertyName == nameof(EditServiceViewModel.VisibleTimeInputWrappers))
            {
                SetTimePickerCells();
            }
        }

        private void OnTimeChanged(object sender, EventArgs args)
        {
            var section = (TableSection)TableView.Root[1];
            // Starting at the minimum value means the first set time never counts as a rollover.
            TimeSpan minTime = TimeSpan.MinValue;
            // A null service date leaves every cell's date null.
            DateTime? lastDate = ((EditServiceViewModel)BindingContext).Service.Date?.WithoutSeconds();
            foreach (var cell in section)
            {
                if (cell is NullableTimePickerCell c)
                {
                    if (!c.Time.HasValue)
                    {
                        // An empty time gets no date and leaves minTime alone, so the next time is
                        // compared with the last set one.
                        c.Date = null;
                    }
                    else
                    {
                        // With 22:00 followed by 01:00, 01:00 is earlier, so that cell and later
                        // ones fall on the next day.
                        if (c.Time.Value.Ticks < minTime.Ticks)
                        {
                            lastDate = lastDate?.AddDays(1);
                        }

                        c.Date = lastDate;
                        minTime = c.Time.Value;
                    }
                }
            }
        }
    }
}
