/*
 * Kinds of change for a recording process; Add, Remove and Change take the values 0, 1 and 2.
 */
using DalneTec.Common;
using DalneTec.DataLoggers;
using DalneTec.Tags;
using DalneTec.Common.Roi;
using DalneTec.Common.Imaging;
using System.Collections.Concurrent;
using DalneTec.Devices.Api.Level2;

namespace DalneTec.Processors.Recording
{
    public enum RecordingProcessChangeType { Add, Remove, Change }
}
