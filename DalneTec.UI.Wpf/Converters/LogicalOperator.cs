/*
 * Chooses whether conditions are joined by And or by Or.
 */
namespace DalneTec.UI.Wpf.Converters
{
    public enum LogicalOperator
    {
        And,
        Or
    }
}
