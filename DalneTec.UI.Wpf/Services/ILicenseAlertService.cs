using System;
using System.Windows.Controls;
using System.Windows.Threading;
using DalneTec.Common.Logging;
using DalneTec.UI.Wpf.Resources;

namespace DalneTec.UI.Wpf.Services;

/// <summary>
/// Checks to see if the system is running on trial mode.
/// </summary>
public interface ILicenseAlertService : IDisposable
{
    /// <summary>
    /// Start checking to see if license check is due
    /// </summary>
    void Initialize();

    /// <summary>
    /// Users want to disable license notification alert reminder until next time the application is restarted.
    /// </summary>
    void CloseTrialModeAlerts();
}
