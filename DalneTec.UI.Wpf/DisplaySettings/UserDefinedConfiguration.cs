/*
 * Holds one user-defined display setup: an integer ID plus paths to an ROI configuration and a
 * palette configuration, raising PropertyChanged on every property set so bound views refresh.
 * FromXml and AsXml read and write the same three child elements, so a saved value loads back
 * unchanged, and a null element yields ID 1 with empty paths.
 */
using System.Xml.Linq;

namespace DalneTec.UI.Wpf.DisplaySettings
{
    public class UserDefinedConfiguration : System.ComponentModel.INotifyPropertyChanged
    {
        public UserDefinedConfiguration() : this(1, "", "")
        {

        }
        public UserDefinedConfiguration(int id, string roiConfigPath, string paletteConfigPath)
        {
            ID = id;
            ROIConfigurationPath = roiConfigPath;
            PaletteConfigurationPath = paletteConfigPath;
        }

        private int _id;
        public int ID
        {
            get { return _id; }
            set { _id = value; RaisePropertyChanged("ID"); }
        }

        private string _roiConfigurationPath;
        public string ROIConfigurationPath
        {
            get { return _roiConfigurationPath; }
            set
            {
                _roiConfigurationPath = value;
                RaisePropertyChanged("ROIConfigurationPath");
            }
        }

        private string _paletteConfigurationPath;
        public string PaletteConfigurationPath
        {
            get { return _paletteConfigurationPath; }
            set
            {
                _paletteConfigurationPath = value;
                RaisePropertyChanged("PaletteConfigurationPath");
            }

        }

        internal static UserDefinedConfiguration FromXml(XElement configRoot)
        {
            if (configRoot == null)
            {
                return new UserDefinedConfiguration();
            }
            // The explicit int cast throws if ID is missing or not an integer, and reading Value
            // on a missing path element throws, so an element that exists but is incomplete fails
            // instead of falling back to the defaults.
            return new UserDefinedConfiguration(   (int)configRoot.Element("ID"),
                                                   configRoot.Element("ROIConfigurationPath").Value,
                                                   configRoot.Element("PaletteConfigurationPath").Value);
        }

        internal XElement AsXml() 
        { 
            return new XElement("UserDefinedConfiguration",new XElement("ID", ID),
                                                           new XElement("ROIConfigurationPath", ROIConfigurationPath),
                                                           new XElement("PaletteConfigurationPath", PaletteConfigurationPath));
        }


        public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// CallerMemberName fills the name only when it is omitted; the setters here pass it
        /// explicitly.
        /// </summary>
        private void RaisePropertyChanged([System.Runtime.CompilerServices.CallerMemberName] string propertyName = null)
        {
            PropertyChanged?.Invoke(this, new System.ComponentModel.PropertyChangedEventArgs(propertyName));
        }
    }
}
