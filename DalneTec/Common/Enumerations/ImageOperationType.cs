/*
 * Image operation types; Subtract, valued 0, is the only member.
 */
namespace DalneTec.Common.Enumerations;

public enum ImageOperationType
{
    Subtract
}
