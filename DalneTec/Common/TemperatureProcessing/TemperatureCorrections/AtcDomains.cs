/*
 * Atc domains, set explicitly: None 0, Raw 1 and Temp 2.
 */
namespace DalneTec.Common.TemperatureProcessing.TemperatureCorrections;

public enum AtcDomains
{
    None = 0,
    Raw = 1,
    Temp = 2
}
