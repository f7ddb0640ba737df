/*
 * Enumerations that classify an I/O point by data kind, direction and measured unit.
 */
namespace DalneTec.Devices.Api.IO;

public enum DataType
{
    Analogue = 0,
    Digital
}

public enum Direction
{
    Input = 0,
    Output
}

public enum UnitType
{
    Unspecified = 0,
    Temperature,
    Length,
    Speed
}
