/*
 * Kinds of change reported for a logging process: added, removed or changed.
 */
using DalneTec.Common;
using DalneTec.Tags;
using DalneTec.Devices.Api.Level2;

namespace DalneTec.Processors.Logging
{
    public enum ProcessChangeType { Add, Remove, Change }
}
