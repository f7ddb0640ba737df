/*
 * Holds one input point for WPF binding: its number, an analog reading kept as text, and a digital
 * on/off state. Each property setter stores the value and then raises PropertyChanged with that
 * property's name, so a bound view refreshes. The event fires even when the new value equals the
 * old one.
 */
namespace DalneTec.DALTATO.PresentationLayer.UIControlPlugins
{
    public class AnalogAndDigitalInputPoints : System.ComponentModel.INotifyPropertyChanged
    {
        private int _inputNumber;
        private string _analogInputValue;
        private bool _digitalInputStatus;

        public int InputNumber
        {
            get { return _inputNumber; }
            set
            {
                _inputNumber = value;
                OnPropertyChanged("InputNumber");
            }
        }

        public string AnalogInputValue
        {
            get { return _analogInputValue; }
            set
            {
                _analogInputValue = value;
                OnPropertyChanged("AnalogInputValue");
            }
        }

        public bool DigitalInputStatus
        {
            get { return _digitalInputStatus; }
            set
            {
                _digitalInputStatus = value;
                OnPropertyChanged("DigitalInputStatus");
            }
        }

        /// <summary>
        /// The constructor goes through the setters, but no handler can be attached yet, so these
        /// notifications reach no one.
        /// </summary>
        public AnalogAndDigitalInputPoints(string analogValue, bool digitalStatus, int inputNumber)
        {
            AnalogInputValue = analogValue;
            DigitalInputStatus = digitalStatus;
            InputNumber = inputNumber;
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
