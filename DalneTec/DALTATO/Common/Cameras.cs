/*
 * Camera model identifiers with explicit values that have gaps, so 0, 7 to 9 and 11 to 29 match no
 * member.
 */
using System.Runtime.CompilerServices;
using System.Xml.Serialization;
using System.CodeDom.Compiler;
using System.Xml.Schema;


namespace DalneTec.DALTATO.Common
{
    #region Capabilities
    public enum Cameras
    {
        ARC = 1, // 0x00000001

        NIR = 2, // 0x00000002

        ARCBorescope = 3, // 0x00000003

        FTIEA = 4, // 0x00000004

        CommonCamera = 5, // 0x00000005

        CameraSimulator = 6, // 0x00000006

        SDS640 = 10, // 0x0000000A

        NIR2K = 30, // 0x0000001E

        NIR656 = 31, // 0x0000001F

        /// <summary>
        /// These two are written in hex: 0x28 is 40 and 0x29 is 41.
        /// </summary>
        MIR640 = 0x00000028,
        MIRB640 = 0x00000029
    }
    #endregion
}
