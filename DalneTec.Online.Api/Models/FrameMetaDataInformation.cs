/*
 * Carries per-frame readings: emissivity, ambient value and alarm, frame size, camera and frame
 * temperature extremes and mean, a temperature alarm, and a background temperature with a flag to
 * show it.
 */
using System.Collections.Generic;

namespace DalneTec.Online.Api.Models
{
    public class FrameMetaDataInformation
    {
        public double Emissivity { get; set; }
        public double Ambient { get; set; }
        public string AmbientAlarm { get; set; }
        public int FrameWidth { get; set; }
        public int FrameHeight { get; set; }
        public float CameraMaxTemp { get; set; }
        public float CameraMinTemp { get; set; }
        public float FrameMax { get; set; }
        public float FrameMean { get; set; }
        public float FrameMin { get; set; }
        public string TempAlarm { get; set; }
        public float BgTemp { get; set; }
        public bool ShowBgTemp { get; set; }
        /// <summary>
        /// The class never creates this list, so it stays null until a caller assigns one.
        /// </summary>
        public List<RoiInformation> RoiInformationList { get; set; }
    }
}
