/*
 * Level 1 device enumerations: a bit-flag category, so that one device can carry several
 * categories, and a list of connection states.
 */
using System;

namespace DalneTec.Devices.Api.Level1
{
    public static class DeviceLevel1Enumerations
    {
        #region Enums
        /// <summary>
        /// Bit masked Level 1 type descriptions for a device
        /// </summary>
        [Flags]
        public enum DeviceCategory
        {
            /// <summary>
            /// Each value is a distinct power of two, so categories combine with the bitwise OR
            /// operator; for example, Camera | Temperature is 0x22, and either bit can be tested
            /// with &amp;.
            /// </summary>
            None = 0x0,
            Pyrometer = 0x1,
            Camera = 0x2,
            Scanner = 0x4,
            CcvCamera = 0x8,
            Imager = 0x10,
            Temperature = 0x20,
            Instrument = 0x40,
            Line = 0x80
        }
        /// <summary>
        /// These values run from 0 to 10 in declaration order and are not flags, so they are
        /// compared by equality.
        /// </summary>
        public enum ConnectionStatus
        {
            Connecting = 0,
            Connected,
            Disconnected,
            Disconnecting,
            NotConnected,
            ConnectionError,
            ErrorInConfiguration,
            Ready,
            Simulated,
            Error,
            Waiting
        }
        #endregion
    }
}
