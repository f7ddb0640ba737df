/*
 * Trigger types: Conditional (0) or Percentage (1).
 */
namespace DalneTec.Common.Enumerations;

public enum TriggerType
{
    Conditional,
    Percentage
}
