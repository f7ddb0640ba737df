using DalneTec.Common;
using DalneTec.Common.Settings.Logging;
using DalneTec.Tags;
using DalneTec.Processors.Logger;
using DalneTec.Devices.Api.Level2;
using DalneTec.Common.Settings.TagSetting;

namespace DalneTec.Processors.Logging
{
    /// <summary>
    /// Kind of change reported for a logging process.
    /// </summary>
    public enum ProcessChangeType { Add, Remove, Change }
}
