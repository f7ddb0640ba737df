/*
 * Temperature unit choices, where F is zero, C one and K two.
 */
namespace DalneTec.DALTATO.Common
{
    public enum TemperatureUnits
    {
        F,
        C,
        K,
    }
}
