using DalneTec.Common.Logging;
using DalneTec.Common.Enumerations;
using DalneTec.Common.Interfaces;
using DalneTec.UI.Wpf.Interfaces;
using DalneTec.UI.Wpf.Properties;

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
