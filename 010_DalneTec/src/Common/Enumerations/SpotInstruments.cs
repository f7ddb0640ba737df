namespace DalneTec.Common.Enumerations;

/// <summary>
/// Spot instrument models.
/// </summary>
public enum SpotInstruments
{
    M100,
    M100OEM,
    M100FO,
    M160,
    M160OEM,
    M160FO,
    M210,
    R100,
    R100FO,
    R160,
    R160FO,
    R210,
    ALEQS
}
