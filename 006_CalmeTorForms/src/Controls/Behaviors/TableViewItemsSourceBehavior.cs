/*
 * Behavior for a TableView that rebuilds the table from a bound collection. Whenever ItemsSource
 * changes, the root is cleared and replaced by a single section, titled from Title, that holds one
 * cell per item; each cell comes from ItemTemplate and is bound to its item. A later change to
 * Title renames that first section in place. The rebuild reads AssociatedObject and ItemTemplate,
 * so the behavior must be attached and the template set before a non-empty ItemsSource is
 * assigned.
 */
using System.Collections;
using System.Linq;
using Xamarin.Forms;

namespace CalmeTor.Forms.Controls.Behaviors
{
    public class TableViewItemsSourceBehavior : BindableBehavior<TableView>
    {
        public static readonly BindableProperty ItemsSourceProperty =
          BindableProperty.Create("ItemsSource", typeof(IEnumerable), typeof(TableViewItemsSourceBehavior), null, BindingMode.Default,
                                  propertyChanged: ItemsSourceChanged);

        public static readonly BindableProperty ItemTemplateProperty =
            BindableProperty.Create("ItemTemplate", typeof(DataTemplate), typeof(TableViewItemsSourceBehavior), null);

        public static readonly BindableProperty TitleProperty =
           BindableProperty.Create("Title", typeof(string), typeof(TableViewItemsSourceBehavior), null, BindingMode.Default,
                                   propertyChanged: TitleChanged);

        public IEnumerable ItemsSource
        {
            get { return (IEnumerable)GetValue(ItemsSourceProperty); }
            set { SetValue(ItemsSourceProperty, value); }
        }

        public DataTemplate ItemTemplate
        {
            get { return (DataTemplate)GetValue(ItemTemplateProperty); }
            set { SetValue(ItemTemplateProperty, value); }
        }

        public string Title
        {
            get { return (string)GetValue(TitleProperty); }
            set { SetValue(TitleProperty, value); }
        }

        private static void ItemsSourceChanged(BindableObject bindable, object oldValue, object newValue)
        {
            var viewChanged = bindable as TableViewItemsSourceBehavior;
            viewChanged?.SetItems();
        }

        private static void TitleChanged(BindableObject bindable, object oldValue, object newValue)
        {
            var viewChanged = bindable as TableViewItemsSourceBehavior;
            viewChanged?.SetTitle();
        }

        private void SetItems()
        {
            // A null source leaves the current table contents as they are instead of clearing
            // them.
            if (ItemsSource == null)
            {
                return;
            }

            AssociatedObject.Root.Clear();

            // A null Title gives a section with an empty header.
            var section = new TableSection(Title ?? string.Empty);
            
            foreach (var item in ItemsSource)
            {
                // Each item gets a fresh cell from the template; content that is not a Cell is
                // dropped, so that item has no row.
                var cell = ItemTemplate.CreateContent();

                if (cell is Cell c)
                {
                    c.BindingContext = item;
                    section.Add(c);
                }
            }

            AssociatedObject.Root.Add(section);
        }

        private void SetTitle()
        {
            // Nothing to rename before attachment or before SetItems has created a section.
            var section = AssociatedObject?.Root.FirstOrDefault();
            if (section == null)
            {
                return;
            }

            section.Title = Title ?? string.Empty;
            // Assigning Root back to itself passes through the TableView's Root setter again, so
            // the table is given the renamed section.
            AssociatedObject.Root = AssociatedObject.Root;
        }
    }
}
