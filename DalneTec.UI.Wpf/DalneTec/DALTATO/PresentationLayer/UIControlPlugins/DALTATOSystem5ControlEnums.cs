/*
 * Settings enums for the System5 control, covering background temperature and correction modes,
 * picker, mode, language, off mode, analog output, contact state and calibration choices. Members
 * carry LocalizableDescription keys so lists can show translated text; every enum here except
 * BackgroundTemperatureModeEnum reads its keys from DALTATOSystem5ControlStrings. No member has an
 * explicit value, so each is numbered from 0 in declaration order and the first member is what a
 * field that was never assigned holds.
 */
using DalneTec.DALTATO.Common;
using DalneTec.UI.Wpf.Resources;

namespace DalneTec.DALTATO.PresentationLayer.UIControlPlugins
{
    /// <summary>
    /// Defines backround Temperature mode
    /// </summary>
    public enum BackgroundTemperatureModeEnum
    {
        /// <summary>
        /// Off and the On/Off texts of other enums come from DALTATOVideoDisplayControlStrings, unlike
        /// the rest of this file.
        /// </summary>
        [LocalizableDescription("Off", typeof(DALTATOVideoDisplayControlStrings))]
        Off,
        /// <summary>
        /// CameraTemperature and Remote are also read from DALTATOVideoDisplayControlStrings, so
        /// all three keys of this enum belong in that resource.
        /// </summary>
        [LocalizableDescription("BackgroundTemperatureModeEnum_CameraTemperature", typeof(DALTATOVideoDisplayControlStrings))]
        CameraTemperature,
        [LocalizableDescription("BackgroundTemperatureModeEnum_Remote", typeof(DALTATOVideoDisplayControlStrings))]
        Remote
    }

    /// <summary>
    /// Defines the peak valley enum
    /// </summary>
    public enum PeakValleyPickerEnum
    {
        /// <summary>
        /// Peak is 0, so it is the default picker choice.
        /// </summary>
        [LocalizableDescription("PeakValleyPickerEnum_Peak", typeof(DALTATOSystem5ControlStrings))]
        Peak,
        [LocalizableDescription("PeakValleyPickerEnum_Valley", typeof(DALTATOSystem5ControlStrings))]
        Valley
    }

    /// <summary>
    /// Defines the Background correction types
    /// </summary>
    public enum BackgroundCorrectionModesEnum
    {
        /// <summary>
        /// Manual is listed first, so an unset correction mode reads as Manual, not Auto.
        /// </summary>
        [LocalizableDescription("BackgroundCorrectionModesEnum_Manual", typeof(DALTATOSystem5ControlStrings))]
        Manual,
        [LocalizableDescription("BackgroundCorrectionModesEnum_Auto", typeof(DALTATOSystem5ControlStrings))]
        Auto

    }

    /// <summary>
    /// Defines the Mode enum
    /// </summary>
    public enum ModeEnum
    {
        /// <summary>
        /// Six modes are numbered 0 to 5; for example Ratio is 2 and App is 5, and inserting a
        /// member shifts every later number.
        /// </summary>
        [LocalizableDescription("ModeEnum_Mono1", typeof(DALTATOSystem5ControlStrings))]
        Mono1,
        [LocalizableDescription("ModeEnum_Mono2", typeof(DALTATOSystem5ControlStrings))]
        Mono2,
        [LocalizableDescription("ModeEnum_Ratio", typeof(DALTATOSystem5ControlStrings))]
        Ratio,
        [LocalizableDescription("ModeEnum_Multi", typeof(DALTATOSystem5ControlStrings))]
        Multi,
        [LocalizableDescription("ModeEnum_Duo", typeof(DALTATOSystem5ControlStrings))]
        Duo,
        [LocalizableDescription("ModeEnum_App", typeof(DALTATOSystem5ControlStrings))]
        App
    }

    /// <summary>
    /// Defines the Languages 
    /// </summary>
    public enum LanguageEnum
    {
        /// <summary>
        /// Unspecified sits at 0, so a field never assigned a language reads as unspecified rather
        /// than as a real language; EnglishUK is 1 and Polish is 12.
        /// </summary>
        [LocalizableDescription("LanguageEnum_UnspecifiedLanguage", typeof(DALTATOSystem5ControlStrings))]
        Unspecified,
        [LocalizableDescription("LanguageEnum_EnglishUK", typeof(DALTATOSystem5ControlStrings))]
        EnglishUK,
        [LocalizableDescription("LanguageEnum_EnglishUS", typeof(DALTATOSystem5ControlStrings))]
        EnglishUS,
        [LocalizableDescription("LanguageEnum_German", typeof(DALTATOSystem5ControlStrings))]
        German,
        [LocalizableDescription("LanguageEnum_French", typeof(DALTATOSystem5ControlStrings))]
        French,
        [LocalizableDescription("LanguageEnum_Italian", typeof(DALTATOSystem5ControlStrings))]
        Italian,
        [LocalizableDescription("LanguageEnum_Spanish", typeof(DALTATOSystem5ControlStrings))]
        Spanish,
        [LocalizableDescription("LanguageEnum_BrazilianPortuguese", typeof(DALTATOSystem5ControlStrings))]
        BrazilianPortuguese,
        [LocalizableDescription("LanguageEnum_Japanese", typeof(DALTATOSystem5ControlStrings))]
        Japanese,
        [LocalizableDescription("LanguageEnum_MandarinChinese", typeof(DALTATOSystem5ControlStrings))]
        MandarinChinese,
        [LocalizableDescription("LanguageEnum_SKorean", typeof(DALTATOSystem5ControlStrings))]
        SKorean,
        [LocalizableDescription("LanguageEnum_Russian", typeof(DALTATOSystem5ControlStrings))]
        Russian,
        [LocalizableDescription("LanguageEnum_Polish", typeof(DALTATOSystem5ControlStrings))]
        Polish
    }

    /// <summary>
    /// Defines Off mode enum
    /// </summary>
    public enum OffModeEnum
    {
        /// <summary>
        /// Hold is 0 and Reset is 1; Hold is what an unset value gives.
        /// </summary>
        [LocalizableDescription("OffModeEnum_Hold", typeof(DALTATOSystem5ControlStrings))]
        Hold,
        [LocalizableDescription("OffModeEnum_Reset", typeof(DALTATOSystem5ControlStrings))]
        Reset
    }

    /// <summary>
    /// Defines the Analog output mode
    /// </summary>
    public enum AnalogOutputModeEnum
    {
        /// <summary>
        /// The member names are short forms, and the text shown comes from the FourToTwentyMA and
        /// ZeroToTwentyMA keys; mA420 is 0, so it is the default output mode.
        /// </summary>
        [LocalizableDescription("AnalogOutputModeEnum_FourToTwentyMA", typeof(DALTATOSystem5ControlStrings))]
        mA420,
        [LocalizableDescription("AnalogOutputModeEnum_ZeroToTwentyMA", typeof(DALTATOSystem5ControlStrings))]
        mA020
    }

    /// <summary>
    /// Defines the contact state enumeration
    /// </summary>
    public enum ContactStateEnum
    {
        /// <summary>
        /// NormallyOpen is 0, the value of an unset contact state.
        /// </summary>
        [LocalizableDescription("ContactStateEnum_NormallyOpen", typeof(DALTATOSystem5ControlStrings))]
        NormallyOpen,
        [LocalizableDescription("ContactStateEnum_NormallyClose", typeof(DALTATOSystem5ControlStrings))]
        NormallyClose
    }

    /// <summary>
    /// Defines the calibration enum
    /// </summary>
    public enum CalibrationEnum
    {
        /// <summary>
        /// FieldCalibration is 0, so an unset calibration value reads as field calibration;
        /// LaboratoryCalibration is 1.
        /// </summary>
        [LocalizableDescription("CalibrationEnum_FieldCalibration", typeof(DALTATOSystem5ControlStrings))]
        FieldCalibration,
        [LocalizableDescription("CalibrationEnum_LaboratoryCalibration", typeof(DALTATOSystem5ControlStrings))]
        LaboratoryCalibration
    }
}
