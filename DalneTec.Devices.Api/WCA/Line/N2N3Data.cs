using System.Linq;
using System.Runtime.Intrinsics.Arm;
using System.Runtime.InteropServices;

namespace DalneTec.Devices.Api.WCA.Line
{
    [StructLayout(LayoutKind.Sequential,CharSet = CharSet.Ansi, Pack = 2)]
    public struct N1DataStruct
    {
        public short replyCode;                           /* Communications - non-zero if problem 
                                                                      or if no messages are available */
        public ushort n1DataStructFormat;                     /* 16 for N1 */
        public ushort unitId;                                /* Not used, set to zero */
        public ushort messageLength;                         /* The number of bytes following */
        public ushort dataAvailableBitMap;                   /* indicates what is available in this structure */
        public ushort messageFormat;                         /* Values in low 8 bits (Always 0), 
                                                                  d7=0and d15=0 for old format (after slip) */
        public ushort encoderIO;                             /* Bit 0 is first input, higher numbers are higher inputs */
        public short numberOfSamples;                     /* Total from all boards */
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 41)]
        public short[] errorCode;                           /* error codes in pot 1-41 that 
                                                                     corresponding bit position of the following item */
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 2)]
        public ushort[] errorPosBitMap;                      /* bit map indicating position of 
                                                                     non-zero error codes: bits 0 to 15 in first word, 0 to 25 in second*/
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 4)]
        public short[] contextCode;                          /* Context = 4 shorts per unit (last three are reserved) */
        public float actualScannerSpeed;                  /* Product speed being sent from a scanner device in mm_per_ms */
        public ushort encoderCount;                          /* Not used */
        public ushort n1IsAProduct;                          /* non-zero if there is an operational ProductPass */

        /* Internal ZoneSummary Data (available if DataAvail bit 0 is set */
        public ushort lineNumber;                            /* Line number of this line */
        public short systemAlarm;                         /* System alarm */
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 12)]
        public short[] controlZoneData;                     /* In the order CC,CmnHs,LocHs,ZBar1-5,Ref,... */
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 12)]
        public short[] alarmData;                           /* zone alarm matching controlZoneData */
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 6)]
        public float[] analogInput;                         /* Back-end, Front-end, Aux-1, Aux-2, Ambient, User */
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 16)]
        public short[] digitalInput;                        /* order: 0-7, aux 0-7 inputs */
        public short auxThermoData;                       /* Aux Thermocoupl data = TC code */
        public short firstEdge;                           /* Edge of data found: use NOTE 11,12,13 codes or -1 for no Edge */
        public short lastEdge;                            /* Edge of data found: use NOTE 11,12,13 codes or -1 for no Edge */
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 4)]
        public short[] zoneStart;                           /* Product start of zone in samples (-1 if no edge) */
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 4)]
        public short[] zoneEnd;                             /* Product end of zone in samples (-1 if no edge) */
        public short firstSamplePosition;                 /* The index of the scan's first data sample in the array */
        public float targetWidth;                         /* Current target product width in mm */
        public short mm10PerLine;                         /* 10th of mm for this line when built */
        /* Note: How much fits in 512 long array? 512-(12+4+7*41+2+6*2+6*4+16+2+4)=161 long*/
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 161)]
        public short[] lineData;                            /* Lateral Profile Data: all zones lineData[line][sample] and 
                                                                   if SendLowRes false:26,pLocalZoneData 27, pLocalFlag 28, 
                                                                   pLocalEndData 29, pLocalEndFlag 30, pEndData 31 
                                                                   if SendLowRes true: remaining 182 are low res data 
                                                                   with cct the number of non-zero high sample that 
                                                                   each 10:1 low sample is made up of (default 10 but could be 
                                                                    < if at product end, ie items 150,151 could be 3 & 4 
                                                                    showing# of high samples = 3+4 = 7 or 60% with values (avg) 
                                                                    of 70 and 72 

                                                                    Note: The lineData is not fixed. 
                                                                    LineData[0]-LineData[14] can be reduced or not 
                                                                    sent at all as needed for efficient communication.
                                                                    LineData[25] and [28] are a new way for getting the 
                                                                    "local-to-zone" data and demarcation flag.*/
    }

    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode, Pack = 2)]
    public struct N2DataStruct
    {
        //Data (Pyro/CVC) fields
        public int n2DataStruct;           /* Version structure number (2=Pyro) */
        public int errorCode;              /* Controller System Error Code */
        public int dataAvailableBitMap;    /* indicates what is available in this and other structures */
        public int errCodePosBitMap;       /* bit position of non-zero error codes: bits 0 to 15 in first word, 15 to 25 in words 9&10 */
        public int millStationNumber;      /* The number of the mill pass */
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 50)]
        public string productName;             /* The product's name */
        public uint productNumber;             /* The Product Number */
        public int productNameSource;               /* From which Pr-Ty engines the mill pass information is taken */
        public int productStatus;                   /* Reflects current product's “input” status (Blind, Good) */
        public int corrAdded;              /* Whether the emissivity correction is 
                                                  done after the product's selection */
        public float prodDistance;          /* The distance between the device and the product */
        public int timeSampled;            /* The timestamp of when the meta line was created */
        public int isAProduct;                      /* Non-zero if there is a product present at the scanner */
        public int storageOn;               /* Whether data logging is enabled ( ON/OFF ) */
        public int lineNumber;             /* The number of the current meta line */
        public int speedSource;                     /* From which PP emgines the speed information is taken */
        public float speedOfProductInmmPer_ms;      /* The product speed in mm/ms */
        public int mmFromStartOfProduct;            /* The product distance from a head in mm */
        public int accurateDistance;                /* Possible value of the mmFromStart calculation (is not used for now) */
        public uint timeFromStartOfProduct;         /* Possible time of the mmFromStart calculation (is not used for now) */
        public int actAreaOfProduct;                /* mm2 - Accurate Area of monitored part of product (Crop'ed) */
        public int widthOfProduct;                  /* The calculated product width in mm */
        public short cfgChangeNumber;               /* The counter of the PLC configuration changes 
                                                                   (incremented after each PLC controller restart and save */
        public ushort noOfTrigValues;               /* Triggered Zone data used in Global averages below 
                                                                   And is the divisor for averaging purposes. 
                                                                   # samples = NoOfTrigValues * 110 */
        public short prodDistSource;                /* Source of contribution to the ProdDistance */
        /*Local Zone Statistics*/
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 8)]
        public int[] localZoneData;                 /* Local Zone Values on 8 32 bit ints 
                                                       corresponding to LocalZoneStart */
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 8)]
        public short[] localZoneStart;              /* Local-to-Product Zone Start Indicies */
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 8)]
        public short[] localZoneEnd;                /* Local-to-Product Zone End Indicies */
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 8)]
        public short[] localZoneBoardStart;         /* Local-to-Product Zone Start Indicies */
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 8)]
        public short[] localZoneBoardEnd;           /* Local-to-Product Zone End Indicies */
        /*Local Statistics (in general that means Zones statistics)*/
        public short profCt;                /* = 55 lateral Statistics count of total lateral values */
        public short profAvg;               /* = 60 Lateral averages */
        public float profStd;               /* = 61 Lateral standard deviation */
        public short profMin;               /* = 62 lateral minimum value */
        public short profMax;               /* = 63 lateral maximum value */
        /* so that up to 110 samples can now be made */ public N1LineData n1Data;               /* Line Data: array of 16 bit signed ints 
                                                   with Length = 110 Line samples */
    }

    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Ansi, Pack = 2)]
    public struct N3DataStruct
    {
        public int n3DataStruct;       /* Version structure number (3=N3) */
        public int ErrorCode;          /* Controller System Error Code */
        public int LineNumber;         /* The number of the line */
        /* Reference Data - the two reference lines are metaline struct of type size 244 N2 BCD Meta Line */
        public uint RefValid;          /* valid versus "withering" refrence lines */
        public N3ReferenceStruct ReferenceLines;
        public uint RefValidFw;            /* Valid versus "withering" the forward reference lines */
        public N3ReferenceStruct ReferenceLinesFw;
        public N2LineData n2Data;             /* Line Data: N2BCD MetaLine */
    }

    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Ansi, Pack = 2)]
    public struct N3ReferenceStruct
    {
        public uint ProductNumber;
        public uint PassInfo;           /* muxed value of [NumberOfSamples][1st] [mm] [Millstation num] */
        public int LineNumber;
    }
}
