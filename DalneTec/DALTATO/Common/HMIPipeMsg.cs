/*
 * Message codes: each 2 variant uses 0x2xx and its 3 variant uses 0x4xx, with the same low byte.
 */
namespace DalneTec.DALTATO.Common
{

    public enum HMIPipeMsg
    {
        HMI_WCA_HEADER2 = 0x201,
        HMI_WCA_HEADER3 = 0x401,
        HMI_WCA_LINE2 = 0x202,
        HMI_WCA_LINE3 = 0x402,
        HMI_WCA_TRAILER2 = 0x203,
        HMI_WCA_TRAILER3 = 0x403,
        HMI_PIPE_VALID_MSG = 0x4759,
    };

}
