/*
 * Edits an IPv4 address in a Telerik masked text box whose mask is four three-digit groups. The
 * twelve digits are held in Value, and Address gives the dotted form. Reading Address parses the
 * digits group by group with BuildAddressFromString; writing it pads each group to three digits
 * with BuildStringFromIPAddress. ConvertToGenericDALTATOControl and
 * ConvertFromGenericDALTATOControl copy a fixed set of five properties into and out of a
 * DALTATOGenericControl by name, using reflection on the way back. Setting TagBinding also resets
 * Event and EventAction, so a restored control gets ReadAssignedTag and UpdateTag.
 */
namespace DalneTec.DALTATO.PresentationLayer.UIControlPlugins
{
    using System;
    using System.Collections.Generic;
    using System.Windows;
    using System.Windows.Controls;
    using DalneTec.DALTATO.Common;
    using DalneTec.DALTATO.PresentationLayer.Common;
    using Telerik.Windows.Controls;
    using System.Net;

    public class SSTIPAddressControl : RadMaskedTextInput
    {
        private TagType _tagBinding;

        public SSTIPAddressControl()
            : base()
        {
            Placeholder = '_';
            Mask = "000.000.000.000";
            Value = "000.000.000.000";
            Address = "000.000.000.000";
             
            // Static and shared by every instance; each constructor replaces it with the same
            // fifteen entries, which cover Event and EventAction as well as the layout properties.
            PropertyNames = new Dictionary<string, string>
            {
             {"X", "Gets or sets the X coordinate of a FrameworkElement" },
            { "Y", "Gets or sets the Y coordinate of a FrameworkElement"},
            {"Name", "Gets or sets the Name of a FrameworkElement"},
            {"Content", "Gets or sets the content of a FrameworkElement"},
            {"Height", "Gets or sets the height of a FrameworkElement"},
            {"Width", "Gets or sets the width of a System.Windows.FrameworkElement"},
            {"FontSize", "Gets or sets the font size of a System.Windows.FrameworkElement"},
            {"Foreground", "Gets or sets a brush that describes the foreground colour of an element"},
            {"Background", "Gets or sets a brush that describes the background colour of an element"},
            {"BorderBrush", "Gets or sets a brush that describes the border background of an element"},
            {"BorderThickness", "Gets or sets the border thickness of a control"},
            {"VerticalContentAlignment", "Gets or sets the vertical alignment characteristics that are applied to a System.Windows.FrameworkElement when it is composed in a parent object such as a panel or items control "},
            {"HorizontalContentAlignment", "Gets or sets the horizontal alignment characteristics that are applied to a System.Windows.FrameworkElement when it is composed in a parent object such as a panel or items control "},
            {"Event", "Select the Events"},
            {"EventAction", "Select the Actions"}
            };

            // New controls start with UpdateTag as their event; EventAction keeps its enum default
            // until TagBinding is set.
            this.Event = EventEnum.UpdateTag;
        }

        #region Properties, Attributes and Events
        /// <summary>
        /// Gets or sets interface pointer
        /// </summary>
        public IDaltatoToolboxItem ToolboxListObject { get; set; }

        /// <summary>
        /// Gets or sets design view control
        /// </summary>
        public Object DesignSurfaceObject { get; set; }

        /// <summary>
        /// Gets or sets control 
        /// </summary>
        public Object SystemDesignObject { get; set; }

        /// <summary>
        /// Gets or sets event attribute of the control
        /// </summary>
        public EventEnum Event { get; set; }

        /// <summary>
        /// Gets or sets the action attribute of the control
        /// </summary>
        public ActionEnum EventAction { get; set; }

        /// <summary>
        /// Gets or sets tag binding attribute of the control
        /// </summary>
        public TagType TagBinding
        {
            get { return this._tagBinding; }
            // Any assignment, even of the same tag, resets EventAction to ReadAssignedTag and
            // Event to UpdateTag, overwriting earlier choices.
            set
            {
                this._tagBinding = value;
                this.EventAction = ActionEnum.ReadAssignedTag;
                this.Event = EventEnum.UpdateTag;
            }
        }

        public static Dictionary<string, string> PropertyNames;

        public string Address { 
            get { return BuildAddressFromString(Value.ToString()); }
            set { Value = BuildStringFromIPAddress(value); }
        }
        #endregion

        /// <summary>
        /// Enables build the generic container from this customer control for Serilization utility
        /// and save to layout
        /// </summary>
        /// <returns>Return generic customer control object which has all stuff required for Serilization utility</returns>
        public DALTATOGenericControl ConvertToGenericDALTATOControl()
        {
            DALTATOGenericControl genericDALTATOControl = new DALTATOGenericControl();

            genericDALTATOControl.ControlType = typeof(SSTIPAddressControl);
            // The fixed set of five properties saved for this control.
            // ConvertFromGenericDALTATOControl sets them back by name, so each name must match a
            // public property of this class.
            genericDALTATOControl.ControlProperties = new ControlPropertyNameAndValue[5];

            genericDALTATOControl.ControlProperties[0] = new ControlPropertyNameAndValue();
            genericDALTATOControl.ControlProperties[1] = new ControlPropertyNameAndValue();
            genericDALTATOControl.ControlProperties[2] = new ControlPropertyNameAndValue();
            genericDALTATOControl.ControlProperties[3] = new ControlPropertyNameAndValue();
            genericDALTATOControl.ControlProperties[4] = new ControlPropertyNameAndValue();

            
            // Width and Height are saved as they stand, which is NaN for a dimension that was
            // never set.
            genericDALTATOControl.ControlProperties[0].PropertyName = "Name";
            genericDALTATOControl.ControlProperties[0].PropertyValue = Name;

            genericDALTATOControl.ControlProperties[1].PropertyName = "Width";
            genericDALTATOControl.ControlProperties[1].PropertyValue = this.Width;

            genericDALTATOControl.ControlProperties[2].PropertyName = "Height";
            genericDALTATOControl.ControlProperties[2].PropertyValue = this.Height;

            genericDALTATOControl.ControlProperties[3].PropertyName = "TagBinding";
            genericDALTATOControl.ControlProperties[3].PropertyValue = this.TagBinding;

            genericDALTATOControl.ControlProperties[4].PropertyName = "FontSize";
            genericDALTATOControl.ControlProperties[4].PropertyValue = this.FontSize;

            return genericDALTATOControl;
        }

        /// <summary>
        /// Enables to construct the user control and places control on layout
        /// Called when the layout is loading
        /// </summary>
        /// <param name="genericControl">generic control container</param>
        /// <returns>an instance of the control with properties set</returns>
        public static SSTIPAddressControl ConvertFromGenericDALTATOControl(DALTATOGenericControl genericControl)
        {
            // A new control is built, so everything outside ControlProperties keeps its
            // constructor value. That includes the address, which is not among the saved
            // properties and so reads back as 0.0.0.0.
            SSTIPAddressControl ctrl = new SSTIPAddressControl();
            System.Type ctrlType = ctrl.GetType();

            foreach (ControlPropertyNameAndValue ctrlProp in genericControl.ControlProperties)
            {
                // Each saved name must match a public property of this class, or GetProperty
                // returns null and this line throws. Each stored value must fit that property's
                // type. Setting TagBinding here also resets Event and EventAction.
                ctrlType.GetProperty(ctrlProp.PropertyName).SetValue(ctrl, ctrlProp.PropertyValue, null);
            }

            return ctrl;
        }

        private string BuildAddressFromString(string strCommSetting)
        {
            IPAddress ipAddress = null;
            char[] arr = strCommSetting.ToCharArray();
            if (arr.Length == 12)
            {
                string firstIPsegment = string.Empty;
                // A leading '0' in an octet is dropped, and a numeric octet is then rewritten
                // from its value, so "007" becomes "7" and IPAddress.TryParse never reads a
                // leading zero as octal.
                if (arr[0] != '0')
                {
                    firstIPsegment = firstIPsegment + arr[0].ToString();
                }
                firstIPsegment = firstIPsegment + arr[1];
                firstIPsegment = firstIPsegment + arr[2];
                
                int firstsegmentIntVal = 0;
                // If the group holds a non-digit, such as the '_' placeholder, the text is kept
                // and the value stays 0. The range check then passes, and IPAddress.TryParse at
                // the end decides.
                if (int.TryParse(firstIPsegment, out firstsegmentIntVal))
                {
                    firstIPsegment = firstsegmentIntVal.ToString();
                }

                if (firstsegmentIntVal > 255)
                {
                    return string.Empty;
                }

                firstIPsegment = firstIPsegment + ".";

                string secondIPsegment = string.Empty;
                if (arr[3] != '0')
                {
                    secondIPsegment = secondIPsegment + arr[3].ToString();
                }
                secondIPsegment = secondIPsegment + arr[4];
                secondIPsegment = secondIPsegment + arr[5];

                int secondsegmentIntVal = 0;
                if (int.TryParse(secondIPsegment, out secondsegmentIntVal))
                {
                    secondIPsegment = secondsegmentIntVal.ToString();
                }
                if (secondsegmentIntVal > 255)
                {
                    return string.Empty;
                }

                secondIPsegment = secondIPsegment + ".";

                string thirdIPsegment = string.Empty;
                if (arr[6] != '0')
                {
                    thirdIPsegment = thirdIPsegment + arr[6].ToString();
                }
                thirdIPsegment = thirdIPsegment + arr[7];
                thirdIPsegment = thirdIPsegment + arr[8];

                int thirdsegmentIntVal = 0;
                if (int.TryParse(thirdIPsegment, out thirdsegmentIntVal))
                {
                    thirdIPsegment = thirdsegmentIntVal.ToString();
                }
                if (thirdsegmentIntVal > 255)
                {
                    return string.Empty;
                }

                thirdIPsegment = thirdIPsegment + ".";

                string fourthIPsegment = string.Empty;
                if (arr[9] != '0')
                {
                    fourthIPsegment = fourthIPsegment + arr[9].ToString();
                }
                fourthIPsegment = fourthIPsegment + arr[10];
                fourthIPsegment = fourthIPsegment + arr[11];

                int fourthsegmentIntVal = 0;
                if (int.TryParse(fourthIPsegment, out fourthsegmentIntVal))
                {
                    fourthIPsegment = fourthsegmentIntVal.ToString();
                }
                if (fourthsegmentIntVal > 255)
                {
                    return string.Empty;
                }

                // On failure TryParse sets ipAddress to null, which the return below turns into an
                // empty string; on success ToString gives the dotted form.
                IPAddress.TryParse(firstIPsegment + secondIPsegment + thirdIPsegment + fourthIPsegment, out ipAddress);
            }
            return ipAddress == null ? string.Empty : ipAddress.ToString();
        }

        private string BuildStringFromIPAddress(string value)
        {
            // Null or empty input skips the conversion and is returned unchanged.
            string convertedValue = value;
            try
            {
                if (!String.IsNullOrEmpty(convertedValue))
                {
                    // Trailing dots are removed first, so "10.0.0.1." still splits into four
                    // parts. With fewer than four parts the indexing throws and the catch supplies
                    // the zero mask. Parts beyond the fourth are ignored. PadLeft only adds zeros,
                    // so "7" becomes "007", while a part longer than three characters is kept
                    // whole and makes the result longer than twelve.
                    convertedValue = convertedValue.TrimEnd(new char[] { '.' });
                    string[] octals = convertedValue.Split('.');
                    string firstoctal = octals[0].PadLeft(3, '0');
                    string secondoctal = octals[1].PadLeft(3, '0'); ;
                    string thirdoctal = octals[2].PadLeft(3, '0'); ;
                    string fourthoctal  = octals[3].PadLeft(3, '0'); ;
                    convertedValue = firstoctal + secondoctal + thirdoctal + fourthoctal;
                }
            }
            catch (Exception)
            {
                // This is the dotted mask text, fifteen characters long rather than twelve digits,
                // so the Address getter reads it back as an empty string.
                convertedValue =  "000.000.000.000";
            }
            
            return convertedValue;
        }
    }
}
