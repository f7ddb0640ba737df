/*
 * Writes frames to an in-memory stream with the ERFX writer and reads them back with the reader,
 * once for version 8 and once for version 9. Frame builds a 4 by 2 frame whose eight raw values
 * start at a given number and step by 300. WriteFile wraps the frames in a fixed header and
 * application metadata holding a Batch element. The tests check that the header, metadata and
 * pixel data survive the round trip, and that a file cut short ends in an EndOfStreamException.
 */
using System.Xml.Linq;
using DalneTec.Common.Enumerations;
using DalneTec.Common.Imaging;
using DalneTec.Common.Licensing;
using DalneTec.Common.Recording;
using DalneTec.Common.Settings;
using Xunit;

namespace DalneTec.Tests;

/// <summary>
/// Version 8 files hold plain frames, version 9 files LZ4 key and delta frames. The device
/// configuration and palette parts of the file metadata are WPF types and are left out here.
/// </summary>
public class FrameFileTests
{
    private static ImageFrame Frame(ushort first, float ambientC)
    {
        var frame = new ImageFrame(8) { AmbientC = ambientC, ThermocoupleTempC = 21f, ThermocoupleStatus = 1 };
        frame.MetaData.FrameWidth = 4;
        frame.MetaData.FrameHeight = 2;
        frame.MetaData.Emissivity = 0.9;
        frame.MetaData.MaxTempC = 905.5f;
        frame.MetaData.MaxIndex = 7;
        for (var i = 0; i < 8; i++)
            frame.FrameData.RawValues[i] = (ushort)(first + i * 300);
        return frame;
    }

    private static byte[] WriteFile(ushort version, params ImageFrame[] frames)
    {
        var header = new ImageFileHeader(ProductCode.ImagePro_1, Cameras.ARCBorescope, FrameDataType.Temperature, 4, 2,
            950, 25, "cal 1", "cal 2", 0, 1.0, BackgroundMode.Off, 0, "+01:00") { FileVersion = version };
        var stream = new MemoryStream();
        // The writer is disposed before ToArray, so the bytes are taken only after the writer has
        // finished.
        using (var writer = new ErfxWriter(stream, header))
        {
            writer.MetaData = new ImageFileMetaData(null, null, new ApplicationMetaData(new XElement("Batch", 7)));
            foreach (var frame in frames)
                writer.WriteFrame(frame);
        }
        return stream.ToArray();
    }

    [Theory]
    [InlineData(8)]
    [InlineData(9)]
    public void FramesAndMetadataComeBackFromTheFile(ushort version)
    {
        // The first two frames differ by 100 in every pixel and the third differs by 14900, so
        // both small and large changes between frames are read back.
        var frames = new[] { Frame(5000, 30.5f), Frame(5100, 31.5f), Frame(20000, 32.5f) };

        using var reader = new ErfxReader(new MemoryStream(WriteFile(version, frames)));

        Assert.Equal(3, reader.FrameCount);
        Assert.Equal("cal 2", reader.Header.CalLabel2);
        Assert.Equal(2650, reader.Header.CameraMaxTempC);
        Assert.Equal("7", reader.MetaData.ApplicationMetaData.Content.Value);
        for (var i = 0; i < frames.Length; i++)
        {
            // ReadFrame fills the frame through its ref parameter, and each pass starts from a
            // null frame.
            ImageFrame frame = null;
            reader.ReadFrame(i, ref frame);
            Assert.Equal(frames[i].FrameData.RawValues, frame.FrameData.RawValues);
            Assert.Equal(frames[i].AmbientC, frame.AmbientC);
            Assert.Equal(0.9, frame.MetaData.Emissivity);
            Assert.Equal(905.5f, frame.MetaData.MaxTempC);
            Assert.Equal(7, frame.MetaData.MaxIndex);
        }
    }

    [Theory]
    [InlineData(8)]
    [InlineData(9)]
    public void ATruncatedFrameIsAnEndOfStream(ushort version)
    {
        var file = WriteFile(version, Frame(5000, 30f), Frame(6000, 30f));
        // This full reader is opened only to read MetaDataPos, the offset where the frame data
        // ends.
        using var full = new ErfxReader(new MemoryStream(file));
        // The second frame loses its last pixel and its 44 bytes of frame metadata.
        var truncated = file[..(int)(full.Header.MetaDataPos - 46)];

        // Setting loadMetadata to false keeps the reader from reading the file metadata, which the
        // cut has removed.
        using var reader = new ErfxReader(new MemoryStream(truncated), loadMetadata: false);
        ImageFrame frame = null;

        // The frame count still reads 2, so the missing bytes show up only when frame 1 is read.
        Assert.Equal(2, reader.FrameCount);
        Assert.Throws<EndOfStreamException>(() => reader.ReadFrame(1, ref frame));
    }
}
