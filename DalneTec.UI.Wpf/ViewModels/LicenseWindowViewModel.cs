/*
 * Builds the bindable license summary for the license window: the product name, the entry
 * assembly's file version, the license status, the licensed extensions and the device count. The
 * constructor sets the name and version once, then calls UpdateLicense. UpdateLicense unpacks the
 * stored license key against the machine key and turns the outcome (a valid license, an invalid
 * key, or no key) into the Status, Extensions and DeviceCount properties. The activate command
 * shows an activation dialog, passes the entered settings to the activation service and, when the
 * service reports success, calls UpdateLicense again so the window shows the new license.
 */
using System;
using System.Reflection;
using System.Text;
using System.Windows.Input;

using Prism.Commands;

using DalneTec.Common;
using DalneTec.Common.Licensing;
using Licensing = DalneTec.Common.Licensing;

namespace DalneTec.UI.Wpf.ViewModels
{
    public class LicenseWindowViewModel : MessageViewModel
    {

        public LicenseWindowViewModel()
        {
            ActivateLicenseCommand = new DelegateCommand(OnActivateLicense);
            Name = ru.ProductCode.ToFriendlyString();

            // Reads the entry assembly's AssemblyFileVersion attribute. If the attribute is
            // absent, the null-conditional yields null and Version falls back to "Unknown".
            var attribute = (AssemblyFileVersionAttribute)Attribute.GetCustomAttribute(Assembly.GetEntryAssembly(), typeof(AssemblyFileVersionAttribute));
            Version = attribute?.Version ?? "Unknown";

            // Runs last, so the license properties are filled after Name and Version. A valid
            // license may already raise the restart message from here.
            UpdateLicense();
        }

        public ICommand ActivateLicenseCommand { get; private set; }

        /// <summary>
        /// Both dialog services are assigned from outside and are used only by OnActivateLicense.
        /// ExceptionWindowDialog is also handed on to the activation view model.
        /// </summary>
        public IDialogService LicenseActivationDialog { get; set; }
        public IDialogService ExceptionWindowDialog { get; set; }

        private string _name;
        /// <summary>
        /// Like the other setters below, this one raises PropertyChanged on every assignment, even
        /// when the value is unchanged.
        /// </summary>
        public string Name
        {
            get { return _name; }
            set
            {
                _name = value;
                RaisePropertyChanged("Name");
            }
        }

        private string _version;
        public string Version
        {
            get { return _version; }
            set
            {
                _version = value;
                RaisePropertyChanged("Version");
            }
        }

        private string _status;
        public string Status
        {
            get { return _status; }
            set
            {
                _status = value;
                RaisePropertyChanged("Status");
            }
        }

        private string _extensions;
        public string Extensions
        {
            get { return _extensions; }
            set
            {
                _extensions = value;
                RaisePropertyChanged("Extensions");
            }
        }

        private int _deviceCount;
        public int DeviceCount
        {
            get { return _deviceCount; }
            set
            {
                _deviceCount = value;
                RaisePropertyChanged("DeviceCount" );
            }
        }

        /// <summary>
        /// Has three outcomes. A blank or whitespace key leaves licenseInfo null and falls through
        /// to the no-license branch. A key that fails to unpack sets the invalid-license texts and
        /// returns early. A key that unpacks sets the valid status, the extensions and the device
        /// count.
        /// </summary>
        public void UpdateLicense()
        {
            Licensing.LicenseInfo licenseInfo = null;
            var licenseKey = ru.LicenseSettings.LicenseKey;

            if( !string.IsNullOrWhiteSpace( licenseKey ) )
            {
                try
                {
                    // Only InvalidLicenseException is handled here. Any other exception propagates
                    // to the caller, and when the caller is OnActivateLicense its catch block logs
                    // and shows it.
                    licenseInfo = new Unpacker( ru.ProductCode ).Unpack( ru.MachineSettings.MachineKey, licenseKey );
                }
                catch( Licensing.InvalidLicenseException )
                {
                    Status = Resources.StringResources.LicenseWindow_InvalidLicense;
                    Extensions = Resources.StringResources.LicenseWindow_NoExtensions;
                    DeviceCount = 0;
                    // The early return keeps the no-license branch below from overwriting the
                    // invalid-license status.
                    return;
                }
            }

            if( licenseInfo != null )
            {

                Status = Resources.StringResources.LicenseWindow_ValidLicense;
                // An ExpiryDay of zero or less counts as no expiry, so no date is appended.
                // Otherwise the date is formatted with "d", the short date pattern of the current
                // culture.
                if( licenseInfo.ExpiryDay > 0 )
                {
                    Status += $" ({Resources.StringResources.LicenseWindow_ExpiryDate} {licenseInfo.GetExpiryDate():d})";
                }

                Extensions = ReadExtensions( licenseInfo );
                DeviceCount = licenseInfo.DeviceCount;

                // If features or a special number are licensed, or basic mode is on, inform the user to restart
                if( licenseInfo.Features > 0 || licenseInfo.SpecialNumber > 0 || ru.ApplicationSettings.IsBasicMode )
                {
                    // Raised on every call that finds a valid license with features, a special
                    // number or basic mode, including the call made from the constructor.
                    OnMessageBoxRequest( Resources.StringResources.DisplaySettings_RestartApplication );
                }
            }
            else
            {
                // No license
                Status = Resources.StringResources.LicenseWindow_NoLicense;
                Extensions = Resources.StringResources.LicenseWindow_NoExtensions;
                DeviceCount = 0;
            }
        }

        /// <summary>
        /// Shows the activation dialog and processes the result. Any exception thrown inside,
        /// including one from UpdateLicense, is logged and shown in the exception window.
        /// </summary>
        private void OnActivateLicense()
        {
            try
            {
                using LicenseActivationViewModel activationWindowVM = new LicenseActivationViewModel();
                // The using declaration disposes the activation view model at the end of the try
                // block, after the activation service has read its LicenseSettings.
                activationWindowVM.ExceptionWindowDialog = ExceptionWindowDialog;

                var dialogResult = LicenseActivationDialog.ShowNewDialog( activationWindowVM );
                // Only an explicit true continues. A null or false dialog result leaves the
                // current license display untouched.
                if( dialogResult.HasValue && dialogResult.Value )
                {
                    // OnMessageBoxRequest is passed in so the service can raise messages through
                    // this view model. The bool it returns decides whether the display is
                    // refreshed.
                    var activationResponse = new Services.LicenseActivationService( ru ).ProcessLicenseActivation( activationWindowVM.LicenseSettings, OnMessageBoxRequest );

                    // update license window with new license info if activation successful and dialog is closed with OK
                    if( activationResponse )
                        UpdateLicense();
                }
            }
            catch( Exception exception )
            {
                ErrorLogService.Error( GetType(), "Unable to activate license", exception, "OnActivateLicense" );
                ExceptionWindowViewModel viewModel = new ExceptionWindowViewModel( exception );
                ExceptionWindowDialog.ShowDialog( viewModel );
            }
        }

        /// <summary>
        /// Joins a "ZT" special number and, for the ITP product only, the ImageProFeatures text,
        /// separated by a comma. For example, SpecialNumber 7 on ITP gives "ZT7," followed by the
        /// feature enum text. With SpecialNumber 0 on ITP, only the enum text appears.
        /// </summary>
        private string ReadExtensions( Licensing.LicenseInfo licenseInfo )
        {
            var extensionsBuilder = new StringBuilder();

            if( licenseInfo.SpecialNumber > 0 )
            {
                extensionsBuilder.Append( "ZT" );
                extensionsBuilder.Append( licenseInfo.SpecialNumber );
            }

            if( ru.ProductCode == ProductCode.ITP )
            {
                // The raw Features value is reinterpreted as the ImageProFeatures enum and printed
                // with the "G" general format.
                var itpFeatures = (Licensing.ImageProFeatures)licenseInfo.Features;

                if( extensionsBuilder.Length > 0 )
                {
                    extensionsBuilder.Append( ',' );
                }
                extensionsBuilder.Append( itpFeatures.ToString( "G" ) );
            }

            // An enum's "G" text is never empty, so this fallback applies only to non-ITP products
            // that have no special number.
            if( extensionsBuilder.Length == 0 )
                extensionsBuilder.Append( Resources.StringResources.LicenseWindow_NoExtensions );

            return extensionsBuilder.ToString();
        }
    }
}
