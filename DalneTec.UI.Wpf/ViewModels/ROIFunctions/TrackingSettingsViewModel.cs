/*
 * Adapts a TrackingFunctionSetting to IFunctionSettingsViewModel without exposing any of its
 * values for editing. It stores the given setting, returns it as Model, and reports IsValid as
 * true in every case, so this view model never blocks confirming the setting.
 */
using DalneTec.Common.Enumerations;
using DalneTec.Common.Settings.ROIFunction;
using DalneTec.UI.Wpf.ViewModels.ROIFunctions;

using Prism.Mvvm;

namespace DalneTec.UI.Wpf.ViewModels.ROIFunctions
{
    /// <summary>
    /// View-model that wraps a mutable <see
    /// cref="TrackingFunctionSetting"/> instance.
    /// </summary>
    internal class TrackingSettingsViewModel : BindableBase, IFunctionSettingsViewModel
    {
        private TrackingFunctionSetting _trackingFunctionSetting;
        public TrackingSettingsViewModel(TrackingFunctionSetting trackingFunctionSetting) 
        {
            _trackingFunctionSetting = trackingFunctionSetting;
         }

        public FunctionSetting Model => _trackingFunctionSetting;

        public bool IsValid => true;
    }
}
