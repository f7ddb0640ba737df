/*
 * A selection panel model whose entries each raise their own change event. The panel subscribes to
 * every entry it adds and re-raises one SelectionChanged for it, along with a notification for
 * IsAllSelected. Add and Clear change Items without any notification, so Refresh must follow them
 * for bindings to re-read the list.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Prism.Mvvm;

namespace DalneTec.UI.Wpf.Views.AssetMonitor
{
    /// <summary>
    /// A selection panel of named entries, each carrying the id of what it selects.
    /// SelectionChanged is raised when an entry is ticked or the combined view is switched.
    /// </summary>
    public class Selection<T> : BindableBase, ISelection
    {
        private bool _isCombined;

        public event EventHandler SelectionChanged;

        public List<SelectionEntry<T>> Items { get; } = new List<SelectionEntry<T>>();

        /// <summary>
        /// A new list is built on every read, so a binding only sees added entries after a
        /// notification for this property, as Refresh raises.
        /// </summary>
        public List<ISelectionEntry> BindableItems => Items.Cast<ISelectionEntry>().ToList();

        public bool IsCombined
        {
            get => _isCombined;
            set
            {
                _isCombined = value;
                RaisePropertyChanged();
                SelectionChanged?.Invoke(this, EventArgs.Empty);
            }
        }

        public bool IsAllSelected
        {
            // An empty list gives false, so an empty panel never shows as all ticked.
            get => Items.Count > 0 && Items.All(i => i.IsSelected);
            // Each entry raises its own event, so ticking all of three entries raises
            // SelectionChanged three times.
            set => Items.ForEach(i => i.IsSelected = value);
        }

        public void Add(string name, T id)
        {
            var entry = new SelectionEntry<T>(name, id);
            entry.SelectionChanged += (s, e) =>
            {
                RaisePropertyChanged(nameof(IsAllSelected));
                SelectionChanged?.Invoke(this, EventArgs.Empty);
            };
            Items.Add(entry);
        }

        public void Clear()
        {
            Items.Clear();
        }

        public void Refresh()
        {
            RaisePropertyChanged(nameof(BindableItems));
            RaisePropertyChanged(nameof(IsAllSelected));
            RaisePropertyChanged(nameof(IsCombined));
        }
    }

    /// <summary>
    /// One entry of a <see cref="Selection{T}"/>.
    /// </summary>
    public class SelectionEntry<T> : BindableBase, ISelectionEntry
    {
        private bool _isSelected;

        public SelectionEntry(string name, T id)
        {
            Name = name;
            Id = id;
        }

        public event EventHandler SelectionChanged;

        public string Name { get; }

        public T Id { get; }

        public bool IsSelected
        {
            get => _isSelected;
            // The events are raised on every set, even when the value is unchanged.
            set
            {
                _isSelected = value;
                RaisePropertyChanged();
                SelectionChanged?.Invoke(this, EventArgs.Empty);
            }
        }
    }
}
