using DalneTec.Common.Imaging;

using System;

namespace DalneTec.Common.Recording;

/// <summary>
/// Reads frames either one after another or by index into a frame the caller supplies.
/// </summary>
public interface IImageFileReader : IDisposable
{
    ImageFileMetaData MetaData { get; }
    ImageFileHeader Header { get; }

    // Count of frames recorded.
    int FrameCount { get; }

    // Reads the next sequential frame.
    ImageFrame ReadNextFrame();
    /// <summary>
    /// The frame is passed by ref, so the implementation may fill or replace the caller's frame.
    /// </summary>
    void ReadFrame(int frameIndex, ref ImageFrame frame);
}
