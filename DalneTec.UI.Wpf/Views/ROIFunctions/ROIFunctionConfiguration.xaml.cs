/*
 * Dialog window that creates and owns its ROIFunctionConfigurationViewModel and closes with the
 * result the view model requests. On Closed it detaches both handlers and drops the DataContext so
 * the view model is released.
 */
using System;
using DalneTec.UI.Wpf.ViewModels.ROIFunctions;
using System.Windows;
using Telerik.Windows.Controls;

namespace DalneTec.UI.Wpf.Views.ROIFunctions;

public partial class ROIFunctionConfiguration
{
    private readonly ROIFunctionConfigurationViewModel _viewModel;
    public ROIFunctionConfiguration()
    {
        InitializeComponent();
        Language = System.Windows.Markup.XmlLanguage.GetLanguage(System.Globalization.CultureInfo.CurrentCulture.Name);

        var viewModel = new ROIFunctionConfigurationViewModel();
        DataContext = viewModel;
        viewModel.CloseRequest += OnCloseRequest;
        _viewModel = viewModel;
        Closed += RadWindow_Closed;
    }

    private void OnCloseRequest(object sender, bool shouldCloseWithResult)
    {
        this.DialogResult = shouldCloseWithResult;
        this.Close();
    }

    private void RadWindow_Closed(object sender, EventArgs e)
    {
        _viewModel.CloseRequest -= OnCloseRequest;
        Closed -= RadWindow_Closed;
        // Clearing DataContext releases the bindings to the view model once it is unsubscribed.
        DataContext = null;
    }
}
