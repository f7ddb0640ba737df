using System;

namespace DalneTec.Common.Localization
{
    /// <summary>
    /// The DALTATO attribute under the namespace of the Common enumerations; the description text is
    /// the resource key looked up in the given resources type.
    /// </summary>
    [AttributeUsage(AttributeTargets.All, Inherited = false, AllowMultiple = true)]
    public sealed class LocalizableDescriptionAttribute : DALTATO.Common.LocalizableDescriptionAttribute
    {
        public LocalizableDescriptionAttribute(string description, Type resourcesType)
            : base(description, resourcesType)
        {
        }
    }
}
