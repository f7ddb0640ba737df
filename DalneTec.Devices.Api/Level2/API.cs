/*
 * Declares a callback that receives each image frame along with its source server name, and camera
 * enumerations for NucState, focus adjustment commands and undistort zoom modes.
 */
using System;
using DalneTec.Common.Enumerations;
using DalneTec.Common.Imaging;
using DalneTec.Common.Recording;
using DalneTec.Common.Settings;
using OpenCvSharp;

namespace DalneTec.Devices.Api.Level2;

public interface IVideoObserver
{
    void OnVideoUpdate(string serverName, ImageFrame imageFrame);
}

public static partial class DeviceCameraLevel2Enumerations
{
    public enum NucState
    {
        Off = 0,
        On,
        Inhibit,
        Enable,
        Disable,
        Auto,
        Automatic,
        Manual
    }

    public enum AdjustFocusType
    {
        /// <summary>
        /// Stop is zero, so a default AdjustFocusType value requests no focus movement.
        /// </summary>
        Stop = 0,
        MoveOut,
        MoveIn,
        SetToValue,
        NearStep,
        FarStep,
        AbsPosition
    }

    public enum UndistortZoomModes
    {
        None=0,
        FitVertical,
        FitHorizontal,
        UndistortAndZoom
    }
} 
