using DalneTec.DALTATO.Common;
using DalneTec.UI.Wpf.Resources;

namespace DalneTec.DALTATO.PresentationLayer.UIControlPlugins
{
    /// <summary>
    /// Defines Map Display Mode
    /// </summary>
    public enum MapDisplayModeValues
    {
        /// <summary>
        /// Continuous and Product are plain names with no localised text.
        /// </summary>
        Continuous,
        Product
    }

    /// <summary>
    /// Describes type of E2PROM Operation (read or write)
    /// </summary>
    public enum ErfOperationType
    {
        /// <summary>
        /// Direction of an E2PROM access.
        /// </summary>
        Read,
        Write
    }
}
