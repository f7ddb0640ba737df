/*
 * Holds measured results for one region of interest: index and name, max, mean and min
 * temperatures, emissivity, background temperature, alarm text, correction flags, and a
 * level-temperature switch with its percentage.
 */
using DalneTec.Communication.Grpc;

namespace DalneTec.Online.Api.Models
{
    public class RoiInformation
    {
        public int Index { get; set; }
        public string Name { get; set; }
        public float FrameMax { get; set; }
        public float FrameMean { get; set; }
        public float FrameMin { get; set; }
        public double Emissivity { get; set; }
        public float BgTemp { get; set; }
        public string TempAlarm { get; set; }
        public bool IsBackgroundCorrected { get; set; }
        public bool IsRoiCorrectionApplied { get; set; }
        public bool IsEmissivitySet { get; set; }
        public bool IsLevelTemperatureEnabled { get; set; }
        public double RoiLevelTemperaturePercentage { get; set; }
        public bool IsRoiEmissivityCorrectionApplied { get; set; }
    }
}
