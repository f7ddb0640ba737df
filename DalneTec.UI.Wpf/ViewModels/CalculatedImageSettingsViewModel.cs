/*
 * Edits the calculated-image settings of one device in a dialog. The constructor copies a
 * CalculatedImageSettings. The user then picks a reference .imgx file, the operation, and whether
 * the live image is subtracted from the reference or the other way round. Save closes with a true
 * result only for a supported operation and Cancel closes with false; the caller then builds the
 * edited settings with ReadAsSettings.
 */
using DalneTec.Common.Enumerations;
using DalneTec.Devices.Api;
using DalneTec.UI.Wpf.DisplaySettings;
using Prism.Commands;
using Prism.Events;
using Resources = DalneTec.UI.Wpf.Resources;

namespace DalneTec.UI.Wpf.ViewModels;

using DalneTec.Common;
using System.Collections.Generic;
using System.Windows.Input;
using Telerik.Windows.Controls;
using DelegateCommand = Prism.Commands.DelegateCommand;

public class CalculatedImageSettingsViewModel : MessageViewModel
{
    private readonly IEventAggregator _eventAggregator;
    private readonly DeviceService _deviceService;

    private DelegateCommand _saveCommand;
    private DelegateCommand _cancelCommand;

    private string _referenceImagePath;
    private string _selectedDeviceName;
    private ImageOperationType _selectedImageOperationType;
    private string _informationMessage;
    private bool _isLiveMinusReference;

    public CalculatedImageSettingsViewModel(CalculatedImageSettings calculatedImageSettings, string deviceName)
    {
        _deviceService = CommonServiceLocator.ServiceLocator.Current.GetInstance<DeviceService>();

        _selectedDeviceName = deviceName;
        _referenceImagePath = calculatedImageSettings.ReferenceImagePath;
        _selectedImageOperationType = calculatedImageSettings.SelectedImageOperationType;
        // The direction is set through the property, which raises a change; the other values go
        // straight into fields.
        this.IsLiveMinusReference = calculatedImageSettings.IsLiveMinusReference;

        this.BrowseReferenceImageCommand = new DelegateCommand(this.BrowseReferenceImage);
    }

    /// <summary>
    /// Built anew on each access, with Subtract as its only entry.
    /// </summary>
    public static List<ImageOperationType> SupportedImageOperationTypes => GetImageOperationTypes();

    public string SelectedDeviceName
    {
        get => _selectedDeviceName;
        set
        {
            _selectedDeviceName = value;
            this.RaisePropertyChanged(nameof(SelectedDeviceName));
        }
    }

    public ImageOperationType SelectedImageOperationType
    {
        get => _selectedImageOperationType;
        set
        {
            _selectedImageOperationType = value;
            this.RaisePropertyChanged(nameof(SelectedImageOperationType));
        }
    }

    public string ReferenceImagePath
    {
        get => _referenceImagePath;
        set
        {
            _referenceImagePath = value;
            this.RaisePropertyChanged(nameof(ReferenceImagePath));
        }
    }

    public string InformationMessage
    {
        get => _informationMessage;
        set
        {
            _informationMessage = value;
            this.RaisePropertyChanged(nameof(InformationMessage));
        }
    }
    public bool IsLiveMinusReference
    {
        get => _isLiveMinusReference;
        set
        {
            _isLiveMinusReference = value;
            this.RaisePropertyChanged(nameof(IsLiveMinusReference));
        }
    }
    /// <summary>
    /// Both directions share _isLiveMinusReference, so they are always opposite: setting
    /// ReferenceMinusLive to true stores false.
    /// </summary>
    public bool ReferenceMinusLive //inverse of IsLiveMinusReference
    {
        get => !_isLiveMinusReference;
        set
        {
            _isLiveMinusReference = !value;
            this.RaisePropertyChanged(nameof(ReferenceMinusLive));
        }
    }

    public ICommand BrowseReferenceImageCommand { get; private set; }

    /// <summary>
    /// Commands are created on first access and reused after that.
    /// </summary>
    public ICommand SaveCommand => _saveCommand ?? (_saveCommand = new DelegateCommand(this.OnSave));

    public ICommand CancelCommand => _cancelCommand ?? (_cancelCommand = new DelegateCommand(this.OnCancel));

    private static List<ImageOperationType> GetImageOperationTypes() => new() { ImageOperationType.Subtract};

    private void BrowseReferenceImage()
    {
        // Clears any earlier message before a new choice is made.
        this.InformationMessage = string.Empty;

        var dialog = new System.Windows.Forms.OpenFileDialog
        {
            Filter = Resources.StringResources.SaveFrame_IMGXFilter + "|*.imgx"
        };
        if (dialog.ShowDialog() == System.Windows.Forms.DialogResult.OK)
        {
            var selectedPath = dialog.FileName;
            var settingPath = ru.DataManagementSettings.ReferenceImagePath;

            // Choosing exactly the configured default reference path (an exact string match) is
            // refused with a message, and the path stays unchanged; any other file is taken.
            if (selectedPath == settingPath)
            {
                this.InformationMessage = Resources.StringResources.Change_Default_Filename;
            }
            else
            {
                this.ReferenceImagePath = selectedPath;
            }
        }

    }

    private void OnSave()
    {
        // For an unsupported operation the message is set and the dialog stays open.
        if (this.IsOperationSupported(_selectedImageOperationType))
        {
            this.OnCloseRequest(dialogResult: true);
        }
    }

    private bool IsOperationSupported(ImageOperationType imageOperationType)
    {
        // Only Subtract passes; any other value X sets the message "X is not supported." and
        // returns false.
        if (imageOperationType == ImageOperationType.Subtract)
        {
            return true;
        }

        this.InformationMessage = $"{imageOperationType} is not supported.";

        return false;
    }

    private void OnCancel()
    {
        // Closes the dialog with a false result.
        this.OnCloseRequest(dialogResult: false);
    }

    public CalculatedImageSettings ReadAsSettings()
    {
        // Builds a new settings object from the current values.
        return new CalculatedImageSettings(this.SelectedImageOperationType, this.ReferenceImagePath, this.IsLiveMinusReference);
    }
}
