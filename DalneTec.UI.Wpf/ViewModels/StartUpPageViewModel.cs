/*
 * Supplies the startup page's licence text and application name, both set once in the constructor,
 * and each setter raises a property change so bound views refresh.
 */
using DalneTec.Common.Licensing;
using DalneTec.UI.Wpf.Resources;
using System.Windows;

namespace DalneTec.UI.Wpf.ViewModels;

public class StartUpPageViewModel : MessageViewModel
{
    private string _licencedFeatures;

    private string _applicationName;

    public string LicencedFeatures
    {
        get
        {
            return _licencedFeatures;
        }
        set
        {
            _licencedFeatures = value;
            RaisePropertyChanged("LicencedFeatures");
        }
    }

    public string ApplicationName
    {
        get
        {
            return _applicationName;
        }
        set
        {
            _applicationName = value;
            RaisePropertyChanged("ApplicationName");
        }
    }

    public StartUpPageViewModel(LicenseInfo licenseInfo)
    {
        LicencedFeatures = BuildLicenseText(licenseInfo);
        // Read from the application resources under "ApplicationName"; a non-string resource makes
        // the cast throw.
        ApplicationName = (string)Application.Current.Resources["ApplicationName"];
    }

    /// <summary>
    /// No licence gives the trial text; a positive device count gives the count and the licensed
    /// devices text, such as "3 " plus that text; zero or fewer gives an empty string.
    /// </summary>
    private string BuildLicenseText(LicenseInfo licenseInfo)
    {
        if (licenseInfo == null)
        {
            return StringResources.Startup_TrialLicence;
        }
        if (licenseInfo.DeviceCount > 0)
        {
            return $"{licenseInfo.DeviceCount} {StringResources.Startup_LicensedDevices}";
        }
        return string.Empty;
    }
}
