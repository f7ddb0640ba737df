using DalneTec.Common.Settings;

namespace DalneTec.Devices.IOModules.Information;

/// <summary>
/// Type of the module supported by the library.
/// </summary>
public enum ModuleType
{
    /// <summary>
    /// The module type is unknown.
    /// </summary>
    Unknown = -1,

    /// <summary>
    /// MOXA E1214, 12-channel Digital Input module 
    /// </summary>
    E1214 = 0,

    /// <summary>
    /// MOXA E1240, 4-channel analog input module
    /// </summary>
    E1240,

    /// <summary>
    /// MOXA E1241, 8-channel analog output module
    /// </summary>
    E1241,

    /// <summary>
    /// Beckhoff EtherCAT Coupler
    /// </summary>
    CX9001 = 10,

    /// <summary>
    /// Beckhoff EL1004
    /// </summary>
    EL1004,

    /// <summary>
    /// Beckhoff EL2624
    /// </summary>
    EL2624,

    /// <summary>
    /// Beckhoff EL3112
    /// </summary>
    EL3112,

    /// <summary>
    /// Beckhoff EL4014
    /// </summary>
    EL4014,
}
