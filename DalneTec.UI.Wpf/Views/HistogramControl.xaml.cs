namespace DalneTec.UI.Wpf.Views;

using System;
using System.Globalization;
using System.Windows;
using DalneTec.Common;
using DalneTec.Common.Enumerations;
using DalneTec.Common.Settings;
using DalneTec.UI.Wpf.Themes;
using DalneTec.UI.Wpf.ViewModels;
using SciChart.Charting;
using SciChart.Charting.Visuals;
using SciChart.Charting.Visuals.Annotations;
using SciChart.Charting.Visuals.Axes;

/// <summary>
/// Control for Histogram page
/// </summary>
public partial class HistogramControl : IConfigurableView, IDisposable, IReportableView
{
    /// <summary>
    /// View Model for Histogram
    /// </summary>
    private HistogramViewModel _viewModel;

    /// <summary>
    /// Whether this instance has already been disposed of or not.
    /// </summary>
    private bool _disposed;


    /// <summary>
    /// Initializes a new instance of the HistogramControl class.
    /// </summary>
    /// <param name="viewConfig">View configuration</param>
    public HistogramControl(ViewConfiguration viewConfig)
    {
        this.ViewConfiguration = viewConfig;

        // The view model is built from the configuration's id and name, so viewConfig must not be
        // null here.
        this._viewModel = new HistogramViewModel(viewConfig.ViewId, viewConfig.ViewName);

        // Initialize assigns the dialog services and DataContext, so _viewModel must already be
        // set before this call.
        this.Initialize();
    }

    /// <summary>
    /// Initializes a new instance of the HistogramControl class.
    /// </summary>
    /// <param name="viewConfig">View configuration</param>
    /// <param name="histogramViewModel">View Model for Histogram</param>
    public HistogramControl(ViewConfiguration viewConfig, HistogramViewModel histogramViewModel)
    {
        this.ViewConfiguration = viewConfig;

        // The supplied view model is taken as is and is disposed along with this control, so it
        // should not be shared with another view.
        this._viewModel = histogramViewModel;

        this.Initialize();
    }


    /// <summary>
    /// Gets or sets the view configuration
    /// </summary>
    public ViewConfiguration ViewConfiguration { get; set; }

    /// <summary>
    /// Disposes the <see cref="HistogramControl"/>.
    /// </summary>
    /// <remarks>
    /// Ensures all resources are disposed.
    /// </remarks>
    public void Dispose()
    {
        if (!this._disposed)
        {
            // The flag is set before the view model is disposed, so a repeated Dispose call does
            // nothing.
            this._disposed = true;
            if (this._viewModel != null)
            {
                this._viewModel.Dispose();
                // Clearing the reference makes later UpdateControlSetting calls do nothing instead
                // of reaching a disposed view model.
                this._viewModel = null;
            }
        }
    }

    /// <summary>
    /// Gets the bitmap source of the view
    /// </summary>
    /// <returns>Bitmap source of the view</returns>
    public System.Windows.Media.Imaging.BitmapSource GetBitmapSource()
    {
        try
        {
            return this.HistogramBarChart.ExportToBitmapSource();
        }
        catch (Exception)
        {
            return null;
        }
    }

    public void UpdateControlSetting()
    {
        // The view model is null after Dispose, when this call is skipped.
        if (this._viewModel != null)
        {
            this._viewModel.UpdateControlSetting();
        }
    }

    /// <summary>
    /// Sets the dialog windows
    /// </summary>
    private void SetDialogWindows()
    {
        this._viewModel.SettingsDialog = new DialogService<HistogramSettingsWindow>();
        this._viewModel.ExceptionWindowDialog = new DialogService<ExceptionWindow>();
    }

    /// <summary>
    /// Sets the theme of the control and sub-controls used in the control
    /// </summary>
    private void SetTheme()
    {
        // Any theme other than Light gets the dark chart theme.
        if (ThemeController.CurrentTheme == ThemeStyle.Light)
        {
            ThemeManager.SetTheme(this.HistogramBarChart, "BrightSpark");
        }
        else
        {
            ThemeManager.SetTheme(this.HistogramBarChart, "SciChartv4Dark");
        }
    }

    /// <summary>
    /// Initializes the view and view model
    /// </summary>
    private void Initialize()
    {
        // InitializeComponent must run first so that HistogramBarChart exists before SetTheme uses
        // it.
        this.InitializeComponent();

        // The current culture is applied so bindings format numbers and dates in the user's
        // locale.
        this.Language = System.Windows.Markup.XmlLanguage.GetLanguage(CultureInfo.CurrentCulture.Name);

        this.SetDialogWindows();

        // Dialog services are set before the DataContext so bindings never see a view model
        // without them.
        this.DataContext = this._viewModel;

        this.SetTheme();
    }
}
