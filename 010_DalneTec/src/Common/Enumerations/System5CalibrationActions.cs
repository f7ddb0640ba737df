namespace DalneTec.Common.Enumerations;

/// <summary>
/// Steps and outcomes of the calibration flow.
/// </summary>
public enum System5CalibrationActions
{
    Exit,
    FieldCalibrationStarted,
    LabCalibrationStarted,
    CalculateCorrectionFactor,
    GoBack,
    ApplyCorrection,
    MaterialCalibrationStarted
}
