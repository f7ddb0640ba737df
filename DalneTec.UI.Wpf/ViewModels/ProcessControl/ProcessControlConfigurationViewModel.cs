/*
 * Lists process control blocks for editing and keeps them in step with
 * ProcessControlService.Settings.processControlBlocks. Each ProcessControlConfigurationItem wraps
 * one block's settings and carries this view model's delete and edit callbacks. Adding and editing
 * both go through ShowEditDialog, which edits a copy in a modal dialog with thresholds shown in
 * the display temperature unit. On OK it converts them back to the input tag's unit, updates the
 * list and the service settings, and saves. While the StartRefresh timer runs, every item
 * re-announces OutputValue about three times a second.
 */
using DalneTec.Common;
using DalneTec.Common.Settings.ProcessControl;
using DalneTec.Common.TemperatureProcessing;
using DalneTec.Processors.ProcessControl;
using DalneTec.Tags;
using DalneTec.UI.Wpf.Resources;
using DalneTec.UI.Wpf.Views;
using Prism.Commands;
using System;
using System.Collections.Concurrent;
using System.Collections.ObjectModel;
using System.Windows.Input;
using System.Windows.Threading;
using TemperatureUnits = DalneTec.Common.Enumerations.TemperatureUnits;
using TagDataContext = DalneTec.Common.Enumerations.TagDataContext;


namespace DalneTec.UI.Wpf.ViewModels.ProcessControl
{
    class ProcessControlConfigurationViewModel : MessageViewModel
    {
        private DispatcherTimer _timer;

        private ProcessControlService _procCtrlSvc;

        public ObservableCollection<ProcessControlConfigurationItem> ProcessControlItems { get; set; } = new ObservableCollection<ProcessControlConfigurationItem>();

        public ICommand CloseCommand { get; private set; }

        public ICommand AddProcessDataCommand { get; private set; }


        public ProcessControlConfigurationViewModel()
        {
            _procCtrlSvc = CommonServiceLocator.ServiceLocator.Current.GetInstance<ProcessControlService>();

            CloseCommand = new DelegateCommand(CloseAndExit);
            AddProcessDataCommand = new DelegateCommand(HandleAddNewEntryCommand);

            BuildListFromCurrentSettings();
        }

        /// <summary>
        /// Rebuilds the UI list from the service's blocks under the service list's lock, turning
        /// each block into one item in the same order.
        /// </summary>
        private void BuildListFromCurrentSettings()
        {
            ProcessControlItems.Clear();
            lock (_procCtrlSvc.Settings.processControlBlocks)
            {
                foreach (var processControlBlockSettings in _procCtrlSvc.Settings.processControlBlocks)
                {
                    var configurationItem = new ProcessControlConfigurationItem(processControlBlockSettings, DeleteFromList, ShowEditDialog);
                    lock (ProcessControlItems)
                    {
                        ProcessControlItems.Add(configurationItem);
                    }
                }
            }
        }

        /// <summary>
        /// Picks the lowest unused OutputTagName of the form ProcessBlockN, starting at N = 1. With
        /// ProcessBlock1 and ProcessBlock2 taken it yields ProcessBlock3; with only ProcessBlock2
        /// taken it yields ProcessBlock1.
        /// </summary>
        private void HandleAddNewEntryCommand()
        {
            var item = new ProcessControlBlockSettings();
            string baseName = "ProcessBlock";
            int nr = 0;

            bool isFree;
            do
            {
                nr += 1;
                string name = baseName + nr.ToString();

                isFree = true;
                lock (_procCtrlSvc.Settings.processControlBlocks)
                {
                    foreach (var processControlBlockSettings in _procCtrlSvc.Settings.processControlBlocks)
                    {
                        // search if tagname is already there
                        if (processControlBlockSettings.OutputTagName == name)
                        {
                            isFree = false;
                            break;
                        }
                    }
                }

                // now if tagname is free
                // write to settings
                if (isFree)
                {
                    item.OutputTagName = name;
                }


            } while (!isFree);

            item.InputTagName = null;
            item.TimeFunctionSettings = new TimeFunctionSettings();
            item.ProcessFunctionType = ProcessFunctionTypes.NoFunction;

            // The new item is not added here; ShowEditDialog adds it only if the dialog ends with
            // OK, so cancelling leaves neither list changed.
            var configurationItem = new ProcessControlConfigurationItem(item, DeleteFromList, ShowEditDialog);
            ShowEditDialog(configurationItem);

        }

        /// <summary>
        /// Edits a copy of the item's settings, so cancelling leaves the original block unchanged.
        /// </summary>
        private void ShowEditDialog(ProcessControlConfigurationItem item)
        {
            // make sure we have an up to date taglist
            ProcessControlConfigurationItem.UpdateTagList();

            var editItem = new ProcessControlBlockSettings();
            editItem.CopyFrom(item.ItemSettings);
            var displaySettings = CommonServiceLocator.ServiceLocator.Current.GetInstance<SettingsBase>().DisplaySettings;
            var tagStore = CommonServiceLocator.ServiceLocator.Current.GetInstance<TagStore>();
            bool successfulCast = true;
            bool isWireless = false;
            TemperatureUnits fromUnits = TemperatureUnits.C;
            TemperatureUnits toUnits = displaySettings.TemperatureUnits;
            Tag tag = null;
            // With no input tag, an unknown tag, or a context that is not a temperature,
            // successfulCast ends false and the thresholds are shown as stored.
            if ((editItem.InputTagName != null))
            {
                tag = tagStore.GetTag(TagId.TagIdFromString(editItem.InputTagName));
            }
            TagDataContext tagDataContext = TagDataContext.None;
            if (tag != null)
            {
                tagDataContext = tag.DataContext;
            }
            switch (tagDataContext)
            {
                case TagDataContext.TemperatureC:
                    fromUnits = TemperatureUnits.C;
                    break;
                case TagDataContext.TemperatureF:
                    fromUnits = TemperatureUnits.F;
                    break;
                case TagDataContext.TemperatureK:
                    fromUnits = TemperatureUnits.K;
                    break;
                // RocTemperatureCSec keeps Celsius as the unit and sets isWireless, which
                // TemperatureConverter receives with each conversion.
                case TagDataContext.RocTemperatureCSec:
                    isWireless = true;
                    fromUnits = TemperatureUnits.C;
                    break;
                default:
                    successfulCast = false;
                    break;
            }
            // Lower threshold, upper threshold and level are all converted from the tag's unit to
            // the display unit. For example, a Celsius tag with a Fahrenheit display shows
            // Fahrenheit values in the dialog.
            if (successfulCast)
            {
                // convert to display settings
                editItem.ThresholdSettings.LowerThreshold = TemperatureConverter.ConvertValue(editItem.ThresholdSettings.LowerThreshold, fromUnits, toUnits, isWireless);
                editItem.ThresholdSettings.UpperThreshold = TemperatureConverter.ConvertValue(editItem.ThresholdSettings.UpperThreshold, fromUnits, toUnits, isWireless);
                editItem.ThresholdSettings.Level = TemperatureConverter.ConvertValue(editItem.ThresholdSettings.Level, fromUnits, toUnits, isWireless);
            }

            var editItemPCCI = new ProcessControlConfigurationItem(editItem, DeleteFromList, ShowEditDialog);
            var view = new ProcessControlItemsConfiguration { IsTopmost = true, DataContext = editItemPCCI };
            bool? result = view.ShowDialog();
            if (result == true)
            {
                successfulCast = true;
                isWireless = false;
                // The tag is looked up again from editItem.InputTagName, so a tag chosen in the
                // dialog decides the unit the values return to. For example, with a Fahrenheit
                // display and a Kelvin tag picked, the values go from Fahrenheit to Kelvin.
                tag = tagStore.GetTag(TagId.TagIdFromString(editItem.InputTagName));
                tagDataContext = TagDataContext.None;
                if (tag != null)
                {
                    tagDataContext = tag.DataContext;
                }
                // convert back old display settings
                fromUnits = displaySettings.TemperatureUnits;
                switch (tagDataContext)
                {
                    case TagDataContext.TemperatureC:
                        toUnits = TemperatureUnits.C;
                        break;
                    case TagDataContext.TemperatureF:
                        toUnits = TemperatureUnits.F;
                        break;
                    case TagDataContext.TemperatureK:
                        toUnits = TemperatureUnits.K;
                        break;
                    case TagDataContext.RocTemperatureCSec:
                        // isWireless is reset before this lookup, so it is set only when the new
                        // tag is wireless.
                        isWireless = true;
                        toUnits = TemperatureUnits.C;
                        break;
                    default:
                        successfulCast = false;
                        break;
                }
                // When the chosen tag is not a temperature tag, the thresholds are kept in display
                // units as entered.
                if (successfulCast)
                {
                    editItem.ThresholdSettings.LowerThreshold = TemperatureConverter.ConvertValue(editItem.ThresholdSettings.LowerThreshold, fromUnits, toUnits, isWireless);
                    editItem.ThresholdSettings.UpperThreshold = TemperatureConverter.ConvertValue(editItem.ThresholdSettings.UpperThreshold, fromUnits, toUnits, isWireless);
                    editItem.ThresholdSettings.Level = TemperatureConverter.ConvertValue(editItem.ThresholdSettings.Level, fromUnits, toUnits, isWireless);
                }

                lock (ProcessControlItems)
                {
                    // An item not yet in the list is a new block: the edited copy is added and the
                    // service list is rebuilt from the UI list. An existing item instead receives
                    // the edited settings through UpdateSettings.
                    if (ProcessControlItems.IndexOf(item) < 0)
                    {
                        ProcessControlItems.Add(editItemPCCI);
                        UpdateSettingsFromList();
                    }
                    else
                    {
                        item.UpdateSettings(editItemPCCI.ItemSettings);
                    }
                }
                // Persists the service settings after either path.
                _procCtrlSvc.SaveNow();
            }
        }

        /// <summary>
        /// Removal from the UI list is followed by a rebuild of the service list, so both keep the
        /// same content and order.
        /// </summary>
        private void DeleteFromList(ProcessControlConfigurationItem item)
        {
            lock (ProcessControlItems)
            {
                ProcessControlItems.Remove(item);
            }
            UpdateSettingsFromList();
        }

        /// <summary>
        /// Clears the service's block list and refills it with each item's ItemSettings in UI
        /// order, holding both locks throughout.
        /// </summary>
        private void UpdateSettingsFromList()
        {
            lock (ProcessControlItems)
            {
                lock (_procCtrlSvc.Settings.processControlBlocks)
                {
                    _procCtrlSvc.Settings.processControlBlocks.Clear();
                    foreach (var procCtrlItem in ProcessControlItems)
                    {
                        _procCtrlSvc.Settings.processControlBlocks.Add(procCtrlItem.ItemSettings);
                    }
                }
            }
        }

        /// <summary>
        /// Nulling the timer lets a later StartRefresh create a new one.
        /// </summary>
        internal void StopRefresh()
        {
            _timer.Stop();
            _timer = null;
        }

        /// <summary>
        /// Does nothing while a timer already exists; the DispatcherTimer ticks every 330 ms on the
        /// dispatcher of the thread that created it.
        /// </summary>
        internal void StartRefresh()
        {
            if (_timer == null)
            {
                _timer = new DispatcherTimer();
                _timer.Interval = TimeSpan.FromMilliseconds(330);
                _timer.Tick += _timer_Tick;
                _timer.Start();
            }
        }

        /// <summary>
        /// A failure raised by the close request is logged rather than propagated.
        /// </summary>
        private void CloseAndExit()
        {
            try
            {
                OnCloseRequest(false);
            }
            catch (Exception ex)
            {
                ErrorLogService.Error(GetType(), "Error while closing", ex, nameof(CloseAndExit));
            }
        }

        /// <summary>
        /// Raises a change notification for OutputValue on each item so bound views read it again;
        /// nothing else is refreshed.
        /// </summary>
        private void _timer_Tick(object sender, EventArgs e)
        {
            lock (ProcessControlItems)
            {
                foreach (var procItem in ProcessControlItems)
                {
                    procItem.NotifyPropertyChanged(nameof(ProcessControlConfigurationItem.OutputValue));
                }
            }
        }
    }
}
