using System.Diagnostics;
using DalneTec.Common.Enumerations;
using Xunit;

namespace DalneTec.Processors.Tests;

/// <summary>
/// The recording processes take their frames from a CameraBase, whose device configuration holds a
/// WPF colour; the ffmpeg path that video files are written through is run here.
/// </summary>
public class RecordingTests
{
    [Fact]
    public void FramesWrittenThroughFfmpegMakeAVideoThatFfprobeReads()
    {
        var path = Path.Combine(Directory.CreateTempSubdirectory().FullName, "video.mp4");
        using (var ffmpeg = FfmpegWrapper.CreateFile(5, 16, 8, VideoFormat.Mp4, path))
        {
            ffmpeg.StartProcess();
            var frame = new byte[16 * 8 * 4];
            for (var i = 0; i < 5; i++)
            {
                Array.Fill(frame, (byte)(i * 50));
                ffmpeg.WriteToStream(frame, 0, frame.Length);
            }
            ffmpeg.CloseStream();
            Assert.True(TestLocator.WaitFor(() => ffmpeg.HasProcessExited, 20000));
        }

        using var ffprobe = Process.Start(new ProcessStartInfo("ffprobe",
            $"-v error -show_entries stream=width,height,nb_frames -of csv=p=0 \"{path}\"") { RedirectStandardOutput = true });
        var output = ffprobe!.StandardOutput.ReadToEnd().Trim();
        ffprobe.WaitForExit();
        Assert.Equal("16,8,5", output);
    }
}
