/*
 * Spot instrument models in declaration order, from M100 as 0 through ThermaSpotFMT as 38. No
 * values are set explicitly, so inserting a member anywhere but the end renumbers every member
 * after it.
 */
namespace DalneTec.Common.Enumerations;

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
    ALEQS,
    Marathon_MM3,
    Marathon_MMxHT,
    Marathon_MM3J,
    Marathon_MM4LX,
    Marathon_MM4Jgraph,
    Marathon_MM5,
    Marathon_MM5LX,
    WT3,
    WT3LS,
    LT3,
    UX20Series,
    MicrocalIrM,
    MicrocalIrScanM,
    ThermaSpot,
    ThermaSpotTwinFMHT,
    ThermaSpotTwinFMLT,
    ThermaSpotTwinFMS,
    ThermaSpotMHTLT,
    ThermaSpotMHTS,
    ThermaSpotS100,
    ThermaSpotL100,
    ThermaSpotM100,
    ThermaSpotS1000,
    ThermaSpotL1000,
    ThermaSpotM1000,
    ThermaSpotFMT
}
