using System.Runtime.InteropServices;
using DalneTec.Common.Imaging;

namespace DalneTec.Devices.Danu.Api
{
    public partial class DanuCamera
    {
        /// <summary>
        /// Reads one frame of two bytes per pixel into the frame's raw values, with the Mellor text
        /// of its bands; LWIR cameras check their active profile every LWIR_PROFILE_CHECK_INTERVAL_MS.
        /// </summary>
        protected override bool ReadFrame(ImageFrame frameData)
        {
            var mellorText = new MellorText(_modelVersion.CameraType);
            var imageData = MemoryMarshal.AsBytes(frameData.FrameData.RawValues.AsSpan()).Slice(0, _imageByteSize);
            if (_deviceTcp == null || !_deviceTcp.ReadFrame(imageData, ref mellorText, out var rxWaitTime))
                return false;

            frameData.FrameData.ProcessingStats.RXWaitTime = rxWaitTime;
            UpdateMellorTextValues(mellorText);

            if (_LWIRCheckProfileTimer.IsRunning && _LWIRCheckProfileTimer.ElapsedMilliseconds > LWIR_PROFILE_CHECK_INTERVAL_MS)
            {
                _lwirActiveProfile = LWIRReadActiveProfileNumber();
                _LWIRCheckProfileTimer.Restart();
            }

            return true;
        }

        /// <summary>
        /// Makes a stored profile the active one (EAP, the set command of RAP).
        /// </summary>
        private void LWIRSetActiveProfileNumber(int profileNumber)
        {
            if (SendCommand(DeviceTcp.BuildCommand("EAP", _lwirProfiles[profileNumber]), out _))
                _lwirActiveProfile = profileNumber;
        }
    }
}
