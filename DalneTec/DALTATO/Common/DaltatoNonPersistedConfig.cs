/*
 * Holds the editable settings of one analog output, one digital input or one digital output
 * channel as plain in-memory objects for UI data binding. Each class keeps a private backing field
 * per property. A setter stores the new value and then, in most properties, calls the class's own
 * OnPropertyChanged with the property name so bound views refresh. Values are taken as given:
 * setters do no range checks and raise the event even when the new value equals the old one. The
 * three classes share no state, and each has its own event.
 */
using System.ComponentModel;

namespace DalneTec.DALTATO.Common
{
    /// <summary>
    /// The class is used to store the analog output config
    /// </summary>
    public class DALTATOAnalogOutputConfig : INotifyPropertyChanged
    {
        /// <summary>
        /// Channel index of this analog output; the setter accepts any int, including negatives,
        /// without checking it.
        /// </summary>
        public int OutputNumber
        {
            get { return _outputNumber; }
            set
            {
                _outputNumber = value;
                // The string passed must match the property name exactly, because binding engines
                // compare it to the bound path; a misspelt name would leave bound controls showing
                // stale values.
                OnPropertyChanged("OutputNumber");
            }
        }
        private int _outputNumber;


        public LsphdAnalogOutputFunctions Functions
        {
            get { return _functions; }
            set
            {
                _functions = value;
                OnPropertyChanged("Functions");
            }
        }
        private LsphdAnalogOutputFunctions _functions;


        /// <summary>
        /// Numeric setting kept alongside Functions; nothing here checks it against Functions or
        /// Range, so any double, NaN included, is stored.
        /// </summary>
        public double FunctionParameter
        {
            get { return _functionParameter; }
            set
            {
                _functionParameter = value;
                OnPropertyChanged("FunctionParameter");
            }
        }
        private double _functionParameter;



        /// <summary>
        /// Changing Range raises only its own notification; FunctionParameter and DiagnosticValue
        /// keep their current values.
        /// </summary>
        public LsphdAnalogRange Range
        {
            get { return _range; }
            set
            {
                _range = value;
                OnPropertyChanged("Range");
            }
        }
        private LsphdAnalogRange _range;




        public bool IsEnabled
        {
            get { return _isEnabled; }
            set
            {
                _isEnabled = value;
                OnPropertyChanged("IsEnabled");
            }
        }
        private bool _isEnabled;


        public string Label
        {
            get { return _label; }
            set
            {
                _label = value;
                OnPropertyChanged("Label");
            }
        }
        private string _label;



        /// <summary>
        /// Notifies on every assignment, so writing the same reading again still refreshes bound
        /// views.
        /// </summary>
        public double DiagnosticValue
        {
            get { return _diagnosticValue; }
            set
            {
                _diagnosticValue = value;
                OnPropertyChanged("DiagnosticValue");
            }
        }
        private double _diagnosticValue;


        /// <summary>
        /// To notify the changes in UI
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// On Property Changed.
        /// </summary>
        /// <param name="propertyName">Name of the property.</param>

        private void OnPropertyChanged(string propertyName)
        {
            // Skips raising when no handler is subscribed, since invoking a null delegate would
            // throw a NullReferenceException.
            if (PropertyChanged != null)
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
        }

    }

    /// <summary>
    /// non persisted digital input
    /// used for ui
    /// </summary>
    public class DALTATODigitalInputConfig : INotifyPropertyChanged
    {
        
        /// <summary>
        /// Same pattern as the analog OutputNumber: an unchecked channel index with its own
        /// notification.
        /// </summary>
        public int InputNumber
        {
            get { return _inputNumber; }
            set
            {
                _inputNumber = value;
                OnPropertyChanged("InputNumber");
            }
        }
        private int _inputNumber;



        public LsphdDigitalInputFunctions Functions
        {
            get { return _functions ; }
            set
            {
                _functions = value;
               
            }
        }
        private LsphdDigitalInputFunctions _functions;




        public double FunctionParameter
        {
            get { return _functionParameter; }
            set
            {
                _functionParameter = value;
                OnPropertyChanged("FunctionParameter");
            }
        }
        private double _functionParameter;



        public bool IsEnabled
        {
            get { return _isEnabled; }
            set
            {
                _isEnabled = value;
                OnPropertyChanged("IsEnabled");
            }
        }
        private bool _isEnabled;


        /// <summary>
        /// May be null or empty; the setter stores it unchanged and notifies.
        /// </summary>
        public string Label
        {
            get { return _label; }
            set
            {
                _label = value;
                OnPropertyChanged("Label");
            }
        }
        private string _label;





        /// <summary>
        /// To notify the changes in UI
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// On Property Changed.
        /// </summary>
        /// <param name="propertyName">Name of the property.</param>

        private void OnPropertyChanged(string propertyName)
        {
            // Only handlers subscribed at the moment of the call are notified, synchronously,
            // before the setter returns.
            if (PropertyChanged != null)
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
        }

    }

    /// <summary>
    /// Non persisted digital output used in UI
    /// </summary>
    public class DALTATODigitalOutputConfig : INotifyPropertyChanged
    {
        /// <summary>
        /// Digital output settings add Hysteresis and IsDiagnosticEnabled to the fields that the
        /// analog output also has.
        /// </summary>
        public int OutputNumber
        {
            get { return _outputNumber; }
            set
            {
                _outputNumber = value;
                OnPropertyChanged("OutputNumber");
            }
        }
        private int _outputNumber;



        public LsphdDigitalOutputFunctions Functions
        {
            get { return _functions; }
            set
            {
                _functions = value;

                OnPropertyChanged("Functions");
            }
        }
        private LsphdDigitalOutputFunctions _functions;



        public double FunctionParameter
        {
            get { return _functionParameter; }
            set
            {
                _functionParameter = value;
                OnPropertyChanged("FunctionParameter");
            }
        }
        private double _functionParameter;





        /// <summary>
        /// Kept independently of FunctionParameter; no relation between the two values is enforced
        /// here.
        /// </summary>
        public double Hysteresis
        {
            get { return _hysteresis; }
            set
            {
                _hysteresis = value;
                OnPropertyChanged("Hysteresis");
            }
        }
        private double _hysteresis;



        public bool IsEnabled
        {
            get { return _isEnabled; }
            set
            {
                _isEnabled = value;
                OnPropertyChanged("IsEnabled");
            }
        }
        private bool _isEnabled;


        public string Label
        {
            get { return _label; }
            set
            {
                _label = value;
                OnPropertyChanged("Label");
            }
        }
        private string _label;



        /// <summary>
        /// Separate from IsEnabled, so each flag can be on or off regardless of the other.
        /// </summary>
        public bool IsDiagnosticEnabled
        {
            get { return _isDiagnosticEnabled; }
            set
            {
                _isDiagnosticEnabled = value;
                OnPropertyChanged("IsDiagnosticEnabled");
            }
        }
        private bool _isDiagnosticEnabled;
        
        /// <summary>
        /// To notify the changes in UI
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// On Property Changed.
        /// </summary>
        /// <param name="propertyName">Name of the property.</param>

        private void OnPropertyChanged(string propertyName)
        {
            // Handlers run on the thread that assigned the property.
            if (PropertyChanged != null)
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
        }

        
    }


}
