/*
 * Supplies a DescriptionAttribute whose text is looked up in resources on first read. The
 * constructor's description serves as the resource key. The Description getter reflects on the
 * given resources type for its static ResourceManager and Culture properties, then replaces the
 * key with the localized string.
 */
using System;
using System.ComponentModel;
using System.Globalization;
using System.Reflection;
using System.Resources;

namespace DalneTec.DALTATO.Common
{
    /// <summary>
    /// Can be applied to any target and repeated on one target; derived types and overriding
    /// members do not inherit it.
    /// </summary>
    [AttributeUsage(AttributeTargets.All, Inherited = false, AllowMultiple = true)]
    public class LocalizableDescriptionAttribute : DescriptionAttribute
    {
        private readonly Type _resourcesType;

        /// <summary>
        /// Marks that the lookup has run, so later reads return the stored DescriptionValue without
        /// reflection.
        /// </summary>
        private bool _isLocalized;

        public LocalizableDescriptionAttribute(string description, Type resourcesType)
            : base(description)
        {
            _resourcesType = resourcesType;
        }

        public override string Description
        {
            get
            {
                // Example: built with ("Unit", typeof(Res)), the first read calls
                // Res.ResourceManager.GetString("Unit", Res.Culture) and stores the result; later
                // reads return that text even if Res.Culture changes.
                if (!_isLocalized)
                {
                    //ResourceManager hack
                    var resMgr = _resourcesType.InvokeMember("ResourceManager",
                                           BindingFlags.Static | BindingFlags.GetProperty |
                                           BindingFlags.NonPublic | BindingFlags.Public,
                                           null, null, new object[] { }) as ResourceManager;

                    //Culture hack
                    var culture = _resourcesType.InvokeMember("Culture",
                                                BindingFlags.Static | BindingFlags.GetProperty |
                                                BindingFlags.NonPublic | BindingFlags.Public,
                                                null, null, new object[] { }) as CultureInfo;

                    //done with the hacks
                    _isLocalized = true;	//lock-free thread safety (no harm if set to true multiple times)

                    // Without a ResourceManager the key itself stays as the description; if the
                    // key is absent from the resources, GetString returns null and that becomes
                    // the description.
                    if (resMgr != null)
                        DescriptionValue = resMgr.GetString(DescriptionValue, culture);
                }

                return DescriptionValue;
            }
        }
    }
}
