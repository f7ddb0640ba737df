/*
 * Declares the two modes a tag can be in: design time and run time.
 */
#region usings

using DalneTec.Common;

#endregion usings

namespace DalneTec.Tags
{
    public enum TagMode
    {
        DesignTime,
        RunTime
    }
}
