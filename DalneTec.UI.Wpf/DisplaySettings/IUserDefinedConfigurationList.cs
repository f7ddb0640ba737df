/*
 * Holds a replaceable set of user-defined configurations and can write them out as an XML element.
 */
namespace DalneTec.UI.Wpf.DisplaySettings
{
    using System.Collections.Generic;
    using System.Xml.Linq;

    public interface IUserDefinedConfigurationList
    {
        IEnumerable<UserDefinedConfiguration> UserDefinedConfigurations { get; set; }
        XElement AsXml();
    }
}
