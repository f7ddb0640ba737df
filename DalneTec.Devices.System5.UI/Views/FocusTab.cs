using DalneTec.Devices.System5.UI.ViewModels;
using Telerik.Windows.Controls;

namespace DalneTec.Devices.System5.UI.Views
{
    /// <summary>
    /// Interaction logic for FocusTab.xaml
    /// </summary>
    public partial class FocusTab
    {
        #region Constructor

        /// <summary>
        /// Initializes a new instance of the <see cref="FocusTab" /> class.
        /// </summary>
        public FocusTab()
        {
            InitializeComponent();

            // Unlike the other tabs, the DataContext is set after InitializeComponent, so bindings
            // first resolve against the inherited context and then re-resolve against this view
            // model.
            DataContext = new FocusTabViewModel
            {
                ExceptionWindowDialog = new DalneTec.UI.Wpf.DialogService<DalneTec.UI.Wpf.Views.ExceptionWindow>()
            };

            Language =
                System.Windows.Markup.XmlLanguage.GetLanguage(System.Globalization.CultureInfo.CurrentCulture.Name);
        }


        #endregion

        #region Properties

        /// <summary>
        /// Gets the view model.
        /// </summary>
        /// <value>
        /// The view model.
        /// </value>
        internal FocusTabViewModel ViewModel
        {
            get { return DataContext as FocusTabViewModel; }
        }
        #endregion

        /// <summary>
        /// Spot size is Focus divided by Fov, rounded to one decimal place; for example, Focus 500
        /// and Fov 30 gives 16.7. A zero Fov yields Infinity or NaN rather than an exception,
        /// because the division is done in double.
        /// </summary>
        private void numUpDownFocus_ValueChanged(object sender, RadRangeBaseValueChangedEventArgs e)
        {
            //Calculate spot size here.
            var spotSize = (double)ViewModel.Focus/ViewModel.Fov;

            // ToString uses the current culture, so the decimal separator follows the user's
            // locale.
            tbxSpotSizeValue.Text = (System.Math.Round(spotSize, 1)).ToString();
        }
    }


}
