/*
 * Event data carrying a single read-only loaded flag.
 */
namespace DalneTec.Devices.Api.Level2;

public class FileLoadedChangedEventArgs : EventArgs
{
    public FileLoadedChangedEventArgs(bool isLoaded)
    {
        IsLoaded = isLoaded;
    }

    public bool IsLoaded { get; }
}
