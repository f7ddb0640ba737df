/*
 * Loads its XAML and then sets Language from the current culture's name, so culture-aware
 * formatting in its bindings, such as numbers and dates, follows the user's locale.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Interop;
using System.Globalization;
using DalneTec.UI.Wpf.ViewModels.SlagDetection;
using Telerik.Windows.Controls;
using System.Windows.Markup;

namespace DalneTec.UI.Wpf.Views.SlagDetection
{
    /// <summary>
    /// Interaction logic for SlagRoiControl.xaml
    /// </summary>
    public partial class SlagRoiControl : UserControl 
    {
        #region Constructors

        public SlagRoiControl()
        {
            this.InitializeComponent();
            this.Language =
                    XmlLanguage.GetLanguage(
                        CultureInfo.CurrentCulture.Name);            
        }    

        #endregion  

    }
}
