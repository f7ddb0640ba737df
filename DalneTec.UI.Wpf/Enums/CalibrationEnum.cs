namespace DalneTec.UI.Wpf.Enums
{
    using DalneTec.Common.Localization;
    using DalneTec.UI.Wpf.Resources;

    /// <summary>
    /// Values are explicit, so reordering members leaves stored settings unchanged.
    /// </summary>
    public enum CalibrationEnum
    {
        [LocalizableDescriptionAttribute("CalibrationEnum_FieldCalibration", typeof(StringResources))]
        FieldCalibration = 0,

        [LocalizableDescriptionAttribute("CalibrationEnum_LaboratoryCalibration", typeof(StringResources))]
        LaboratoryCalibration = 1,

        // The System5 settings screen spells laboratory calibration this way, and its calibration
        // window names it Bb (a blackbody calibration): the one whose calibration temperatures the
        // reference temperature is checked against.
        LaboraroryCalibration = LaboratoryCalibration,
        Bb = LaboratoryCalibration,
    }
}
