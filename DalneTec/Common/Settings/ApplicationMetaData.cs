using System.Linq;
using System.Xml.Linq;

namespace DalneTec.Common.Settings
{
    /// <summary>
    /// Data an application stores with a recording; Content is its XML, or null when it stores none.
    /// </summary>
    public class ApplicationMetaData
    {
        public ApplicationMetaData()
        {
        }

        public ApplicationMetaData(XElement content)
        {
            Content = content;
        }

        public XElement Content { get; }

        public XElement AsXml() => new XElement("ApplicationMetaData", Content);

        public static ApplicationMetaData FromXml(XElement xMetaData) =>
            new ApplicationMetaData(xMetaData?.Elements().FirstOrDefault());
    }
}
