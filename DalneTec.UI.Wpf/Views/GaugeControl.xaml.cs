/*
 * Hosts a gauge view whose GaugeControlViewModel is built from the configuration's view id or
 * supplied by the caller. Each constructor stores the configuration and calls Initialize, which
 * loads the XAML, sets the culture, subscribes the view model to the TagStore resolved through the
 * service locator, assigns the settings and exception dialog services, and binds the view model as
 * data context. Dispose undoes the subscription, then disposes the view model.
 */
using System;
using System.Windows.Controls;
using System.Windows.Markup;
using CommonServiceLocator;
using DalneTec.Common;
using DalneTec.Common.Settings;
using DalneTec.Tags;
using DalneTec.UI.Wpf.ViewModels;

namespace DalneTec.UI.Wpf.Views;

/// <summary>
///     Interaction logic for GaugeControl.xaml
/// </summary>
public partial class GaugeControl : UserControl, IConfigurableView
{
    private GaugeControlViewModel _viewModel;

    //Unsubscriber Object
    private IDisposable _unsubscriber;
    private bool _disposed;

    public GaugeControl(ViewConfiguration viewConfig)
    {
        ViewConfiguration = viewConfig;
        _viewModel = new GaugeControlViewModel(viewConfig.ViewId);
        Initialize();
    }

    public GaugeControl(ViewConfiguration viewConfig, GaugeControlViewModel gaugeControlViewModel)
    {
        ViewConfiguration = viewConfig;
        _viewModel = gaugeControlViewModel;
        Initialize();
    }
    public GaugeControlViewModel ViewModel
    {
        get { return _viewModel; }
    }

    public ViewConfiguration ViewConfiguration { get; set; }

    public void Dispose()
    {
        if (!_disposed)
        {
            // Set before releasing anything, so a second call does nothing; the nulled fields also
            // stop UpdateControlSetting once disposed.
            _disposed = true;
            if (_unsubscriber != null)
            {
                _unsubscriber.Dispose();
                _unsubscriber = null;
            }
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
            _viewModel.UpdateControlSetting();
    }

    private void SetDialogWindows()
    {
        _viewModel.GaugeSettingsDialog = new DialogService<GaugeSettingsWindow>();
        _viewModel.ExceptionWindowDialog = new DialogService<ExceptionWindow>();
    }

    private void SubscribeForTagUpdates()
    {
        var tagStore = ServiceLocator.Current.GetInstance<TagStore>();
        // Keeping the returned handle lets Dispose release it.
        _unsubscriber = tagStore.Subscribe(_viewModel);
    }

    private void Initialize()
    {
        InitializeComponent();
        // WPF bindings format values using this Language, here the current culture.
        Language = XmlLanguage.GetLanguage(System.Globalization.CultureInfo.CurrentCulture.Name);
        SubscribeForTagUpdates();
        SetDialogWindows();
        DataContext = _viewModel;
    }
}
