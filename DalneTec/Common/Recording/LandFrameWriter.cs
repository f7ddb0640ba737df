/*
 * Writes a recording to a binary stream through a BinaryWriter. The header goes at the stream
 * start. Each frame is its raw ushort pixel values as little-endian byte pairs, followed by fixed
 * per-frame metadata fields. A final XML metadata block records its own start position in the
 * header object. WriteHeader, WriteFrame and WriteMetaData log any exception and rethrow it;
 * WriteFrameMetaData leaves exceptions to its caller.
 */
using System;
using System.IO;
using System.Text;
using DalneTec.Common.Imaging;

namespace DalneTec.Common.Recording;

/// <summary>
/// Helper class to write a frame into a binary stream
/// </summary>
public static class LandFrameWriter
{
    public static void WriteHeader(ImageFileHeader header, BinaryWriter writer)
    {
        try
        {
            // Rewinding makes the header overwrite the start of the stream, and it leaves the
            // writer just after the header rather than at the previous end.
            if (writer.BaseStream.Position > 0)
            {
                writer.BaseStream.Position = 0;
            }

            var headerData = header.GetBytes();
            writer.BaseStream.Write(headerData, 0, headerData.Length);
        }
        catch (Exception ex)
        {
            ErrorLogService.Error(typeof(LandFrameWriter), "Exception writing LandERF file header data", ex,
                "WriteHeader");
            throw;
        }
    }

    /// <summary>
    /// Write data byte by byte - unsafe but fast
    /// </summary>
    /// <param name="frame"></param>
    /// <param name="writer"></param>
    public static unsafe void WriteFrame(ImageFrame frame, BinaryWriter writer)
    {
        try
        {
            var intData = frame.FrameData.IntegratedRawValues;

            // Each value takes two bytes, low byte first, so 0x1234 becomes 0x34 then 0x12.
            var data = new byte[intData.Length * 2];
            fixed (ushort* p = intData)
            {
                fixed (byte* pChar = data)
                {
                    var charIndex = 0;
                    for (var i = 0; i < intData.Length; i++)
                    {
                        var shortInt = p[i];
                        pChar[charIndex] = (byte)(shortInt & 0xFF);
                        pChar[charIndex + 1] = (byte)(shortInt >> 8);
                        charIndex += 2;
                    }
                }
            }

            // The metadata follows the pixel bytes directly, with no length or separator between
            // them.
            writer.BaseStream.Write(data, 0, data.Length);
            WriteFrameMetaData(frame, writer);
        }
        catch (Exception ex)
        {
            ErrorLogService.Error(typeof(LandFrameWriter), "Exception writing LandRF file frame data", ex,
                "WriteFrame");
            throw;
        }
    }

    public static void WriteFrameMetaData(ImageFrame frame, BinaryWriter writer)
    {
        // The order and types of these writes fix the per-frame layout, so changing either changes
        // the file format.
        writer.Write(frame.AmbientC);
        writer.Write(frame.MetaData.Emissivity);
        writer.Write(frame.MetaData.BgTempC);
        writer.Write(frame.ThermocoupleTempC);
        writer.Write(frame.ThermocoupleStatus);
        writer.Write(frame.MetaData.MaxTempC);
        writer.Write(frame.MetaData.MeanTempC);
        writer.Write(frame.MetaData.MinTempC);
        writer.Write(frame.MetaData.MaxIndex);
        writer.Write(frame.MetaData.MinIndex);
    }

    public static void WriteMetaData(ImageFileMetaData metaData, BinaryWriter writer, ImageFileHeader header)
    {
        try
        {
            if (metaData != null)
            {
                var pos = writer.BaseStream.Position;

                // This only updates the header object, so the header must be written again
                // afterwards for MetaDataPos to reach the stream. It is set even when no XML is
                // written.
                header.MetaDataPos = pos; // Optimistic, update header before writing

                var xDoc = metaData.AsXml().ToString();

                if (!string.IsNullOrWhiteSpace(xDoc))
                {
                    // BinaryWriter writes the string as a length prefix followed by its UTF-8
                    // bytes.
                    writer.Write(xDoc);
                }
            }
        }
        catch (Exception ex)
        {
            ErrorLogService.Error(typeof(LandFrameWriter), "Exception writing LandRF file metadata", ex,
                "WriteMetaData");
            throw;
        }
    }
}
