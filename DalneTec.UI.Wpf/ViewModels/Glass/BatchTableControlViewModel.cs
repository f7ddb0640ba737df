/*
 * Drives a read-only batch analysis table fed by a GlassBatchProcessor, with one BatchTableCell
 * per furnace cell plus row totals, column totals, left and right wall temperatures and an overall
 * percentage. Sizes come from GlassFurnaceSettings through the service locator. UpdateTableSize
 * rebuilds the lists, and UpdateCellsFromProcessor then fills them, so it must run after them
 * because it indexes into those lists. Processor events and display-unit changes trigger refills,
 * and a marker-line update rebuilds the lists first. Title and totals visibility is kept in a
 * per-view settings string, loaded on construction and written back on Dispose or
 * UpdateControlSetting.
 */
using DalneTec.Common.Settings.Glass;
using DalneTec.Common.TemperatureProcessing;
using DalneTec.Processors.Applications.Glass;
using DalneTec.UI.Wpf.Converters;
using DalneTec.UI.Wpf.DisplaySettings;
using DalneTec.UI.Wpf.Resources;
using Prism.Commands;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Input;

namespace DalneTec.UI.Wpf.ViewModels.Glass
{
    public class BatchTableControlViewModel : MessageViewModel
    {
        #region Constructor
        /// <summary>
        /// Cell sizes for layout: 6 columns give a BatchCellsWidth of 300, and 4 rows give a
        /// BatchCellsHeight of 120.
        /// </summary>
        private const int CELL_WIDTH = 50;
        private const int CELL_HEIGHT = 30;
        private bool _disposed = false;

        private readonly AppendTemperatureUnitConverter _appendUnitConverter = new AppendTemperatureUnitConverter();

        #region Data Members
        /// <summary>
        /// Recreated by UpdateTableSize. BatchCells is row-major in display order with rowCount *
        /// colCount entries, and there is one row total per row and one column total per column.
        /// </summary>
        private List<BatchTableCell> _batchCells;
        private List<BatchTableCell> _colTotals;
        private List<BatchTableCell> _rowTotals;

        /// <summary>
        /// Set only in InitializeBatchTableControlVM. It orders the row titles and decides which
        /// wall list is shown on which side, while UpdateCellsFromProcessor reads the flow
        /// direction from the furnace settings directly.
        /// </summary>
        private DalneTec.Common.Enumerations.GlassFlowDirection _glassFlowDirection;

        private int _rowCount;
        private int _colCount;

        private readonly GlassBatchProcessor _batchProcessor;
        private GlassFurnaceSettings _furnaceSettings;
        private DalneTec.Common.Enumerations.TemperatureUnits _displayUnits;
        #endregion

        private BatchAnalysisTableSettings _batchAnalysisTableSettings;
        private readonly string _viewID;

        /// <summary>
        /// Order matters. Settings are loaded before the table is built, and display units are read
        /// before the first refill because wall temperatures are converted with them.
        /// InitializeBatchTableControlVM must create the lists before UpdateCellsFromProcessor
        /// indexes into them. Dispose removes the handlers subscribed here.
        /// </summary>
        public BatchTableControlViewModel(string viewId)
        {
            _viewID = viewId;
            _batchProcessor = CommonServiceLocator.ServiceLocator.Current.GetInstance<GlassBatchProcessor>();
            _furnaceSettings = CommonServiceLocator.ServiceLocator.Current.GetInstance<GlassFurnaceSettings>();

            _batchProcessor.BatchlineYPosChanged += _glassProcessor_BatchlineYPosChanged;
            _batchProcessor.MarkerlinesUpdated += _glassProcessor_MarkerlinesUpdated;

            LoadSettings();
            ru.DisplaySettings.DisplayUnitsChanged += DisplaySettings_DisplayUnitsChanged;
            _displayUnits = ru.DisplaySettings.TemperatureUnits;
            InitializeBatchTableControlVM();
            UpdateCellsFromProcessor();

            BatchDisplaySettingsCommand = new DelegateCommand(OnDisplaySettings);
            _displayUnits = ru.DisplaySettings.TemperatureUnits;
        }
        #endregion


        #region Functions

        /// <summary>
        /// Refills so that wall temperatures are converted again into the new units.
        /// </summary>
        private void DisplaySettings_DisplayUnitsChanged(object sender, EventArgs e)
        {
            _displayUnits = ru.DisplaySettings.TemperatureUnits;
            UpdateCellsFromProcessor();
        }

        /// <summary>
        /// Rebuilds the lists from the current furnace settings before refilling, so the refill
        /// indexes lists of the size it expects.
        /// </summary>
        private void _glassProcessor_MarkerlinesUpdated()
        {
            ResetBatchAnalysisTable();
            UpdateCellsFromProcessor();
        }

        /// <summary>
        /// Only values change here, so the existing lists are refilled in place.
        /// </summary>
        private void _glassProcessor_BatchlineYPosChanged()
        {            
            UpdateCellsFromProcessor();            
        }

        /// <summary>
        /// Parses this view's stored setting string and falls back to defaults when parsing yields
        /// null.
        /// </summary>
        private void LoadSettings()
        {
            _batchAnalysisTableSettings = BatchAnalysisTableSettings.FromString(ru.DisplaySettings.GetControlSetting(_viewID).Value);
            if (_batchAnalysisTableSettings == null) _batchAnalysisTableSettings = new BatchAnalysisTableSettings();

        }

        /// <summary>
        /// Returns a separate settings object carrying the two current flags.
        /// </summary>
        private BatchAnalysisTableSettings GetSettings()
        {
            return new BatchAnalysisTableSettings(_batchAnalysisTableSettings.ShowTableTitles,
                                                  _batchAnalysisTableSettings.ShowTableTotals);
        }

        private void OnDisplaySettings()
        {
            var viewD = GetSettings();
            _batchAnalysisTableSettings.ShowTableTotals = viewD.ShowTableTotals;
            _batchAnalysisTableSettings.ShowTableTitles = viewD.ShowTableTitles;
            RaisePropertyChanged(nameof(OnDisplaySettings));
        }

        /// <summary>
        /// Reads row count, column count and flow direction from the furnace settings, then
        /// rebuilds the table.
        /// </summary>
        public void InitializeBatchTableControlVM()
        {
            _furnaceSettings = CommonServiceLocator.ServiceLocator.Current.GetInstance<GlassFurnaceSettings>();

            _rowCount = _furnaceSettings.RowCount;
            _colCount = _furnaceSettings.ColCount;
            _glassFlowDirection = _furnaceSettings.FlowDirection;

            ResetBatchAnalysisTable();
        }

        /// <summary>
        /// Re-reads only the counts, not the flow direction, then recreates every list.
        /// </summary>
        public void ResetBatchAnalysisTable()
        {
            _furnaceSettings = CommonServiceLocator.ServiceLocator.Current.GetInstance<GlassFurnaceSettings>();

            _rowCount = _furnaceSettings.RowCount;
            _colCount = _furnaceSettings.ColCount;
            UpdateTableSize(_rowCount, _colCount);
        }

        private int _totalBatchPercent;
        public int TotalBatchPercent
        {
            get { return _totalBatchPercent; }
            set
            {
                _totalBatchPercent = value;
                RaisePropertyChanged();
            }
        }

        public ICommand BatchDisplaySettingsCommand { get; private set; }
        public List<BatchTableCell> BatchCells { get { return _batchCells; } }
        public List<BatchTableCell> ColumnTotals { get { return _colTotals; } }
        public List<BatchTableCell> RowTotals { get { return _rowTotals; } }

        public int ColumnCount
        {
            get { return _colCount; }
        }
        public int RowCount
        {
            get { return _rowCount; }
        }

        public double BatchCellsWidth
        {
            get { return _colCount * CELL_WIDTH; }
        }

        public double BatchCellsHeight
        {
            get { return _rowCount * CELL_HEIGHT; }
        }

        public double BatchTitlesWidth
        {
            get { return TitlesColumnCount * CELL_WIDTH; }
        }

        public double BatchTitlesHeight
        {
            get { return TitlesRowCount * CELL_HEIGHT; }
        }

        /// <summary>
        /// Adds one column for totals and two for the wall temperatures: 5 cell columns with both
        /// shown give 8 columns and a BatchTitlesWidth of 400.
        /// </summary>
        public int TitlesColumnCount
        {
            get { return _colCount + (ShowTotals ? 1 : 0) + (ShowWallTemps ? 2 : 0); }
        }

        /// <summary>
        /// Adds one row for totals, so 4 rows become 5.
        /// </summary>
        public int TitlesRowCount
        {
            get
            {
                return ShowTotals ? _rowCount + 1 : _rowCount;
            }
        }

        /// <summary>
        /// With flow away, titles count up from R1; otherwise they count down, so 3 rows read R3,
        /// R2, R1, matching the reversed cell order in UpdateCellsFromProcessor. A totals title is
        /// appended when totals are shown.
        /// </summary>
        public IEnumerable<string> RowTitles
        {
            get
            {
                for (int i = 0; i < _rowCount; i++)
                {
                    if (_glassFlowDirection == Common.Enumerations.GlassFlowDirection.Away)
                    {
                        yield return $"R{i + 1}";
                    }
                    else
                    {
                        yield return $"R{_rowCount - i}";
                    }
                }

                if (ShowTotals)
                {
                    yield return StringResources.BatchTable_Total;
                }
            }
        }

        /// <summary>
        /// Column titles always count up; the totals and wall titles are appended in the same order
        /// in which TitlesColumnCount counts them.
        /// </summary>
        public IEnumerable<string> ColumnTitles
        {
            get
            {
                for (int i = 0; i < _colCount; i++)
                {
                    yield return $"C{i + 1}";
                }

                if (ShowTotals)
                {
                    yield return StringResources.BatchTable_Total;
                }
                if (ShowWallTemps)
                {
                    yield return StringResources.BatchTable_LWallTitle;
                    yield return StringResources.BatchTable_RWallTitle;
                }
            }
        }

        private List<string> _leftWallTempValues;
        public List<string> LeftWallTempValues
        {
            get { return _leftWallTempValues; }
            set
            {
                _leftWallTempValues = value;
                RaisePropertyChanged();
            }
        }

        private List<string> _rightWallTempValues;
        public List<string> RightWallTempValues
        {
            get { return _rightWallTempValues; }
            set
            {
                _rightWallTempValues = value;
                RaisePropertyChanged();
            }
        }

        /// <summary>
        /// Converts Celsius values to the display units into a new array, and the cast truncates
        /// each result to an int.
        /// </summary>
        private int[] TemperatureConvertWithDisplayUnits(int[] temps)
        {
            int[] temp = new int[temps.Length];
            for (int i = 0; i < temps.Length; i++)
            {
                temp[i] = (int)TemperatureConverter.ConvertValue(temps[i],
                    Common.Enumerations.TemperatureUnits.C, _displayUnits, false);
            }

            return temp;
        }

        /// <summary>
        /// Builds display strings for both walls: a non-zero value gets the converter's unit text
        /// appended, while zero shows as a bare "0". With flow away the two lists are swapped, so
        /// the processor's left wall ends up in RightWallTempValues. The fields are set directly,
        /// and one notification is raised per side.
        /// </summary>
        public void UpdateWallTemperature(int[] wallLeftTemps, int[] wallRightTemps)
        {
            int[] left = TemperatureConvertWithDisplayUnits(wallLeftTemps);
            int[] right = TemperatureConvertWithDisplayUnits(wallRightTemps);

            object displayUnit = _appendUnitConverter.
                Convert(string.Empty, null, null, null);
            var leftWallTempValues = left.Select(t => t != 0 ? $"{t} {displayUnit}" : "0").ToList();
            var rightWallTempValues = right.Select(t => t != 0 ? $"{t} {displayUnit}" : "0").ToList();

            _leftWallTempValues = _glassFlowDirection == Common.Enumerations.GlassFlowDirection.Away ?
                rightWallTempValues : leftWallTempValues;

            _rightWallTempValues = _glassFlowDirection == Common.Enumerations.GlassFlowDirection.Away ?
                leftWallTempValues : rightWallTempValues;

            RaisePropertyChanged(nameof(LeftWallTempValues));
            RaisePropertyChanged(nameof(RightWallTempValues));
        }

        /// <summary>
        /// Copies processor results into the existing lists. Processor row r goes to display row r
        /// when flow is away and to display row rows - 1 - r otherwise, and a null result leaves
        /// that cell as it was. The lists must have been sized from the same furnace settings, or
        /// indexing goes out of range.
        /// </summary>
        private void UpdateCellsFromProcessor()
        {
            int cellIdx = 0, rowIdx, colIdx;

            int rows = _furnaceSettings.RowCount;
            int cols = _furnaceSettings.ColCount;
            int totalCells = rows * cols;

            for (rowIdx = 0; rowIdx < rows; rowIdx++)
            {
                for (colIdx = 0; colIdx < cols; colIdx++)
                {
                    BatchResultsItem resultsItem = _batchProcessor.GetCellStats(rowIdx, colIdx);
                    if (resultsItem != null)
                    {
                        // With flow away, cellIdx advances once per cell whether or not a result
                        // was found, so it stays equal to rowIdx * cols + colIdx.
                        if (_furnaceSettings.FlowDirection == DalneTec.Common.Enumerations.GlassFlowDirection.Away)
                        {
                            BatchCells[cellIdx].UpdateCell(resultsItem);
                            ++cellIdx;
                        }
                        else
                        {
                            // (totalCells - cols) * (rowIdx + 1) mod totalCells is the start of
                            // display row rows - 1 - rowIdx: with 3 rows of 4, processor rows 0, 1
                            // and 2 start at 8, 4 and 0.
                            int reverseCellIdx = (totalCells - cols) * (rowIdx + 1) % totalCells + colIdx;
                            BatchCells[reverseCellIdx].UpdateCell(resultsItem);
                        }
                    }
                    else
                    {
                        ++cellIdx;
                    }
                }

                //Update row totals
                int totalRowIdx;
                if (_furnaceSettings.FlowDirection == DalneTec.Common.Enumerations.GlassFlowDirection.Away)
                {
                    totalRowIdx = rowIdx;
                }
                else
                {
                    // Row totals use the same reversal and ask the processor for the row that
                    // belongs in display row rowIdx.
                    totalRowIdx = rows - 1 - rowIdx;
                }

                BatchResultsItem resultsItem2 = _batchProcessor.GetRowStats(totalRowIdx);
                if (resultsItem2 != null)
                {
                    RowTotals[rowIdx].UpdateCell(resultsItem2);
                }
            }

            //Update column totals
            for (int c = 0; c < _furnaceSettings.ColCount; c++)
            {
                BatchResultsItem resultsItem = _batchProcessor.GetColumnStats(c);
                if (resultsItem != null)
                {
                    ColumnTotals[c].UpdateCell(resultsItem);
                }
            }

            //wall temperatures
            int[] lWallTemp = _batchProcessor.LeftWallTemps;
            int[] rWallTemp = _batchProcessor.RightWallTemps;
            // Wall values are refreshed only when the processor supplies both sides; otherwise the
            // previous strings stay.
            if ((lWallTemp != null) && (rWallTemp != null))
            {
                UpdateWallTemperature(lWallTemp, rWallTemp);
            }

            //update total batch %
            TotalBatchPercent = (int)Math.Round(_batchProcessor.TotalBatchPercent, 0);

        }



        #region Data Members

        private bool _showTableSettings;
        public bool ShowTableSettings
        {
            get { return _showTableSettings; }
            set
            {
                _showTableSettings = value;
                RaisePropertyChanged();
            }
        }

        /// <summary>
        /// Read live from the furnace settings on every access; nothing here raises a change
        /// notification when that setting changes.
        /// </summary>
        public bool ShowWallTemps
        {
            get
            {
                return CommonServiceLocator.ServiceLocator.Current.
                       GetInstance<GlassFurnaceSettings>().EnableWallMeasurement;
            }
        }

        public bool ShowTitles
        {
            get { return _batchAnalysisTableSettings.ShowTableTitles; }
            set
            {
                _batchAnalysisTableSettings.ShowTableTitles = value;
                RaisePropertyChanged();
            }
        }

        /// <summary>
        /// Totals change the title counts, the sizes and the title lists, so every dependent
        /// property is raised; ShowTitles has no such dependents.
        /// </summary>
        public bool ShowTotals
        {
            get { return _batchAnalysisTableSettings.ShowTableTotals; }
            set
            {
                _batchAnalysisTableSettings.ShowTableTotals = value;
                RaisePropertyChanged();
                RaisePropertyChanged(nameof(BatchTitlesHeight));
                RaisePropertyChanged(nameof(BatchTitlesWidth));
                RaisePropertyChanged(nameof(TitlesColumnCount));
                RaisePropertyChanged(nameof(TitlesRowCount));
                RaisePropertyChanged(nameof(RowTitles));
                RaisePropertyChanged(nameof(ColumnTitles));
                RaisePropertyChanged(nameof(LeftWallTempValues));
                RaisePropertyChanged(nameof(RightWallTempValues));
            }
        }

        #endregion  
        #endregion

        /// <summary>
        /// Replaces every list with new objects rather than resizing, so bindings see the new lists
        /// only through the notifications raised below; each cell stays blank until the next
        /// refill.
        /// </summary>
        internal void UpdateTableSize(int rowCount, int colCount)
        {
            _rowCount = rowCount;
            _colCount = colCount;

            _batchCells = new List<BatchTableCell>();
            _rowTotals = new List<BatchTableCell>();
            _colTotals = new List<BatchTableCell>();

            for (int i = 0; i < rowCount * colCount; i++)
            {
                _batchCells.Add(new BatchTableCell());
            }

            for (int i = 0; i < rowCount; i++)
            {
                _rowTotals.Add(new BatchTableCell());
            }

            for (int i = 0; i < colCount; i++)
            {
                _colTotals.Add(new BatchTableCell());
            }

            // Wall lists start with one "0" per row, so the wall columns have entries before any
            // temperature arrives.
            _leftWallTempValues = new List<string>();
            _rightWallTempValues = new List<string>();
            for (int i = 0; i < rowCount; i++)
            {
                _leftWallTempValues.Add("0");
                _rightWallTempValues.Add("0");
            }

            RaisePropertyChanged(nameof(ColumnCount));
            RaisePropertyChanged(nameof(RowCount));

            RaisePropertyChanged(nameof(TitlesColumnCount));
            RaisePropertyChanged(nameof(TitlesRowCount));

            RaisePropertyChanged(nameof(BatchCells));
            RaisePropertyChanged(nameof(RowTotals));
            RaisePropertyChanged(nameof(ColumnTotals));
            RaisePropertyChanged(nameof(RowTitles));
            RaisePropertyChanged(nameof(ColumnTitles));
            RaisePropertyChanged(nameof(LeftWallTempValues));
            RaisePropertyChanged(nameof(RightWallTempValues));

            RaisePropertyChanged(nameof(BatchCellsWidth));
            RaisePropertyChanged(nameof(BatchCellsHeight));
            RaisePropertyChanged(nameof(BatchTitlesWidth));
            RaisePropertyChanged(nameof(BatchTitlesHeight));
        }

        private void UnRegisterEvents()
        {
            _batchProcessor.BatchlineYPosChanged -= _glassProcessor_BatchlineYPosChanged;
            _batchProcessor.MarkerlinesUpdated -= _glassProcessor_MarkerlinesUpdated;
            ru.DisplaySettings.DisplayUnitsChanged -= DisplaySettings_DisplayUnitsChanged;

        }

        #region IDisposable Support

        /// <summary>
        /// Runs once, and a second call does nothing. Handlers are detached and the current table
        /// flags are saved under this view's id before the base cleanup.
        /// </summary>
        public override void Dispose()
        {
            if (!_disposed)
            {
                _disposed = true;
                UnRegisterEvents();

                ru.DisplaySettings.UpdateControlSetting(new Common.Settings.SimpleConfiguration(_viewID, _batchAnalysisTableSettings.AsString()));
                ru.DisplaySettings = ru.DisplaySettings;

                base.Dispose();
            }
        }

        #endregion

        /// <summary>
        /// Saves the current flags without disposing; nothing is saved when ru is null.
        /// </summary>
        internal void UpdateControlSetting()
        {
            if (ru != null)
            {
                ru.DisplaySettings.UpdateControlSetting(new Common.Settings.SimpleConfiguration(_viewID, _batchAnalysisTableSettings.AsString()));
            }
        }
    }
}
