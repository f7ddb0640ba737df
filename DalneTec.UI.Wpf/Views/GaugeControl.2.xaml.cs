/*
 * Hosts a gauge view configured by a ViewConfiguration and driven by a GaugeControlViewModel,
 * which is either built from the view id or passed in. Both constructors run the same setup: load
 * the XAML, apply the current culture, subscribe the view model to the TagStore from the service
 * locator, give it dialog services, then make it the data context. Dispose releases the tag
 * subscription first and then the view model.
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
        // The flag makes repeated calls no-ops, and nulling the view model makes
        // UpdateControlSetting skip after disposal.
        if (!_disposed)
        {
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
        // The returned handle is kept so Dispose can release it.
        _unsubscriber = tagStore.Subscribe(_viewModel);
    }

    private void Initialize()
    {
        InitializeComponent();
        // Bindings take their formatting culture from Language, so numbers follow the user's
        // locale.
        Language = XmlLanguage.GetLanguage(System.Globalization.CultureInfo.CurrentCulture.Name);
        SubscribeForTagUpdates();
        SetDialogWindows();
        DataContext = _viewModel;
    }
}
