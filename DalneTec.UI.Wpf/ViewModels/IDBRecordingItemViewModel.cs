namespace DalneTec.UI.Wpf.ViewModels
{
    /// <summary>
    /// An item of the database recording list: a recording or the placeholder shown while loading
    /// or when there is none.
    /// </summary>
    public interface IDBRecordingItemViewModel
    {
    }
}
