using System;
using System.Globalization;
using DalneTec.Common;

namespace DalneTec.Devices.Danu.Api
{
    /// <summary>
    /// Lens distortion coefficients
    /// </summary>
    internal class DistortionCoefficients
    {
        #region Public Properties

        /// <summary>
        /// Focus X value
        /// </summary>
        public float DistortionFx { get; }

        /// <summary>
        /// Focus Y value
        /// </summary>
        public float DistortionFy { get; }

        /// <summary>
        /// Center X value
        /// </summary>
        public float DistortionCx { get; }

        /// <summary>
        /// Center Y value
        /// </summary>
        public float DistortionCy { get; }

        /// <summary>
        /// Lens coefficients
        /// </summary>
        public float[] LensCorrectCoeff { get; } = new float[3];

        #endregion

        #region Constructor

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="distortionValues"></param>
        public DistortionCoefficients(string distortionValues)
        {

            // Expects at least seven comma-separated invariant-culture numbers, in the order shown
            // below. Fields after the seventh are ignored.
            try
            {
                // Data will be in the format 
                // DISTORT_Fx, DISTORT_Fy, DISTORT_Cx, DISTORT_Cy, INV_RAD0, INV_RAD1, INV_RAD2 
                string[] words = distortionValues.Split(',');
                // With fewer than seven fields, nothing is parsed. An early parse failure leaves
                // the fields before it set and the rest at zero.
                if (words.Length > 6)
                {
                    DistortionFx = float.Parse(words[0], NumberStyles.Any, CultureInfo.InvariantCulture);
                    DistortionFy = float.Parse(words[1], NumberStyles.Any, CultureInfo.InvariantCulture);
                    DistortionCx = float.Parse(words[2], NumberStyles.Any, CultureInfo.InvariantCulture);
                    DistortionCy = float.Parse(words[3], NumberStyles.Any, CultureInfo.InvariantCulture);
                    LensCorrectCoeff = new[]
                        {float.Parse(words[4], NumberStyles.Any, CultureInfo.InvariantCulture), float.Parse(words[5], NumberStyles.Any, CultureInfo.InvariantCulture),
                                float.Parse(words[6], NumberStyles.Any, CultureInfo.InvariantCulture)};
                }
            }
            catch (Exception e)
            {
                ErrorLogService.Error(GetType(), "Error parsing distortion coefficients", e, ".ctor");
            }

        }

        #endregion
    }
}
