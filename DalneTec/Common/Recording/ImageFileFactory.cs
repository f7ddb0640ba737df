namespace DalneTec.Common.Recording;

/// <summary>
/// Opens image files for reading or writing.
/// </summary>
public static class ImageFileFactory
{
    public static IImageFileReader OpenRead(string path) => new ErfxReader(path);

    public static IImageFileWriter OpenWrite(string path, ImageFileHeader header) => new ErfxWriter(path, header);
}
