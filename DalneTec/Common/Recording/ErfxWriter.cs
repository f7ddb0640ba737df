/*
 * Writes the header as soon as it is built, appends frames in call order, and on Dispose adds the
 * metadata and writes the header once more. Version 9 and later headers send frames through a
 * compressed writer; older ones use the plain frame writer. Frames must all be written before
 * Dispose.
 */
using System;
using System.IO;
using DalneTec.Common.Imaging;

namespace DalneTec.Common.Recording;

/// <summary>
/// Writes the header, then each frame, and on Dispose the metadata and the header again with the
/// metadata's position. A version 9 header gives compressed frames.
/// </summary>
public class ErfxWriter : IImageFileWriter
{
    private BinaryWriter _writer;
    private readonly ImageFileHeader _header;
    private readonly LandFrameWriterCompressed _compressedWriter;

    public ErfxWriter(string path, ImageFileHeader header)
        : this(new FastFileStream(path, FileMode.Create, FileAccess.Write), header) {}

    public ErfxWriter(Stream stream, ImageFileHeader header)
    {
        _writer = new BinaryWriter(stream);
        _header = header;
        if (header.FileVersion >= 9)
            _compressedWriter = new LandFrameWriterCompressed();
        // The header has to be written before any frame.
        LandFrameWriter.WriteHeader(_header, _writer);
    }

    /// <summary>
    /// Write-only; it must be set before Dispose, which writes it out.
    /// </summary>
    public ImageFileMetaData MetaData { private get; set; }

    public void WriteFrame(ImageFrame frame)
    {
        if (_compressedWriter != null)
            _compressedWriter.WriteFrame(_writer, frame);
        else
            LandFrameWriter.WriteFrame(frame, _writer);
    }

    public void Dispose()
    {
        // A second Dispose does nothing, because the writer is cleared after the first.
        if (_writer == null)
            return;

        // Moves to the end so the metadata follows the last frame wherever the stream position was
        // left.
        _writer.BaseStream.Position = _writer.BaseStream.Length;
        LandFrameWriter.WriteMetaData(MetaData, _writer, _header);
        LandFrameWriter.WriteHeader(_header, _writer);
        _writer.Dispose();
        _writer = null;
    }
}
