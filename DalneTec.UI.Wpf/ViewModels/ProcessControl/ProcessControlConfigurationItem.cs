/*
 * Serves as the WPF view model for one process control block and reads and writes a shared
 * ProcessControlBlockSettings object directly. Setters push values into that object and raise
 * PropertyChanged, including for derived properties whose values depend on the changed field. The
 * static constructor builds lookup data shared by all items: function display names with their
 * combo-box indices, compare-mode texts, and tag name lists taken from TagStore. Changes to Name,
 * ProcessFunction or InputNameTag rerun ValidateData, which sets DataValid and
 * ValidationErrorText. Delete and Edit commands hand this item back to callbacks supplied by its
 * owner, and UpdateSettings copies edited settings in and re-notifies the bindings.
 */
using System.ComponentModel;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using CommonServiceLocator;
using DalneTec.Common.Settings.ProcessControl;
using DalneTec.Processors.ProcessControl;
using DalneTec.Tags;
using DalneTec.UI.Wpf.Converters;
using DalneTec.UI.Wpf.Resources;
using DalneTec.UI.Wpf.Views.ProcessControl;
using Prism.Commands;
using System.Collections.Generic;
using System;
using DalneTec.Common;

namespace DalneTec.UI.Wpf.ViewModels.ProcessControl
{
    public class ProcessControlConfigurationItem : INotifyPropertyChanged
    {
        #region Private Fields
        private bool _dataValid;
        /// <summary>
        /// Maps each function type that has a display name to its position in FunctionTypes. Types
        /// without a name are skipped, so indices stay contiguous and match the combo-box list.
        /// </summary>
        static private Dictionary<ProcessFunctionTypes, int> _functionIndexMap;
        #endregion Private Fields

        #region Public Properties
        /// <summary>
        /// Built in the constructor. Executing it calls the owner's delete callback with this item.
        /// </summary>
        public ICommand DeleteCommand { get; private set; }
        public ICommand EditCommand { get; private set; }
        #endregion Public Properties

        #region View Binding
        public string Name
        {
            get => ItemSettings.OutputTagName;
            set
            {
                ItemSettings.OutputTagName = value;
                // Passes true so that the duplicate-name check against every configured block
                // runs. This happens only when the name is edited, not on construction or other
                // edits.
                ValidateData(true);
                NotifyPropertyChanged("Name");
            }
        }

        public bool DataValid
        {
            get => _dataValid;
            set
            {
                _dataValid = value;
                NotifyPropertyChanged("DataValid");
            }
        }

        /// <summary>
        /// Changing the function type also raises FunctionName, SelectedFunctionIndex and
        /// InnerConfigContent, because all three are computed from this value and would otherwise
        /// show stale content.
        /// </summary>
        public ProcessFunctionTypes ProcessFunction
        {
            get => ItemSettings.ProcessFunctionType;
            set
            {
                ItemSettings.ProcessFunctionType = value;
                // Revalidates without the duplicate-name check, so that the Connect input-tag rule
                // is applied against the new type.
                ValidateData();
                NotifyPropertyChanged("ProcessFunction");
                NotifyPropertyChanged("FunctionName");
                NotifyPropertyChanged("SelectedFunctionIndex");
                NotifyPropertyChanged("InnerConfigContent");
            }
        }

        public string FunctionName => GetFunctionNameText(ItemSettings.ProcessFunctionType);

        public ProcessControlBlockSettings ItemSettings { get; set; }

        public string InputNameTag
        {
            get => ItemSettings.InputTagName;
            set
            {
                ItemSettings.InputTagName = value;
                ValidateData();
                NotifyPropertyChanged("InputNameTag");
            }
        }

        /// <summary>
        /// Boolean outputs are returned unchanged. Any other value is read as a nullable double,
        /// with null becoming NaN, and is formatted to one decimal place with a display unit chosen
        /// from the block's DataContext.
        /// </summary>
        public object OutputValue
        {
            get
            {
                if (ItemSettings.LastOutput is bool)
                    return ItemSettings.LastOutput;

                return MetricToDisplayUnitConverter.ConvertAndAppendUnit((double?)ItemSettings.LastOutput ?? double.NaN,
                                                                 ItemSettings.DataContext, "F1");
            }
        }

        public string ValidationErrorText { get; private set; }

        /// <summary>
        /// Stored values are divided by 1000 for display and multiplied by 1000 on write. For
        /// example, a stored 2500 shows as 2.5, and entering 0.75 stores 750.
        /// </summary>
        public double AveragerTime
        {
            get => ItemSettings.TimeFunctionSettings.AveragerTimeConstant / 1000.0;
            set
            {
                ItemSettings.TimeFunctionSettings.AveragerTimeConstant = value * 1000.0;
                NotifyPropertyChanged("AveragerTime");
            }
        }

        public double PeakDwellTime
        {
            get => ItemSettings.TimeFunctionSettings.PeakPickDwellTimeMs / 1000.0;
            set
            {
                ItemSettings.TimeFunctionSettings.PeakPickDwellTimeMs = value * 1000.0;
                NotifyPropertyChanged("PeakDwellTime");
            }
        }

        public double PeakSampleTime
        {
            get => ItemSettings.TimeFunctionSettings.PeakPickSampleTimeMs / 1000.0;
            set
            {
                ItemSettings.TimeFunctionSettings.PeakPickSampleTimeMs = value * 1000.0;
                NotifyPropertyChanged("PeakSampleTime");
            }
        }

        /// <summary>
        /// The index is cast directly to ThresholdModes, so it relies on CompareModesTextList being
        /// in the same order as the enum values. Changing the mode also flips which threshold panel
        /// is visible.
        /// </summary>
        public int CompareModeIndex
        {
            get => (int)ItemSettings.ThresholdSettings.Mode;
            set
            {
                ItemSettings.ThresholdSettings.Mode = (ThresholdModes)value;
                NotifyPropertyChanged("CompareModeIndex");
                NotifyPropertyChanged("CompareMultiLevelVisible");
                NotifyPropertyChanged("CompareSingleLevelVisible");
            }
        }

        /// <summary>
        /// Exactly one of this and CompareMultiLevelVisible is Visible. The single level shows for
        /// every mode except IsBetween, and the upper/lower pair shows only for IsBetween.
        /// </summary>
        public Visibility CompareSingleLevelVisible => 
            ItemSettings.ThresholdSettings.Mode == ThresholdModes.IsBetween ? Visibility.Collapsed : Visibility.Visible;

        public Visibility CompareMultiLevelVisible =>
            ItemSettings.ThresholdSettings.Mode != ThresholdModes.IsBetween ? Visibility.Collapsed : Visibility.Visible;

        public double ThresholdLevel
        {
            get => ItemSettings.ThresholdSettings.Level;
            set
            {
                ItemSettings.ThresholdSettings.Level = value;
                NotifyPropertyChanged("ThresholdLevel");
            }
        }

        /// <summary>
        /// Raises both bounds so that bindings on either the upper or the lower field re-read
        /// together. ThresholdLowerLevel does the same in reverse.
        /// </summary>
        public double ThresholdUpperLevel
        {
            get => ItemSettings.ThresholdSettings.UpperThreshold;
            set
            {
                ItemSettings.ThresholdSettings.UpperThreshold = value;
                NotifyPropertyChanged("ThresholdUpperLevel");
                NotifyPropertyChanged("ThresholdLowerLevel");
            }
        }

        public double ThresholdLowerLevel
        {
            get => ItemSettings.ThresholdSettings.LowerThreshold;
            set
            {
                ItemSettings.ThresholdSettings.LowerThreshold = value;
                NotifyPropertyChanged("ThresholdLowerLevel");
                NotifyPropertyChanged("ThresholdUpperLevel");
            }
        }

        public string ProcessValueTagName1
        {
            get => ItemSettings.ProcessValueTagName1;
            set
            {
                ItemSettings.ProcessValueTagName1 = value;
                NotifyPropertyChanged("ProcessValueTagName1");
            }
        }

        public static string[] CompareModesTextList { get; private set; }

        /// <summary>
        /// Creates a new settings view on every read and returns its Content. Functions not listed
        /// here, such as MeltMaster, give null, leaving the inner area empty.
        /// </summary>
        public object InnerConfigContent =>
            ProcessFunction switch
            {
                ProcessFunctionTypes.Averaging => new AveragerSettings().Content,
                ProcessFunctionTypes.PeakDwell => new PeakPickDwellSettings().Content,
                ProcessFunctionTypes.PeakSampling => new PeakSampleSettings().Content,
                ProcessFunctionTypes.Compare => new CompareSettings().Content,
                ProcessFunctionTypes.Gate => new GateSettings().Content,
                ProcessFunctionTypes.Connect => new ConnectSettings().Content,
                _ => null
            };
        #endregion View Binding

        #region Public Methods

        public static string[] FunctionTypes
        {
            get;
            private set;
        }

        public static string[] InputTagNames
        {
            get;
            private set;
        }

        public static string[] BoolTagNames
        {
            get;
            private set;
        }

        /// <summary>
        /// Converts between the function type and its position in FunctionTypes through
        /// _functionIndexMap.
        /// </summary>
        public int SelectedFunctionIndex
        {
            get => _functionIndexMap[ProcessFunction];
            set
            {
                // Indices not present in the map are ignored. Valid ones are mapped back to their
                // type by a linear search over the entries, then applied through ProcessFunction
                // so that validation and notifications run.
                if (_functionIndexMap.ContainsValue(value))
                {
                    var key = _functionIndexMap.FirstOrDefault(x => x.Value == value).Key;
                    ProcessFunction = key;
                }
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Runs once per type before first use and fills the static lists that every item shares.
        /// </summary>
        static ProcessControlConfigurationItem()
        {
            if (_functionIndexMap == null)
            {
                _functionIndexMap = new Dictionary<ProcessFunctionTypes, int>();

                var functions = Enum.GetValues(typeof(ProcessFunctionTypes));
                var namesList = new List<string>();
                // Only functions with a display name get an index. For example, if the enum held
                // Averaging, an unnamed type, then PeakDwell, they would map to 0, skipped, and 1.
                for (int i = 0; i < functions.Length; i++)
                {
                    var function = functions.GetValue(i);
                    var functionName = GetFunctionNameText((ProcessFunctionTypes)function);

                    if (functionName != null)
                    {
                        _functionIndexMap.Add((ProcessFunctionTypes)function, namesList.Count);
                        namesList.Add(functionName);
                    }
                }
                FunctionTypes = namesList.ToArray();
                // Fills InputTagNames and BoolTagNames at type initialisation. Call it again later
                // to pick up tags added since then.
                UpdateTagList();
            }

            if (CompareModesTextList == null)
            {
                // Indexed in Enum.GetValues order, which CompareModeIndex casts back to a mode. A
                // mode not handled by the switch leaves its entry null.
                var compareItems = Enum.GetValues(typeof(ThresholdModes));
                CompareModesTextList = new string[compareItems.Length];
                for (int i = 0; i < compareItems.Length; i++)
                {
                    switch ((ThresholdModes)compareItems.GetValue(i))
                    {
                        case ThresholdModes.IsAbove:
                            CompareModesTextList[i] = StringResources.ProcessControl_Threshold_AboveValue;
                            break;

                        case ThresholdModes.IsBelow:
                            CompareModesTextList[i] = StringResources.ProcessControl_Threshold_BelowValue;
                            break;

                        case ThresholdModes.IsBetween:
                            CompareModesTextList[i] = StringResources.ProcessControl_Threshold_BetweenValue;
                            break;
                    }
                }
            }
        }
        /// <summary>
        /// The commands capture this instance, so each callback receives the item that raised it.
        /// Validation here skips the duplicate-name check.
        /// </summary>
        public ProcessControlConfigurationItem(ProcessControlBlockSettings settings, DeleteCommandCallbackDelegate deleteCallback, EditCommandCallbackDelegate editCallback)
        {
            ItemSettings = settings;

            DeleteCommand = new DelegateCommand(() => deleteCallback(this));
            EditCommand = new DelegateCommand(()=>editCallback(this));
            ValidateData();

            NotifyPropertyChanged("FunctionTypes");
            NotifyPropertyChanged("InputTagNames");
        }

        /// <summary>
        /// Returns null for any function without a label. The static constructor uses that null to
        /// leave the type out of FunctionTypes and the index map.
        /// </summary>
        internal static string GetFunctionNameText(ProcessFunctionTypes function)
        {
            switch (function)
            {
                case ProcessFunctionTypes.Averaging:
                    return StringResources.ProcessControlFunction_Averaging;
                case ProcessFunctionTypes.PeakSampling:
                    return StringResources.ProcessControlFunction_PeakPickSample;
                case ProcessFunctionTypes.PeakDwell:
                    return StringResources.ProcessControlFunction_PeakPickDwell;
                case ProcessFunctionTypes.Compare:
                    return StringResources.ProcessControl_Compare;
                case ProcessFunctionTypes.Gate:
                    return StringResources.ProcessControlFunction_Gate;
                case ProcessFunctionTypes.MeltMaster:
                    return StringResources.ProcessControlFunction_Meltmaster;
                case ProcessFunctionTypes.Connect:
                    return StringResources.ProcessControlFunction_Connect;
            }

            return null;
        }

        /// <summary>
        /// Copies values into the existing settings object rather than replacing it, so any other
        /// holder of ItemSettings sees the new values as well.
        /// </summary>
        internal void UpdateSettings(ProcessControlBlockSettings newSettings)
        {
            ItemSettings.CopyFrom(newSettings);
            NotifyPropertyChanged("FunctionName");
            NotifyPropertyChanged("ProcessFunction");
            NotifyPropertyChanged("InputTagNames");
            NotifyPropertyChanged("Name");
            NotifyPropertyChanged("InputNameTag");
        }

        /// <summary>
        /// When called without an argument from inside a property, CallerMemberName fills in that
        /// property's name.
        /// </summary>
        public void NotifyPropertyChanged([CallerMemberName] string name = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(name));
        }

        /// <summary>
        /// Checks run in order and only the first failure is reported. A duplicate-name check and
        /// the Connect input-tag check never both run in one call, because they sit in the same
        /// else-if chain.
        /// </summary>
        private void ValidateData(bool checkNameAlreadyExists = false)
        {
            bool dataValid = true;
            var error = "";

            if (Name == null || Name == string.Empty)
            {
                error = StringResources.UserData_Name_cannot_be_empty;
                dataValid = false;
            }
            else if (Name.Contains(' '))
            {
                error = StringResources.UserData_Name_cannot_have_space;
                dataValid = false;
            }
            else if (Name.Any(ch => !char.IsLetterOrDigit(ch)))
            {
                error = StringResources.UserData_Name_cannot_have_special_chars;
                dataValid = false;
            }
            else if (checkNameAlreadyExists)
            {
                var processControlService = ServiceLocator.Current.GetInstance<ProcessControlService>();

                // Locks the shared block collection itself while scanning it for a matching
                // OutputTagName.
                lock (processControlService.Settings.processControlBlocks)
                {
                    foreach (var item in processControlService.Settings.processControlBlocks)
                    {
                        if (item.OutputTagName == Name)
                        {
                            error = StringResources.UserData_Name_already_used;
                            dataValid = false;
                            break;
                        }
                    }
                }
            }
            else if (ItemSettings.ProcessFunctionType == ProcessFunctionTypes.Connect)
            {
                // For Connect blocks, the input must name an existing boolean tag.
                if (!ValidateInputTag())
                {
                    error = StringResources.ProcessControl_Connect_Validation_Message;
                    dataValid = false;
                }
            }

            DataValid = dataValid;
            ValidationErrorText = error;

            NotifyPropertyChanged("DataValid");
            NotifyPropertyChanged("ValidationErrorText");
        }

        /// <summary>
        /// Resolves InputNameTag through TagStore. Returns true only when the tag exists and its
        /// data type is bool.
        /// </summary>
        private bool ValidateInputTag()
        {
            var tagStore = ServiceLocator.Current.GetInstance<TagStore>();
            var inputTag = tagStore.GetTag(TagId.TagIdFromString(this.InputNameTag));

            return inputTag != null && inputTag.DataType == typeof(bool);
        }

        /// <summary>
        /// Rebuilds both static tag lists from TagStore, sorted by tag ID. Only Customer-level tags
        /// are kept, string tags are excluded, and BoolTagNames is the boolean subset of
        /// InputTagNames.
        /// </summary>
        internal static void UpdateTagList()
        {
            var tagStore = ServiceLocator.Current.GetInstance<TagStore>();

            var allTags = new List<string>();
            var boolTags = new List<string>();

            foreach (var tag in tagStore.TagList.Values)
            {
                if (tag.UserLevel != TagUserLevel.Customer || (tag.DataType == typeof(string)))
                    continue;

                allTags.Add(tag.Id.TagID);

                if (tag.DataType == typeof(bool))
                    boolTags.Add(tag.Id.TagID);
            }

            allTags.Sort();
            boolTags.Sort();

            InputTagNames = allTags.ToArray();
            BoolTagNames = boolTags.ToArray();
        }

        public delegate void DeleteCommandCallbackDelegate(ProcessControlConfigurationItem item);
        public delegate void EditCommandCallbackDelegate(ProcessControlConfigurationItem item);
        #endregion
    }
}
