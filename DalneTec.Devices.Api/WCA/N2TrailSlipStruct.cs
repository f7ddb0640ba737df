/*
 * Holds trailing slip values as public fields: an On flag, a circumference, a speed and five int
 * arrays, each null until assigned.
 */
namespace DalneTec.Devices.Api.WCA
{
    /// <summary>
    ///  struct for N2TrailSlipStruct elements.
    /// </summary>
    public struct N2TrailSlipStruct
    {
        public int On;
        public int mmCircumference;
        public float Speed;
        public int[] TotalTime;
        public int[] TotalCounts;
        public int[] Totalmm;
        public int[] Alarm;
        public int[] Slips;
    }
}
