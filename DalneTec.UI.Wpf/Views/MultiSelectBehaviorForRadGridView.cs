/*
 * Mirrors a RadGridView's selected items into a bound collection. Whenever the grid's selection
 * changes, the target is cleared and refilled with the grid's current selection, in the grid's
 * order. Copying runs one way only, from the grid to the bound collection.
 */
using System.Collections;
using System.Collections.Specialized;
using System.Windows;
using System.Windows.Interactivity;
using Telerik.Windows.Controls;

namespace DalneTec.UI.Wpf.Views
{
    public class MultiSelectBehaviorForRadGridView : Behavior<RadGridView>
    {
        /// <summary>
        /// The bound value must also implement IList; otherwise Transfer receives null and nothing
        /// is copied.
        /// </summary>
        public static readonly DependencyProperty SelectedItemsProperty =
          DependencyProperty.Register("SelectedItems",
            typeof(INotifyCollectionChanged),
            typeof(MultiSelectBehaviorForRadGridView));

        private RadGridView Grid
        {
            get { return AssociatedObject; }
        }

        public INotifyCollectionChanged SelectedItems
        {
            get
            {
                return (INotifyCollectionChanged)GetValue(SelectedItemsProperty);
            }
            set
            {
                SetValue(SelectedItemsProperty, value);
            }
        }

        protected override void OnAttached()
        {
            base.OnAttached();
            // No copy is made on attach, so the bound collection matches the grid only after the
            // first selection change.
            Grid.SelectedItems.CollectionChanged += GridSelectedItems_CollectionChanged;
        }

        void GridSelectedItems_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            Transfer(Grid.SelectedItems, SelectedItems as IList);
        }

        public static void Transfer(IList source, IList target)
        {
            if ((source == null) || (target == null))
                return;
            // On an observable target this raises a reset and then one add per item; for example,
            // selecting a third row clears the target and adds three items.
            target.Clear();
            foreach (object o in source)
                target.Add(o);
        }
    }
}
