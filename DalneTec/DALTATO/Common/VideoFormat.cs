/*
 * Video format choices, where mp4 is zero and avi is one.
 */
namespace DalneTec.DALTATO.Common
{
    public enum VideoFormat
    {
        mp4,
        avi
    }
}
