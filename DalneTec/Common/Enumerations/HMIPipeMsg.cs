/*
 * Codes add 1, 2 or 3 (header, line or trailer) to 0x200 or 0x400, so HMI_WCA_LINE3 is 0x402.
 */
namespace DalneTec.Common.Enumerations;

public enum HMIPipeMsg
{
    HMI_WCA_HEADER2 = (ushort)1 + 0x200,
    HMI_WCA_HEADER3 = (ushort)1 + 0x400,
    HMI_WCA_LINE2 = (ushort)2 + 0x200,
    HMI_WCA_LINE3 = (ushort)2 + 0x400,
    HMI_WCA_TRAILER2 = (ushort)3 + 0x200,
    HMI_WCA_TRAILER3 = (ushort)3 + 0x400,
    HMI_PIPE_VALID_MSG = 0x4759,
}
