using System;
using System.Windows.Controls;
using System.Windows.Threading;
using DalneTec.Common.Logging;
using DalneTec.UI.Wpf.Resources;

namespace DalneTec.UI.Wpf.Services;

/// <summary>
/// Display a reminder message if it's time for calibration
/// </summary>
public interface ICalibrationReminderService : IDisposable
{
    /// <summary>
    /// Start checking to see if calibration is due
    /// </summary>
    void Initialize(int calibrationReminderPeriod);

    /// <summary>
    /// Application is shutting down so uninitialize this service
    /// </summary>
    void Uninitialize();

    /// <summary>
    /// Users want to disable calibration notification reminder until next time the application is restarted.
    /// </summary>
    void CloseReminderAlerts();
}
