/*
 * Holds one N2 header as public fields: station and process identity, product naming and status,
 * emissivity and scanner settings, unit and resolution choices, cropping values, and a block of
 * Pdi product fields ending with a raw PDI array. The struct carries no logic, so filling and
 * reading it is left to its users. Copying an instance copies the scalars and string references,
 * while the PDI array stays shared between copies.
 */
namespace DalneTec.Devices.Api.WCA
{
    /// <summary>
    ///  struct for N2Header elements.
    /// </summary>
    public struct N2HeaderStruct
    {
        public int n2HeaderStruct;
        public int ErrorCode;
        public int MillStationNumber;
        public int ProductType;
        public int PassNumber;
        /// <summary>
        /// Strings, like the PDI array, are null in a default instance rather than empty.
        /// </summary>
        public string ProcessName;
        public float Emissivity;
        public string NameMill;
        public string ProcessNotes;
        public string StationUserNotes;
        public string ProductName;
        public uint ProductNumber;
        public int ProductNameSource;
        public int ProductStatus;
        public short ProdDistSource;
        public short ScanAngle;
        public short EmissCorrMode;
        public short Spare3;
        /// <summary>
        /// Declared ulong here, which is wider than the int timeSampled field of N2DataStruct, so a
        /// value moved from this field to that one needs an explicit cast.
        /// </summary>
        public ulong TimeSampled;
        public int StorageOn;
        public float SpeedOfProductInmmPer_ms;
        public float ActualScannerFrequency;
        public short ScannerId;
        public short IsSpecialScanner;
        public float ScannerTiltAngle;
        public float ProdDistance;
        public int TempUnits;
        public int DistUnits;
        public int LateralUnits;
        public int LateralResolution;
        public int LongitudinalUnits;
        public int LongitudinalResolution;
        public int ProductCropping;
        public float CROP_Nmm_OFF_FRONT_OF_PRODUCT;
        public float CROP_Nmm_OFF_END_OF_PRODUCT;
        public int PdiMessageId;
        public ushort DinFlag;
        public short Spare5;
        public int LPU3Processor;
        public int Boards;
        public short CfgChangeNumber;
        public short FirstSamplePosition;
        public short NumberOfSamples;
        public int PdiAvailableBitMap;
        public int PdiProductWidth;
        public int PdiProductLength;
        public short PdiProductTargetTemp;
        public short PdiProductTargetTempMin;
        public short PdiProductTargetTempMax;
        public short PdiProductMaxDisplayTemp;
        public short PdiProductMinDisplayTemp;
        public int PdiProductThickness;
        public short PdiProductDirection;
        public string PdiProductType;
        public string PdiProductString1;
        public string PdiProductString2;
        public short PdiDataStruct;
        public short PdiDataFormat;
        /// <summary>
        /// LenPDI is a separate count, and nothing in the struct keeps it equal to the length of
        /// PDI.
        /// </summary>
        public ushort LenPDI;
        public short[] PDI;
    }
}
