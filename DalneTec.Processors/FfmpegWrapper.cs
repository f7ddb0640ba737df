/*
 * Starts an ffmpeg process that reads raw rgb32 frames from its standard input and encodes them
 * with libx264. The output is either an RTMP stream or a video file. The factories only build the
 * command line and an unstarted Process. The caller then calls StartProcess, writes frame bytes
 * with WriteToStream, calls CloseStream to signal end of input, and finally calls Dispose. Dispose
 * kills the process if it is still running.
 */
using DalneTec.Common.Enumerations;
using System;
using System.Diagnostics;
using System.Globalization;
using System.IO;

namespace DalneTec.Processors
{
    public class FfmpegWrapper : IDisposable
    {
        /// <summary>
        /// Relative name, so the executable is found through the working directory or the system
        /// path.
        /// </summary>
        private const string FFMPEG_PATH = "ffmpeg.exe";

        private readonly string _ffmpegPath;
        private Process _ffmpegProcess;
        private Stream _procInStream;
        private readonly object _ffmpegLockObject = new object();

        private FfmpegWrapper(string cmdlineParams)
        {
            _ffmpegPath = FFMPEG_PATH;

            ProcessStartInfo _ffmpegProcessInfo = new ProcessStartInfo
            {
                FileName = _ffmpegPath,
                Arguments = cmdlineParams,
                UseShellExecute = false,
                CreateNoWindow = true,
                RedirectStandardInput = true, 
            };

            lock (_ffmpegLockObject)
            {
                _ffmpegProcess = new Process { StartInfo = _ffmpegProcessInfo };
            }
        }

        /// <summary>
        /// Also true after Dispose, when the process has been released.
        /// </summary>
        public bool HasProcessExited => _ffmpegProcess == null || _ffmpegProcess.HasExited;

        public static FfmpegWrapper CreateStream(int streamFrameRate, int videoWidth, int videoHeight, bool isListenMode, string rtmpClient)
        {
            // "-i -" in the command line makes ffmpeg read frames of the given size and pixel
            // format from standard input.
            var inputSettings = $"-f rawvideo -pix_fmt rgb32";
            
            var outputSettings = $"-vcodec libx264 -tune zerolatency -bufsize 3000k -crf 28 -x264opts keyint=5 -preset ultrafast";
            string ffmpegparams = $"-framerate {streamFrameRate} {inputSettings} -video_size {videoWidth}x{videoHeight} -i - ";
            ffmpegparams += $"{outputSettings} -r {streamFrameRate} ";

            if (isListenMode)
            {
                // In listen mode, ffmpeg acts as the RTMP server on port 1935 and waits for a
                // player to connect.
                ffmpegparams += $"-listen 1 -f flv rtmp://0.0.0.0:1935/live/app -rtmp_buffer 1000 -rtmp_live live";
            }
            else
            {
                // Double quotes are stripped so the URL cannot end the quoted argument early.
                ffmpegparams += $"-f flv \"{rtmpClient?.Replace("\"", "")}\" -rtmp_buffer 1000 -rtmp_live live";
            }

            return new FfmpegWrapper(ffmpegparams);
        }

        public static FfmpegWrapper CreateFile(
            double frameRate,
            int videoWidth, int videoHeight,
            VideoFormat fileType, string filePath
        )
        {
            // The invariant culture keeps a decimal point in the frame rate, for example "29.97",
            // whatever the system culture.
            var inputSettings = $"-f rawvideo -pix_fmt rgb32 -framerate {frameRate.ToString(CultureInfo.InvariantCulture)}";
            var outputSettings = $"-map 0 -f {fileType} " +
                $" -profile:v baseline " +
                $"-vcodec libx264  -pix_fmt yuv420p -crf 20 -x264opts keyint=250 -preset fast " +
                $"-y \"{filePath?.Replace("\"", "")}\"";

            return new FfmpegWrapper(
                $"{inputSettings} -video_size {videoWidth}x{videoHeight} -i - " +
                $"{outputSettings}"
            );
        }

        public void StartProcess()
        {
            // Does nothing after Dispose.
            if (_ffmpegProcess == null) return;

            _ffmpegProcess.Start();
            // Frames are written to the raw base stream, so binary data does not pass through a
            // text encoder.
            _procInStream = _ffmpegProcess.StandardInput.BaseStream;
        }

        public void WriteToStream(byte[] buffer, int offset, int count)
        {
            // Before StartProcess, or after Dispose, the stream is null and written data is
            // dropped.
            _procInStream?.Write(buffer, offset, count);
        }

        public void CloseStream()
        {
            if (_procInStream == null) return;

            _procInStream.Flush();
            // Closing standard input tells ffmpeg the input is finished, so it can finalize its
            // output.
            _procInStream.Close();
        }

        public void Dispose()
        {
            if (_ffmpegProcess == null) return;

            // A process that has not exited is killed rather than waited for, so an unfinished
            // output may be cut off.
            if (!_ffmpegProcess.HasExited)
                _ffmpegProcess.Kill();

            _ffmpegProcess.Dispose();
            _ffmpegProcess = null;
        }
    }
}
