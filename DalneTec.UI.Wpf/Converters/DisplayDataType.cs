/*
 * Kinds of measured data a display value can hold, plus Undefined.
 */
namespace DalneTec.UI.Wpf.Converters
{
    public enum DisplayDataType
    {
        Temperature,

        Distance,

        Speed,

        RocTemp,

        Undefined
    }
}
