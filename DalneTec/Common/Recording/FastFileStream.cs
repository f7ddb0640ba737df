using System.IO;

namespace DalneTec.Common.Recording;

/// <summary>
/// A file stream with a large buffer, for reading and writing whole frames.
/// </summary>
public class FastFileStream : FileStream
{
    private const int BufferSize = 1 << 20;

    public FastFileStream(string path, FileMode mode, FileAccess access)
        : base(path, mode, access, access == FileAccess.Read ? FileShare.Read : FileShare.None, BufferSize)
    {
    }
}
