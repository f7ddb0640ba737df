/*
 * Edits a device's list of material calibrations in a dialog. It loads the list from the device
 * configuration's internal XML and lets the user add or remove materials and reference readings,
 * or import and export text files. Each time the selection or its readings change, it sends the
 * selected material's averaged calibration to the device. A background thread reads live
 * temperatures every 500 ms into bindable properties, and OnAddReference uses those values when it
 * computes a new reading. OK writes the list back into the configuration XML, Cancel restores the
 * device offset captured at construction, and Dispose stops the polling loop.
 */
using DalneTec.Common;
using DalneTec.Common.Settings;
using DalneTec.Devices.System5.Api;
using DalneTec.Devices.System5.Api.DeviceData;
using DalneTec.Devices.System5.Api.Settings;
using DalneTec.Devices.System5.UI.Resources;
using DalneTec.UI.Wpf.ViewModels;
using Microsoft.Win32;
using Prism.Commands;
using Prism.Mvvm;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Data;
using System.Windows.Input;
using System.Xml.Linq;

namespace DalneTec.Devices.System5.UI.ViewModels
{
    public class MaterialCalibrationControlViewModel : BindableBase, IDisposable
    {
        public event EventHandler<EventArgs> MaterialAdded;

        Api.System5 _device = null;
        DeviceConfiguration _deviceConfiguration;
        MaterialCalibrationSettings _calibrationSettings;
        /// <summary>
        /// Device material offset captured at construction, before any selection applies a
        /// material; OnCancel restores it.
        /// </summary>
        short _lastOffset = 0;
        /// <summary>
        /// Directory of the last file chosen for import or export; both dialogs share it so the
        /// next one opens in the same place.
        /// </summary>
        private string _lastPath = null;
        Thread _temperatureThread;
        private bool _isDisposed;

        /// <summary>
        /// Checked at the top of each ReadTemperatures pass; Dispose clears it so the loop ends
        /// after its current sleep.
        /// </summary>
        bool _runTempThread = true;

        public MaterialCalibrationControlViewModel(Api.System5 device)
        {
            _device = device;
            Units = _device.GetTemperatureUnits();
            _lastOffset = _device.CurrentMaterialOffset();
            var settings = CommonServiceLocator.ServiceLocator.Current.GetInstance<SettingsBase>();
            _deviceConfiguration = settings.DeviceSettings.GetDeviceConfiguration(device.DeviceConfiguration.DeviceName);
            // A missing element means nothing has been saved yet, so an empty settings object is
            // used; the element itself is only created when OK is pressed.
            var calSettingsElement = _deviceConfiguration.InternalSettings.Element("MaterialCalibrationSettings");
            if (calSettingsElement != null)
            {
                _calibrationSettings = MaterialCalibrationSettings.FromXml(calSettingsElement);
            }
            else
            {
                _calibrationSettings = new MaterialCalibrationSettings();
            }
            // Sorts only the default collection view by Name, so bound lists show materials
            // alphabetically while the collection keeps its insertion order, which export and
            // removal use.
            CollectionViewSource.GetDefaultView(_calibrationSettings.Calibrations).SortDescriptions.Add(new SortDescription("Name", ListSortDirection.Ascending));

            AddMaterialCommand = new DelegateCommand(OnAddMaterial);
            RemoveMaterialCommand = new DelegateCommand(OnRemoveMaterial);
            AddReferenceCommand = new DelegateCommand(OnAddReference);
            // The parameter is expected to be the list's selected items; CanRemoveReference
            // enables the command only when that parameter is a non-empty sequence.
            RemoveReferencesCommand = new DelegateCommand<object>(OnRemoveReferences, CanRemoveReference);
            ImportFileCommand = new DelegateCommand(OnImportFile);
            ExportFileCommand = new DelegateCommand(OnExportFile);
            OKCommand = new DelegateCommand(OnOK);
            CancelCommand = new DelegateCommand(OnCancel);

            // Started last, once settings and commands exist; it keeps running until Dispose
            // clears _runTempThread.
            _temperatureThread = new Thread(ReadTemperatures);
            _temperatureThread.Start();
        }

        public IDialogService ExceptionWindowDialog { get; set; }
        public IDialogService ProgressWindowDialog { get; set; }
        public ICommand AddMaterialCommand { get; private set; }
        public ICommand RemoveMaterialCommand { get; private set; }
        public ICommand AddReferenceCommand { get; private set; }
        public DelegateCommand<object> RemoveReferencesCommand { get; private set; }
        public ICommand ImportFileCommand { get; private set; }
        public ICommand ExportFileCommand { get; private set; }
        public ICommand OKCommand { get; private set; }
        public ICommand CancelCommand { get; private set; }

        public MaterialCalibrationSettings CalibrationSettings
        {
            get { return _calibrationSettings; }
            set { _calibrationSettings = value; RaisePropertyChanged(nameof(CalibrationSettings)); }
        }


        MaterialCalibration _selectedMaterial;
        public MaterialCalibration SelectedMaterial
        {
            get { return _selectedMaterial; }
            // Selecting a material applies it to the device at once, so moving through the list
            // changes the live offset, and Cancel has to undo it.
            set { _selectedMaterial = value; ApplyMaterial(); RaisePropertyChanged(nameof(SelectedMaterial)); RaisePropertyChanged(nameof(HasSelectedMaterial)); }
        }

        public bool HasSelectedMaterial => SelectedMaterial != null;

        short _currentOffset;
        public short CurrentOffset
        {
            get { return _currentOffset; }
            set { _currentOffset = value; RaisePropertyChanged(nameof(CurrentOffset)); }
        }

        double _referenceTemp;
        public double ReferenceTemperature
        {
            get { return _referenceTemp; }
            set { _referenceTemp = value; RaisePropertyChanged(nameof(ReferenceTemperature)); }
        }

        string _units;
        public string Units
        {
            get { return _units; }
            set { _units = value; RaisePropertyChanged(nameof(Units)); }
        }

        double _temperature;
        public double Temperature
        {
            get { return _temperature; }
            set { _temperature = value; RaisePropertyChanged(nameof(Temperature)); }
        }

        double _detector1Temp;
        public double Detector1Temp
        {
            get { return _detector1Temp; }
            set { _detector1Temp = value; RaisePropertyChanged(nameof(Detector1Temp)); }
        }

        double _detector2Temp;
        public double Detector2Temp
        {
            get { return _detector2Temp; }
            set { _detector2Temp = value; RaisePropertyChanged(nameof(Detector2Temp)); }
        }

        void OnOK()
        {
            try
            {
                // Reuses the existing element if present; ReplaceAll clears its old content before
                // writing the current list, so removed materials do not survive in the
                // configuration.
                var settingsElement = _deviceConfiguration.InternalSettings.Element("MaterialCalibrationSettings");
                if (settingsElement == null)
                {
                    settingsElement = new XElement("MaterialCalibrationSettings");
                    _deviceConfiguration.InternalSettings.Add(settingsElement);
                }
                settingsElement.ReplaceAll(_calibrationSettings.AsXml());
            }
            catch (Exception ex)
            {
                ErrorLogService.Error(GetType(), "Error when saving settings", ex, "OnOK");
                var vm = new ExceptionWindowViewModel(ex);
                ExceptionWindowDialog.ShowDialog(vm);
            }
        }

        void OnCancel()
        {
            // Undoes every offset applied while materials were being selected or edited in this
            // dialog.
            _device.SetMaterialOffset(_lastOffset);
        }

        void OnExportFile()
        {
            try
            {
                SaveFileDialog dlg = new SaveFileDialog();
                dlg.FileName = "Material Calibrations.txt";
                dlg.Filter = $"{System5Resources.CalibrationWindows_ApcosFilter} (*.txt)|*.txt";
                if (_lastPath != null)
                {
                    dlg.InitialDirectory = _lastPath;
                }
                bool? result = dlg.ShowDialog();
                if (result == true)
                {
                    string filename = dlg.FileName;
                    if (!string.IsNullOrWhiteSpace(filename))
                    {
                        _lastPath = System.IO.Path.GetDirectoryName(filename);
                        // Exports the collection in its stored order, not the sorted view order.
                        ApcosFileWriter.WriteFile(filename, CalibrationSettings.Calibrations.ToList());
                    }
                }
            }
            catch (Exception ex)
            {
                ErrorLogService.Error(GetType(), "Error when saving settings", ex, "OnExportFile");
                var vm = new ExceptionWindowViewModel(ex);
                ExceptionWindowDialog.ShowDialog(vm);
            }
        }

        void OnImportFile()
        {
            try
            {
                OpenFileDialog dlg = new OpenFileDialog();
                dlg.Multiselect = false;
                dlg.Filter = $"{System5Resources.CalibrationWindows_ApcosFilter} (*.txt)|*.txt";
                if (_lastPath != null)
                {
                    dlg.InitialDirectory = _lastPath;
                }
                bool? result = dlg.ShowDialog();
                if (result == true)
                {
                    string filePath = dlg.FileName;
                    if (!string.IsNullOrWhiteSpace(filePath))
                    {
                        _lastPath = System.IO.Path.GetDirectoryName(filePath);
                        // The same cancellation source is given to both the progress window view
                        // model and the import task.
                        var cts = new CancellationTokenSource();
                        var reporter = new ProgressReporter();
                        var vm = new ProgressReportingWindowViewModel(reporter, cts, true, false);
                        vm.WindowTitle = System5Resources.CalibrationWindow_ImportWindowTitle;
                        vm.ProgressTitle = System5Resources.CalibrationWindow_ImportProgressTitle;
                        // The import runs on the thread pool while the progress dialog is shown;
                        // ImportApcosFile marshals its list changes back to the UI thread.
                        Task.Run(() =>
                        {
                            ImportApcosFile(filePath, reporter, cts.Token);
                        }, cts.Token);
                        ProgressWindowDialog.ShowNewDialog(vm);
                    }
                }
            }
            catch (Exception ex)
            {
                ErrorLogService.Error(GetType(), "Error when saving settings", ex, "OnImportFile");
                var vm = new ExceptionWindowViewModel(ex);
                ExceptionWindowDialog.ShowDialog(vm);
            }
        }

        /// <summary>
        /// Apply the selected materials offset
        /// </summary>
        void ApplyMaterial()
        {
            try
            {
                // With no selection or no readings, only the displayed offset is set to 0; the
                // device is not called and keeps whatever offset it last had.
                if (_selectedMaterial != null && _selectedMaterial.Readings.Any())
                {
                    // The device gets the mean of all reading calibrations, e.g. readings of 1.2
                    // and 1.6 send 1.4; the displayed offset is then read back from the device
                    // rather than computed here.
                    double val = _selectedMaterial.Readings.Average(x => x.Calibration);
                    _device.ApplyMaterialCalibration(val);
                    CurrentOffset = _device.CurrentMaterialOffset();
                }
                else
                {
                    CurrentOffset = 0;
                }
            }
            catch (Exception ex)
            {
                ErrorLogService.Error(GetType(), "Error applying material to device", ex, "ApplyMaterial");
                var vm = new ExceptionWindowViewModel(ex);
                ExceptionWindowDialog.ShowDialog(vm);
            }
        }

        void OnRemoveMaterial()
        {
            try
            {
                if (SelectedMaterial != null)
                {
                    // The index is taken before removal so the item that moves into the same
                    // position gets selected. E.g. removing index 2 of 3 leaves 2 items, so the
                    // index clamps to 1 and the new last item is selected; if the list becomes
                    // empty the index is -1 and the selection is left unchanged.
                    int index = CalibrationSettings.Calibrations.IndexOf(SelectedMaterial);
                    CalibrationSettings.Calibrations.Remove(SelectedMaterial);
                    if (index >= CalibrationSettings.Calibrations.Count)
                    {
                        index = CalibrationSettings.Calibrations.Count - 1;
                    }
                    if (index >= 0 && index < CalibrationSettings.Calibrations.Count)
                    {
                        SelectedMaterial = CalibrationSettings.Calibrations[index];
                    }
                }
            }
            catch (Exception ex)
            {
                ErrorLogService.Error(GetType(), "Error removing material", ex, "OnRemoveMaterial");
                var vm = new ExceptionWindowViewModel(ex);
                ExceptionWindowDialog.ShowDialog(vm);
            }
        }

        void OnAddMaterial()
        {
            try
            {
                MaterialCalibration mat = new MaterialCalibration();
                mat.Name = System5Resources.CalibrationWindow_NewMaterialName;

                CalibrationSettings.Calibrations.Add(mat);
                SelectedMaterial = mat;

                // Raised after the new material is selected, so handlers see it as
                // SelectedMaterial.
                MaterialAdded?.Invoke(this, new EventArgs());
            }
            catch (Exception ex)
            {
                ErrorLogService.Error(GetType(), "Error adding a new material", ex, "OnAddMaterial");
                var vm = new ExceptionWindowViewModel(ex);
                ExceptionWindowDialog.ShowDialog(vm);
            }
        }

        bool CanRemoveReference(object selectedItems)
        {
            if (selectedItems == null)
            {
                return false;
            }
            // A parameter that is not an IEnumerable<object> disables the command just as null
            // does.
            if (!(selectedItems is IEnumerable<object> obs))
            {
                return false;
            }
            return obs.Any();
        }

        void OnRemoveReferences(object selection)
        {
            try
            {
                if (selection == null) return;
                if (!(selection is IEnumerable<object> obs)) return;
                // The selection is copied first because removing readings can change the bound
                // selected-items collection during the loop; items that are not readings are
                // ignored.
                foreach (var sel in obs.ToList())
                {
                    var reading = sel as MaterialCalibrationReading;
                    if (reading != null)
                    {
                        SelectedMaterial.Readings.Remove(reading);
                    }
                }
                // Re-applies the material so the device offset matches the average of the readings
                // that remain.
                ApplyMaterial();
            }
            catch (Exception ex)
            {
                ErrorLogService.Error(GetType(), "Error removing calibration reading", ex, "OnRemoveReferences");
                var vm = new ExceptionWindowViewModel(ex);
                ExceptionWindowDialog.ShowDialog(vm);
            }
        }

        void OnAddReference()
        {
            try
            {
                // A zero or negative reference temperature is rejected by throwing, so the catch
                // below logs it and shows it in the error window.
                if (_referenceTemp <= 0)
                {
                    throw new Exception(System5Resources.MaterialCalibration_InvalidReferenceTemp);
                }
                // The detector temperatures are the latest values written by the polling thread.
                double calibration = _device.CalibrateMaterialReading(_referenceTemp, _detector1Temp, _detector2Temp);
                // Inserted at index 0 so the newest reading is listed first.
                SelectedMaterial.Readings.Insert(0, new MaterialCalibrationReading(DateTime.Now, _referenceTemp, _detector1Temp, _detector2Temp, calibration));
                ApplyMaterial();
            }
            catch (Exception ex)
            {
                ErrorLogService.Error(GetType(), "Error calculating a new reference", ex, "OnAddReference");
                var vm = new ExceptionWindowViewModel(ex);
                ExceptionWindowDialog.ShowDialog(vm);
            }
        }

        /// <summary>
        /// Runs on a worker thread. Progress goes to 10 after a successful read, then grows by 80
        /// divided evenly among the file's materials, but only for materials whose name is new, and
        /// is set to 100 at the end. E.g. with 3 materials the step is 26, reaching 88 before the
        /// final 100; because of integer division the step is 0 when there are more than 80.
        /// </summary>
        void ImportApcosFile(string filePath, ProgressReporter reporter, CancellationToken ct)
        {
            reporter.LogLine($"{System5Resources.CalibrationWindow_ReadingFileLog} {filePath}");

            ApcosFileReader reader;
            try
            {
                reader = new ApcosFileReader(filePath);
            }
            catch (Exception ex)
            {
                // If the file cannot be read, the error is logged, progress is set to 100 and
                // nothing is imported.
                reporter.LogLine(System5Resources.CalibrationWindow_ReadingFileErrorLog + " " + ex.ToString());
                reporter.Progress = 100;
                return;
            }

            if (!reader.Calibrations.Any())
            {
                reporter.LogLine(System5Resources.CalibrationWindow_NoCalibrationsLog);
                reporter.Progress = 100;
                return;
            }
            else
            {
                reporter.Progress = 10;
                if (ct.IsCancellationRequested)
                {
                    // A cancellation here ends the task before any material is added.
                    ct.ThrowIfCancellationRequested();
                }
                List<MaterialCalibration> calibrations = new List<MaterialCalibration>();
                int progressStep = 80 / reader.Calibrations.Count();
                foreach (var calibration in reader.Calibrations)
                {
                    reporter.LogLine($"{System5Resources.CalibrationWindow_ImportingLog} {calibration.Name}");
                    // A material whose name matches an existing one is skipped and logged, and it
                    // does not advance progress.
                    if (CalibrationSettings.Calibrations.ContainsBy(calibration, x => x.Name))
                    {
                        reporter.LogLine(string.Format(System5Resources.CalibrationWindow_MaterialExists, calibration.Name));
                    }
                    else
                    {
                        if (!calibration.Readings.Any())
                        {
                            reporter.LogLine(string.Format(System5Resources.CalibrationWindow_NoReadingsLog, calibration.Name));
                        }
                        else
                        {
                            try
                            {
                                foreach (var reading in calibration.Readings)
                                {
                                    // Each reading's Calibration is recomputed by the device from
                                    // its stored reference and detector temperatures.
                                    reading.Calibration = _device.CalibrateMaterialReading(reading.ReferenceTemp, reading.Temp1, reading.Temp2);
                                    if (ct.IsCancellationRequested)
                                    {
                                        ct.ThrowIfCancellationRequested();
                                    }
                                }
                                // A material is kept only if every one of its readings computed
                                // without an exception; otherwise the error is logged and the
                                // material is dropped.
                                calibrations.Add(calibration);
                            }
                            catch (Exception ex)
                            {
                                reporter.LogLine(string.Format(System5Resources.CalibrationWindow_ErrorCalibratingLog, calibration.Name) + ex.ToString());
                            }
                        }
                        reporter.Progress += progressStep;
                    }
                }
                // New materials are collected on the worker and added in one batch through the
                // dispatcher, because the collection is bound to the UI and must be changed on its
                // thread.
                Application.Current.Dispatcher.Invoke(() =>
                {
                    foreach (var item in calibrations)
                    {
                        CalibrationSettings.Calibrations.Add(item);
                    }
                });
            }

            reporter.LogLine(System5Resources.CalibrationWindow_ImportCompleteLog);
            reporter.Progress = 100;
        }

        /// <summary>
        /// Every 500 ms, copies the device's live temperatures into bindable properties, raising
        /// PropertyChanged from this thread. Exceptions are swallowed, so a failed read only skips
        /// that pass, and null readings leave the previous values in place.
        /// </summary>
        void ReadTemperatures(object state)
        {
            while (_runTempThread)
            {
                try
                {
                    LiveReadings readings = _device.GetLiveReadings();
                    if (readings != null)
                    {
                        Temperature = readings.Temperature.Value;
                        Detector1Temp = readings.D1Temperature.Value;
                        Detector2Temp = readings.D2Temperature.Value;
                    }
                }
                catch (Exception)
                {
                }
                Thread.Sleep(500);
            }
        }

        public void Dispose()
        {
            if (!_isDisposed)
            {
                _isDisposed = true;
                // Only clears the loop flag; the thread is not joined and finishes after its
                // current sleep.
                _runTempThread = false;
            }
        }
    }
}
