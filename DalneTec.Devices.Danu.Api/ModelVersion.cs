using System;
using DalneTec.Common;
using DalneTec.Common.Enumerations;

namespace DalneTec.Devices.Danu.Api
{
    /// <summary>
    /// Object containing version information
    /// </summary>
    internal class ModelVersion
    {
        #region Constants

        //0 - FTIG (V)

        //1 - FTIE (165, 604)
        private const string VersArc = "ARC";

        //2 - CEDX 12-bit  (320)
        //3 - CEDX 16-bit  (321)
        //4 - 3XR  (470)
        private const string Vers3xr = "WDR";

        //5 MIRB  (610)	        3.9B
        private const string VersMIRB = "3.9B";

        //6 MIRCx (410)	        3.9C
        private const string VersMIRC = "3.9C";

        //7 LWIR  (640)	        8-14
        private const string VersLWIR = "8-14";

        //9 MIR   (850)         3.9S
        private const string VersMWIRSDS = "3.9S";

        #endregion

        #region Constructor

        /// <summary>
        /// Constructor, give it some default values so it doesn't try and allocate arrays etc
        /// whilst we are retrieving frames
        /// </summary>
        public ModelVersion()
        {
            // These defaults (FTIE, 384×288, 2 to 30 fps, no cal date) apply until ReadVersion
            // succeeds.
            CameraType = Cameras.FTIE;
            Width = 384;
            Height = 288;
            MaxFrameRate = 30;
            MinFrameRate = 2;
            CalibrationDate = DateTime.MinValue;
        }

        /// <summary>
        /// Read the version payload.
        /// </summary>
        public void ReadVersion(string version)
        {
            // A reply with six or more comma-separated fields is read in this order:
            // type/firmware, width, height, max fps × 10, min fps × 10, cal date. Shorter replies
            // are accepted only from 3XR cameras.
            if (string.IsNullOrWhiteSpace(version))
                return;

            var parts = version.Split(',');
            if (parts.Length < 6)
            {
                // NIR 3XR's don't report correctly, handle them manually...
                if (version.StartsWith(Vers3xr))
                {
                    CameraType = Cameras.NIR3XR;
                    // Takes everything after "WDR" and one separator character. A reply of exactly
                    // "WDR" makes Substring throw.
                    Firmware = version.Substring(Vers3xr.Length + 1); // ignore the comma, assume value is always present
                    Width = 640;
                    Height = 480;
                }
                else
                {
                    ErrorLogService.Error(GetType(), "Invalid version string: " + version, "ReadVersion");    
                }
                
                return;
            }

            CameraType = ReadCameraType(parts[0]);
            Firmware = parts[0];
            // int.Parse throws on bad fields. Properties already assigned stay updated, so the
            // object may be left partly updated.
            Width = int.Parse(parts[1]);
            Height = int.Parse(parts[2]);
            // Frame rates are sent in tenths, so 300 becomes 30. Integer division drops fractions,
            // so 25 becomes 2.
            MaxFrameRate = int.Parse(parts[3]) / 10;
            MinFrameRate = int.Parse(parts[4]) / 10;
            CalibrationDate = ParseCalDate(parts[5]);
        }

        /// <summary>
        /// Tell me the type from the string returned by the camera
        /// </summary>
        /// <param name="cameraVersion"></param>
        /// <returns></returns>
        private Cameras ReadCameraType(string cameraVersion)
        {
            // Pretty sure that 1 is a GigE FTIE, and 2 is a GigE CEDX. However CEDX
            // and 3xr both return 3xr if queried. If you pass a camera that should be
            // a 3xr a CEDX queried, then an error is returned, so it is safe to assume
            // that a 3xr response is a correct response.
            if (cameraVersion.StartsWith(VersArc, StringComparison.OrdinalIgnoreCase))
                return Cameras.FTIE;
            if (cameraVersion.StartsWith(Vers3xr, StringComparison.OrdinalIgnoreCase))
                return Cameras.NIR3XR;
            if (cameraVersion.StartsWith(VersMIRB, StringComparison.OrdinalIgnoreCase))
                return Cameras.MIRPlusBroadband;
            if (cameraVersion.StartsWith(VersLWIR, StringComparison.OrdinalIgnoreCase))
                return Cameras.LWIR;
            if (cameraVersion.StartsWith(VersMIRC, StringComparison.OrdinalIgnoreCase))
                return Cameras.MIRPlus;
            if (cameraVersion.StartsWith(VersMWIRSDS, StringComparison.OrdinalIgnoreCase))
                return Cameras.MWIRSFPA;

            return Cameras.CEDX;
        }

        #endregion

        #region Public properties

        /// <summary>
        /// Retrieve the type of the camera responsible for this model version
        /// </summary>
        public Cameras CameraType { get; private set; }

        /// <summary>
        /// Retrieve the firmware version that is on the camera.
        /// </summary>
        /// <returns>The firmware version of the camera</returns>
        public string Firmware { get; private set; }

        /// <summary>
        /// The width of the image due to the camera resolution.
        /// </summary>
        public int Width { get; private set; }

        /// <summary>
        /// The height of the image due to the camera resolution.
        /// </summary>
        public int Height { get; private set; }

        /// <summary>
        /// Retrieve the expected maximum frame rate of the camera.
        /// </summary>
        /// <returns>An int representing the maximum frame rate of the camera</returns>
        public int MaxFrameRate { get; private set; }

        /// <summary>
        /// Retrieve the expected minimum frame rate of the camera.
        /// </summary>
        /// <returns>An int representing the minimum frame rate of the camera</returns>
        public int MinFrameRate { get; private set; }

        /// <summary>
        /// Retrieve the calibration date of the connected camera.
        /// </summary>
        /// <returns>The date that the camera was last calibrated</returns>
        public DateTime CalibrationDate { get; private set; }

        /// <summary>
        /// Handle a cal date request - used if we're using an FTIE camera, which
        /// can only ever return a FTIE version string.
        /// </summary>
        /// <param name="calDate"></param>
        internal void ReadCalDate(string calDate)
        {
            CalibrationDate = ParseCalDate(calDate);
        }

        /// <summary>
        /// Handle cal date any form.
        /// </summary>
        /// <param name="calDate"></param>
        /// <returns></returns>
        private DateTime ParseCalDate(string calDate)
        {
            calDate = calDate.Trim();
            if (calDate.Contains(","))
            {
                var parts = calDate.Split(',');
                if (parts.Length == 3)
                {
                    return BuildDateTime(parts[0], parts[1], parts[2]);
                }
                else
                {
                    return DateTime.MinValue;
                }
            }
            
            if (calDate.Length != 8)
                return DateTime.MinValue;
            
            return BuildDateTime(calDate.Substring(0, 2), calDate.Substring(2, 2), calDate.Substring(4, 4));
        }

        private DateTime BuildDateTime(string day, string month, string year)
        {
            // The arguments are in day, month, year order, but the DateTime constructor expects
            // year, month, day.
            return new DateTime(int.Parse(year), int.Parse(month), int.Parse(day));
        }
        
        #endregion
    }
}
