/*
 * Zone tracking types: TrackLine as 0 and TrackProduct as 1.
 */
namespace DalneTec.Common.Settings.ASPS;

public enum ZoneTrackType
{
    TrackLine,
    TrackProduct
}
