/*
 * Backs a general settings dialog. The constructor copies the temperature unit from
 * ru.DisplaySettings, and the archive periods, rate-of-change period and alarmed-camera thresholds
 * from ru.AssetManagerSettings.General, into bindable properties. Edits stay local until Save
 * writes each value back, reassigns ru.AssetManagerSettings and requests close with true. Cancel
 * requests close with false without writing. Values are written as entered, with no range checks.
 */
using CommonServiceLocator;
using DalneTec.Common;
using DalneTec.DALTATO.Common;
using IDialogService = DalneTec.DALTATO.Common.IDialogService;
using TemperatureUnits = DalneTec.Common.Enumerations.TemperatureUnits;
using DalneTec.UI.Wpf.Resources;
using Prism.Commands;
using Prism.Events;
using System;
using System.Windows.Input;
using DalneTec.Common.Settings.AssetMonitor;

namespace DalneTec.UI.Wpf.ViewModels.AssetMonitor
{
    public class GeneralSettingsViewModel : MessageViewModel
    {
        private readonly IEventAggregator _eventAggregator;
        private TemperatureUnits _temperatureUnit;
        private int _slowArchivePeriod;
        private int _fastArchivePeriod;
        private int _rocPeriod;
        private int _numCamWarning;
        private int _numCamAlarm;

        /// <summary>
        /// Fixed set of units offered for selection, in this order.
        /// </summary>
        public TemperatureUnits[] AvailableTemperatureUnits { get; } = {TemperatureUnits.C, TemperatureUnits.F, TemperatureUnits.K};

        public GeneralSettingsViewModel() : base(true)
        {
            _eventAggregator = ServiceLocator.Current.GetInstance<IEventAggregator>();

            var generalSettings = ru.AssetManagerSettings.General;

            // Assigning through the properties raises notifications during construction. The unit
            // comes from display settings, not from the asset manager settings.
            TemperatureUnit = ru.DisplaySettings.TemperatureUnits;
            SlowArchivePeriod = generalSettings.ArchiveSlowPeriod;
            FastArchivePeriod = generalSettings.ArchiveFastPeriod;
            RocPeriod = generalSettings.RateOfChangedPeriod;
            NumCamsWarning = generalSettings.NumberOfAlarmedCamerasWarning;
            NumCamsAlarm = generalSettings.NumberOfAlarmedCamerasAlarm;

            CancelCommand = new DelegateCommand(OnCancel);
            SaveCommand = new DelegateCommand(OnSave);
        }

        public ICommand CancelCommand { get; }
        public ICommand SaveCommand { get; }

        /// <summary>
        /// Both command handlers call this without a null check, so the view must assign it for
        /// errors to be shown.
        /// </summary>
        public IDialogService ExceptionWindowDialog { get; set; }

        public TemperatureUnits TemperatureUnit
        {
            get => _temperatureUnit;

            set
            {
                _temperatureUnit = value;
                RaisePropertyChanged();
            }
        }

        public int SlowArchivePeriod
        {
            get => _slowArchivePeriod;

            set
            {
                _slowArchivePeriod = value;
                RaisePropertyChanged();
            }
        }

        public int FastArchivePeriod
        {
            get => _fastArchivePeriod;

            set
            {
                _fastArchivePeriod = value;
                RaisePropertyChanged();
            }
        }

        public int RocPeriod
        {
            get=> _rocPeriod;

            set
            {
                _rocPeriod = value;
                RaisePropertyChanged();
            }
        }

        public int NumCamsWarning
        {
            get => _numCamWarning;

            set
            {
                _numCamWarning = value;
                RaisePropertyChanged();
            }
        }

        public int NumCamsAlarm
        {
            get => _numCamAlarm;

            set
            {
                _numCamAlarm = value;
                RaisePropertyChanged();
            }
        }

        private void OnSave()
        {
            try
            {
                // Values are set on the object read from ru.AssetManagerSettings and then assigned
                // back, so the setter receives the updated General values.
                var assetSettings = ru.AssetManagerSettings;

                // The temperature unit is written to display settings directly, separately from
                // the asset settings assignment below.
                ru.DisplaySettings.TemperatureUnits = TemperatureUnit;
                assetSettings.General.ArchiveSlowPeriod = SlowArchivePeriod;
                assetSettings.General.ArchiveFastPeriod = FastArchivePeriod;
                assetSettings.General.RateOfChangedPeriod = RocPeriod;
                assetSettings.General.NumberOfAlarmedCamerasWarning = NumCamsWarning;
                assetSettings.General.NumberOfAlarmedCamerasAlarm = NumCamsAlarm;

                ru.AssetManagerSettings = assetSettings;

                OnCloseRequest(true);
            }
            catch (Exception exc)
            {
                // The log call gets only the type, message and method name; the exception object
                // goes to the exception window.
                ErrorLogService.Fatal(GetType(), "Error saving the general settings", nameof(OnSave));
                var exceptionWindowViewModel = new ExceptionWindowViewModel(exc);
                ExceptionWindowDialog.ShowDialog(exceptionWindowViewModel);
            }
        }

        /// <summary>
        /// Closes with false so the caller can tell the edits were discarded; nothing is written to
        /// settings.
        /// </summary>
        private void OnCancel()
        {
            try
            {
                OnCloseRequest(false);
            }
            catch (Exception exc)
            {
                ErrorLogService.Fatal(GetType(), "Error closing general settings window", nameof(OnCancel));
                var exceptionWindowViewModel = new ExceptionWindowViewModel(exc);
                ExceptionWindowDialog.ShowDialog(exceptionWindowViewModel);
            }
        }
    }
}
