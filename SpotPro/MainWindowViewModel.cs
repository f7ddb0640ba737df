/*
 * Holds the main window's settings and CloseWindow flag. MainWindow assigns Settings once services
 * are registered and sets CloseWindow from the user role, raising change notification for
 * bindings.
 */
using DalneTec.UI.Wpf.ViewModels;
using DalneTec.Common;
using DalneTec.Common.Settings;

namespace SpotPro
{
    public class MainWindowViewModel : MessageViewModel
    {
        private SettingsBase _settings;
        private UserSettings _userSettings;
        private bool _CloseWindow;
        
        public MainWindowViewModel() : base(false)
        {

        }

        public SettingsBase Settings
        {
            get
            {
                return _settings;
            }
            set
            {
                _settings = value;
                // Each assignment adds one more handler to the new settings object.
                _settings.SettingChanged += SettingChanged;
                _userSettings = _settings.UserSettings;
            }
        }

        public bool CloseWindow
        {
            get
            {
                return _CloseWindow;
            }
            set
            {
                _CloseWindow = value;
                // Notifies bindings each time the role logic sets the flag.
                RaisePropertyChanged("CloseWindow");
            }
        }
    }
}
