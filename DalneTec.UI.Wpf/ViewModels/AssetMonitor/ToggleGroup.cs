using System.Collections.Generic;

namespace DalneTec.UI.Wpf.ViewModels.AssetMonitor
{
    /// <summary>
    /// A list of toggles where selecting one deselects the others. Only toggles passed to the
    /// constructor are wired up; items added later through List methods are not watched.
    /// </summary>
    public class ToggleGroup<T> : List<Toggle<T>>
    {
        public delegate void SelectionChangedEvent(Toggle<T> selection);
        public event SelectionChangedEvent SelectionChanged;

        public ToggleGroup()
        {
        }

        public ToggleGroup(IEnumerable<Toggle<T>> items)
        {
            foreach (var item in items)
            {
                // Deselecting the others raises their own PropertyChanged, but those handlers act
                // only when IsSelected is true, so this does not recurse.
                item.PropertyChanged += (s,e) =>
                {
                    // Check if the selected element is the one of this toggle, and 
                    // unselect others.
                    if (e.PropertyName == nameof(Toggle<T>.IsSelected) && item.IsSelected)
                    {
                        // Only allow one item to be selected at a time.
                        this.ForEach(i =>
                        {
                            if (i != item)
                            {
                                i.IsSelected = false;
                            }
                        });
                        // Raised only on selection, never when an item is deselected.
                        SelectionChanged?.Invoke(item);
                    }
                };

                Add(item);
            }
        }
    }
}
