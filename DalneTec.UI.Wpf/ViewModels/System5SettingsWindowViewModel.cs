/*
 * Holds an editable copy of the control's display settings for the settings dialog. The caller
 * loads it with UpdateFromSettings, may then set IsLmgDevice, and once the dialog is accepted
 * builds a fresh settings object with ReadAsSettings; the object passed in is not modified.
 */
using DalneTec.UI.Wpf.DisplaySettings;
using Prism.Mvvm;

namespace DalneTec.UI.Wpf.ViewModels
{
    public class System5SettingsWindowViewModel : BindableBase
    {



        public System5SettingsWindowViewModel()
        {
           
        }


        private string _topDisplayLabel;
        public string TopDisplayLabel
        {
            get { return _topDisplayLabel; }
            set
            {
                _topDisplayLabel = value;
                RaisePropertyChanged();
            }
        }

        private string _bottomDisplayLabel;
        public string BottomDisplayLabel
        {
            get { return _bottomDisplayLabel; }
            set
            {
                _bottomDisplayLabel = value;
                RaisePropertyChanged();
            }
        }

        private bool _showInstrumentPane;
        public bool ShowInstrumentPane
        {
            get { return _showInstrumentPane; }
            set
            {
                _showInstrumentPane = value;
                RaisePropertyChanged();
            }
        }

        private bool _showAdvancedPane;
        public bool ShowAdvancedPane
        {
            get { return _showAdvancedPane; }
            set
            {
                _showAdvancedPane = value;
                RaisePropertyChanged();
            }
        }

        private bool _isLmgDevice = false;
        /// <summary>
        /// Setting true forces both panes off, and setting false does not restore them.
        /// UpdateFromSettings overwrites the panes, so it has to be called before this is set, as
        /// OnShowSettings does.
        /// </summary>
        public bool IsLmgDevice
        {
            get { return _isLmgDevice; }
            set
            {
                _isLmgDevice = value;
                if(value)
                {
                    ShowAdvancedPane = false;
                    ShowInstrumentPane = false;
                }
                RaisePropertyChanged();
            }
        }


        internal void UpdateFromSettings(System5ControlSettings settings)
        {
            TopDisplayLabel = settings.TopLabel;
            BottomDisplayLabel = settings.BottomLabel;
            ShowInstrumentPane = settings.ShowInstrumentPane;
            ShowAdvancedPane = settings.ShowAdvancedPane; 
        }

        /// <summary>
        /// Returns a new settings object built from the current values, so edits reach the caller
        /// only when it assigns the result.
        /// </summary>
        internal System5ControlSettings ReadAsSettings()
        {
            return new System5ControlSettings(TopDisplayLabel, BottomDisplayLabel, ShowInstrumentPane, ShowAdvancedPane);
        }
    }
}
