/*
 * Mirrors a RadGridView's selection into a bound collection: once the behavior is attached, every
 * change to the grid's SelectedItems copies the whole selection into SelectedItems. The copy runs
 * one way only; changes made to the bound collection are not pushed back to the grid.
 */
using System.Collections;
using System.Collections.Specialized;
using Microsoft.Xaml.Behaviors;
using System.Windows;
using Telerik.Windows.Controls;

namespace DalneTec.UI.Wpf;

public class MultiSelectBehaviorForRadGridView : Behavior<RadGridView>
{
    public static readonly DependencyProperty SelectedItemsProperty = DependencyProperty.Register(
        nameof(SelectedItems), typeof(INotifyCollectionChanged),
        typeof(MultiSelectBehaviorForRadGridView));

    private RadGridView Grid => AssociatedObject;

    public INotifyCollectionChanged SelectedItems
    {
        get => (INotifyCollectionChanged)GetValue(SelectedItemsProperty);
        set => SetValue(SelectedItemsProperty, value);
    }


    protected override void OnAttached()
    {
        base.OnAttached();
        Grid.SelectedItems.CollectionChanged += GridSelectedItems_CollectionChanged;
    }

    private void GridSelectedItems_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
    {
        Transfer(Grid.SelectedItems, SelectedItems as IList);
    }

    /// <summary>
    /// Replaces the target's whole contents rather than applying the change event's delta, so the
    /// target's order follows the source. A null target, such as a bound object that is not an
    /// IList, makes this a no-op.
    /// </summary>
    public static void Transfer(IList source, IList target)
    {
        if (source == null || target == null)
        {
            return;
        }

        target.Clear();
        foreach (var item in source)
        {
            target.Add(item);
        }
    }
}
