namespace DalneTec.Common;

/// <summary>
/// Thrown by UserSettings when a password does not match the user's.
/// </summary>
public class InvalidPasswordException : Exception
{
}
