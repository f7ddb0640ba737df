using System.Drawing;
using System.Linq;
using System.Runtime.InteropServices;


namespace DalneTec.Devices.Api.WCA.Trailer
{
    /// <summary>
    /// Pack = 2 keeps fields on 2-byte boundaries with no padding, so this order is the byte
    /// layout. Every ByValArray has a fixed element count: each Local Zone and lateral array holds
    /// exactly eight entries, one per zone.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode, Pack = 2)]
    public struct N2TrailerStruct
    {
        //Data (Pyro/CVC) fields
        public int n2TrailerStruct;     /* Version structure number (2=Pyro) */
        public int ErrorCode;       /* Controller System Error Code */

        //Mill Pass fields
        public int MillStationNumber;      /* The number of the mill pass */
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 50)]
        public string ProductName;             /* The product's name */
        public uint ProductNumber;           /* The Product Number */
        public int EmissCorrVal;            /* The emissivity value of the material being monitored */
        public int ProductStatus ;           /* Meaning of OB1Info bits: monitored product's status */
        public int MinTempInProduct;        /* The minimum screening level for temperature in product */
        public int MaxTempInProduct;        /* The maximum screening level for temperature in product */
        /// <summary>
        /// Four bytes, as on the wire, starting directly after MaxTempInProduct.
        /// </summary>
        public uint TimeSampled;        /* The time of monitoring */
        /// <summary>
        /// At most 2,048 lines.
        /// </summary>
        public int LinesSent;               /* The number of monitor lines transmitted from the PLC (Max=2,048) */
        public int StorageOn;               /* Whether data logging is enabled ( ON/OFF ) */
        /// <summary>
        /// At 110 samples per line, the 2,048-line maximum gives at most 225,280, well within uint
        /// range.
        /// </summary>
        public uint NoOfTrigValues;        /* The number of detected product samples (110 per line sent) */
        /// <summary>
        /// ushort, so this count cannot exceed 65,535.
        /// </summary>
        public ushort NoOfNotTriggered;     /* The # of post product beginning samples that are not triggered*/
        public uint AlarmInData;         /* The bit mask of raised alarms: 
                                           (d0=LOC_HS, d1=Ref, d2=Board BAR1, d4=Board BAR1*/

        // Local Zone Profile fields
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 8)]
        public int[] LocalZoneProfStart;    /* Local Zone start position 
                                                            (array of start position in pixels for each zone) */
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 8)]
        public int[] LocalZoneProfEnd;      /* Local Zone end position 
                                                            (array of end position in pixels for each zone)*/
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 8)]
        public int[] LocalZoneProfRef;      /* Local Zone profile reference 
                                                            (array of reference position in pixels for each zone) */
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 8)]
        public uint[] LocalZoneProfCt;       /* Local Zone profile number of the read values 
                                                            (array of numbers of the values read for each zone) */
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 8)]
        public double[] LocalZoneProfSum;    /* Local Zone profile sum of the read values of all zones 
                                                            (sum of values for each zones ((LocROIValSum[0..7])*100.0))*/
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 8)]
        public double[] LocalZoneProfSquare; /* Local Zone profile square sum of the read 
                                                            values of all zones (square sum of values for each 
                                                            zones ((LocROIValSqrSum[0..7]))*100.0))*/
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 8)]
        public short[] LocalZoneProfMin;    /* Local Zone profile minimum for each zones 
                                                            (minimum values for each zones (LocROIValMin[0..7]) */
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 8)]
        public short[] LocalZoneProfMax;    /* Local Zone profile maximum for each zones 
                                                            (max values for each zones (LocROIValMax[0..7]) */
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 8)]
        public float[] LocalZoneProfPar;    /* not used */
        /// <summary>
        /// Unused arrays still take their full size, here 8 floats or 32 bytes. They must stay so
        /// later offsets hold.
        /// </summary>
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 8)]
        public float[] LocalZoneProfVal;    /* not used */
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 8)]
        public int[] LocalZoneProfMode;      /* not used */
        /// <summary>
        /// Padding array of 8 shorts, 16 bytes, kept only for the layout.
        /// </summary>
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 8)]
        public short[] LocalZoneProfAlarm;  /* N2 padding 16 bit not used */
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 8)]
        public short[] LocalZoneProfAlarmMode;  /*N2 padding 16 bit not used */

        //Lateral Statistics fields
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 8)]
        public int[] LStatsfCt; /* Lateral statistics count of lateral values per zone */
        /// <summary>
        /// Lateral statistics hold one entry for each of the eight zones.
        /// </summary>
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 8)]
        public short[] LStatsfAvg; /* Lateral averages of each zone */
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 8)]
        public float[] LStatsfStd;  /* Lateral the standard deviation of each zone */
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 8)]
        public short[] LStatsfMax;  /* Lateral maximum values for each zones */
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 8)]
        public short[] LStatsfMin;  /* Lateral minimum values of each zone */

        //Hot Spots Data fields
        public double m_HSNumTotalSamples;     /* Local Zone Total # of product 
                                                            samples included in Hot Spot data */
        public double m_HSNumBadSamples;       /* Local Zone Total # of product samples considered to be HotSpot */
        /// <summary>
        /// A percentage, e.g. 50 bad samples out of 2,000 total gives 2.5.
        /// </summary>
        public double m_HSPrcntBadSamples;     /* Local Zone Total Percent of product samples considered to be HotSpot */
        public double m_HSNumTotalSize;        /* Local Zone Total square Size of monitored area */
        public double m_HSNumBadSize;          /* Local Zone Total square Size of Hot Spot area */
        /// <summary>
        /// A percentage of area, e.g. a bad size of 30 in a monitored size of 600 gives 5.
        /// </summary>
        public double m_HSPrcntBadSize;        /* Local Zone Total Percent Size of Hotspot relative to monitored area */
        public uint m_HSNumHotSpots;       /* Local Zone Total # of individual Hot spots (clusters) on 
                                                        which Hot Spot is flagged */
        //General from Pyrometer data
        public float AvgTempInProd;         /* Average temperature of the product used for emissivity calculation */
        public uint AvgTempInProdCt;       /* Count of the used values for emissivity calculation */
        /* Note: How much fits in 512 long array? 512-47= 465 long*/

        public N2TrailSlip mN2SlipData;        // Slip Structure
        /// <summary>
        /// Both nested records are laid out inline, so a change to either nested type moves
        /// ProdOpFlag and every field after it.
        /// </summary>
        public N2TrailAxMove mN2AxData;            // Device movement structure

        public short ProdOpFlag;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 8)]
        public short[] LocalZoneProfCfgTMax;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 8)]
        public int[] LocalZoneProfAboveTMaxCt;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 8)]
        public int[] LocalZoneProfTotalCt;

        /// <summary>
        /// PostProductData always marshals 900 shorts, 1,800 bytes, so the record size never
        /// depends on this length value.
        /// </summary>
        public int LenPostProductdata;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 900)]
        public short[] PostProductData;
    }

    /// <summary>
    /// The six leading ints take 24 bytes, so the nested trailer starts at byte offset 24.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Ansi, Pack = 2)]
    public struct N3TrailerStruct
    {
        public int n3TrailerStruct;             /* Version structure number (3=CVC) */
        public int ErrorCode;                   /* Controller System Error Code */
        public int MillProcLines;
        public int Lpu2Lines;
        /// <summary>
        /// -100 means not available, so check for it before using either length as a real value.
        /// </summary>
        public int LengthInmm;                  /* The product length in millimeters. -100 = N/A */
        public int LengthInmsec;                /* The product length  in milliseconds. -100= N/A */
        public N2Trailer n2Trailer;
    }

    /// <summary>
    /// Three 4-byte fields followed by five arrays of three ints give 12 + 60 = 72 bytes.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Ansi, Pack = 2)]
    public struct N2TrailSlipStruct
    {
        public int On;
        public int mmCircumference;           /* Roll Circumference */
        public float Speed;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 3)]
        public int[] TotalTime;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 3)]
        public int[] TotalCounts;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 3)]
        public int[] Totalmm;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 3)]
        public int[] Alarm;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 3)]
        public int[] Slips;
    }

    /// <summary>
    /// One int plus two arrays of three ints gives 4 + 12 + 12 = 28 bytes.
    /// </summary>
    [StructLayout(LayoutKind.Sequential,CharSet = CharSet.Ansi, Pack = 2)]
    public struct N2TrailAxMoveStruct
    {
        public int On;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 3)]
        public int[] Alarm;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 3)]
        public int[] Sensor;
    }
}
