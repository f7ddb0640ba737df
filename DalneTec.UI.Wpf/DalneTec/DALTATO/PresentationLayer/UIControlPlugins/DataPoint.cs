/*
 * Pairs a width value with a temperature value as one point for a bound view. Each setter stores
 * the new double and raises PropertyChanged with that property's name, even when the value is
 * unchanged.
 */
namespace DalneTec.DALTATO.PresentationLayer.UIControlPlugins
{
    public class DataPoint : System.ComponentModel.INotifyPropertyChanged
    {
        /// <summary>
        /// Data Point.
        /// </summary>
        public DataPoint(double paramWidthDataValue, double paramTemperatureDataValue)
        {
            // Assigning through the setters raises PropertyChanged, but no handler can be attached
            // during construction, so nothing is notified.
            WidthDataValue = paramWidthDataValue;
            TemperatureDataValue = paramTemperatureDataValue;
        }

        private double _widthDataValue;
        /// <summary>
        /// Width and temperature notify independently, so changing one does not raise a change for
        /// the other.
        /// </summary>
        public double WidthDataValue
        {
            get
            {
                return _widthDataValue;
            }

            set
            {
                _widthDataValue = value;
                OnPropertyChanged("WidthDataValue");
            }
        }

        private double _temperatureDataValue;
        public double TemperatureDataValue
        {
            get
            {
                return _temperatureDataValue;
            }

            set
            {
                _temperatureDataValue = value;
                OnPropertyChanged("TemperatureDataValue");
            }
        }

        public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;

        private void OnPropertyChanged(string propertyName)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new System.ComponentModel.PropertyChangedEventArgs(propertyName));
            }
        }
    }
}
