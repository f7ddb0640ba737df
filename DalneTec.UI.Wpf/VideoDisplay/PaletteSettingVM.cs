/*
 * Backs the palette settings dialog with a palette settings object, an invert flag and a working
 * list of user-defined configurations, and exposes the commands the view binds to. Upload and
 * Clear change the palette file path of one list entry, found by its ID. Export saves the current
 * settings as XML, and Import replaces them from a chosen file and marks the change. OK and Cancel
 * end the dialog with true or false and leave the edited state in the public members.
 */
using DalneTec.Common;
using DalneTec.Common.Settings;
using DalneTec.UI.Wpf.DisplaySettings;
using DalneTec.UI.Wpf.Resources;
using DalneTec.UI.Wpf.Services;
using DalneTec.UI.Wpf.ViewModels;
using DalneTec.UI.Wpf.Views;
using Microsoft.Win32;
using Ookii.Dialogs.Wpf;
using Prism.Commands;
using SciChart.Core.Extensions;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using System.Xml.Linq;

namespace DalneTec.UI.Wpf.VideoDisplay;
public class PaletteSettingVM : MessageViewModel
{
    /// <summary>
    /// Working copies built in the constructor, so Upload and Clear change these objects rather
    /// than the ones passed in.
    /// </summary>
    private readonly List<UserDefinedConfiguration> _userDefinedConfigurations;
    public PaletteSettings _paletteSettings;
    public ICommand? ExportCommand { get; private set; }
    public ICommand? ImportCommand { get; private set; }
    public ICommand? UploadCommand { get; private set; }
    public ICommand? ClearCommand { get; private set; }
    public ICommand? OkCommand { get; private set; }
    public ICommand? CancelCommand { get; private set; }
    /// <summary>
    /// Set only by a successful import, so a caller can tell that _paletteSettings now holds a
    /// different object from the one it passed in.
    /// </summary>
    public bool _importPaletteSettingChanged;
    private bool _isPaletteInverted;
    public bool IsPaletteInverted
    {
        get => _isPaletteInverted;
        set
        {
            _isPaletteInverted = value;
        }
    }
    public IDialogService? ExceptionWindowDialog { get; set; }
    public List<UserDefinedConfiguration> UserDefinedConfigurations => _userDefinedConfigurations;
    /// <summary>
    /// Both the invert option and the user-defined configurations are turned off in basic mode.
    /// </summary>
    public bool IsInvertPaletteEnabled => !ru.ApplicationSettings.IsBasicMode;
    public bool IsUserDefinedConfigEnabled => !ru.ApplicationSettings.IsBasicMode;
    public PaletteSettingVM(IEnumerable<UserDefinedConfiguration> userDefinedConfigurations, PaletteSettings paletteSettings, bool IsPaletteInverted)
    {
        _paletteSettings = paletteSettings;
        _isPaletteInverted = IsPaletteInverted;
        if (userDefinedConfigurations.Any())
        {
            _userDefinedConfigurations = new List<UserDefinedConfiguration>();
            foreach (var configuration in userDefinedConfigurations)
            {
                _userDefinedConfigurations.Add(new UserDefinedConfiguration(configuration.ID, configuration.ROIConfigurationPath, configuration.PaletteConfigurationPath));
            }
        }
        else
        {
            // With no configurations given, ten placeholder slots are made, with IDs 1 to 10 and a
            // single space for each path.
            _userDefinedConfigurations = new List<UserDefinedConfiguration>(10);
            for (int index = 1; index <= 10; index++)
                _userDefinedConfigurations.Add(new UserDefinedConfiguration(index, " ", " "));
        }
        UploadCommand = new DelegateCommand<object>(OnUpload);
        ClearCommand = new DelegateCommand<object>(OnClear);
        ExportCommand = new DelegateCommand(OnExport);
        ImportCommand = new DelegateCommand(OnImport);
        OkCommand = new DelegateCommand(OnSave);
        CancelCommand = new DelegateCommand(OnCancel);
    }
    private void OnUpload(object selectedConfiguration)
    {

        // The command parameter must be a UserDefinedConfiguration, and its ID picks the matching
        // working entry.
        var config = (UserDefinedConfiguration)selectedConfiguration;
        var openFileDialog = new OpenFileDialog
        {
            DefaultExt = ".paletteconfig",
            Filter = StringResources.Palette_Filter + "(*.paletteconfig)|*.paletteconfig",
            Title = StringResources.Palette_ImportPaletteConfig,
        };
        if (openFileDialog.ShowDialog() == true)
        {
            // Only the palette path is replaced, and a cancelled file dialog leaves the entry
            // unchanged.
            var existingConfig = _userDefinedConfigurations.Where(item => item.ID == config.ID).FirstOrDefault();
            existingConfig.PaletteConfigurationPath = openFileDialog.FileName;
        }
    }
    private void OnClear(object selectedConfiguration)
    {
        var config = (UserDefinedConfiguration)selectedConfiguration;
        var existingConfig = _userDefinedConfigurations.Where(item => item.ID == config.ID).FirstOrDefault();
        // Clearing writes an empty string, not the single space used for new placeholder slots.
        existingConfig.PaletteConfigurationPath = "";
    }
    private void OnExport()
    {
        try
        {
            SaveFileDialog saveFileDialog = new SaveFileDialog
            {
                DefaultExt = ".paletteconfig",
                FileName = "Palette",
                Filter = StringResources.Palette_Filter + "(*.paletteconfig)|*.paletteconfig",
                Title = StringResources.Palette_ExportPaletteConfig,
            };
            if (saveFileDialog.ShowDialog() == true)
            {
                var path = saveFileDialog.FileName;
                // Writes whatever _paletteSettings holds now, which after an import is the
                // imported settings.
                var configXml = new XDocument(_paletteSettings.AsXml());
                configXml.Save(path);
            }
        }
        catch (Exception ex)
        {
            // Failures from the dialog or the save are logged and then shown in an exception
            // window through ExceptionWindowDialog.
            ErrorLogService.Error(GetType(), "Error while exporting Palette settings", ex, "OnExport");
            ExceptionWindowViewModel exceptionWindow = new ExceptionWindowViewModel(ex);
            ExceptionWindowDialog.ShowDialog(exceptionWindow);
            return;
        }
    }

    private void OnImport()
    {
        try
        {
            var openFileDialog = new OpenFileDialog
            {
                DefaultExt = ".paletteconfig",
                Filter = StringResources.Palette_Filter + "(*.paletteconfig)|*.paletteconfig",
                Title = StringResources.Palette_ImportPaletteConfig,
            };
            if (openFileDialog.ShowDialog() == true)
            {
                var path = openFileDialog.FileName;
                // A missing file is turned into an exception, so it takes the same logging and
                // message path as a parse error.
                if (!File.Exists(path))
                    throw new FileNotFoundException(StringResources.Roi_ImportFileException, path);

                XDocument configXml = XDocument.Load(path);
                // The settings are replaced only after the load and parse succeed, so a failed
                // import keeps the previous ones.
                _paletteSettings = PaletteSettings.FromXml(configXml.Root);
                _importPaletteSettingChanged = true;
            }
        }
        catch (Exception ex)
        {
            ErrorLogService.Error(GetType(), "Error while importing Palette settings", ex, "OnImport");
            var dialog = new RadMessageBox()
            {
                CanClose = false,
                CancelButtonVisibility = Visibility.Collapsed,
                WindowStartupLocation = WindowStartupLocation.CenterOwner,
            };
            // Unlike export, an import failure shows a fixed message rather than the exception
            // details.
            dialog.DisplayDialog(StringResources.Palette_ImportPaletteError);
            return;
        }
    }
    /// <summary>
    /// OK passes true and Cancel passes false, and PaletteSettingContent receives this flag through
    /// CloseRequest and uses it as the window's DialogResult.
    /// </summary>
    private void OnSave()
    {
        OnCloseRequest(true);
    }
    private void OnCancel()
    {
        OnCloseRequest(false);
    }
}
