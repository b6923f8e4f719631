/*
 * Renders one child view per item of a bound sequence and stacks the views made from a data
 * template. Changing either ItemsSource or ItemTemplate clears the children and rebuilds them, but
 * only when both are set. When the source raises collection-change notifications, the control
 * subscribes and patches its children in place: a reset rebuilds everything, removed items drop
 * the child at the old index, and added items are inserted at the new index. Each of these paths
 * ends by refreshing and invalidating the layout.
 */
using System;
using System.Collections;
using System.Collections.Specialized;

using Xamarin.Forms;

namespace CalmeTor.Forms.Controls
{
    public class ItemsView : StackLayout
    {
        #region Dependency properties

        /// <summary>
        /// Changing the source runs ItemsSourceChanged, which moves the collection-change
        /// subscription from the old value to the new one.
        /// </summary>
        public static readonly BindableProperty ItemsSourceProperty =
               BindableProperty.Create(
                nameof(ItemsSource),
                typeof(IEnumerable),
                typeof(ItemsView),
                null,
                propertyChanged: ItemsSourceChanged);

        public static readonly BindableProperty ItemTemplateProperty =
               BindableProperty.Create(
                nameof(ItemTemplate),
                typeof(DataTemplate),
                typeof(ItemsView),
                null,
                propertyChanged: ItemTemplateChanged);

        #endregion

        #region Constructors

        public ItemsView()
        {
            // With zero spacing, the item templates alone decide any gaps between rows.
            this.Spacing = 0;
        }

        #endregion

        #region Properties

        public IEnumerable ItemsSource
        {
            get
            {
                return (IEnumerable)GetValue(ItemsSourceProperty);
            }
            set
            {
                SetValue(ItemsSourceProperty, value);
            }
        }

        public DataTemplate ItemTemplate
        {
            get
            {
                return (DataTemplate)GetValue(ItemTemplateProperty);
            }
            set
            {
                SetValue(ItemTemplateProperty, value);
            }
        }

        #endregion

        #region Event Handlers

        /// <summary>
        /// The subscription moves before the rebuild, so a replaced collection no longer edits
        /// these children. Nothing is built without a template; a later template change fills in
        /// the rows.
        /// </summary>
        private static void ItemsSourceChanged(BindableObject bindable, object oldValue, object newValue)
        {
            ItemsView itemsView = (ItemsView)bindable;

            // Unsubscribe from CollectionChanged on the old observable collection
            if (oldValue is INotifyCollectionChanged observableOld)
            {
                observableOld.CollectionChanged -= itemsView.ItemsSourceCollectionChanged;
            }

            // Subscribe to CollectionChanged on the new observable collection
            if (newValue is INotifyCollectionChanged observableNew)
            {
                observableNew.CollectionChanged += itemsView.ItemsSourceCollectionChanged;
            }

            // Existing rows are dropped even when the new source is null, which leaves the view
            // empty.
            itemsView.Children.Clear();

            if (newValue != null && itemsView.ItemTemplate != null)
            {
                foreach (object item in (IEnumerable)newValue)
                {
                    View view = itemsView.CreateChildViewFor(item);
                    itemsView.Children.Add(view);
                }
            }

            itemsView.UpdateChildrenLayout();
            itemsView.InvalidateLayout();
        }

        /// <summary>
        /// Rebuilds every row, because the existing children came from the previous template; a
        /// null template leaves the view empty.
        /// </summary>
        private static void ItemTemplateChanged(BindableObject bindable, object oldValue, object newValue)
        {
            ItemsView itemsView = (ItemsView)bindable;

            itemsView.Children.Clear();

            if (newValue != null && itemsView.ItemsSource != null)
            {
                foreach (object item in itemsView.ItemsSource)
                {
                    View view = itemsView.CreateChildViewFor(item);
                    itemsView.Children.Add(view);
                }
            }

            itemsView.UpdateChildrenLayout();
            itemsView.InvalidateLayout();
        }

        /// <summary>
        /// Keeps Children aligned by index with the source by applying each notification's indices
        /// directly. A notification that carries both old and new items runs the removal first and
        /// then the insertion.
        /// </summary>
        private void ItemsSourceCollectionChanged(object sender, NotifyCollectionChangedEventArgs args)
        {
            bool removeChildFlag=false;
            bool addChildFlag=false;

            if (args.Action == NotifyCollectionChangedAction.Reset)
            {
                // Rebuild all children after the collection was cleared or reset
                this.Children.Clear();
                if (this.ItemsSource != null && this.ItemTemplate != null)
                {
                    foreach (object item in this.ItemsSource)
                    {
                        this.Children.Add(CreateChildViewFor(item));
                    }
                }
                // Set so that the layout refresh at the end also runs after a reset.
                removeChildFlag=true;
            }

            if(args.OldItems!=null){
                // Handle old items removed
                this.Children.RemoveAt (args.OldStartingIndex);
                removeChildFlag=true;
            }

            if (args.NewItems != null && this.ItemTemplate != null)
            {
                // Handle new items added
                for (int i = 0; i < args.NewItems.Count; i++)
                {
                    object item = args.NewItems[i];

                    View view = CreateChildViewFor(item);

                    // Offsets from NewStartingIndex keep a batch in order: two items added at
                    // index 3 become children 3 and 4.
                    Children.Insert(i + args.NewStartingIndex, view);
                }
                addChildFlag=true;
            }

            // A notification that was not a reset and carried neither old nor new items skips the
            // layout pass.
            if ( removeChildFlag || addChildFlag ){
                UpdateChildrenLayout();
                InvalidateLayout();
            }
        }

        /// <summary>
        /// Assigns the item as the template's BindingContext, then instantiates the template.
        /// Callers check first that ItemTemplate is not null.
        /// </summary>
        private View CreateChildViewFor(object item)
        {
            this.ItemTemplate.SetValue(BindingContextProperty, item);
            return (View)this.ItemTemplate.CreateContent();
        }

        #endregion
    }
}
