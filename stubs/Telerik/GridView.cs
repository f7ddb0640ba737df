// Plain stand-in for Telerik UI for WPF (RadGridView), not the vendor's code.
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using Telerik.Windows.Controls.GridView;

namespace Telerik.Windows.Controls.GridView
{
    public enum DataLoadMode
    {
        Asynchronous
    }

    public class ColumnSortDescriptor
    {
        public GridViewColumn Column { get; set; }

        public ListSortDirection SortDirection { get; set; }
    }

    public class GridViewHeaderCell : ContentControl
    {
    }
}

namespace Telerik.Windows.Controls
{
    public enum GridViewLengthUnitType
    {
        Auto
    }

    public struct GridViewLength
    {
        public GridViewLength(double value, GridViewLengthUnitType type)
        {
            Value = value;
            UnitType = type;
        }

        public double Value { get; }

        public GridViewLengthUnitType UnitType { get; }
    }

    public class GridViewColumn : FrameworkContentElement
    {
        public static readonly DependencyProperty IsVisibleProperty =
            DependencyProperty.Register(nameof(IsVisible), typeof(bool), typeof(GridViewColumn), new PropertyMetadata(true));

        public bool IsVisible
        {
            get => (bool)GetValue(IsVisibleProperty);
            set => SetValue(IsVisibleProperty, value);
        }

        public string UniqueName { get; set; }

        public object Header { get; set; }

        public GridViewLength Width { get; set; }

        public TextAlignment TextAlignment { get; set; }

        public TextAlignment HeaderTextAlignment { get; set; }

        public bool IsFilterable { get; set; }

        public bool ShowDistinctFilters { get; set; }
    }

    public class GridViewDataColumn : GridViewColumn
    {
        public BindingBase DataMemberBinding { get; set; }

        public string DataFormatString { get; set; }
    }

    public class GridViewColumnCollection : ObservableCollection<GridViewColumn>
    {
        public GridViewColumn this[string uniqueName] => this.FirstOrDefault(c => c.UniqueName == uniqueName);
    }

    /// <summary>Lists its items; columns, sorting and selection are kept but not drawn.</summary>
    public class RadGridView : ItemsControl
    {
        public GridViewColumnCollection Columns { get; } = new GridViewColumnCollection();

        public ObservableCollection<object> SelectedItems { get; } = new ObservableCollection<object>();

        /// <summary>
        /// Adding descriptors here does not sort Items, and IsReadOnly, ShowGroupPanel and
        /// DataLoadMode change nothing, unlike RadGridView, which applies them.
        /// </summary>
        public ObservableCollection<ColumnSortDescriptor> SortDescriptors { get; } = new ObservableCollection<ColumnSortDescriptor>();

        public GridViewLength ColumnWidth { get; set; }

        public DataLoadMode DataLoadMode { get; set; }

        public bool IsReadOnly { get; set; }

        public bool ShowGroupPanel { get; set; }
    }
}
