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
    MaterialCalibrationStarted,
    // The settings and calibration screens name the steps they write to the device this way; each
    // is the number of the step above it stands for.
    CancelCalibration = Exit,
    FieldCalibration = FieldCalibrationStarted,
    LabCalibration = LabCalibrationStarted,
    LaboratoryCalibration = LabCalibrationStarted,
    Next = CalculateCorrectionFactor,
    Back = GoBack,
    End = ApplyCorrection
}
