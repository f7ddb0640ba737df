/*
 * A single flag, OPC, on the same 0x80 bit as the advanced sets.
 */
using System;

namespace DalneTec.Common.Licensing;

[Flags]
public enum WCAGTBasicFeatures : uint
{
    OPC = 0x80,
}
