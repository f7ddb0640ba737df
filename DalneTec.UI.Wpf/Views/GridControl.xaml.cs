/*
 * Hosts a Telerik RadGridView whose columns are rebuilt from a GridControlViewModel. Assigning
 * ViewModel sets the DataContext, builds the columns and subscribes to the view model's
 * PropertyChanged event. When the view model raises "Columns", the grid is rebuilt and
 * GetQueryDataStorage is called to reload data. A right-click context menu on a header cell lists
 * every column as a checkable item tied to that column's visibility. Dispose detaches the handler
 * and disposes the view model.
 */
using System;
using System.ComponentModel;
using System.Globalization;
using System.Windows;
using System.Windows.Controls;

using DalneTec.Common;
using DalneTec.UI.Wpf.Resources;
using DalneTec.UI.Wpf.ViewModels;
using Telerik.Windows.Controls;
using Telerik.Windows.Controls.GridView;

namespace DalneTec.UI.Wpf.Views
{
    public partial class GridControl : UserControl, INotifyPropertyChanged, IDisposable
    {
        #region Private members

        /// <summary>
        /// Null until the ViewModel setter runs, and null again after Dispose.
        /// </summary>
        private GridControlViewModel _viewModel;

        private bool _disposed;

        #endregion Private members

        #region Constructor

        public GridControl()
        {
            // Without this, WPF formats bound values with en-US, so the date format in the
            // TimeStamp column would ignore the user's culture.
            this.Language = System.Windows.Markup.XmlLanguage.GetLanguage(CultureInfo.CurrentCulture.Name);
            this.InitializeComponent();
        }

        #endregion Constructor

        #region Public Properties

        /// <summary>
        ///   ViewModel (Telerik UI용)   .
        /// </summary>
        public GridControlViewModel ViewModel
        {
            get { return _viewModel; }

            // The value must not be null: UpdateColumns reads its Columns list, and the handler is
            // attached to it.
            set
            {
                _viewModel = value;
                this.DataContext = _viewModel; // 수정된 ViewModel을 DataContext로 설정
                UpdateColumns(); // UI 업데이트
                _viewModel.PropertyChanged += _viewModel_PropertyChanged;
            }
        }

        #endregion Public Properties

        #region Private Functions

        /// <summary>
        /// Rebuilds everything from scratch: clears the existing columns, adds a fixed TimeStamp
        /// column, then adds one column per tag. It finishes by sorting newest first.
        /// </summary>
        private void UpdateColumns()
        {
            this.radGridView.Columns.Clear();

            // A new context menu is created and attached on every rebuild, so its theme follows
            // the control's current theme.
            RadContextMenu contextMenu = new RadContextMenu();
            StyleManager.SetTheme(contextMenu, StyleManager.GetTheme(this));
            contextMenu.Opened += OnMenuOpened;
            RadContextMenu.SetContextMenu(this, contextMenu);

            var columns = this.radGridView.Columns;
            var column = new GridViewDataColumn();
            // The sort descriptor at the end looks this column up by this UniqueName, so the two
            // strings must stay equal.
            column.UniqueName = "TimeStamp";
            column.Header = StringResources.TimeStamp;
            column.DataMemberBinding = new System.Windows.Data.Binding("TimeStamp");
            column.DataFormatString = "{0:" + Formats.DisplayDateTimeLong + "}";
            column.ShowDistinctFilters = false;
            column.IsFilterable = true;
            column.TextAlignment = TextAlignment.Center;
            column.ToolTip = "TimeStamp";
            column.Width = new GridViewLength(1, GridViewLengthUnitType.Auto);
            column.HeaderTextAlignment = TextAlignment.Center;
            columns.Add(column);

            // TagValues에서 지정된 열을 가져옴
            this.radGridView.DataContext = _viewModel;
            this.radGridView.DataLoadMode = DataLoadMode.Asynchronous;

            // Columns are bound by position. The tag at index j reads TagValues[j] of each row, so
            // the third tag (j = 2) shows TagValues[2]. The order of _viewModel.Columns must match
            // the order of the values in each row's TagValues.
            for (int j = 0; j < _viewModel.Columns.Count; j++)
            {
                var tag = _viewModel.Columns[j];
                var cols = this.radGridView.Columns;
                var col = new GridViewDataColumn();
                col.UniqueName = tag.ToString();
                col.Header = tag.TagName;
                col.DataMemberBinding = new System.Windows.Data.Binding($"TagValues[{j}]"); // 인덱스로 바인딩
                col.ShowDistinctFilters = false;
                col.IsFilterable = false;
                col.TextAlignment = TextAlignment.Center;
                col.ToolTip = tag.TagName;
                col.Width = new GridViewLength(1, GridViewLengthUnitType.Auto);
                col.HeaderTextAlignment = TextAlignment.Center;

                cols.Add(col);
            }

            this.radGridView.ColumnWidth = new GridViewLength(1, GridViewLengthUnitType.Auto);

            //set initial sort descriptor
            this.radGridView.SortDescriptors.Clear();
            // Sorting descending on TimeStamp puts the newest row at the top after each rebuild.
            ColumnSortDescriptor initialSortDescriptor = new ColumnSortDescriptor()
            {
                Column = this.radGridView.Columns["TimeStamp"],
                SortDirection = System.ComponentModel.ListSortDirection.Descending
            };
            this.radGridView.SortDescriptors.Add(initialSortDescriptor);
        }

        private void _viewModel_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Other property names are ignored. Only a change to the column set forces the grid to
            // rebuild and refetch its data.
            if (e.PropertyName == "Columns")
            {
                UpdateColumns();
                _viewModel.GetQueryDataStorage();
            }
        }

        #endregion Private Functions

        #region INotifyPropertyChanged

        /// <summary>   정보변경 이벤트 핸들러    </summary>
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>   정보변경 이벤트 발생기   </summary>
        /// <param name="propertyName"> 이빈트 핸들러 명  </param>
        private void OnPropertyChanged(string propertyName)
        {
            this.PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        #endregion INotifyPropertyChanged

        #region Event Handler
        /// <param name="sender">SendObject(RadContextMenu)</param>
        /// <param name="e">EventArgs</param>
        private void OnMenuOpened(object sender, RoutedEventArgs e)
        {
            RadContextMenu contextMenu = (RadContextMenu)sender;

            // Items are rebuilt only when the menu opens over a header cell. Opened anywhere else,
            // it keeps whatever items it had before.
            if (contextMenu.GetClickedElement<GridViewHeaderCell>() != null)
            {
                contextMenu.Items.Clear();

                foreach (Telerik.Windows.Controls.GridViewColumn column in this.radGridView.Columns)
                {
                    RadMenuItem visibilityItem = new RadMenuItem();
                    visibilityItem.Header = column.Header;
                    visibilityItem.IsCheckable = true;
                    // The two-way binding set below replaces this initial value, so the check mark
                    // tracks the column's IsVisible. Unchecking an item hides that column.
                    visibilityItem.IsChecked = true;

                    System.Windows.Data.Binding isCheckedBinding = new System.Windows.Data.Binding("IsVisible");
                    isCheckedBinding.Mode = System.Windows.Data.BindingMode.TwoWay;
                    isCheckedBinding.Source = column;

                    visibilityItem.SetBinding(RadMenuItem.IsCheckedProperty, isCheckedBinding);

                    contextMenu.Items.Add(visibilityItem);
                }
            }
        }
        #endregion Event Handler

        #region Public Functions

        public void Dispose()
        {
            // The flag makes repeated calls do nothing.
            if (!_disposed)
            {
                _disposed = true;

                if (_viewModel != null)
                {
                    _viewModel.PropertyChanged -= _viewModel_PropertyChanged;
                    _viewModel.Dispose();
                    _viewModel = null;
                }
            }
        }

        #endregion Public Functions
    }
}
