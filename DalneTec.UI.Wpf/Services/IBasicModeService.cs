using DalneTec.Common.Logging;
using DalneTec.Common.Enumerations;
using DalneTec.UI.Wpf.Interfaces;

namespace DalneTec.UI.Wpf.Services;

/// <summary>
/// Implement basic mode which checks if network connections are available
/// </summary>
public interface IBasicModeService
{
    /// <summary>
    /// Enabled simple mode
    /// </summary>
    void EnableBasicMode();
}
