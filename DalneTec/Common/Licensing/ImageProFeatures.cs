/*
 * Licensed feature bits that can be combined: Glass | SDS is 1 + 8 = 9, and None is 0.
 */
using System;

namespace DalneTec.Common.Licensing;

[Flags]
public enum ImageProFeatures : uint
{
    None = 0,
    Glass = 1,
    Online = 2,
    OPC = 4,
    SDS = 8,
}
