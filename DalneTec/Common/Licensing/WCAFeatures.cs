/*
 * Bit flags with one bit per member, combined with OR; for example WCAMain | OPC is 1 + 128 = 129.
 */
namespace DalneTec.Common.Licensing
{
    using System;

    [Flags]
    public enum WCAFeatures : uint
    {
        None = 0,
        WCAMain = 1 << 0,
        Advanced = 1 << 1,
        RealTime = 1 << 2,
        StandardComms = 1 << 3,
        SpecialPDI = 1 << 4,
        SpecialPP = 1 << 5,
        SpecialPPP = 1 << 6,
        OPC = 1 << 7
    }
}
