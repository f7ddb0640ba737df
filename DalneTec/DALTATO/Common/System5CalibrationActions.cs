namespace DalneTec.DALTATO.Common
{
    /// <summary>
    /// Members take implicit values from zero in this order, so adding a step anywhere but the end
    /// changes the stored number of each later step.
    /// </summary>
    public enum System5CalibrationActions
    {
        /// <summary>
        ///Exit calibration.
        /// </summary>
        Exit,
        /// <summary>
        /// Start Field Calibration.
        /// </summary>
        FieldCalibrationStarted,
        /// <summary>
        /// Start Lab Calibration.
        /// </summary>
        LabCalibrationStarted,
        /// <summary>
        /// Calculate Correction Factor.
        /// </summary>
        CalculateCorrectionFactor,
        /// <summary>
        /// Go back to Menu.
        /// </summary>
        GoBack,
        /// <summary>
        /// Apply Correction.
        /// </summary>
        ApplyCorrection,
        /// <summary>
        /// Material Calibration.
        /// </summary>
        MaterialCalibrationStarted
    }
}
