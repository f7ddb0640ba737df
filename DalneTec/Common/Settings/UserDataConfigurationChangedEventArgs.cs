namespace DalneTec.Common.Settings;

/// <summary>
/// A user data item that was added or removed.
/// </summary>
public class UserDataConfigurationChangedEventArgs : EventArgs
{
    public UserDataConfigurationChangedEventArgs(UserDataItem userDataItem, UserDataChangeType userDataChangeType)
    {
        UserDataItem = userDataItem;
        UserDataChangeType = userDataChangeType;
    }

    public UserDataItem UserDataItem { get; }
    public UserDataChangeType UserDataChangeType { get; }
}
