using System;
using System.IO;
using System.Text;

namespace DalneTec.Common.TemperatureProcessing
{
    /// <summary>
    /// Reads the binary calibration block of a NIR2K camera. The block starts at the "DBK" header
    /// (whose first two bytes the camera code may have cleared) and holds, little-endian: the
    /// header and a version byte, a 32-byte ASCII label, the date (year, month, day, hour, minute
    /// as shorts), sensor width, min and max in whole degrees C and X/Y data offsets as shorts, the
    /// exposure time as an int, an 8-byte ASCII field of view, flags (1 borescope, 2 image
    /// reversed, 4 NIR656), three SH coefficients, pixel size (µm), lens FD, three lens
    /// coefficients and the field-angle k1, k2, all floats.
    /// </summary>
    public class NIR2KCalibrationDataParser : Ftie1000CalibrationLabelParser
    {
        public bool IsNIR656 { get; private set; }
        public bool IsBorescope { get; private set; }
        public bool IsImageReversed { get; private set; }
        public int Width { get; private set; }
        public int ExposureTime { get; private set; }
        public int XDataOffset { get; private set; }
        public int YDataOffset { get; private set; }
        public string Fov { get; private set; }
        public float[] SHCoeffs { get; private set; }
        public float PixelSize { get; private set; }
        public float LensCorrectFD { get; private set; }
        public float[] LensCorrectCoeff { get; private set; }

        /// <summary>
        /// Returns the calibration label of the block.
        /// </summary>
        public string ParseNir2KCalibrationData(byte[] calibrationData)
        {
            var header = calibrationData.AsSpan().IndexOf("DBK"u8);
            if (header < 0)
                header = calibrationData.AsSpan().IndexOf("\0\0K"u8);

            // Past the three header bytes and the version byte.
            using var reader = new BinaryReader(new MemoryStream(calibrationData, header + 4, calibrationData.Length - header - 4));
            var label = Text(reader, 32);
            CalibrationDate = new DateTime(reader.ReadInt16(), reader.ReadInt16(), reader.ReadInt16(), reader.ReadInt16(), reader.ReadInt16(), 0);
            Width = reader.ReadInt16();
            TemperatureRangeC = new int[] { reader.ReadInt16(), reader.ReadInt16() };
            XDataOffset = reader.ReadInt16();
            YDataOffset = reader.ReadInt16();
            ExposureTime = reader.ReadInt32();
            Fov = Text(reader, 8);
            var flags = reader.ReadByte();
            IsBorescope = (flags & 1) != 0;
            IsImageReversed = (flags & 2) != 0;
            IsNIR656 = (flags & 4) != 0;
            SHCoeffs = new[] { reader.ReadSingle(), reader.ReadSingle(), reader.ReadSingle() };
            PixelSize = reader.ReadSingle();
            LensCorrectFD = reader.ReadSingle();
            LensCorrectCoeff = new[] { reader.ReadSingle(), reader.ReadSingle(), reader.ReadSingle() };
            FieldAngleK1 = reader.ReadSingle();
            FieldAngleK2 = reader.ReadSingle();
            return label;
        }

        private static string Text(BinaryReader reader, int length) => Encoding.ASCII.GetString(reader.ReadBytes(length)).TrimEnd('\0', ' ');
    }
}
