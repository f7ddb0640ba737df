/*
 * Takes a purchase code and turns it into a stored license key, either by sending a key request to
 * an activation server or by exchanging request and key text by hand through files or the
 * clipboard. Setting PurchaseCode validates it, saves a valid code into the license settings, and
 * clears both activation modes when the code is invalid. OnActivate packs the machine's public
 * key, the purchase code and the product code into KeyRequest and passes it to GetLicenseKey.
 * GetLicenseKey reports progress at fixed steps and can be cancelled through a token source shared
 * with OnCancel. Every path that yields a key goes through the LicenseKey setter, which unpacks
 * the key, stores it in settings when valid and sets IsValidKey.
 */
namespace DalneTec.UI.Wpf.ViewModels;

using CommonServiceLocator;
using System;
using System.Security.Cryptography;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;
using DalneTec.Common;
using DalneTec.Common.Licensing;
using DalneTec.Common.Settings;
using DalneTec.Devices.Api;
using DalneTec.Devices.IOModules;
using DalneTec.UI.Wpf.Resources;
using Microsoft.Win32;
using Prism.Commands;

using System.Net.Http;
using System.Net.Http.Headers;


public class LicenseActivationViewModel : MessageViewModel
{
    /// <summary>
    /// Shared settings object; valid purchase codes and license keys that unpack are written
    /// straight into it.
    /// </summary>
    private readonly LicenseSettings _licenseSettings;

    /// <summary>
    /// Created anew for each attempt in OnActivate and cancelled by OnCancel; null until the first
    /// activation.
    /// </summary>
    private CancellationTokenSource _cancelTokenSource;

    private readonly ViewService _viewService;

    /// <summary>
    /// Progress steps in order: an online attempt goes 0, 10, 20, 40 and 80, and OnActivate's
    /// finally block always ends at 100; without the connectivity check the 10 step is skipped.
    /// </summary>
    private const int ProgressStart = 0;
    private const int ProgressConnectivityChecked = 10;
    private const int ProgressKeyGenerated = 20;
    private const int ProgressServerContacted = 40;
    private const int ProgressLicenseReceived = 80;
    private const int ProgressComplete = 100;

    private string _purchaseCode;
    private bool _isValidPurchaseCode;
    private bool _isValidKey;
    private bool _isCodeComplete;
    private bool _isManualActivation;
    private bool _isOnlineActivation;
    private string _keyRequest;
    private string _licenseKey;
    private double _progress;
    private bool _isActivating;
    private bool _canCancel;
    private string _activationStatus;

    public LicenseActivationViewModel()
    {
        _licenseSettings = ru.LicenseSettings;

        _viewService = ServiceLocator.Current.GetInstance<ViewService>();

        ManualActivationCommand = new DelegateCommand(OnManualActivation);
        OnlineActivationCommand = new DelegateCommand(OnOnlineActivation);
        ActivateCommand = new DelegateCommand(OnActivate);
        CancelCommand = new DelegateCommand(OnCancel);
        CopyKeyRequestCommand = new DelegateCommand(OnCopyRequest);
        SaveKeyRequestCommand = new DelegateCommand(OnSaveRequest);
        PasteLicenseKeyCommand = new DelegateCommand(OnPasteKey);
        OpenLicenseKeyCommand = new DelegateCommand(OnOpenKey);

        // Assigning through the property rather than the field runs ValidatePurchaseCode, so a
        // stored code restores the validity and completeness flags when the view opens.
        if (!string.IsNullOrWhiteSpace(_licenseSettings.PurchaseCode.Code))
            this.PurchaseCode = _licenseSettings.PurchaseCode.Code;
    }

    #region Commands
    public ICommand ManualActivationCommand { get; private set; }
    public ICommand OnlineActivationCommand { get; private set; }
    public ICommand ActivateCommand { get; private set; }
    public ICommand CancelCommand { get; private set; }
    public ICommand CopyKeyRequestCommand { get; private set; }
    public ICommand SaveKeyRequestCommand { get; private set; }
    public ICommand PasteLicenseKeyCommand { get; private set; }
    public ICommand OpenLicenseKeyCommand { get; private set; }

    #endregion

    #region Properties

    /// <summary>
    /// Assigned from outside; each command's catch block calls it, so it has to be set before the
    /// commands run.
    /// </summary>
    public IDialogService ExceptionWindowDialog { get; set; }

    public LicenseSettings LicenseSettings => _licenseSettings;

    public string PurchaseCode
    {
        get=> _purchaseCode;
        set
        {
            _purchaseCode = value;
            ValidatePurchaseCode();   
            RaisePropertyChanged(nameof(PurchaseCode));
        } 
    }

    public bool IsValidPurchaseCode
    {
        get=> _isValidPurchaseCode;
        set
        {
            _isValidPurchaseCode = value;
            RaisePropertyChanged(nameof(IsValidPurchaseCode));
        } 
    }

    public bool IsValidKey
    {
        get=> _isValidKey;
        set
        {
            _isValidKey = value;
            RaisePropertyChanged(nameof(IsValidKey));
        }
    }

    public bool IsCodeComplete
    {
        get => _isCodeComplete;
        set
        {
            _isCodeComplete = value;
            RaisePropertyChanged(nameof(IsCodeComplete));
        }
    }

    /// <summary>
    /// Derived from LicenseKey, which is why the LicenseKey setter also raises this property's
    /// notification.
    /// </summary>
    public bool IsLicenseEntered => !string.IsNullOrWhiteSpace(LicenseKey);

    public bool IsManualActivation
    {
        get=> _isManualActivation;
        set
        {
            _isManualActivation = value;
            RaisePropertyChanged(nameof(IsManualActivation));
        }
    }

    public bool IsOnlineActivation
    {
        get=> _isOnlineActivation;
        set
        {
            _isOnlineActivation = value;
            RaisePropertyChanged(nameof(IsOnlineActivation));
        }
    }

    public string KeyRequest
    {
        get=> _keyRequest;
        set
        {
            _keyRequest = value;
            RaisePropertyChanged(nameof(KeyRequest));
        }
    }

    public string LicenseKey
    {
        get => _licenseKey;
        set
        {
            _licenseKey = value;
            // Blank input skips unpacking and leaves IsValidKey as it was; the key itself and both
            // notifications are still updated.
            if (!string.IsNullOrWhiteSpace(_licenseKey))
            {
                bool valid;
                try
                {
                    // Unpacking against the machine key is the validity test. An
                    // InvalidLicenseException marks the key invalid, and any other exception
                    // leaves the setter before the notifications. Only a key that unpacks is
                    // copied into the settings.
                    new Unpacker(ru.ProductCode).Unpack(ru.MachineSettings.MachineKey, _licenseKey);
                    _licenseSettings.LicenseKey = _licenseKey;
                    valid = true;

                    // Remove trial mode alerts from UI
                    _viewService?.CloseTrialModeAlerts();
                }
                catch (InvalidLicenseException)
                {
                    valid = false;
                }

                this.IsValidKey = valid;
            }

            RaisePropertyChanged(nameof(LicenseKey));
            RaisePropertyChanged(nameof(IsLicenseEntered));
        }
    }

    public double Progress
    {
        get => _progress;
        set
        {
            _progress = value;
            RaisePropertyChanged(nameof(Progress));
        }
    }

    public bool IsActivating
    {
        get => _isActivating;
        set
        {
            _isActivating = value;
            RaisePropertyChanged(nameof(IsActivating));
        }
    }

    public bool CanCancel
    {
        get => _canCancel;
        set
        {
            _canCancel = value;
            RaisePropertyChanged(nameof(CanCancel));
        }
    }

    public string ActivationStatus
    {
        get => _activationStatus;
        set
        {
            _activationStatus = value;
            RaisePropertyChanged(nameof(ActivationStatus));
        }
    }

    #endregion

    private void ValidatePurchaseCode()
    {
        // A blank code turns off both activation modes and marks the code invalid; IsCodeComplete
        // keeps its last value.
        if (string.IsNullOrWhiteSpace(PurchaseCode))
        {
            IsManualActivation = false;
            IsOnlineActivation = false;

            IsValidPurchaseCode = false;
            return;
        }

        // A code counts as complete only when it contains no underscore; completeness is set apart
        // from validity, so an incomplete code can still be checked below.
        IsCodeComplete = !PurchaseCode.Contains('_');

        var purchaseCode = new PurchaseCode(PurchaseCode);
        // Only a code that passes its own IsValid check replaces the purchase code in settings; an
        // invalid one also turns off both activation modes, so neither stays selected.
        IsValidPurchaseCode = purchaseCode.IsValid();

        if (IsValidPurchaseCode)
        {
            _licenseSettings.PurchaseCode = purchaseCode;
        }
        else
        {
            IsManualActivation = false;
            IsOnlineActivation = false;
        }
    }

    #region Methods

    /// <summary>
    /// As an async void command handler it must handle its own exceptions. The finally block always
    /// sets Progress to 100 and clears IsActivating, whether activation succeeded, failed or
    /// returned early.
    /// </summary>
    private async void OnActivate()
    {
        try
        {
            // 0: Start
            this.Progress = ProgressStart;
            this.IsActivating = true;

            // Check Internet Connectivity
            if (IsOnlineActivation)
            {
                this.ActivationStatus = "Checking internet connection...";
                var isConnected = await CheckInternetConnectivityAsync();
                // Only online mode checks connectivity; with no connection it shows the failure
                // message and returns before any key request is built, and the finally block still
                // sets Progress to 100.
                if (!isConnected)
                {
                    string msg = StringResources.LicenseActivation_Failed + " No internet connection. Please check your connection and try again.";
                    this.ActivationStatus = msg;
                    ErrorLogService.Warn(GetType(), "Online activation aborted: no internet connection detected.", nameof(OnActivate));
                    OnMessageBoxRequest(msg);
                    return;
                }
                this.Progress = ProgressConnectivityChecked;
            }

            // Both modes reach this point: the request is packed the same way as in
            // OnManualActivation and sent to the server by GetLicenseKey even when online mode is
            // off.
            this.ActivationStatus = StringResources.LicenseActivation_PackageStatus;
            // Machine Key
            var exMachineKey = ru.MachineSettings.MachineKey.Export(CngKeyBlobFormat.EccPublicBlob);

            // Purchase Code
            var purchaseCode = new PurchaseCode(PurchaseCode);

            var keyRequest = new Packer();
            this.KeyRequest = keyRequest.PackRequest(exMachineKey, purchaseCode, ru.ProductCode);

            // 1: Machine key generated and packaged with P.C. 
            this.Progress = ProgressKeyGenerated;

            // Contact Server
             _cancelTokenSource = new CancellationTokenSource();
            // A new token source for each attempt lets OnCancel abort the request in flight;
            // GetLicenseKey handles its own cancellation and errors, so this catch mostly sees
            // failures from key export and packing.
            await this.GetLicenseKey(this.KeyRequest, _cancelTokenSource.Token);
        }
        catch (Exception ex)
        {
            this.ActivationStatus = StringResources.LicenseActivation_Failed + " " + ex.Message;
            ErrorLogService.Fatal(GetType(), "Error while requesting license online", ex, nameof(OnActivate));
            var exceptionViewModel = new ExceptionWindowViewModel(ex);
            ExceptionWindowDialog.ShowDialog(exceptionViewModel);
        }
        finally
        {
            this.Progress = ProgressComplete;

            // Reset
            this.IsActivating = false;
        }
    }

    /// <summary>
    /// Check Internet connectivity quickly using NetworkInterface, then verify with a lightweight HTTP GET
    /// to a public connectivity test endpoint with a short timeout.
    /// </summary>
    private static async Task<bool> CheckInternetConnectivityAsync()
    {
        // Quick check: if no network interface is up, no point in trying
        if (!System.Net.NetworkInformation.NetworkInterface.GetIsNetworkAvailable())
        {
            return false;
        }

        try
        {
            // A five-second timeout limits the wait; any exception, including the timeout, is
            // reported as no connection.
            using var client = new System.Net.Http.HttpClient { Timeout = TimeSpan.FromSeconds(5) };
            // Use a lightweight request that won't do actual work on the server
            using var response = await client.GetAsync("http://www.msftconnecttest.com/connecttest.txt", System.Net.Http.HttpCompletionOption.ResponseHeadersRead);
            // Reading only the headers is enough, since the check needs just the status code.
            return response.IsSuccessStatusCode;
        }
        catch
        {
            return false;
        }
    }

    /// <summary>
    /// Cancels any pending server request and resets the busy flags at once; the request itself
    /// ends in GetLicenseKey's cancellation branch.
    /// </summary>
    private void OnCancel()
    {
        // Send cancellation request
        _cancelTokenSource?.Cancel();

        this.IsActivating = false;
        this.CanCancel = false;
    }

    /// <summary>
    /// Switching to online mode clears IsActivating and leaves KeyRequest as it was; the request is
    /// packed when OnActivate runs.
    /// </summary>
    private void OnOnlineActivation()
    {
        this.IsManualActivation = false;
        this.IsOnlineActivation = true;
        this.IsActivating = false;
    }

    /// <summary>
    /// Builds the same key request as OnActivate without contacting a server, so the copy and save
    /// commands have text to work with.
    /// </summary>
    private void OnManualActivation()
    {
        this.IsOnlineActivation = false;
        this.IsManualActivation = true;

        // Machine Key
        var exMachineKey = ru.MachineSettings.MachineKey.Export(CngKeyBlobFormat.EccPublicBlob);

        // Purchase Code
        var purchaseCode = new PurchaseCode(PurchaseCode);

        // Package
        var keyRequest = new Packer();
        this.KeyRequest = keyRequest.PackRequest(exMachineKey, purchaseCode, ru.ProductCode);
    }

    private void OnCopyRequest()
    {
        try
        {
            Clipboard.SetText(this.KeyRequest);
        }
        catch (Exception ex)
        {
            ErrorLogService.Fatal(GetType(), "Error while copying license request to clipboard", ex, nameof(OnCopyRequest));
            var exceptionViewModel = new ExceptionWindowViewModel(ex);
            ExceptionWindowDialog.ShowDialog(exceptionViewModel);
        }
    }

    private void OnPasteKey()
    {
        try
        {
            // Goes through the LicenseKey setter, so pasted text is validated and, if it unpacks,
            // stored at once.
            LicenseKey = Clipboard.GetText();
        }
        catch (Exception ex)
        {
            ErrorLogService.Fatal(GetType(), "Error while pasting license key from clipboard", ex, nameof(OnPasteKey));
            var exceptionViewModel = new ExceptionWindowViewModel(ex);
            ExceptionWindowDialog.ShowDialog(exceptionViewModel);
        }
    }

    private void OnOpenKey()
    {
        try
        {
            var dlg = new OpenFileDialog
            {
                Title = StringResources.OpenLicenseFileTitle,
                DefaultExt = ".landlic",
                Filter = $"{StringResources.LicenseFilter} (.landlic)|*.landlic",
                InitialDirectory = Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments)
            };
            
            // Show open dialog
            var result = dlg.ShowDialog();

            // Check for valid file
            if (result != true || !System.IO.File.Exists(dlg.FileName))
            {
                // A cancelled dialog or a missing file leaves the current key unchanged.
                return;
            }

            // Read license file
            LicenseKey = System.IO.File.ReadAllText(dlg.FileName);

        }
        catch (Exception ex)
        {
            ErrorLogService.Fatal(GetType(), "Error while opening license key file", ex, nameof(OnOpenKey));
            var exceptionViewModel = new ExceptionWindowViewModel(ex);
            ExceptionWindowDialog.ShowDialog(exceptionViewModel);
        }
    }

    private void OnSaveRequest()
    {
        try
        {
            var dlg = new SaveFileDialog
            {
                Title = StringResources.SaveLicenseRequestFileTitle,
                DefaultExt = ".landreq",
                Filter = $"{StringResources.LicenseRequestFilter} (.landreq)|*.landreq",
                InitialDirectory = Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments)
            };

            // Show save dialog
            var result = dlg.ShowDialog();

            // Writes only when the dialog is confirmed; the file holds the KeyRequest text last
            // built by either activation path.
            if (result == true)
            {
                System.IO.File.WriteAllText(dlg.FileName, this.KeyRequest);
            }
        }
        catch (Exception ex)
        {
            ErrorLogService.Fatal(GetType(), "Error while writing license request file", ex, nameof(OnSaveRequest));
            var exceptionViewModel = new ExceptionWindowViewModel(ex);
            ExceptionWindowDialog.ShowDialog(exceptionViewModel);
        }
    }

    #endregion

    private async Task GetLicenseKey(string activationKey, CancellationToken cancellationToken)
    {
        using HttpClient client = new HttpClient();

        try
        {
            // Cancelling is enabled only while the request runs; the finally block turns it off
            // again.
            this.CanCancel = true;

            // Connect to server
            client.BaseAddress = new Uri("https://activate.licensing.example/");
            
            // Add an Accept header for JSON format.
            client.DefaultRequestHeaders.Accept.Clear();
            client.DefaultRequestHeaders.Accept.Add(
                new MediaTypeWithQualityHeaderValue("application/json"));

            // Activation status: sent
            this.Progress = ProgressServerContacted;
            this.ActivationStatus = StringResources.LicenseActivation_ContactingServer;
            
            // The packed request goes straight into the URL path of a GET request, and the token
            // lets OnCancel abort it.
            string contentKey = @"https://activate.licensing.example/api/v1/ActivateLicense/" + activationKey;
            
            HttpResponseMessage response = await client.GetAsync(contentKey,cancellationToken);
            // Only a success status leads to reading a key; any other status is shown in
            // ActivationStatus and logged as a warning, without the exception dialog.
            if (response.IsSuccessStatusCode)
            {
                // Activation status: success
                this.Progress = ProgressLicenseReceived;
                this.ActivationStatus = StringResources.LicenseActivation_ReadingLicence;

                var responseMessage = await response.Content.ReadAsStringAsync();
                // The body is read as text and every double quote is removed, so a JSON string
                // body such as "ABC" yields ABC.
                var licenseKeyString = responseMessage.Replace("\"", "");
                // Assigning the property validates and stores the key, and the IsValidKey check
                // below reads that result.
                LicenseKey = licenseKeyString;

                if (this.IsValidKey)
                {
                    ActivationStatus = StringResources.LicenseActivation_Success;
                }
                else
                {
                    ActivationStatus = StringResources.LicenseActivation_Failed + " " + StringResources.LicenseActivation_InvalidKey;
                }
            }
            else
            {
                // Activation status: response error
                this.ActivationStatus = $"{StringResources.LicenseActivation_Failed} {response.StatusCode}";
                ErrorLogService.Warn(GetType(), $"License activation failed with status code: {response.StatusCode}", nameof(GetLicenseKey));
            }
        }
        catch (OperationCanceledException)
        {
            // Reached when OnCancel fires the token during the request; it only sets a status and
            // logs at info level.
            this.ActivationStatus = "Activation cancelled";
            ErrorLogService.Info(GetType(), "License activation cancelled by user", nameof(GetLicenseKey));
            // User cancelled, don't show error
            return;
        }
        catch (Exception ex)
        {
            // Activation status: exception
            this.ActivationStatus = StringResources.LicenseActivation_Failed + " " + ex.Message;
            ErrorLogService.Fatal(GetType(), "Error while requesting license online request", ex, nameof(GetLicenseKey));
            var exceptionViewModel = new ExceptionWindowViewModel(ex);
            ExceptionWindowDialog.ShowDialog(exceptionViewModel);
        }
        finally
        {
            // Reset
            this.CanCancel = false;
            // Runs on every exit, including the early return after cancellation.
            this.IsActivating = false;
        }
    }

    private bool _disposed;

    public override void Dispose()
    {
        // Repeated calls return at once; the token source is disposed and cleared before the base
        // class is disposed.
        if (_disposed)
        {
            return; 
        } 
        _disposed = true; 
        _cancelTokenSource?.Dispose();
        _cancelTokenSource = null;

        base.Dispose();
    }
    
}
