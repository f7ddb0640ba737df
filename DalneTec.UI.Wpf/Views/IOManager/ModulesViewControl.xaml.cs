/*
 * Configurable view that, when built with a view configuration, creates and owns its own view
 * model and disposes it when the view is disposed. The parameterless constructor only loads XAML
 * and leaves ViewModel and ViewConfiguration null and the language unset.
 */
using DalneTec.Common;
using DalneTec.Common.Settings;
using System.Windows.Controls;
using DalneTec.UI.Wpf.ViewModels.IOManager;

namespace DalneTec.UI.Wpf.Views.IOManager
{
    /// <summary>
    /// Interaction logic for ModulesViewControl.xaml
    /// </summary>
    public partial class ModulesViewControl : UserControl, IConfigurableView
    {
        /// <summary>
        /// Set on the first Dispose call, so any later calls return without doing anything.
        /// </summary>
        private bool _disposed;

        public ModulesViewControl()
        {
            InitializeComponent();
        }

        public ModulesViewControl(ViewConfiguration viewConfig)
        {
            InitializeComponent();
            this.Language = System.Windows.Markup.XmlLanguage.GetLanguage(System.Globalization.CultureInfo.CurrentCulture.Name);

            // The view creates this view model itself, so it is the one responsible for disposing
            // it.
            ViewModel = new ModulesViewControlViewModel();
            this.DataContext = ViewModel;

            ViewConfiguration = viewConfig;
        }

        public ModulesViewControlViewModel ViewModel { get; private set; }

        public ViewConfiguration ViewConfiguration { get; set; }

        /// <summary>
        /// Disposes the owned view model once; the null check covers views built with the
        /// parameterless constructor.
        /// </summary>
        public void Dispose()
        {
            // Check recursion
            if (!_disposed)
            {
                _disposed = true;
                if(ViewModel != null)
                {
                    this.ViewModel.Dispose();
                    // Clearing the reference keeps the disposed view model from being reached
                    // through ViewModel afterwards.
                    this.ViewModel = null;
                }
            }
        }

        public void UpdateControlSetting()
        {
        }
    }
}
