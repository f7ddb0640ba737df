/*
 * User data changes: Add as 0 and Remove as 1.
 */
namespace DalneTec.Common.Settings;

public enum UserDataChangeType
{
    Add,
    Remove
}
