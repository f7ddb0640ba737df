/*
 * Encodes raw RGB32 frames into H.264 and sends them as RTP to a local UDP port by running ffmpeg
 * as a child process fed through standard input. CreateRtpStream picks an encoder, preferring ones
 * that ffmpeg lists and that survive a one-second trial run, falls back to the last list entry
 * otherwise, and returns an unstarted compressor. Callers then call StartProcess, push frames with
 * WriteToStream, and finish with Dispose, which closes the input so ffmpeg can flush and exit
 * before it is waited on. A lock guards the process and its input stream across these calls.
 */
using System.Diagnostics;
using System.Globalization;

namespace DalneTec.Streaming.Processors
{
    public class FfmpegCompressor : IDisposable
    {
        private const string FFMPEG_PATH = "ffmpeg.exe";
        /// <summary>
        /// Order is preference: index 0 is tried first, and the last entry is the fallback used
        /// when hardware acceleration is off or every probe fails.
        /// </summary>
        private static readonly string[] EncoderList = { "h264_nvenc", "h264_qsv", "libx264" };
        /// <summary>
        /// Cached output of ffmpeg -encoders, shared across instances; empty means not yet queried.
        /// </summary>
        private static  string _encoderSupport = "";

        private readonly object _ffmpegLockObject = new object();
        private readonly string _ffmpegPath;
        private readonly Process _ffmpegProcess;
        /// <summary>
        /// Null until StartProcess runs; WriteToStream silently drops frames while it is null.
        /// </summary>
        private Stream _procInStream;
        private bool _disposed;

        /// <summary>
        /// Only configures the process; nothing runs until StartProcess.
        /// </summary>
        private FfmpegCompressor(string cmdlineParams)
        {
            _ffmpegPath = FFMPEG_PATH;

            var processStartInfo = new ProcessStartInfo
            {
                FileName = _ffmpegPath,
                Arguments = cmdlineParams,
                UseShellExecute = false,
                CreateNoWindow = true,
                RedirectStandardInput = true
            };

            lock (_ffmpegLockObject)
            {
                _ffmpegProcess = new Process
                {
                    StartInfo = processStartInfo
                };
            }
        }

        public bool HasProcessExited => _ffmpegProcess == null || _ffmpegProcess.HasExited;

        public static FfmpegCompressor CreateRtpStream(double streamFrameRate, int videoWidth, int videoHeight,
            int port, bool isHardwareAccelerationDisabled)
        {
            if (isHardwareAccelerationDisabled)
            {
                var commandLine = GenerateCommandLines(streamFrameRate, videoWidth, videoHeight, port, EncoderList.Length - 1);

                return new FfmpegCompressor(commandLine);
            }

            for (var index = 0; index < EncoderList.Length; index++)
            {
                if(CheckEncoder(index))
                {
                    var processStartInfo = new ProcessStartInfo
                    {
                        FileName = FFMPEG_PATH,
                        Arguments = GenerateCommandLines(streamFrameRate, videoWidth, videoHeight, port, index),
                        UseShellExecute = false,
                        CreateNoWindow = true,
                        RedirectStandardInput = true
                    };

                    using (var process = new Process())
                    {
                        process.StartInfo = processStartInfo;

                        process.Start();

                        // An ffmpeg that exits within one second is taken as unable to use this
                        // encoder, so the next one is tried.
                        if (process.WaitForExit(1000))
                            continue;

                        // The trial is still running, so the encoder is accepted; closing stdin
                        // ends its input so ffmpeg can finish and the wait below returns.
                        process.StandardInput.Close();
                        process.StandardInput.Dispose();
                        process.WaitForExit();

                        var commandLine = GenerateCommandLines(streamFrameRate, videoWidth, videoHeight, port, index);

                        return new FfmpegCompressor(commandLine);
                    }
                }
            }

            var cmdLine = GenerateCommandLines(streamFrameRate, videoWidth, videoHeight, port, EncoderList.Length - 1);

            return new FfmpegCompressor(cmdLine);
        }

        /// <summary>
        ///     Generates FFmpeg command-line arguments for RTP output with the given encoder.
        /// </summary>
        /// <remarks>
        ///     Returns a command suitable for RTP/H.264 with a capped bitrate (between 1 and 30 Mbps),
        ///     a small buffer, and a GOP of ten times the frame rate.
        /// </remarks>
        /// <param name="streamFrameRate">Capture frame rate (fps). Non-integer rates are supported (e.g., 29.97).</param>
        /// <param name="videoWidth">Capture width</param>
        /// <param name="videoHeight">Capture height.</param>
        /// <param name="port">Destination UDP port for RTP (payload type 96).</param>
        /// <param name="encoderId">Index of the encoder in the encoder list.</param>
        /// <returns>Single-line argument string for <see cref="Process.Start()" />.</returns>
        private static string GenerateCommandLines(double streamFrameRate, int videoWidth, int videoHeight, int port, int encoderId)
        {
            // Caps bitrate at a quarter bit per pixel per frame: 30 fps at 1920x1080 gives
            // 30*1080*1920*0.25/1000000 = 15.55, truncated to 15 Mbps, then clamped to the 1 to 30
            // range.
            var maxMbps = (int)(streamFrameRate * videoHeight * videoWidth * 0.25 / 1000000);

            maxMbps = Math.Clamp(maxMbps, 1, 30);

            // A key frame every ten seconds of video: 29.97 fps gives ceiling(299.7) = 300 frames.
            var gop = (int)Math.Ceiling(streamFrameRate * 10.0);

            var encoderName = EncoderList[encoderId];
            // Invariant culture keeps the decimal point, so 29.97 never becomes 29,97 on the
            // command line.
            var rate = streamFrameRate.ToString(CultureInfo.InvariantCulture);

            // The input "-" makes ffmpeg read frames from standard input, which WriteToStream
            // feeds.
            var inputCommand = $"-f rawvideo -pix_fmt rgb32 -s " +
                               $"{videoWidth}x{videoHeight} -r {rate} -i -";

            var ffmpegCommandLine = $" -an {GetPxFormatString(encoderName)} -c:v {encoderName} {GetEncoderCommand(encoderName)}" +
                                    $" -r {rate} -maxrate {maxMbps}M -bufsize 4M -g {gop}" +
                                    $" -f rtp -payload_type 96 -pkt_size 1400 rtp://127.0.0.1:{port}";

            return inputCommand + " " + ffmpegCommandLine;
        }

        /// <summary>
        /// QSV uploads frames to the hardware device as NV12; the other encoders get yuv420p frames
        /// in software.
        /// </summary>
        private static string GetPxFormatString(string encoderName) =>
            encoderName switch
            {
                "h264_qsv" => "-init_hw_device qsv=hw -filter_hw_device hw -vf format=nv12,hwupload=extra_hw_frames=32",
                _ => "-pix_fmt yuv420p"
            };

        /// <summary>
        /// Every variant turns off B-frames with -bf 0; unknown names fall back to the libx264
        /// options.
        /// </summary>
        private static string GetEncoderCommand(string encoderName) =>
            encoderName switch
            {
                "libx264" => "-preset veryfast -tune zerolatency -x264-params repeat-headers=1 -bf 0",
                "h264_nvenc" => "-preset ll -tune ull -rc cbr -bf 0",
                "h264_qsv" => "-preset veryfast -look_ahead 0 -bf 0",
                _ => "-preset veryfast -tune zerolatency -x264-params repeat-headers=1 -bf 0"
            };

        /// <summary>
        /// Substring match against the encoder listing; the first call runs ffmpeg once and later
        /// calls reuse the cached text.
        /// </summary>
        private static bool CheckEncoder(int index)
        {
            if (String.IsNullOrEmpty(_encoderSupport))
            {
                var startInfo = new ProcessStartInfo
                {
                    FileName = FFMPEG_PATH,
                    Arguments = "-hide_banner -encoders",
                    RedirectStandardOutput = true,
                    UseShellExecute = false,
                    CreateNoWindow = true
                };

                using (var ffmpegProcess = Process.Start(startInfo))
                {
                    var message = ffmpegProcess.StandardOutput.ReadToEnd();
                    ffmpegProcess.WaitForExit();
                    _encoderSupport = message + ffmpegProcess.StandardOutput.ReadToEnd();
                }
            }

            return _encoderSupport.Contains(EncoderList[index]);
        }

        /// <summary>
        /// Must run before any frames are written; it starts ffmpeg and exposes its stdin as the
        /// raw base stream for binary frame data.
        /// </summary>
        public void StartProcess()
        {
            lock (_ffmpegLockObject)
            {
                if (_ffmpegProcess is null)
                {
                    return;
                }

                _ffmpegProcess.Start();

                _procInStream = _ffmpegProcess.StandardInput.BaseStream;
            }
        }

        /// <summary>
        /// Writes under the same lock as StartProcess and Dispose, so a write cannot interleave
        /// with the stream being set up or closed by Dispose.
        /// </summary>
        public void WriteToStream(byte[] buffer, int offset, int count)
        {
            lock (_ffmpegLockObject)
            {
                if (_procInStream is null)
                {
                    return;
                }

                _procInStream.Write(buffer, offset, count);
            }
        }

        public void CloseStream()
        {
            if (_procInStream is null)
            {
                return;
            }

            _procInStream.Close();
            _procInStream.Dispose();
        }

        public void Dispose()
        {
            if (_disposed)
            {
                return;
            }

            _disposed = true;

            lock (_ffmpegLockObject)
            {
                if (_ffmpegProcess is not null && !_ffmpegProcess.HasExited)
                {
                    // Closing stdin signals end of input, letting ffmpeg flush and exit so
                    // WaitForExit below returns.
                    CloseStream();

                    _ffmpegProcess.WaitForExit();

                    _ffmpegProcess.Close();
                }

                _ffmpegProcess.Dispose();
            }
        }
    }
}
