/*
 * Scanner status and error codes, 61 members in all. Each one carries a LocalizableDescription
 * whose key is "ScannerErrorTypes_" followed by the member name. SYSTEM_OK is 0 and is therefore
 * the type's default. The other codes are written in hex and run without gaps from 0x64 (100) to
 * 0x9e (158), then jump to 0xc7 (199). An integer from 1 to 99 or from 159 to 198 cast to this
 * type matches no member, and Enum.IsDefined returns false for it. The keys are string literals,
 * so renaming a member does not change its key.
 */
using System.CodeDom.Compiler;
using System.Xml.Serialization;
using System.Xml.Schema;
using System.ServiceModel;
using DalneTec.DALTATO.Common.Resources;

namespace DalneTec.DALTATO.Common
{
    /// <summary>
    /// Describes possible scanner error types.
    /// </summary>
    public enum ScannerErrorTypes
    {
        /// <summary>
        /// Zero is the only value below 100. An unset field of this type therefore reads as
        /// SYSTEM_OK.
        /// </summary>
        [LocalizableDescription("ScannerErrorTypes_SYSTEM_OK", typeof(CommonStrings))]
        SYSTEM_OK = 0,
        /// <summary>
        /// First code of the contiguous block: 0x64 is 100 in decimal, and each member after it
        /// adds one.
        /// </summary>
        [LocalizableDescription("ScannerErrorTypes_INVALID_ERROR_NUM", typeof(CommonStrings))]
        INVALID_ERROR_NUM = 0x64,
        [LocalizableDescription("ScannerErrorTypes_NO_SCANNER_SIGNAL", typeof(CommonStrings))]
        NO_SCANNER_SIGNAL = 0x65,
        [LocalizableDescription("ScannerErrorTypes_SCAN_LINE_TOO_SHORT", typeof(CommonStrings))]
        SCAN_LINE_TOO_SHORT = 0x66,
        [LocalizableDescription("ScannerErrorTypes_SCAN_LINE_TOO_LONG", typeof(CommonStrings))]
        SCAN_LINE_TOO_LONG = 0x67,
        [LocalizableDescription("ScannerErrorTypes_MICRO_HAS_RESET", typeof(CommonStrings))]
        MICRO_HAS_RESET = 0x68,
        [LocalizableDescription("ScannerErrorTypes_MICRO_RESET_NOT_RECOVERED", typeof(CommonStrings))]
        MICRO_RESET_NOT_RECOVERED = 0x69,
        [LocalizableDescription("ScannerErrorTypes_INVALID_CONFIG_BYTE", typeof(CommonStrings))]
        INVALID_CONFIG_BYTE = 0x6a,
        /// <summary>
        /// 0x6b is 107, the eighth code counting from 0x64.
        /// </summary>
        [LocalizableDescription("ScannerErrorTypes_MAX_SAMPLE_RATE_EXCEEDED", typeof(CommonStrings))]
        MAX_SAMPLE_RATE_EXCEEDED = 0x6b,
        [LocalizableDescription("ScannerErrorTypes_MIN_SAMPLE_RATE_NOT_ACHIEVED", typeof(CommonStrings))]
        MIN_SAMPLE_RATE_NOT_ACHIEVED = 0x6c,
        [LocalizableDescription("ScannerErrorTypes_SCANNER_SPEED_TOO_HIGH", typeof(CommonStrings))]
        SCANNER_SPEED_TOO_HIGH = 0x6d,
        [LocalizableDescription("ScannerErrorTypes_SCANNER_SPEED_TOO_LOW", typeof(CommonStrings))]
        SCANNER_SPEED_TOO_LOW = 0x6e,
        [LocalizableDescription("ScannerErrorTypes_SCANNER_SPEED_NOT_STABLE", typeof(CommonStrings))]
        SCANNER_SPEED_NOT_STABLE = 0x6f,
        /// <summary>
        /// 0x70 is 112; the block continues from 0x6f (111) without a gap.
        /// </summary>
        [LocalizableDescription("ScannerErrorTypes_NVRAM_FAULTY", typeof(CommonStrings))]
        NVRAM_FAULTY = 0x70,
        [LocalizableDescription("ScannerErrorTypes_NVRAM_RESET_TO_DEFAULTS", typeof(CommonStrings))]
        NVRAM_RESET_TO_DEFAULTS = 0x71,
        [LocalizableDescription("ScannerErrorTypes_MICRO_NOT_RESPONDING", typeof(CommonStrings))]
        MICRO_NOT_RESPONDING = 0x72,
        [LocalizableDescription("ScannerErrorTypes_DATA_OVERFLOW", typeof(CommonStrings))]
        DATA_OVERFLOW = 0x73,
        [LocalizableDescription("ScannerErrorTypes_DATA_NOT_VALID", typeof(CommonStrings))]
        DATA_NOT_VALID = 0x74,
        [LocalizableDescription("ScannerErrorTypes_OVERTEMP_CONDITION", typeof(CommonStrings))]
        OVERTEMP_CONDITION = 0x75,
        [LocalizableDescription("ScannerErrorTypes_SYSTEM_CLOCK_RESET", typeof(CommonStrings))]
        SYSTEM_CLOCK_RESET = 0x76,
        /// <summary>
        /// 0x77 is 119. Its key, like every key here, is the prefix plus this exact member name.
        /// </summary>
        [LocalizableDescription("ScannerErrorTypes_PC_HAS_RESET", typeof(CommonStrings))]
        PC_HAS_RESET = 0x77,
        [LocalizableDescription("ScannerErrorTypes_NEW_SAMPLING_RATE_FAILED", typeof(CommonStrings))]
        NEW_SAMPLING_RATE_FAILED = 0x78,
        /// <summary>
        /// 0x79 is 121.
        /// </summary>
        [LocalizableDescription("ScannerErrorTypes_MAINTENANCE_MODE_ACTIVE", typeof(CommonStrings))]
        MAINTENANCE_MODE_ACTIVE = 0x79,
        [LocalizableDescription("ScannerErrorTypes_OVERRUN_BUG", typeof(CommonStrings))]
        OVERRUN_BUG = 0x7a,
        [LocalizableDescription("ScannerErrorTypes_WATCHDOG_CHECK_FAILED", typeof(CommonStrings))]
        WATCHDOG_CHECK_FAILED = 0x7b,
        [LocalizableDescription("ScannerErrorTypes_NOT_ENOUGH_SAMPLES", typeof(CommonStrings))]
        NOT_ENOUGH_SAMPLES = 0x7c,
        [LocalizableDescription("ScannerErrorTypes_UNKNOWN_PRODUCT_VARIANT", typeof(CommonStrings))]
        UNKNOWN_PRODUCT_VARIANT = 0x7d,
        [LocalizableDescription("ScannerErrorTypes_SKIPPED_LINE", typeof(CommonStrings))]
        SKIPPED_LINE = 0x7e,
        /// <summary>
        /// 0x7f is 127, the last code below 0x80.
        /// </summary>
        [LocalizableDescription("ScannerErrorTypes_NO_FAST_TEMPERATURE_SIGNAL", typeof(CommonStrings))]
        NO_FAST_TEMPERATURE_SIGNAL = 0x7f,

        /// <summary>
        /// 0x80 is 128, the number in this member's name and key. With this member the block has no
        /// gap at 128.
        /// </summary>
        [LocalizableDescription("ScannerErrorTypes_UNUSED_128", typeof(CommonStrings))]
        UNUSED_128 = 0x80,

        /// <summary>
        /// 0x81 is 129, and the block continues from here one value at a time.
        /// </summary>
        [LocalizableDescription("ScannerErrorTypes_AMBIENT_TEMP_HIGH", typeof(CommonStrings))]
        AMBIENT_TEMP_HIGH = 0x81,
        [LocalizableDescription("ScannerErrorTypes_AMBIENT_TEMP_HIGH_HIGH", typeof(CommonStrings))]
        AMBIENT_TEMP_HIGH_HIGH = 0x82,
        [LocalizableDescription("ScannerErrorTypes_LOOSING_TRACKING", typeof(CommonStrings))]
        LOOSING_TRACKING = 0x83,
        [LocalizableDescription("ScannerErrorTypes_SCANNER_AMB_LOW", typeof(CommonStrings))]
        SCANNER_AMB_LOW = 0x84,
        [LocalizableDescription("ScannerErrorTypes_SCANNER_AMB_HIGH", typeof(CommonStrings))]
        SCANNER_AMB_HIGH = 0x85,
        [LocalizableDescription("ScannerErrorTypes_SCANNER_AMB_HIGH_HIGH", typeof(CommonStrings))]
        SCANNER_AMB_HIGH_HIGH = 0x86,
        [LocalizableDescription("ScannerErrorTypes_LASER_ACTIVATED", typeof(CommonStrings))]
        LASER_ACTIVATED = 0x87,
        /// <summary>
        /// 0x88 is 136.
        /// </summary>
        [LocalizableDescription("ScannerErrorTypes_ACQ_CARD_DRIVER_INIT_FAILED", typeof(CommonStrings))]
        ACQ_CARD_DRIVER_INIT_FAILED =0x88,
        [LocalizableDescription("ScannerErrorTypes_ISR_DRIVER_INIT_FAILED", typeof(CommonStrings))]
        ISR_DRIVER_INIT_FAILED = 0x89,
        [LocalizableDescription("ScannerErrorTypes_FRONT_PANEL_DRIVER_INIT_FAILED", typeof(CommonStrings))]
        FRONT_PANEL_DRIVER_INIT_FAILED = 0x8a,
        [LocalizableDescription("ScannerErrorTypes_ENCODER_CARD_INIT_FAILED", typeof(CommonStrings))]
        ENCODER_CARD_INIT_FAILED = 0x8b,
        [LocalizableDescription("ScannerErrorTypes_PROGRAM_STARTED", typeof(CommonStrings))]
        PROGRAM_STARTED = 0x8c,
        [LocalizableDescription("ScannerErrorTypes_ENCODER_CAL_OUT_SPEC", typeof(CommonStrings))]
        ENCODER_CAL_OUT_SPEC = 0x8d,
        /// <summary>
        /// 0x8e is 142.
        /// </summary>
        [LocalizableDescription("ScannerErrorTypes_MSG_INI_VERSION_ERROR", typeof(CommonStrings))]
        MSG_INI_VERSION_ERROR = 0x8e,

        /// <summary>
        /// 0x8f is 143.
        /// </summary>
        [LocalizableDescription("ScannerErrorTypes_ENCODER_NOT_MOVING_IN_PRODUCT", typeof(CommonStrings))]
        ENCODER_NOT_MOVING_IN_PRODUCT = 0x8f,
        [LocalizableDescription("ScannerErrorTypes_MAX_PRODUCT_LENGTH", typeof(CommonStrings))]
        MAX_PRODUCT_LENGTH = 0x90,
        [LocalizableDescription("ScannerErrorTypes_IO_SYSTEM_CONFIG_CHANGED", typeof(CommonStrings))]
        IO_SYSTEM_CONFIG_CHANGED = 0x91,
        [LocalizableDescription("ScannerErrorTypes_IO_SYSTEM_CON_FAILED", typeof(CommonStrings))]
        IO_SYSTEM_CON_FAILED = 0x92,
        [LocalizableDescription("ScannerErrorTypes_IO_SYSTEM_LOGIN_FAILED", typeof(CommonStrings))]
        IO_SYSTEM_LOGIN_FAILED = 0x93,
        [LocalizableDescription("ScannerErrorTypes_IO_SYSTEM_DATA_EXCHG_ERR", typeof(CommonStrings))]
        IO_SYSTEM_DATA_EXCHG_ERR = 0x94,
        [LocalizableDescription("ScannerErrorTypes_IO_SYSTEM_CHANNEL_STATUS_ERR", typeof(CommonStrings))]
        IO_SYSTEM_CHANNEL_STATUS_ERR = 0x95,
        /// <summary>
        /// 0x96 is 150, the number used in this member's name and key.
        /// </summary>
        [LocalizableDescription("ScannerErrorTypes_ERR_150", typeof(CommonStrings))]
        ERR_150 = 0x96,
        [LocalizableDescription("ScannerErrorTypes_EMUL_NOSCAN_CON", typeof(CommonStrings))]
        EMUL_NOSCAN_CON = 0x97,
        [LocalizableDescription("ScannerErrorTypes_EMUL_NO_SCAN_SHO", typeof(CommonStrings))]
        EMUL_NO_SCAN_SHO = 0x98,
        [LocalizableDescription("ScannerErrorTypes_EMUL_SCAN_SND_CMD", typeof(CommonStrings))]
        EMUL_SCAN_SND_CMD = 0x99,
        [LocalizableDescription("ScannerErrorTypes_EMUL_SCAN_SEND_RESP", typeof(CommonStrings))]
        EMUL_SCAN_SEND_RESP = 0x9a,
        [LocalizableDescription("ScannerErrorTypes_IO_SYSTEM_IO_CHANNEL_STATUS_ERR", typeof(CommonStrings))]
        IO_SYSTEM_IO_CHANNEL_STATUS_ERR = 0x9b,
        /// <summary>
        /// 0x9c is 156.
        /// </summary>
        [LocalizableDescription("ScannerErrorTypes_ANALOG_IP_OUT_OF_RANGE", typeof(CommonStrings))]
        ANALOG_IP_OUT_OF_RANGE = 0x9c,
        [LocalizableDescription("ScannerErrorTypes_ANALOG_IP_FAILED", typeof(CommonStrings))]
        ANALOG_IP_FAILED = 0x9d,
        /// <summary>
        /// 0x9e is 158, the last value of the contiguous block; no member is defined from 159 to
        /// 198.
        /// </summary>
        [LocalizableDescription("ScannerErrorTypes_EMISSIVITY_CLIPPED_TO_RANGE", typeof(CommonStrings))]
        EMISSIVITY_CLIPPED_TO_RANGE = 0x9e,
        /// <summary>
        /// 0xc7 is 199, the number in this member's name. It stands apart from the block, 41 above
        /// 0x9e.
        /// </summary>
        [LocalizableDescription("ScannerErrorTypes_UNUSED_199", typeof(CommonStrings))]
        UNUSED_199 = 0xc7
    }
}
