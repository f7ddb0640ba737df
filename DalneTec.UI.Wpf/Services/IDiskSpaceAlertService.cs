using System;
using Dispatcher = System.Windows.Threading.Dispatcher;

namespace DalneTec.UI.Wpf.Services;

/// <summary>
/// Checks to see if the system is running low on disk space.
/// </summary>
public interface IDiskSpaceAlertService : IDisposable
{
    /// <summary>
    /// Start checking the available disk space
    /// </summary>
    void Initialize();

    /// <summary>
    /// Users don't want to see popup alert anymore this running session.
    /// </summary>
    void CloseReminderAlerts();
}
