/*
 * Operand order in a frame operation: live minus reference, or reference minus live.
 */
namespace DalneTec.Common.Enumerations;

public enum ImageOperandOrder
{
    LiveFrameMinusReference,
    ReferenceFrameMinusLive
}
