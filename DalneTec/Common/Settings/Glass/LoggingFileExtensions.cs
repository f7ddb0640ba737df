/*
 * Two logging file extensions, written in lowercase: imgx (0) and png (1).
 */
namespace DalneTec.Common.Settings.Glass;

public enum LoggingFileExtensions
{
    imgx,
    png,
}
