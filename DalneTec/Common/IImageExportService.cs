using System;
using DalneTec.Common.Imaging;
using DalneTec.Common.Settings;

namespace DalneTec.Common
{
    /// <summary>
    /// The interface holds no state, so every call must pass the frame's own palette settings and
    /// device configuration along with the target name and format.
    /// </summary>
    public interface IImageExportService
    {
        /// <summary>
        /// Saves a thermal or optical image to disk in the specified file format.
        /// </summary>
        /// <param name="fileName">The output file name.</param>
        /// <param name="formatExtension">The format of the file to be saved.</param>
        /// <param name="frame">The frame to be saved.</param>
        /// <param name="paletteSettings">The palette settings to use if this is a thermal image.</param>
        /// <param name="deviceConfig">The device configuration</param>
        /// <returns></returns>
        public bool SaveThermalImage(String fileName, String formatExtension, ImageFrame frame, PaletteSettings paletteSettings, DeviceConfiguration deviceConfig);
    }
}
