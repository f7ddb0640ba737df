/*
 * Advanced feature bits from 0x08 to 0x80; all five together make 0xF8.
 */
using System;

namespace DalneTec.Common.Licensing;

[Flags]
public enum WCAAdvancedFeatures : uint
{
    StandardComms = 0x08,
    SpecialPDI = 0x10,
    SpecialPP = 0x20,
    SpecialPPP = 0x40,
    OPC = 0x80,
}
