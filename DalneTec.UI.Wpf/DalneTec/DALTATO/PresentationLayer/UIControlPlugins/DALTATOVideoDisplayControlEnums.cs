/*
 * A display refresh delegate plus the settings enums for the video display control. All enums
 * except FrameImageFormat carry LocalizableDescription keys from
 * DALTATOVideoDisplayControlStrings, and members take implicit values from 0 in declaration order.
 */
using DalneTec.DALTATO.Common;
using DalneTec.UI.Wpf.Resources;

namespace DalneTec.DALTATO.PresentationLayer.UIControlPlugins
{
    /// <summary>
    /// Takes no arguments, so a handler learns only that a refresh is due and must read any state
    /// it needs itself.
    /// </summary>
    public delegate void OnRefreshDisplayEvent();

    /// <summary>
    /// Defines frame image format
    /// </summary>
    public enum FrameImageFormat
    {
        /// <summary>
        /// The format members have no description attribute; JPEG is 0 and so is the default.
        /// </summary>
        JPEG,
        PNG,
        BMP,
        CSV,
        IMGX,
    }

    /// <summary>
    /// Defines Nuc state enum
    /// </summary>
    public enum NucStateEnum
    {
        /// <summary>
        /// The Off and On keys are shared with BarrelDistortionEnum, so editing that text changes
        /// both enums.
        /// </summary>
        [LocalizableDescription("Off", typeof(DALTATOVideoDisplayControlStrings))]
        Off,
        [LocalizableDescription("On", typeof(DALTATOVideoDisplayControlStrings))]
        On,
        [LocalizableDescription("NucStateEnum_Inhibit", typeof(DALTATOVideoDisplayControlStrings))]
        Inhibit
    }

    /// <summary>
    /// Defines the action to be taken after acquire
    /// </summary>
    public enum ActionAfterAcquireEnum
    {
        [LocalizableDescription("ActionAfterAcquireEnum_UnFreezeImage", typeof(DALTATOVideoDisplayControlStrings))]
        UnFreezeImage,
        [LocalizableDescription("ActionAfterAcquireEnum_HoldImage", typeof(DALTATOVideoDisplayControlStrings))]
        HoldImage
    }

    /// <summary>
    /// Defines the exposure type
    /// </summary>
    public enum ExposureModeEnum
    {
        [LocalizableDescription("ExposureModeEnum_Auto", typeof(DALTATOVideoDisplayControlStrings))]
        Auto,
        [LocalizableDescription("ExposureModeEnum_Manual", typeof(DALTATOVideoDisplayControlStrings))]
        Manual
    }

    /// <summary>
    /// Defines barrel distortion 
    /// </summary>
    public enum BarrelDistortionEnum
    {
        [LocalizableDescription("Off", typeof(DALTATOVideoDisplayControlStrings))]
        Off,
        [LocalizableDescription("On", typeof(DALTATOVideoDisplayControlStrings))]
        On
    }

    /// <summary>
    /// Defines unit types
    /// </summary>
    public enum UnitsEnum
    {
        /// <summary>
        /// F comes first here, the reverse of TemperatureUnitsEnum where C is 0, so F is 0 and C is
        /// 1 in this enum and an integer cast between the two swaps them.
        /// </summary>
        [LocalizableDescription("UnitsEnum_F", typeof(DALTATOVideoDisplayControlStrings))]
        F,
        [LocalizableDescription("UnitsEnum_C", typeof(DALTATOVideoDisplayControlStrings))]
        C,
        [LocalizableDescription("UnitsEnum_K", typeof(DALTATOVideoDisplayControlStrings))]
        K,
    }
}
