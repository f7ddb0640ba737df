/*
 * An NLog target that passes each event it receives to LogReceived subscribers, after the base
 * target's own write handling.
 */
using System;
using NLog.Common;
using NLog.Targets;

namespace DalneTec.Common;

public class ErrorLogViewerTarget : Target
{
    public event Action<AsyncLogEventInfo> LogReceived;

    protected override void Write(AsyncLogEventInfo logEvent)
    {
        base.Write(logEvent);

        if (LogReceived != null)
        {
            LogReceived(logEvent);
        }
    }
}
