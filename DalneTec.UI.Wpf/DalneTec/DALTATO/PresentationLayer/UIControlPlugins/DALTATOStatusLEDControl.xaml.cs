/*
 * Shows an LED that is green when every tag value tied to it reads as true and dark red otherwise.
 * It also saves and restores its settings through a generic name/value form. Tag values arrive
 * either all at once through DeviceTagValues or one at a time through UpdateTagsValues, and both
 * paths end in UpdateProperties, which recomputes the state over the whole dictionary, sets Status
 * and repaints on the dispatcher. The control is its own DataContext, so its XAML binds straight
 * to these properties.
 */
namespace DalneTec.DALTATO.PresentationLayer.UIControlPlugins
{
    using DalneTec.DALTATO.Common;
    using System;
    using System.Collections.Generic;
    using System.Collections.ObjectModel;
    using System.Linq;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Media;
    using System.Windows.Threading;

    /// <summary>
    /// Interaction logic for DALTATOStatusLEDControl.xaml
    /// </summary>
    public partial class DALTATOStatusLEDControl : UserControl, System.ComponentModel.INotifyPropertyChanged
    {
        /// <summary>
        /// Starts true, so the control reports the green state before any tag value arrives; a
        /// control restored from its generic form also starts here, since Status is not saved.
        /// </summary>
        private bool _status = true;

        /// <summary>
        /// Static and reassigned by every constructor call, so all instances share one table from
        /// property name to description text.
        /// </summary>
        public static Dictionary<string, string> PropertyNames;

        public DALTATOStatusLEDControl()
        {
            this.Language = System.Windows.Markup.XmlLanguage.GetLanguage(
                System.Globalization.CultureInfo.CurrentCulture.Name);

            InitializeComponent();

            TagBindings = new ObservableCollection<TagType>();

            PropertyNames = new Dictionary<string, string>
                {
                    { "Name", "Gets or sets the Name of a FrameworkElement" },
                    { "Height", "Gets or sets the height of a FrameworkElement" },
                    { "Width", "Gets or sets the width of a System.Windows.FrameworkElement" },
                    { "Event", "Select the Events" },
                    { "EventAction", "Select the Actions" }
                };

            this.DataContext = this;
        }

        public EventEnum Event
        {
            get;
            set;
        }

        public ActionEnum EventAction
        {
            get;
            set;
        }

        public TagType TagBinding
        {
            get;
            set;
        }

        private ObservableCollection<TagType> _tagBindings;

        public ObservableCollection<TagType> TagBindings
        {
            get { return _tagBindings; }
            set
            {
                _tagBindings = value;
                OnPropertyChanged("TagBindings");
            }
        }

        public string WindowBinding
        {
            get;
            set;
        }

        /// <summary>
        /// Null until assigned, because the constructor does not create it; UpdateTagsValues needs
        /// this set first.
        /// </summary>
        private Dictionary<string, string> _deviceTagValues;

        public Dictionary<string, string> DeviceTagValues
        {
            get
            {
                return _deviceTagValues;
            }
            set
            {
                _deviceTagValues = value;
                // The value must not be null, because it is enumerated at once. Each entry
                // triggers a pass over the whole dictionary, and every pass gives the same result,
                // so the LED is repainted once per entry with the same state.
                foreach (var kvp in DeviceTagValues)
                {
                    UpdateProperties(kvp.Key, kvp.Value);
                }
            }
        }

        public bool Status
        {
            get
            {
                return _status;
            }
            set
            {
                _status = value;
                OnPropertyChanged("Status");
            }
        }

        /// <summary>
        /// The id and value arguments are not read; the state comes from every entry in
        /// DeviceTagValues.
        /// </summary>
        private void UpdateProperties(string id, string value)
        {
            bool status = true;
            // ANDs all entries together: "0" counts as false, and any other text counts as true
            // only if bool.TryParse reads it as true, ignoring case. For example, {a: "True", b:
            // "true"} gives true and {a: "True", b: "0"} gives false, while "1" or "on" counts as
            // false. An empty dictionary leaves status true, so the LED shows green.
            for(int i = 0; i < DeviceTagValues.Count; i++)
            {
                bool tempStatus = false;
                if (DeviceTagValues.ElementAt(i).Value != "0")
                {
                    bool.TryParse(DeviceTagValues.ElementAt(i).Value, out tempStatus);
                }

                status &= tempStatus;
            }
            // The green case sets Status first and queues the repaint with BeginInvoke, so it
            // returns before the brush changes; the red case repaints synchronously with Invoke
            // and sets Status afterwards.
            if(status == true)
            {
                Status = status;
                this.Dispatcher.BeginInvoke(DispatcherPriority.Normal, new System.Threading.SendOrPostCallback(delegate
                {
                    var gradient = new RadialGradientBrush();
                    gradient.GradientStops.Add(new GradientStop((Color)ColorConverter.ConvertFromString("#FF215416"), 1.0));
                    gradient.GradientStops.Add(new GradientStop((Color)ColorConverter.ConvertFromString("#FE38DA2E"), 0));
                    gradient.GradientStops.Add(new GradientStop((Color)ColorConverter.ConvertFromString("#FE81FF79"), .688));

                    ledEllipse.Fill = gradient;
                    ledGlow.Color = Colors.Lime;
                    ledGlow.Opacity = 0;
                    ledGlow.BlurRadius = 10.0;
                    ledGlow.ShadowDepth = 0;
                    return;
                }), null);

            }
            else
            {
                this.Dispatcher.Invoke(DispatcherPriority.Normal, new System.Threading.SendOrPostCallback(delegate
                {
                    // Only the fill and glow colour change here; glow opacity, blur radius and
                    // shadow depth keep whatever values they had before.
                    ledEllipse.Fill = Brushes.DarkRed;
                    ledGlow.Color = Colors.Pink;
                    return;
                }), null);
                Status = status;
            }
        }

        /// <summary>
        /// Each PropertyName must match a public property, because ConvertFromGenericDALTATOControl
        /// restores values by reflection on that name. The enums are stored as their names, and
        /// TagBindings is stored as an array.
        /// </summary>
        public DALTATOGenericControl ConvertToGenericDALTATOControl()
        {
            var controlProperties = new DALTATOGenericControl();
            controlProperties.ControlType = typeof(DALTATOStatusLEDControl);
            // The array size is fixed at eight, one slot per saved property, so adding a property
            // means enlarging it together with the index assignments below.
            controlProperties.ControlProperties = new ControlPropertyNameAndValue[8];

            controlProperties.ControlProperties[0] = new ControlPropertyNameAndValue();
            controlProperties.ControlProperties[1] = new ControlPropertyNameAndValue();
            controlProperties.ControlProperties[2] = new ControlPropertyNameAndValue();
            controlProperties.ControlProperties[3] = new ControlPropertyNameAndValue();
            controlProperties.ControlProperties[4] = new ControlPropertyNameAndValue();
            controlProperties.ControlProperties[5] = new ControlPropertyNameAndValue();
            controlProperties.ControlProperties[6] = new ControlPropertyNameAndValue();
            controlProperties.ControlProperties[7] = new ControlPropertyNameAndValue();

            controlProperties.ControlProperties[0].PropertyName = "Name";
            controlProperties.ControlProperties[0].PropertyValue = this.Name;
            controlProperties.ControlProperties[1].PropertyName = "Width";
            controlProperties.ControlProperties[1].PropertyValue = this.Width;
            controlProperties.ControlProperties[2].PropertyName = "Height";
            controlProperties.ControlProperties[2].PropertyValue = this.Height;

            controlProperties.ControlProperties[3].PropertyName = "Event";
            controlProperties.ControlProperties[3].PropertyValue = this.Event.ToString();
            controlProperties.ControlProperties[4].PropertyName = "EventAction";
            controlProperties.ControlProperties[4].PropertyValue = this.EventAction.ToString();

            controlProperties.ControlProperties[5].PropertyName = "WindowBinding";
            controlProperties.ControlProperties[5].PropertyValue = this.WindowBinding;

            controlProperties.ControlProperties[6].PropertyName = "TagBinding";
            controlProperties.ControlProperties[6].PropertyValue = this.TagBinding;

            controlProperties.ControlProperties[7].PropertyName = "TagBindings";
            // ToArray copies the current items, so later changes to the collection do not alter
            // the saved form; TagBindings must not be null here.
            controlProperties.ControlProperties[7].PropertyValue = this.TagBindings.ToArray();

            return controlProperties;
        }

        public static DALTATOStatusLEDControl ConvertFromGenericDALTATOControl(DALTATOGenericControl genericControl)
        {
            // A fresh control runs the full constructor, so unsaved state such as Status and
            // DeviceTagValues starts at its defaults.
            DALTATOStatusLEDControl control = new DALTATOStatusLEDControl();
            var type = control.GetType();

            foreach (var item in genericControl.ControlProperties)
            {
                if (item.PropertyName == "TagBindings")
                {
                    // The value must be a TagType array; any other type becomes null through the
                    // as cast, and the ObservableCollection constructor rejects null.
                    type.GetProperty(item.PropertyName).SetValue(control,
                        new ObservableCollection<TagType>(item.PropertyValue as TagType[]), null);
                }
                else if (item.PropertyName == "Event")
                {
                    // Enum.Parse throws for a name that EventEnum does not define, so saved data
                    // must use the current enum names.
                    var value = (EventEnum)Enum.Parse(typeof(EventEnum), (string)item.PropertyValue);
                    type.GetProperty(item.PropertyName).SetValue(control, value, null);
                }
                else if (item.PropertyName == "EventAction")
                {
                    var value = (ActionEnum)Enum.Parse(typeof(ActionEnum), (string)item.PropertyValue);
                    type.GetProperty(item.PropertyName).SetValue(control, value, null);
                }
                else
                {
                    // Raw values such as Name, Width, Height, WindowBinding and TagBinding are set
                    // as stored and must already have the property's type.
                    type.GetProperty(item.PropertyName).SetValue(control, item.PropertyValue, null);
                }
            }

            return control;
        }

        public void UpdateTagsValues(string tagId, string value)
        {
            // The indexer adds the tag if it is new or replaces its value, and then the whole
            // state is recomputed.
            DeviceTagValues[tagId] = value;
            UpdateProperties(tagId, value);
        }

        public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;

        private void OnPropertyChanged(string propertyName)
        {
            System.ComponentModel.PropertyChangedEventHandler handler = this.PropertyChanged;
            if (handler != null)
            {
                handler(this, new System.ComponentModel.PropertyChangedEventArgs(
                    propertyName));
            }
        }
    }
}
