/*
 * Kinds of change for a trigger process; Add, Remove and Change take the values 0, 1 and 2 in
 * declaration order.
 */
using DalneTec.Common;
using DalneTec.Tags;
using DalneTec.Common.Enumerations;
using DalneTec.DataLoggers;
using NLog;
using NCalc;
using DalneTec.Devices.Api.Level2;
using DalneTec.Devices.Api;
using DalneTec.Devices.Api.Level1;
using DalneTec.Common.Imaging;

namespace DalneTec.Processors.Triggers
{
    public enum TriggerProcessChangeType { Add, Remove, Change }
}
