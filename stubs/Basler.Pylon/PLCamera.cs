// Stand-in for Basler's pylon .NET SDK (Basler.Pylon); not the vendor's code.
// The parameter names DalneTec's code uses.
namespace Basler.Pylon
{
    /// <summary>
    /// Only the names listed here exist, a small part of the real PLCamera's parameter names.
    /// </summary>
    public static class PLCamera
    {
        public static readonly IntegerName BinningHorizontal = new("BinningHorizontal");
        public static readonly IntegerName BinningVertical = new("BinningVertical");
        public static readonly IntegerName ExposureTimeRaw = new("ExposureTimeRaw");
        public static readonly IntegerName FileAccessLength = new("FileAccessLength");
        public static readonly IntegerName FileAccessOffset = new("FileAccessOffset");
        public static readonly IntegerName FileSize = new("FileSize");
        public static readonly IntegerName GainRaw = new("GainRaw");
        public static readonly IntegerName GevCurrentIPConfiguration = new("GevCurrentIPConfiguration");
        public static readonly IntegerName GevHeartbeatTimeout = new("GevHeartbeatTimeout");
        public static readonly IntegerName GevPersistentIPAddress = new("GevPersistentIPAddress");
        public static readonly IntegerName GevPersistentSubnetMask = new("GevPersistentSubnetMask");
        public static readonly IntegerName GevSCPD = new("GevSCPD");
        public static readonly IntegerName GevSCPSPacketSize = new("GevSCPSPacketSize");
        public static readonly IntegerName Height = new("Height");
        public static readonly IntegerName LineStatusAll = new("LineStatusAll");
        public static readonly IntegerName OffsetX = new("OffsetX");
        public static readonly IntegerName OffsetY = new("OffsetY");
        public static readonly IntegerName Width = new("Width");
        public static readonly FloatName AcquisitionFrameRateAbs = new("AcquisitionFrameRateAbs");
        public static readonly FloatName TemperatureAbs = new("TemperatureAbs");
        public static readonly BooleanName AcquisitionFrameRateEnable = new("AcquisitionFrameRateEnable");
        public static readonly BooleanName ChunkEnable = new("ChunkEnable");
        public static readonly BooleanName ChunkModeActive = new("ChunkModeActive");
        public static readonly BooleanName ReverseX = new("ReverseX");
        public static readonly BooleanName ReverseY = new("ReverseY");
        public static readonly CommandName FileOperationExecute = new("FileOperationExecute");
        public static readonly StringName DeviceFirmwareVersion = new("DeviceFirmwareVersion");

        public static readonly AcquisitionModeEnum AcquisitionMode = new();
        public static readonly BinningModeEnum BinningHorizontalMode = new("BinningHorizontalMode");
        public static readonly BinningModeEnum BinningVerticalMode = new("BinningVerticalMode");
        public static readonly ChunkSelectorEnum ChunkSelector = new();
        public static readonly FileOpenModeEnum FileOpenMode = new();
        public static readonly FileOperationSelectorEnum FileOperationSelector = new();
        public static readonly FileSelectorEnum FileSelector = new();
        public static readonly GainAutoEnum GainAuto = new();
        public static readonly LineFormatEnum LineFormat = new();
        public static readonly LineModeEnum LineMode = new();
        public static readonly LineSelectorEnum LineSelector = new();
        public static readonly LineSourceEnum LineSource = new();
        /// <summary>
        /// The stub offers only Mono16 and Mono12Packed, while the real pixel-format enumeration
        /// also has others such as Mono8.
        /// </summary>
        public static readonly PixelFormatEnum PixelFormat = new();
        public static readonly TemperatureSelectorEnum TemperatureSelector = new();

        public sealed class AcquisitionModeEnum() : EnumName("AcquisitionMode") { public readonly string Continuous = "Continuous"; }
        public sealed class BinningModeEnum(string name) : EnumName(name) { public readonly string Average = "Average"; }
        public sealed class ChunkSelectorEnum() : EnumName("ChunkSelector") { public readonly string ExposureTime = "ExposureTime"; }
        public sealed class FileOpenModeEnum() : EnumName("FileOpenMode") { public readonly string Read = "Read"; }
        public sealed class FileOperationSelectorEnum() : EnumName("FileOperationSelector") { public readonly string Open = "Open", Read = "Read", Close = "Close"; }
        public sealed class FileSelectorEnum() : EnumName("FileSelector") { public readonly string UserData = "UserData"; }
        public sealed class GainAutoEnum() : EnumName("GainAuto") { public readonly string Off = "Off"; }
        public sealed class LineFormatEnum() : EnumName("LineFormat") { public readonly string OptoCoupled = "OptoCoupled"; }
        public sealed class LineModeEnum() : EnumName("LineMode") { public readonly string Output = "Output"; }
        public sealed class LineSelectorEnum() : EnumName("LineSelector") { public readonly string Out1 = "Out1", Out2 = "Out2"; }
        public sealed class LineSourceEnum() : EnumName("LineSource") { public readonly string UserOutput = "UserOutput"; }
        public sealed class PixelFormatEnum() : EnumName("PixelFormat") { public readonly string Mono16 = "Mono16", Mono12Packed = "Mono12Packed"; }
        public sealed class TemperatureSelectorEnum() : EnumName("TemperatureSelector") { public readonly string Sensorboard = "Sensorboard", Coreboard = "Coreboard"; }
    }

    public static class PLStream
    {
        public static readonly BooleanName AutoPacketSize = new("AutoPacketSize");
    }

    public static class PLChunkData
    {
        public static readonly FloatName ChunkExposureTime = new("ChunkExposureTime");
    }
}
