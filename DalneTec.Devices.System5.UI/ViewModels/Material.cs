/*
 * Holds a material's id and display name and converts it to and from a Material element with Id
 * and Name attributes, the form EmissivitySettings reads and writes.
 */
using System.Xml.Linq;

namespace DalneTec.Devices.System5.UI.ViewModels
{
    public class Material
    {
        public Material()
        {
        }

        public Material(string id, string displayName)
        {
            Id = id;
            DisplayName = displayName;
        }

        public string Id { get; private set; }

        public string DisplayName { get; private set; }

        /// <summary>
        /// A missing attribute leaves the matching property null; the parameterless constructor
        /// lets this initializer fill the private setters.
        /// </summary>
        internal static Material FromXml(XElement xMaterial)
        {
            return new Material()
            {
                Id = (string)xMaterial.Attribute("Id"),
                DisplayName = (string)xMaterial.Attribute("Name")
            };
        }

        internal XElement AsXml()
        {
            return new XElement("Material",
                new XAttribute("Id", Id),
                new XAttribute("Name", DisplayName));
        }
    }
}
