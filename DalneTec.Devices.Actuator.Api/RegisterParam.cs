namespace DalneTec.Devices.Actuator.Api
{
    /// <summary>
    /// Modbus register parameters
    /// </summary>
    public enum RegisterParam
    {
        /// <summary>
        /// The firmware version
        /// </summary>
        FirmwareVersion,

        /// <summary>
        /// The dotted-decimal format IP Address
        /// </summary>
        IPAddress,

        /// <summary>
        /// A value to indicate whether the temperatures are displayed in Celsius or Fahrenheit
        /// (0 = Celsius, 1 = Fahrenheit)
        /// </summary>
        CorF,

        /// <summary>
        /// The MAC address (colon delimited format)
        /// </summary>
        MACaddress,

        /// <summary>
        /// A value to indicate whether the communications are connected
        /// (0 = not connected, 1 = connected)
        /// </summary>
        IsConnected,

        /// <summary>
        /// A value to indicate whether the device is reporting erroneous behaviour
        /// (0 = not reporting erroneous behaviour, 1 = reporting erroneous behaviour)
        /// </summary>
        IsErroneous,

        /// <summary>
        /// A value to indicate whether the device is operating in Simulation or Production mode
        /// (0 = Production, 1 = Simulation)
        /// </summary>
        OperationMode,

        /// <summary>
        /// Gets a value indicating whether the device is enabled
        /// </summary>
        IsDeviceEnabled,

        /// <summary>
        /// A value to indicate if the actuator is set to Dynamic or Static IP mode
        /// (0 = dynamic IP, 1 = static IP)
        /// </summary>
        StaticIP,

        /// <summary>
        /// The number of scan temperatures required.
        /// </summary>
        ScanTemperatures,

        /// <summary>
        /// The scan window start position (in counts)
        /// </summary>
        ScanRangeStart,

        /// <summary>
        /// The scan window end position (in counts)
        /// </summary>
        ScanRangeEnd,

        /// <summary>
        /// The laser hot spot (scan) position at the completion of the last scan
        /// </summary>
        HotSpotPosition,

        /// <summary>
        /// The minimum temperature measured during the last scan
        /// </summary>
        MinimumTemperature,

        /// <summary>
        /// The maximum temperature measured during the last scan
        /// </summary>
        MaximumTemperature,

        /// <summary>
        /// The current laser position (in counts)
        /// </summary>
        CurrentPosition,

        /// <summary>
        /// The current event temperature
        /// </summary>
        CurrentTemperature,

        /// <summary>
        /// The position in the scan range to set the laser to (in counts)
        /// </summary>
        SetPosition,

        /// <summary>
        /// The time of the last completed scan
        /// </summary>
        LastScanTime,

        /// <summary>
         /// Gets a value indicating whether a scan is in progress
         /// (0 = Scan in progress, 1 = No scan in progress).
         /// </summary>
        IsScanning,

        /// <summary>
        /// Gets a value indicating whether the red laser is lit.
        /// </summary>
        IsLedEnabled,

        /// <summary>
        /// Gets a count of the number of these parameters for querying purposes.
        /// </summary>
        Count
    }
}
