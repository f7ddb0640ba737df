using System;
using DalneTec.Common.Enumerations;
using DalneTec.Common.Roi;

namespace DalneTec.Common
{
    public static class Extensions
    {
        /// <summary>
        /// The camera named by a device's CameraType tag; Unknown for a name it does not know.
        /// </summary>
        public static Cameras ReadCameraType(this string cameraType) =>
            Enum.TryParse(cameraType, out Cameras camera) ? camera : Cameras.Unknown;

        /// <summary>
        /// True for the shapes drawn as diagram connections: lines, polylines and free forms.
        /// </summary>
        public static bool IsConnectionType(this RoiType roiType) =>
            roiType is RoiType.Line or RoiType.Polyline or RoiType.FreeForm;
    }
}
