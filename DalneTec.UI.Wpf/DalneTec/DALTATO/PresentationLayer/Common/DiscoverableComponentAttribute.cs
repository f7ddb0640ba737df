using System;

namespace DalneTec.DALTATO.PresentationLayer.Common
{
    /// <summary>
    /// This attribute is used to mark all controls that the framework should be able to discover.
    /// </summary>
    /// <remarks>
    /// The original idea of having the IDiscoverableUIControl interface was not appliacble to all the controls, 
    /// therefore, moved to using attributes to mark the components that should be discoverable by the
    /// framework.
    /// </remarks>
    public class DiscoverableComponentAttribute : Attribute
    {
    }
}
