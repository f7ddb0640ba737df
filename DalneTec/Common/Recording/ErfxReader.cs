/*
 * Opens a recorded image file and serves its header, frame count, optional metadata and frames.
 * The constructor reads the header with a plain LandFrameReader, then derives FrameCount from the
 * file version. From version 9 on, a LandFrameReaderCompressed over the same BinaryReader replaces
 * it for all later reads.
 */
using System;
using System.IO;
using DalneTec.Common.Imaging;

namespace DalneTec.Common.Recording;

public class ErfxReader : IImageFileReader, IDisposable
{
    #region Fields
    

    private BinaryReader _reader;
    private int _currentFrame;
    private readonly LandFrameReader _landFrameReader;
    #endregion
    #region Properties

    
    public int FrameCount { get; }
    
    #endregion
    #region Constructors

    public ErfxReader(string path) : this(new FastFileStream(path, FileMode.Open, FileAccess.Read)) {}
    
    public ErfxReader(Stream stream, bool loadMetadata = true)
    {
        _reader = new BinaryReader(stream);
        _landFrameReader = new LandFrameReader();
        //header is the same for all formats.
        Header = ReadHeader() ?? throw new Exception("Bad Header");
        
        //calculate frame count differently for all three formats:
        if (Header.FileVersion < 9)
        {
            // Uncompressed frames take 2 bytes per pixel. For example, 640x480 gives 614400 bytes,
            // so a 1024-byte header plus 6144000 bytes yields 10 frames. When metadata is present,
            // the per-frame metadata size is added to the divisor, and the result is truncated.
            if (Header.FileVersion < 3 || Header.MetaDataPos == 0)
            {
                //unprocessed file without metadata is easy.
                FrameCount = (int)((stream.Length - Header.HeaderSize) / (Header.ImageHeight * Header.ImageWidth * 2));
            }
            else
            {
                //calculate count using length of metadata by all frames.
                FrameCount = (int)((Header.MetaDataPos - Header.HeaderSize) / (Header.ImageHeight * Header.ImageWidth * 2 + Header.FrameMetaDataSize));
            }
        }
        else
        {
            // compressed format uses its own frame reader.
            var lfrc = new LandFrameReaderCompressed(_reader);
            FrameCount = lfrc.FrameCount;
            _landFrameReader = lfrc;
        }

        // Runs after the reader swap, so compressed files read their metadata through the
        // compressed reader.
        if (loadMetadata) MetaData = ReadMetaData();
    }
    #endregion
    #region Methods

    public ImageFileMetaData MetaData { get; }
    public ImageFileHeader Header { get; }


    public ImageFrame ReadNextFrame()
    {
        ImageFrame frame = null;
        // Because of the pre-increment, the first call requests frame index 1.
        ReadFrame(++_currentFrame, ref frame);
        return frame;
    }

    public void ReadFrame(int frameIndex, ref ImageFrame frame)
    {
        frame = _landFrameReader.ReadFrame(frameIndex, _reader, Header);
    }


    private ImageFileHeader ReadHeader()
    {
        return _landFrameReader.ReadHeader(_reader);
    }

    private ImageFileMetaData ReadMetaData()
    {
        return _landFrameReader.ReadMetaData(_reader, Header);
    }

    public void Dispose()
    {
        if (_reader != null)
        {
            _reader.Close();
            _reader.Dispose();
            // Nulling the field makes repeated Dispose calls do nothing.
            _reader = null;
        }
    }
    #endregion
}
