/*
 * Backs a dialog that edits palette file paths for numbered user configurations. The constructor
 * builds a working list, either by copying the entries passed in or, when none are given, by
 * creating ten placeholders numbered 1 to 10 with a single space as each path. The view binds to
 * UserDefinedConfigurations and calls Upload or Clear with a row's configuration as the parameter.
 * Both commands change only the palette path of the list entry whose ID matches that parameter,
 * and OK and Cancel close the dialog through OnCloseRequest.
 */
using DalneTec.UI.Wpf.DisplaySettings;
using Microsoft.Win32;
using Prism.Commands;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Input;

namespace DalneTec.UI.Wpf.ViewModels
{
    public class PaletteSettingsWindowViewModel : MessageViewModel
    {
        List<UserDefinedConfiguration> _userDefinedConfigurations;
        public PaletteSettingsWindowViewModel(IEnumerable<UserDefinedConfiguration> userDefinedConfigurations)
        {
            // Count() walks the sequence once and the foreach walks it again. Each entry is
            // rebuilt as a new object, so paths edited here change the copies and not the caller's
            // instances.
            if (userDefinedConfigurations.Count() > 0)
            {
                _userDefinedConfigurations = new List<UserDefinedConfiguration>();
                foreach (var config in userDefinedConfigurations)
                {
                    _userDefinedConfigurations.Add(new UserDefinedConfiguration(config.ID, config.ROIConfigurationPath, config.PaletteConfigurationPath));
                }
            }
            else
            {                
                _userDefinedConfigurations = new List<UserDefinedConfiguration>
                {
                    new UserDefinedConfiguration(1, " ", " "),
                    new UserDefinedConfiguration(2, " ", " "),
                    new UserDefinedConfiguration(3, " ", " "),
                    new UserDefinedConfiguration(4, " ", " "),
                    new UserDefinedConfiguration(5, " ", " "),
                    new UserDefinedConfiguration(6, " ", " "),
                    new UserDefinedConfiguration(7, " ", " "),
                    new UserDefinedConfiguration(8, " ", " "),
                    new UserDefinedConfiguration(9, " ", " "),
                    new UserDefinedConfiguration(10, " ", " ")
                };
            }

            OKCommand = new DelegateCommand(() => { this.OnOK(); });
            CancelCommand = new DelegateCommand(() => { this.OnCancel(); });
            UploadCommand = new DelegateCommand<object>(this.OnUpload);
            ClearCommand = new DelegateCommand<object>(this.OnClear);
        }

        public ICommand OKCommand { get; private set; }

        public ICommand CancelCommand { get; private set; }

        public ICommand UploadCommand { get; private set; }

        public ICommand ClearCommand { get; private set; }


        /// <summary>
        /// The caller reads the edited entries back through this property.
        /// </summary>
        public List<UserDefinedConfiguration> UserDefinedConfigurations => _userDefinedConfigurations;
        private void OnOK()
        {
            this.OnCloseRequest(true);
        }


        private void OnCancel()
        {
            this.OnCloseRequest(false);
        }

        private void OnUpload(object selectedConfiguration)
        {
            // The command parameter must be a UserDefinedConfiguration, and its ID must match an
            // entry in the working list.
            var config = (UserDefinedConfiguration)selectedConfiguration;
            var open = new OpenFileDialog();
            open.DefaultExt = ".paletteconfig";
            // A file dialog filter has the form "label|pattern", so the resource text is followed
            // by the extension in brackets and then the pattern itself.
            open.Filter = Resources.StringResources.Palette_Filter + "(*.paletteconfig)|*.paletteconfig";
            open.Title = Resources.StringResources.Palette_ImportPaletteConfig;

            // ShowDialog returns a nullable bool, and only an explicit true, meaning a file was
            // picked, updates the path. Cancelling keeps the old one.
            if (open.ShowDialog() == true)
            {
                _userDefinedConfigurations.Where(item => item.ID == config.ID).FirstOrDefault().PaletteConfigurationPath = open.FileName;
            }
        }

        private void OnClear(object selectedConfiguration)
        {
            var config = (UserDefinedConfiguration)selectedConfiguration;
            // Clearing writes an empty string rather than the single space used for placeholders,
            // and it leaves the ROI path as it was.
            _userDefinedConfigurations.Where(item => item.ID == config.ID).FirstOrDefault().PaletteConfigurationPath = "";
        }
    }
}
