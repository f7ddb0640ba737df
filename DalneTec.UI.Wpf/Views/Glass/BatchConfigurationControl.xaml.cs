/*
 * Code-behind for a matrix editor that turns mouse events on cell, row-header and column-header
 * borders into view-model calls. Each handler reads the border's DataContext, which is a
 * BatchMatrixCell for cells or a Tuple<string, int> for headers, where Item2 is the row or column
 * index. Hovering over a cell sets the cell's own IsHighlighted flag, while hovering over a header
 * asks the view model to highlight the whole row or column. A mouse-up first closes any open edit
 * box, then anchors CellConfigPopup to the clicked border, and then selects the cell, row or
 * column.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using DalneTec.UI.Wpf.ViewModels.Glass;

namespace DalneTec.UI.Wpf.Views.Glass
{
    public partial class BatchConfigurationControl : UserControl
    {
        public BatchConfigurationControl()
        {
            InitializeComponent();
        }


        /// <summary>
        /// Resolved from DataContext on each use, so it follows any change of data context; it is
        /// null when the context is of another type.
        /// </summary>
        private BatchConfigurationControlViewModel VM => DataContext as BatchConfigurationControlViewModel;


        /// <summary>
        /// Enter and leave set and clear the flag directly on the cell object, so single cells need
        /// no view-model call.
        /// </summary>
        private void CellItems_MouseEnter(object sender, MouseEventArgs e)
        {
            if (sender is Border border)
            {
                BatchMatrixCell cell = border.DataContext as BatchMatrixCell;
                if (cell != null)
                {
                    cell.IsHighlighted = true;
                }
            }
        }
        private void CellItems_MouseLeave(object sender, MouseEventArgs e)
        {
            if (sender is Border border)
            {
                BatchMatrixCell cell = border.DataContext as BatchMatrixCell;
                if (cell != null)
                {
                    cell.IsHighlighted = false;
                }
            }
        }
        /// <summary>
        /// The edit box is closed first, and PlacementTarget is moved to this border before
        /// SelectCell runs, so the popup is already anchored here when the cell becomes selected.
        /// </summary>
        private void CellItems_MouseUp(object sender, MouseButtonEventArgs e)
        {
            if (sender is Border border)
            {
                BatchMatrixCell cell = border.DataContext as BatchMatrixCell;
                if (cell != null)
                {
                    VM.CloseEditBox();
                    this.CellConfigPopup.PlacementTarget = border;
                    VM.SelectCell(cell);
                }
            }
        }

        private void RowItems_MouseEnter(object sender, MouseEventArgs e)
        {
            if (sender is Border border)
            {
                // Headers carry a (label, index) tuple and only Item2, the index, is passed on;
                // any other context type gives null, and the event is then ignored.
                Tuple<string, int> rowIndexCell = border.DataContext as Tuple<string, int>;
                if (rowIndexCell != null)
                {
                   VM.HighlightRow(rowIndexCell.Item2,true);
                }
            }
        }

        private void RowItems_MouseLeave(object sender, MouseEventArgs e)
        {
            if (sender is Border border)
            {
                Tuple<string, int> rowIndexCell = border.DataContext as Tuple<string, int>;
                if (rowIndexCell != null)
                {
                    VM.HighlightRow(rowIndexCell.Item2, false);
                }
            }
        }

        /// <summary>
        /// Follows the same close, anchor and select order as the cell handler, with SelectRow
        /// given the header's index.
        /// </summary>
        private void RowItems_MouseUp(object sender, MouseButtonEventArgs e)
        {
            if (sender is Border border)
            {
                Tuple<string, int> rowIndexCell = border.DataContext as Tuple<string, int>;
                if (rowIndexCell != null)
                {
                    VM.CloseEditBox();
                    this.CellConfigPopup.PlacementTarget = border;
                    VM.SelectRow(rowIndexCell.Item2);
                }
            }
        }

        private void ColItems_MouseEnter(object sender, MouseEventArgs e)
        {
            if (sender is Border border)
            {
                Tuple<string, int> colIndexCell = border.DataContext as Tuple<string, int>;
                if (colIndexCell != null)
                {
                    VM.HighlightColumn(colIndexCell.Item2, true);
                }
            }
        }

        private void ColItems_MouseLeave(object sender, MouseEventArgs e)
        {
            if (sender is Border border)
            {
                Tuple<string, int> colIndexCell = border.DataContext as Tuple<string, int>;
                if (colIndexCell != null)
                {
                    VM.HighlightColumn(colIndexCell.Item2, false);
                }
            }
        }
        /// <summary>
        /// Mirrors RowItems_MouseUp for column headers, passing the index to SelectColumn.
        /// </summary>
        private void ColItems_MouseUp(object sender, MouseButtonEventArgs e)
        {
            if (sender is Border border)
            {
                Tuple<string, int> colIndexCell = border.DataContext as Tuple<string, int>;
                if (colIndexCell != null)
                {
                    VM.CloseEditBox();
                    this.CellConfigPopup.PlacementTarget = border;
                    VM.SelectColumn(colIndexCell.Item2);
                }
            }
        }

        /// <summary>
        /// Only closes the edit box; the current selection and the popup anchor are left as they
        /// are.
        /// </summary>
        private void RadButton_Click(object sender, RoutedEventArgs e)
        {
            VM.CloseEditBox();
        }
    }
}
