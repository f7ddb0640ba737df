/*
 * Four raw data types: DL as 0, followed by three Deci variants.
 */
namespace DalneTec.Common.TemperatureProcessing.TemperatureCorrections;

public enum RawDataTypes
{
    DL = 0,
    DeciK,
    DeciC,
    DeciKNoEmissOrWindow
}
