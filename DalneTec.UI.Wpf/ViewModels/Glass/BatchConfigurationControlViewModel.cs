/*
 * Keeps an editable grid of batch and foam threshold cells in one flat, row-major
 * ObservableCollection, where row r and column c sit at index r * ColCount + c. Setting RowCount
 * or ColCount grows or trims that list at its end. SetBatchCells and GetBatchCells copy values in
 * from, and out to, a two-dimensional BatchCell array. At most one single cell, whole row or whole
 * column is selected at a time, and each new selection first clears the old one and is exposed as
 * CurrentSelection, through which edits are applied. BatchMatrixCell derives its background brush
 * from its selected and highlighted flags.
 */
using Prism.Mvvm;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;

using DalneTec.Common.Settings.Glass;

namespace DalneTec.UI.Wpf.ViewModels.Glass {
    public class BatchConfigurationControlViewModel : BindableBase {
        /// <summary>
        /// Per-cell width and height used to size the grid: 4 columns and 3 rows give 240 by 150.
        /// </summary>
        private const int CELL_WIDTH = 60;
        private const int CELL_HEIGHT = 50;

        /// <summary>
        /// Flat row-major storage whose length UpdateBatchCells keeps at RowCount * ColCount.
        /// </summary>
        private ObservableCollection<BatchMatrixCell> _batchCells;
        private BatchMatrixCell _selectedCell;
        /// <summary>
        /// Index of the selected row or column, null when there is none; ClearAllSelections turns
        /// these into list positions with the current column count to find the cells whose
        /// IsSelected flag must be reset.
        /// </summary>
        private int? _selectedRowIdx;
        private int? _selectedColIdx;
        /// <summary>
        /// The cell or cell group that edits go through; ClearAllSelections leaves it unchanged, so
        /// it is only replaced when a new cell, row or column is selected.
        /// </summary>
        ICellSelection _currentSelection;

        private int _rowCount;
        public int RowCount {
            get { return _rowCount; }
            set {
                _rowCount = value;
                RaisePropertyChanged();

                // Resizes the list after the new count is stored, because UpdateBatchCells reads
                // both counts.
                UpdateBatchCells();
            }
        }
        private int _colCount;
        public int ColCount {
            get { return _colCount; }
            set {
                // Selection is cleared while the old column count is still in place, because
                // stored row and column indices become list positions through _colCount; clearing
                // after the change would reset different cells.
                ClearAllSelections();
                _colCount = value;
                RaisePropertyChanged();

                UpdateBatchCells();
                // Clearing may have ended a selection, so HasSelection is refreshed.
                RaisePropertyChanged("HasSelection");
            }
        }

        public BatchConfigurationControlViewModel() {
            _batchCells = new ObservableCollection<BatchMatrixCell>();
        }

        public ObservableCollection<BatchMatrixCell> BatchCells { get { return _batchCells; } }

        public double BatchCellsWidth {
            get { return _colCount * CELL_WIDTH; }
        }

        public double BatchCellsHeight {
            get { return _rowCount * CELL_HEIGHT; }
        }

        /// <summary>
        /// Yields a one-based label paired with a zero-based index per column, for example ("C1",
        /// 0) and ("C2", 1) for two columns.
        /// </summary>
        public IEnumerable<Tuple<string, int>> ColumnTitles {
            get {
                for (int i = 0; i < _colCount; i++) {
                    yield return new Tuple<string, int>($"C{i + 1}", i);
                }
            }
        }

        public IEnumerable<Tuple<string, int>> RowTitles {
            get {
                for (int i = 0; i < _rowCount; i++) {
                    yield return new Tuple<string, int>($"R{i + 1}", i);
                }
            }
        }          

        /// <summary>
        /// Toggles a single cell. Passing the already selected cell, or null, ends the cell
        /// selection. Any other cell first clears every cell, row or column selection, then becomes
        /// both the selected cell and CurrentSelection.
        /// </summary>
        public void SelectCell(BatchMatrixCell cell) {
            // The old cell loses its flag up front in both branches, so turning a cell off needs
            // no further reset.
            if (_selectedCell != null) {
                _selectedCell.IsSelected = false;
            }

            if (_selectedCell == cell || cell == null) {
                _selectedCell = null;
            }
            else {
                ClearAllSelections();
                _selectedCell = cell;
                _selectedCell.IsSelected = true;
                CurrentSelection = _selectedCell;
            }

            RaisePropertyChanged();
            RaisePropertyChanged("HasSelection");
        }

        /// <summary>
        /// True when a single cell, a row or a column is selected.
        /// </summary>
        public bool HasSelection {
            get {
                return _selectedCell != null || _selectedRowIdx.HasValue || _selectedColIdx.HasValue;
            }
        }

        public ICellSelection CurrentSelection {
            get { return _currentSelection; }
            set {
                _currentSelection = value;
                RaisePropertyChanged();
            }
        }

        /// <summary>
        /// Loads values without changing the grid size. Positions 0 to RowCount * ColCount - 1 of
        /// the existing list are replaced, so the list must already hold that many cells and the
        /// array must have at least RowCount rows and ColCount columns, or an index exception is
        /// thrown. Each position gets a new BatchMatrixCell, so earlier selection and highlight
        /// flags are dropped.
        /// </summary>
        internal void SetBatchCells(BatchCell[,] batchCells) {
            // Cleared before replacement, so the old cells' flags and the stored indices are reset
            // while they still match the list.
            ClearAllSelections();
            for(int rwIdx = 0; rwIdx < _rowCount; rwIdx++) {
                for(int colIdx = 0; colIdx < _colCount; colIdx++) {
                    _batchCells[(rwIdx * _colCount) + colIdx] = ConvertBatchCellToMatrixCell(batchCells[rwIdx, colIdx]);
                }
            }

            // The length already matches, so this call only raises the layout and title
            // notifications.
            UpdateBatchCells();
            RaisePropertyChanged("HasSelection");
        }

        /// <summary>
        /// Sets or clears the highlight on every cell of one row; selected cells keep the selected
        /// brush, since selection outranks highlight in BatchMatrixCell.
        /// </summary>
        internal void HighlightRow(int rowIdx, bool isHighlighted) {
            foreach (var cell in GetCellsInRow(rowIdx)) {
                cell.IsHighlighted = isHighlighted;
            }
        }

        internal void HighlightColumn(int colIdx, bool isHighlighted) {
            foreach (var cell in GetCellsInColumn(colIdx)) {
                cell.IsHighlighted = isHighlighted;
            }
        }

        /// <summary>
        /// Toggles a row. Choosing the row that is already selected clears it and leaves nothing
        /// selected. Any other row replaces whatever was selected and becomes CurrentSelection as a
        /// group that marks each of its cells selected.
        /// </summary>
        internal void SelectRow(int rowIdx) {
            bool doSelect = true;
            if (_selectedRowIdx.HasValue && _selectedRowIdx.Value == rowIdx) {
                doSelect = false;
            }

            ClearAllSelections();

            if (doSelect) {
                _selectedRowIdx = rowIdx;
                CurrentSelection = new SelectedCellGroup(GetCellsInRow(rowIdx));
            }

            RaisePropertyChanged();
            RaisePropertyChanged("HasSelection");
        }

        /// <summary>
        /// Same toggle rule as SelectRow, applied to a column.
        /// </summary>
        internal void SelectColumn(int colIdx) {
            bool doSelect = true;
            if (_selectedColIdx.HasValue && _selectedColIdx.Value == colIdx) {
                doSelect = false;
            }

            ClearAllSelections();

            if (doSelect) {
                _selectedColIdx = colIdx;
                CurrentSelection = new SelectedCellGroup(GetCellsInColumn(colIdx));
            }

            RaisePropertyChanged();
            RaisePropertyChanged("HasSelection");
        }

        /// <summary>
        /// Ends any cell, row or column selection and refreshes HasSelection; CurrentSelection is
        /// not reset.
        /// </summary>
        internal void CloseEditBox() {
            ClearAllSelections();
            RaisePropertyChanged("HasSelection");
        }

        /// <summary>
        /// Undoes each kind of selection on its own, turning off IsSelected on the affected cells
        /// and nulling the matching field; it relies on _rowCount and _colCount still holding the
        /// values the selection was made with.
        /// </summary>
        private void ClearAllSelections() {
            if (_selectedCell != null) {
                _selectedCell.IsSelected = false;
                _selectedCell = null;
            }
            if (_selectedRowIdx != null) {
                foreach (var cell in GetCellsInRow(_selectedRowIdx.Value)) {
                    cell.IsSelected = false;
                }

                _selectedRowIdx = null;
            }
            if (_selectedColIdx != null) {
                foreach (var cell in GetCellsInColumn(_selectedColIdx.Value)) {
                    cell.IsSelected = false;
                }

                _selectedColIdx = null;
            }
        }

        /// <summary>
        /// Copies the grid out row by row into fresh BatchCell objects, so callers get values
        /// rather than the view's cells; in a 3-column grid, row 1, column 2 comes from list
        /// position 5.
        /// </summary>
        internal BatchCell[,] GetBatchCells() {
            BatchCell[,] retVal = new BatchCell[RowCount, ColCount];
            for(int rwIdx = 0; rwIdx < RowCount; rwIdx++) {
                for(int colIdx = 0; colIdx < ColCount; colIdx++) {
                    retVal[rwIdx, colIdx] = ConvertMatrixCellToBatchCell(_batchCells[rwIdx * _colCount + colIdx]);
                }
            }

            return retVal;
        }

        /// <summary>
        /// Returns a lazy Skip/Take query over the live collection, so a SelectedCellGroup built
        /// from it re-reads the list on every enumeration; the start position and length are fixed
        /// when this method runs.
        /// </summary>
        private IEnumerable<BatchMatrixCell> GetCellsInRow(int rowIdx) {
            int startIdx = rowIdx * _colCount;
            return _batchCells.Skip(startIdx).Take(_colCount);
        }

        /// <summary>
        /// Unlike GetCellsInRow, builds a fixed list, stepping _colCount positions per row; in a 3
        /// by 4 grid, column 1 is positions 1, 5 and 9.
        /// </summary>
        private IEnumerable<BatchMatrixCell> GetCellsInColumn(int colIdx) {
            List<BatchMatrixCell> colCells = new List<BatchMatrixCell>();
            for(int r = 0; r < _rowCount; r++) {
                colCells.Add(_batchCells[r * _colCount + colIdx]);
            }
            return colCells;
        }

        /// <summary>
        /// Matches the list length to RowCount * ColCount by appending or trimming at the end,
        /// never by moving cells. After a column change, existing cells keep their list position
        /// and so move to another row or column: when a 2 by 3 grid is widened to 4 columns, old
        /// row 1, column 0 stays at position 3, which is now row 0, column 3.
        /// </summary>
        private void UpdateBatchCells() {
            int currentCount = _batchCells.Count;
            int newCellCount = _rowCount * _colCount;
            if(currentCount < newCellCount) {
                for(int i = currentCount; i < newCellCount; i++) {
                    BatchMatrixCell newCell = new BatchMatrixCell();
                    // Appended cells copy the four threshold percentages from the current last
                    // cell, so a growing grid repeats the last values. IsCellIgnored is not copied
                    // and starts false, and a cell added to an empty list keeps default values.
                    if(_batchCells.Count > 0) {
                        var compareCell = _batchCells[_batchCells.Count - 1];
                        newCell.BatchWarningPercent = compareCell.BatchWarningPercent;
                        newCell.BatchAlarmPercent = compareCell.BatchAlarmPercent;
                        newCell.FoamWarningPercent = compareCell.FoamWarningPercent;
                        newCell.FoamAlarmPercent = compareCell.FoamAlarmPercent;
                    }
                    _batchCells.Add(newCell);
                }
            }
            else if(currentCount > newCellCount) {
                // Trims from the end, so the last positions in row-major order are lost first.
                for(; currentCount > newCellCount; currentCount--) {
                    _batchCells.RemoveAt(currentCount - 1);
                }
            }

            // Every layout and title property derives from the counts, so each is refreshed even
            // when the length did not change.
            RaisePropertyChanged("BatchCells");
            RaisePropertyChanged("BatchCellsWidth");
            RaisePropertyChanged("BatchCellsHeight");
            RaisePropertyChanged("RowTitles");
            RaisePropertyChanged("ColumnTitles");
        }

        /// <summary>
        /// Carries over only the ignored flag and the four percentages; selection, highlight and
        /// brush start fresh.
        /// </summary>
        private BatchMatrixCell ConvertBatchCellToMatrixCell(BatchCell batchCell) {
            return new BatchMatrixCell() {
                IsCellIgnored = batchCell.IsCellIgnored,
                BatchWarningPercent = batchCell.BatchWarningPercent,
                BatchAlarmPercent = batchCell.BatchAlarmPercent,
                FoamWarningPercent = batchCell.FoamWarningPercent,
                FoamAlarmPercent = batchCell.FoamAlarmPercent,               
            };
        }

        /// <summary>
        /// Inverse of ConvertBatchCellToMatrixCell over the same five values.
        /// </summary>
        private BatchCell ConvertMatrixCellToBatchCell(BatchMatrixCell mCell) {
            return new BatchCell() {
                IsCellIgnored = mCell.IsCellIgnored,
                BatchWarningPercent = mCell.BatchWarningPercent,
                BatchAlarmPercent = mCell.BatchAlarmPercent,
                FoamWarningPercent = mCell.FoamWarningPercent,
                FoamAlarmPercent = mCell.FoamAlarmPercent
            };
        }
    }

    /// <summary>
    /// Applies edits to several cells at once: each setter writes the value to every cell, while
    /// each getter reports only the first cell's value, even when the cells differ. The getters
    /// throw InvalidOperationException when the group is empty, for example a row of a grid with
    /// zero columns.
    /// </summary>
    public class SelectedCellGroup : BindableBase, ICellSelection {
        private IEnumerable<BatchMatrixCell> _selectedCells;

        /// <summary>
        /// Marks each cell selected on creation; ClearAllSelections, not this class, later unmarks
        /// them.
        /// </summary>
        public SelectedCellGroup(IEnumerable<BatchMatrixCell> selectedCells) {
            _selectedCells = selectedCells;

            foreach (var cell in _selectedCells) {
                cell.IsSelected = true;
            }
        }

        public bool IsCellIgnored {
            get { return _selectedCells.First().IsCellIgnored; }
            set {
                foreach (var cell in _selectedCells) {
                    cell.IsCellIgnored = value;
                }

                RaisePropertyChanged();
            }
        }

        public int BatchWarningPercent {
            get { return _selectedCells.First().BatchWarningPercent; }
            set {
                foreach (var cell in _selectedCells) {
                    cell.BatchWarningPercent = value;
                }

                RaisePropertyChanged();
            }
        }

        public int BatchAlarmPercent {
            get { return _selectedCells.First().BatchAlarmPercent; }
            set {
                foreach (var cell in _selectedCells) {
                    cell.BatchAlarmPercent = value;
                }

                RaisePropertyChanged();
            }
        }

        public int FoamWarningPercent {
            get { return _selectedCells.First().FoamWarningPercent; }
            set {
                foreach (var cell in _selectedCells) {
                    cell.FoamWarningPercent = value;
                }

                RaisePropertyChanged();
            }
        }

        public int FoamAlarmPercent {
            get { return _selectedCells.First().FoamAlarmPercent; }
            set {
                foreach (var cell in _selectedCells) {
                    cell.FoamAlarmPercent = value;
                }

                RaisePropertyChanged();
            }
        }
    }

    /// <summary>
    /// One editable grid cell; IsHighlighted and IsSelected raise no change notification of their
    /// own and show only through BackgroundBrush.
    /// </summary>
    public class BatchMatrixCell : BindableBase, ICellSelection {
        private System.Windows.Media.Brush _normalBrush = System.Windows.Media.Brushes.WhiteSmoke;
        private System.Windows.Media.Brush _highlightBrush = System.Windows.Media.Brushes.LightSteelBlue;
        private System.Windows.Media.Brush _selectedBrush = System.Windows.Media.Brushes.Silver;

        private bool _isHighlighted;
        private bool _isSelected;
        private System.Windows.Media.Brush _bgBrush;

        private bool _isCellIgnored;
        private int _batchWarningPercent;       
        private int _batchAlarmPercent;
        private int _foamWarningPercent;
        private int _foamAlarmPercent;

        public BatchMatrixCell() {
            _bgBrush = _normalBrush;
        }        

        public bool IsCellIgnored {
            get { return _isCellIgnored; }
            set {
                _isCellIgnored = value;
                RaisePropertyChanged();
            }
        }

        public int BatchWarningPercent {
            get { return _batchWarningPercent; }
            set {
                _batchWarningPercent = value;
                RaisePropertyChanged();
            }
        }

        public int BatchAlarmPercent {
            get { return _batchAlarmPercent; }
            set {
                _batchAlarmPercent = value;
                RaisePropertyChanged();
            }
        }

        public int FoamWarningPercent {
            get { return _foamWarningPercent; }
            set {
                _foamWarningPercent = value;
                RaisePropertyChanged();
            }
        }

        public int FoamAlarmPercent {
            get { return _foamAlarmPercent; }
            set {
                _foamAlarmPercent = value;
                RaisePropertyChanged();
            }
        }

        public bool IsHighlighted {
            get { return _isHighlighted; }
            set {
                _isHighlighted = value;
                UpdateBgBrush();
            }
        }

        public bool IsSelected {
            get { return _isSelected; }
            set {
                _isSelected = value;
                UpdateBgBrush();
            }
        }

        public System.Windows.Media.Brush BackgroundBrush {
            get { return _bgBrush; }
            set {
                _bgBrush = value;
                RaisePropertyChanged();
            }               
        }

        /// <summary>
        /// Selection wins over highlight: a cell that is both selected and highlighted shows the
        /// selected brush, and the normal brush appears only when neither flag is set.
        /// </summary>
        private void UpdateBgBrush() {
            if (_isSelected) {
                BackgroundBrush = _selectedBrush;
            }
            else if (_isHighlighted) {
                BackgroundBrush = _highlightBrush;
            }
            else {
                BackgroundBrush = _normalBrush;
            }
        }
    }
}
