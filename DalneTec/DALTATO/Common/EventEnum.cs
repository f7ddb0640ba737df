/*
 * Event kinds numbered from zero in declaration order; None is the default.
 */
namespace DalneTec.DALTATO.Common
{
    public enum EventEnum
    {
        None,
        LeftMouseClickDown,
        LeftMouseClickUp,
        MouseOnPlugin,
        MouseOffPlugin,
        KeyEnter,
        UpdateTag
    }
}
