/*
 * Polls every video server on a background task and turns each active alarm into a TagId, so
 * logging runs only while some alarm should be logged. The task gets a snapshot of the servers,
 * reads each one's current frame, and checks the ambient alarm, the frame alarm and the alarm of
 * each ROI against ShouldLogAlarm. The tags it collects replace the base class's tag list. Logging
 * is then started or stopped, and the loop waits half a second before the next pass. Dispose
 * cancels the token, which ends the loop and stops logging a last time.
 */
using DalneTec.Common;
using DalneTec.Common.Imaging;
using DalneTec.Common.Logging;
using DalneTec.Common.Roi;
using DalneTec.Common.Settings;
using DalneTec.Devices.Api;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace DalneTec.Processors.Logging;

public class AlarmLogProcess : LogProcessBase
{
    private CancellationTokenSource _updateCTS;
    private VideoService _videoService;
    public AlarmLogProcess(LogSettings logSettings) : base(logSettings)
    {
        _videoService = CommonServiceLocator.ServiceLocator.Current.GetInstance<VideoService>();
        _updateCTS = new CancellationTokenSource();
        var cancellationToken = _updateCTS.Token;
        // The polling loop blocks its thread in WaitOne between passes, so the task is created
        // LongRunning. This gives it its own thread instead of holding a pool thread.
        var newTask = new Task(() => { UpdateAlarmState(cancellationToken); }, cancellationToken, TaskCreationOptions.LongRunning);
        newTask.Start();
    }

    public void UpdateAlarmState(CancellationToken token)
    {
        while (!token.IsCancellationRequested)
        {
            // Both the server list here and the ROI list below are copied with ToList, so each
            // pass walks a fixed snapshot.
            var cams = _videoService.VideoServers.ToList();
            var tags = new System.Collections.Generic.List<TagId>();
            foreach (var cam in cams)
            {
                if (token.IsCancellationRequested)
                    break;
                var name = cam.Name;
                var frame = cam.GetImageFrame();
                if (frame != null)
                {
                    if (ShouldLogAlarm(frame.AmbientAlarm.Status))
                        tags.Add(new TagId(name, $"Ambient{frame.AmbientAlarm.Status}"));
                    if (ShouldLogAlarm(frame.MetaData.Alarm.Status))
                        tags.Add(new TagId(name, $"Frame{frame.MetaData.Alarm.Parameter}"));
                    foreach (var roi in cam.RoiConfiguration.Rois.ToList())
                    {
                        // Every ROI's MetaData must be a FrameMetaData, or this cast throws an
                        // InvalidCastException and ends the polling task.
                        if (ShouldLogAlarm(((FrameMetaData)roi.MetaData).Alarm.Status))
                            tags.Add(new TagId(name, $"{roi.Name}{((FrameMetaData)roi.MetaData).Alarm.Parameter}"));
                    }
                }
            }
            // A fresh list is assigned on each pass rather than the old one being mutated. An
            // alarm that has cleared therefore drops out of _tagIDs on the next pass.
            _tagIDs = tags;
            if (token.IsCancellationRequested)
                break;
            if (_tagIDs.Count > 0)
                StartLogging();
            else StopLogging();
            // WaitOne returns as soon as the token is cancelled, so Dispose does not wait out the
            // 500 ms before the loop exits.
            token.WaitHandle.WaitOne(500);
        }
        StopLogging();
    }



    //just in case, Dispose is called by library not by user
    public override void Dispose()
    {
        // Cancelling only signals the loop. The final StopLogging runs on the polling thread once
        // it leaves the while loop.
        _updateCTS?.Cancel();
        base.Dispose();
    }
}
