using System.Security.Cryptography;
using System.Text;
using DalneTec.Common.Enumerations;

namespace DalneTec.Common.Settings;

/// <summary>
/// The users' passwords, kept as SHA-256 hashes. A user whose password was never set has the
/// default, empty password.
/// </summary>
public class UserSettings
{
    public Dictionary<UserRole, string> PasswordHashes { get; set; } = new Dictionary<UserRole, string>();

    public bool IsDefaultPassword(UserRole userRole)
    {
        return !PasswordHashes.ContainsKey(userRole);
    }

    /// <summary>
    /// Throws InvalidPasswordException when the password is not the user's. isPasswordChange
    /// tells that the check is made before a password change.
    /// </summary>
    public void ValidatePassword(UserRole userRole, string password, bool isPasswordChange)
    {
        var expected = PasswordHashes.TryGetValue(userRole, out var hash) ? hash : Hash(string.Empty);
        if (Hash(password ?? string.Empty) != expected)
        {
            throw new InvalidPasswordException();
        }
    }

    /// <summary>
    /// Sets a new password once the current one is validated.
    /// </summary>
    public void SetPassword(UserRole userRole, string currentPassword, string newPassword)
    {
        ValidatePassword(userRole, currentPassword, true);
        PasswordHashes[userRole] = Hash(newPassword);
    }

    private static string Hash(string password)
    {
        return Convert.ToHexString(SHA256.HashData(Encoding.UTF8.GetBytes(password)));
    }
}
