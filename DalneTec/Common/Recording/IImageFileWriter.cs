/*
 * A disposable image file writer that takes write-only metadata and writes one frame per call.
 */
using DalneTec.Common.Imaging;

using System;

namespace DalneTec.Common.Recording;

public interface IImageFileWriter : IDisposable
{
    ImageFileMetaData MetaData { set; }

    void WriteFrame(ImageFrame frame);
}
