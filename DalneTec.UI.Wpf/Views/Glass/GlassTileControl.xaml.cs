/*
 * Wraps a glass tile view: it builds a view model from the configuration's view id, makes it the
 * data context, and passes settings updates, palette queries and disposal on to that view model.
 * The display language comes from the current culture before the XAML content is created.
 */
using DalneTec.Common;
using DalneTec.Common.Settings;
using DalneTec.UI.Wpf.ViewModels.Glass;
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Controls;
using static System.Windows.Markup.XmlLanguage;

namespace DalneTec.UI.Wpf.Views.Glass
{
    /// <summary>
    /// Interaction logic for GlassTileControl.xaml
    /// </summary>
    public partial class GlassTileControl : UserControl, IConfigurableView, IDisposable, IGettablePaletteSettings
    {

        private bool _disposed;

        private GlassTileControlViewModel _viewModel;
        public GlassTileControl(ViewConfiguration viewConfig)
        {
            this.ViewConfiguration = viewConfig;
            _viewModel = new GlassTileControlViewModel(viewConfig.ViewId);
            DataContext = _viewModel;
            // The current culture's name becomes the control's language, so culture-aware
            // formatting in the control follows the user's locale.
            Language = GetLanguage(CultureInfo.CurrentCulture.Name);
            InitializeComponent();
        }

        public ViewConfiguration ViewConfiguration { get; set; }

        public void Dispose()
        {
            // The flag turns repeated Dispose calls into no-ops, and the nulled view model makes
            // UpdateControlSetting do nothing afterwards.
            if (!_disposed)
            {
                _disposed = true;
                if (_viewModel != null)
                {
                    _viewModel.Dispose();
                    _viewModel = null;
                }
            }
        }

        public void UpdateControlSetting()
        {
            if (_viewModel != null)
            {
                _viewModel.UpdateControlSetting();
            }
        }

        public PaletteSettings GetPaletteSettings()
        {
            // Palette settings come from the first glass view's content only.
            return _viewModel.GlassViews[0].Content.GetPaletteSettingsVM();
        }
    }
}
