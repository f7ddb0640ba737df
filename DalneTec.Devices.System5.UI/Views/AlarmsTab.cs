using System.Windows;
using DalneTec.Devices.System5.UI.ViewModels;

namespace DalneTec.Devices.System5.UI.Views
{
    /// <summary>
    /// Interaction logic for AlarmsTab.xaml
    /// </summary>
    public partial class AlarmsTab
    {
        #region Constructor

        /// <summary>
        /// Initializes a new instance of the <see cref="AlarmsTab"/> class.
        /// </summary>
        public AlarmsTab()
        {
            // The view model is assigned before InitializeComponent, so bindings declared in the
            // XAML resolve against it as soon as they are created.
            DataContext = new AlarmsTabViewModel
            {
                ExceptionWindowDialog = new DalneTec.UI.Wpf.DialogService<DalneTec.UI.Wpf.Views.ExceptionWindow>()
            };

            InitializeComponent();

            // Formatting in bindings follows the current culture; WPF would otherwise format with
            // en-US.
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
        internal AlarmsTabViewModel ViewModel
        {
            // Returns null if DataContext has been replaced by anything other than an
            // AlarmsTabViewModel.
            get { return DataContext as AlarmsTabViewModel; }
        }

        #endregion

    }
}
