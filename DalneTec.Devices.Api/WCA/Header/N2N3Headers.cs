using System;
using System.Linq;
using System.Runtime.InteropServices;

namespace DalneTec.Devices.Api.WCA.Header
{
    /// <summary>
    /// Pack = 4 aligns ints and floats on 4-byte boundaries as the wire does, so 2 bytes of
    /// padding follow NumberOfSamples and PdiProductMinDisplayTemp. Field order and sizes form
    /// the byte layout, and any reorder or resize shifts every later offset. ByValArray sizes
    /// are fixed element counts, so PDI always holds 500 Int16 values (1,000 bytes) whatever
    /// LenPDI says.
    /// </summary>
    [StructLayout(LayoutKind.Sequential,CharSet = CharSet.Unicode, Pack = 4)]
    public struct N2HeaderStruct
    {
        /// <summary>
        /// The first int identifies the layout version, 2 for this record.
        /// </summary>
        public int n2HeaderStruct;			/* Version of the structure (=2 for N2) */
        public int ErrorCode;				/* Non-zero if there is a problem with the monitor
                                                     or if the device isn’t sending data */
        public int MillStationNumber;		/* Number of the mill pass */
        public int ProductType;			/* Product cooling channel (water, air or down-coiler)
                                                    or PDI type (cut length or round bar) */
        public int PassNumber;			/* The number of the pass (1–16) this header is sent for */
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 50)]
        public string ProcessName;		/* Name of the mill pass */
        public float Emissivity;			/* The emissivity of the product */
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 50)]
        public string NameMill;			/* User-selectable pass name combined from Process Name
                                                     and Station User Notes */
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 100)]
        public string ProcessNotes;		/* Arbitrary comments or instructions for the users */
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 100)]
        public string StationUserNotes;	/* Arbitrary comments or instructions for the users */
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 50)]
        public string ProductName;		/* The product's name */
        public uint ProductNumber;			/* The product's identifying number */
        public int ProductNameSource;		/* From which Pr-Ty engines the product information
                                                     is taken */
        public int ProductStatus;			/* Reflects current product's “input” status 
                                                    (Blind, Good) */
        public short ProdDistSource;		/* Source of contribution to the ProdDistance */
        public short ScanAngle;			/* Device's scan angle (2 for WCA) for the pass */
        public short EmissCorrMode;		/* The emissivity correction mode used in the 
                                                        pass' interval */
        public short Spare3;			/* The compiler-skipped data (reserved) */
        /// <summary>
        /// Spare3 above is reserved but occupies two bytes. Removing it would move TimeSampled and
        /// every field after it.
        /// </summary>
        public uint TimeSampled;			/* The time the scan's data is sampled 
                                                      until the scan is complete */
        public int StorageOn;				/* Whether data logging is enabled (1 ON, 0 OFF) */
        /// <summary>
        /// Millimetres per millisecond equals metres per second, so 2.5 here means 2.5 m/s.
        /// </summary>
        public float SpeedOfProductInmmPer_ms;	/* The product speed */
        public float ActualScannerFrequency;	/* Scanning frequency in Hz */
        public short ScannerId;			/* Scanner identifier */
        public short IsSpecialScanner;		/* The flag if this scanner type is special */
        public float ScannerTiltAngle;		/* The scanner tilt angle in degrees */
        public float ProdDistance;			/* The distance between the device and the product */
        public int TempUnits;				/* C or F */
        public int DistUnits;				/* mm, cm, in or ft */
        public int LateralUnits;			/* mm, cm, in or ft */
        /// <summary>
        /// Resolution acts as a divisor. With 10, a raw 125 is 12.5 mm; with 1, values are whole
        /// millimetres.
        /// </summary>
        public int LateralResolution;		/* 10 (for 0.1 mm); 1 (for 1 mm) */
        public int LongitudinalUnits;		/* mm, cm, in or ft */
        public int LongitudinalResolution;	/* 10 (for 0.1 mm); 1 (for 1 mm) */
        public int ProductCropping;		/* The zone of monitoring with the discarded areas 
                                                        around the edges for the mill pass (bit mask) */
        public float CROP_Nmm_OFF_FRONT_OF_PRODUCT;	/* The CROP distance from the product 
                                                        front edge for the mill pass (in mm) */
        public float CROP_Nmm_OFF_END_OF_PRODUCT;	/* The CROP distance to the product end 
                                                        for the mill pass (in mm) */
        public int PdiMessageId;			/* The id of the last sent PDI message */
        public ushort DinFlag;				/* A flag that indicates if the scan contains a new 
                                                        bit of digital auxiliary data */
        public short Spare5;
        /// <summary>
        /// Spare5 above is a two-byte placeholder that keeps this int and all later fields at their
        /// offsets.
        /// </summary>
        public int LPU3Processor;			/* Processor type: 1="T800", 2="Intel", 3=Xcard */
        public int Boards;					/* Number of LPU2 boards */
        public short CfgChangeNumber;		/* The counter of the PLC configuration changes 
                                               (incremented after each PLC controller restart and save) */
        public short FirstSamplePosition;	/* The index of the scan's first data sample in 
                                               the array containing all the scan data */
        public short NumberOfSamples;		/* The total number of samples in the scan data array 
                                               containing all the scan data (including error and alarms) */
        public int PdiAvailableBitMap;		/* N2_PDT_… available flags to be set */
        public int PdiProductWidth;		/* Product width in mm */
        public int PdiProductLength;		/* CutLength: [ProdLen,RBar]: DiamStart if RBar */
        public short PdiProductTargetTemp;	/* Product target temperature in dC (+1 000)*/
        public short PdiProductTargetTempMin;/* Product target minimum temperature in dC (+1 000) */
        public short PdiProductTargetTempMax;/* Product target maximum temperature in dC (+1 000) */
        public short PdiProductMaxDisplayTemp;/* Product maximum display temperature in dC (+1 000) */
        public short PdiProductMinDisplayTemp;/* Product minimum display temperature in dC (+1 000) */
        public int PdiProductThickness;	/* Product thickness in mm */
        public short PdiProductDirection; /* Product direction: 0=Head to tail; 1=Tail to head; 3=Stand */
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 50)]
        public string PdiProductType;		/* Product type (metal type customer specific string) */
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 50)]
        public string PdiProductString1;	/* Product string */
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 50)]
        public string PdiProductString2;	/* Product string */
        public short PdiDataStruct;		/* PDI data structure: 1=Cut length; 2=Round bar */
        /// <summary>
        /// The low byte is the data convention and the high byte the custom code. For example,
        /// 0x0302 is convention 2 with custom code 3.
        /// </summary>
        public short PdiDataFormat;		/*Lsb is data convention:1=MicroTALTANOR,2=WCA. 
                                               The custom code is in the high byte. */
        public ushort LenPDI;				/* PDI data following the header (array of Int16) insize 
                                               increment WCA = PdiNumberOfSampleValues * 4 */
        [MarshalAs(UnmanagedType.ByValArray,SizeConst =500)]
        public Int16[] PDI;
    }

    /// <summary>
    /// The three leading ints take 12 bytes, so the nested header starts at byte offset 12 under
    /// Pack = 2.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Ansi, Pack = 2)]
    public struct N3HeaderStruct
    {
        /// <summary>
        /// The version number is 3 for this record, distinguishing it from the version-2 header
        /// nested inside.
        /// </summary>
        public  int n3HeaderStruct;			/* Version of the structure (=3 for N3) */
        public  int ErrorCode;				/* Non-zero if there is a problem with 
                                                      the monitor or if the device isn’t sending data */
        public int MaxSamples;				/* Maximum number of samples. WCA = 512 */
        public N2HeaderStruct n2Header;
    }

}
