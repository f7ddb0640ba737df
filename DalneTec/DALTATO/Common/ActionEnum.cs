/*
 * Action kinds numbered from zero in declaration order; None is the default.
 */
namespace DalneTec.DALTATO.Common
{
    public enum ActionEnum
    {
        None,
        ShowTooltip,
        Exit,
        Get,
        Set,
        ShowWindow,
        ReadAssignedTag
    }
}
