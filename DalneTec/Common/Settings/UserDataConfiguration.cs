/*
 * Keeps the list of user data items and the event that reports changes to them. Adding and
 * removing do not raise the event themselves.
 */
namespace DalneTec.Common.Settings;

/// <summary>
/// The user data tags the user has defined. Changes are announced through
/// UserDataConfigurationChanged.
/// </summary>
public class UserDataConfiguration
{
    public event EventHandler<UserDataConfigurationChangedEventArgs> UserDataConfigurationChanged;

    public List<UserDataItem> UserDataItems { get; set; } = new List<UserDataItem>();

    public void AddUserDataItem(UserDataItem userDataItem)
    {
        UserDataItems.Add(userDataItem);
    }

    public void RemoveUserDataItem(UserDataItem userDataItem)
    {
        UserDataItems.Remove(userDataItem);
    }

    /// <summary>
    /// Callers call this after changing the list. With no subscribers, the null-conditional call
    /// does nothing.
    /// </summary>
    public void OnConfigurationChanged(UserDataItem userDataItem, UserDataChangeType userDataChangeType)
    {
        UserDataConfigurationChanged?.Invoke(this, new UserDataConfigurationChangedEventArgs(userDataItem, userDataChangeType));
    }
}
