namespace DalneTec.Common.Enumerations;

/// <summary>
/// User roles in declaration order, with Guest first. An engineer works a locked-down station.
/// </summary>
public enum UserRole
{
    Guest, Supervisor, Administrator, Engineer
}
