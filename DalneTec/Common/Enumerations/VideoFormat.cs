/*
 * Video formats: Mp4 pinned at 0, then Avi as 1.
 */
namespace DalneTec.Common.Enumerations;

public enum VideoFormat
{
    Mp4 = 0,
    Avi,
}
