namespace DalneTec.Common.Enumerations;

/// <summary>
/// User roles in declaration order, with Guest first.
/// </summary>
public enum UserRole
{
    Guest, Supervisor, Administrator
}
