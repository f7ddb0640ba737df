// Stand-in for the TurboJpegWrapper library (a .NET wrapper of libjpeg-turbo); not the vendor's code.
// Only the types and members DalneTec's code uses; JPEG encoding and decoding are handed on to SkiaSharp.
using System.Drawing.Imaging;
using SkiaSharp;

namespace TurboJpegWrapper
{
    public enum TJPixelFormat
    {
        BGRX = 3,
    }

    public enum TJSubsamplingOption
    {
        Chrominance422 = 1,
    }

    [Flags]
    public enum TJFlags
    {
        None = 0,
        NOREALLOC = 1024,
        FASTDCT = 2048,
    }

    /// <summary>
    /// Compresses 32-bit BGRA/BGRX pixel buffers to JPEG.
    /// </summary>
    public class TJCompressor : IDisposable
    {
        public unsafe byte[] Compress(byte[] srcBuf, int stride, int width, int height, PixelFormat pixelFormat, TJSubsamplingOption subSamp, int quality, TJFlags flags)
        {
            fixed (byte* src = srcBuf)
            {
                return Compress((IntPtr)src, stride, width, height, pixelFormat, subSamp, quality, flags);
            }
        }

        public byte[] Compress(IntPtr srcPtr, int stride, int width, int height, PixelFormat pixelFormat, TJSubsamplingOption subSamp, int quality, TJFlags flags)
        {
            if (pixelFormat is not (PixelFormat.Format32bppArgb or PixelFormat.Format32bppPArgb or PixelFormat.Format32bppRgb))
                throw new NotSupportedException($"Pixel format {pixelFormat} is not supported.");

            using var pixmap = new SKPixmap(new SKImageInfo(width, height, SKColorType.Bgra8888, SKAlphaType.Opaque), srcPtr, stride);
            // Always uses 4:2:2 whatever subSamp asks, and flags are ignored, unlike the library,
            // which uses the subsampling given.
            using var data = pixmap.Encode(new SKJpegEncoderOptions(quality, SKJpegEncoderDownsample.Downsample422, SKJpegEncoderAlphaOption.Ignore));
            return data?.ToArray() ?? throw new InvalidOperationException("JPEG compression failed.");
        }

        public void Dispose() { }
    }

    /// <summary>
    /// Decompresses JPEG images to 32-bit BGRX pixel buffers.
    /// </summary>
    public class TJDecompressor : IDisposable
    {
        public unsafe void GetImageInfo(IntPtr jpegBuf, ulong jpegBufSize, TJPixelFormat destPixelFormat, out int width, out int height, out int stride, out int bufSize)
        {
            var info = SKBitmap.DecodeBounds(new ReadOnlySpan<byte>((void*)jpegBuf, (int)jpegBufSize));
            if (info.IsEmpty)
                throw new InvalidDataException("Not a JPEG image.");
            width = info.Width;
            height = info.Height;
            stride = width * 4;
            bufSize = stride * height;
        }

        public void Decompress(ReadOnlySpan<byte> jpegBuf, Span<byte> outBuf, TJPixelFormat destPixelFormat, TJFlags flags, out int width, out int height, out int stride)
        {
            var info = SKBitmap.DecodeBounds(jpegBuf);
            // Any format SkiaSharp decodes is accepted, not only JPEG; destPixelFormat and flags
            // are ignored and pixels always come out as four-byte BGRA.
            using var bitmap = SKBitmap.Decode(jpegBuf, new SKImageInfo(info.Width, info.Height, SKColorType.Bgra8888, SKAlphaType.Opaque))
                ?? throw new InvalidDataException("Not a JPEG image.");
            bitmap.GetPixelSpan().CopyTo(outBuf);
            width = bitmap.Width;
            height = bitmap.Height;
            stride = bitmap.RowBytes;
        }

        public void Dispose() { }
    }
}
