using System.Windows;
using DalneTec.Devices.System5.UI.ViewModels;

namespace DalneTec.Devices.System5.UI.Views
{
    /// <summary>
    /// Interaction logic for AnalysisTab.xaml
    /// </summary>
    public partial class AnalysisTab
    {
        #region Constructor

        /// <summary>
        /// Initializes a new instance of the <see cref="AnalysisTab"/> class.
        /// </summary>
        public AnalysisTab()
        {
            // The view model is assigned before InitializeComponent, so bindings declared in the
            // XAML resolve against it as soon as they are created.
            DataContext = new AnalysisTabViewModel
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
        internal AnalysisTabViewModel ViewModel
        {
            // Returns null if DataContext has been replaced by anything other than an
            // AnalysisTabViewModel.
            get { return DataContext as AnalysisTabViewModel; }
        }

        #endregion
    }
}
