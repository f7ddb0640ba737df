/*
 * Six data views: live and playback, each as default, steel or slag.
 */
namespace DalneTec.Common.Enumerations;

public enum DataViewType
{
    LiveDefault,
    LiveSteel,
    LiveSlag,
    PlaybackDefault,
    PlaybackSteel,
    PlaybackSlag
}
