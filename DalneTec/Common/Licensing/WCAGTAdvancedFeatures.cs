/*
 * The same bits as WCAAdvancedFeatures except SpecialPP's 0x20; together they make 0xD8.
 */
using System;

namespace DalneTec.Common.Licensing;

[Flags]
public enum WCAGTAdvancedFeatures : uint
{
    StandardComms = 0x08,
    SpecialPDI = 0x10,
    SpecialPPP = 0x40,
    OPC = 0x80,
}
